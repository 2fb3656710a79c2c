// Stand-in for GeckoFx: the argument of GeckoWebBrowser.DocumentCompleted.
using System;

namespace Gecko.Events
{
    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
    }
}
