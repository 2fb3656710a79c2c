/*
 * COM-visible wrapper around the ePubMediaView given at construction, so a script host can call
 * CallBack.
 */
using WinOfflineReader.View;

namespace WinOfflineReader.Utils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ScriptManager
    {
        ePubMediaView view;
        public ScriptManager( ePubMediaView view)
        {
            this.view = view;
        }

        public void CallBack(string JSonData)
        {
        }
    }
}
