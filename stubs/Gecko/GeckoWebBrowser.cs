// Stand-in for GeckoFx: the browser control, its window and the script context. No page is
// rendered and no script runs; LoadHtml builds a plain element tree and reports completion.
using System;
using System.Threading;
using System.Windows.Forms;
using Gecko.Events;

namespace Gecko
{
    /// <summary>
    /// Marker for objects handed to the script context as "this".
    /// </summary>
    public interface nsISupports
    {
    }

    public class GeckoWebBrowser : Control
    {
        public GeckoWebBrowser()
        {
            Window = new GeckoWindow();
            Document = new GeckoDocument("");
        }

        public GeckoDocument Document { get; private set; }

        public GeckoDomDocument DomDocument
        {
            get { return Document; }
        }

        public GeckoWindow Window { get; private set; }

        /// <summary>
        /// The link under the pointer; always empty here, as nothing is rendered.
        /// </summary>
        public string StatusText
        {
            get { return ""; }
        }

        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;

        // Raised by a real engine on user input; nothing here raises them.
#pragma warning disable CS0067
        public event EventHandler<GeckoContextMenuEventArgs> ShowContextMenu;
        public event EventHandler<DomMouseEventArgs> DomClick;
        public event EventHandler<DomMouseEventArgs> DomMouseUp;
        public event EventHandler<DomMouseEventArgs> DomMouseDown;
        public event EventHandler<DomMouseEventArgs> DomMouseOut;
        public event EventHandler<DomMouseEventArgs> DomMouseOver;
        public event EventHandler<DomMouseEventArgs> DomMouseScroll;
        public event EventHandler<DomKeyEventArgs> DomKeyDown;
        public event EventHandler<DomKeyEventArgs> DomKeyUp;
#pragma warning restore CS0067

        /// <summary>
        /// Replaces the document with one built from the html and raises DocumentCompleted, posted
        /// to the caller's synchronization context when there is one, as a real load ends later.
        /// </summary>
        public void LoadHtml(string html, string baseUrl)
        {
            Document = new GeckoDocument(html ?? "");
            Window.Reset();
            GeckoDocumentCompletedEventArgs args = new GeckoDocumentCompletedEventArgs();
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(state => OnDocumentCompleted(args), null);
            }
            else
            {
                OnDocumentCompleted(args);
            }
        }

        /// <summary>
        /// With no script engine no page message arrives, so the callback is never called.
        /// </summary>
        public void AddMessageEventListener(string eventName, Action<string> action)
        {
        }

        protected virtual void OnDocumentCompleted(GeckoDocumentCompletedEventArgs e)
        {
            EventHandler<GeckoDocumentCompletedEventArgs> handler = DocumentCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class GeckoWindow : nsISupports
    {
        internal GeckoWindow()
        {
            Selection = new GeckoSelection();
        }

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public GeckoSelection Selection { get; private set; }

        public nsISupports DomWindow
        {
            get { return this; }
        }

        /// <summary>
        /// Scrolls to the given offsets; with no layout only the lower bound of 0 applies.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            ScrollX = Math.Max(0, x);
            ScrollY = Math.Max(0, y);
        }

        public void Print()
        {
        }

        internal void Reset()
        {
            ScrollX = 0;
            ScrollY = 0;
            Selection.RemoveAllRanges();
        }
    }

    /// <summary>
    /// A script context; there is no script engine here, so every evaluation yields nothing.
    /// </summary>
    public class AutoJSContext : IDisposable
    {
        public AutoJSContext(GeckoWindow window)
        {
        }

        public JsVal EvaluateScript(string javaScript, nsISupports thisObject)
        {
            return new JsVal();
        }

        public bool EvaluateScript(string javaScript, nsISupports thisObject, out string result)
        {
            result = "";
            return false;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A script value; always empty here.
    /// </summary>
    public struct JsVal
    {
        public override string ToString()
        {
            return "";
        }
    }

    /// <summary>
    /// The browser's settings; the stand-in runs no script, so the values set are not kept.
    /// </summary>
    public class GeckoPreferences
    {
        private static readonly GeckoPreferences user = new GeckoPreferences();

        public static GeckoPreferences User
        {
            get { return user; }
        }

        public object this[string name]
        {
            set { }
        }
    }

    /// <summary>
    /// The DOM event arguments below name what the program reads; the stand-in renders no page, so
    /// it raises none of their events and no target exists.
    /// </summary>
    public class DomEventTarget
    {
        public GeckoElement CastToGeckoElement()
        {
            return null;
        }
    }

    public class DomEventArgs : EventArgs
    {
        public DomEventTarget Target { get; }

        public bool Handled { get; set; }

        /// <summary>
        /// The stand-in runs no page behaviour, so there is no default action to stop.
        /// </summary>
        public void PreventDefault()
        {
        }
    }

    public class DomMouseEventArgs : DomEventArgs
    {
        /// <summary>
        /// For a scroll, the lines moved: positive down, negative up.
        /// </summary>
        public int Detail { get; }
    }

    public class DomKeyEventArgs : DomEventArgs
    {
        public uint KeyCode { get; }

        public bool CtrlKey { get; }
    }

    public class GeckoContextMenuEventArgs : EventArgs
    {
        public ContextMenuStrip ContextMenu { get; }
    }
}
