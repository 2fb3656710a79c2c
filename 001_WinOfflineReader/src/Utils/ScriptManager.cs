/*
 * Exposes to COM clients an object that keeps the ePubMediaView given to its constructor; CallBack
 * accepts a JSON string, but its body is empty, so calls return without effect.
 */
using System.Runtime.InteropServices;
using WinOfflineReader.View;
using Newtonsoft.Json;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Utils
{
    [ComVisible(true)]
    public class ScriptManager
    {
        private ePubMediaView view;
        
        public ScriptManager(ePubMediaView view)
        {
            this.view = view;
        }

        public void CallBack(string JSonData)
        {

        }
    }
}
