// Stand-in for GeckoFx: the browser control, its window and the script context. No page is
// rendered and no script runs; LoadHtml builds a plain element tree and reports completion.
using System;
using System.Collections.Generic;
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

    public class GeckoPreferences
    {
        private static readonly GeckoPreferences user = new GeckoPreferences();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static GeckoPreferences User
        {
            get { return user; }
        }

        public object this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
            set { values[name] = value; }
        }
    }

    public class DomEventTarget
    {
        private readonly GeckoElement element;

        public DomEventTarget(GeckoElement element)
        {
            this.element = element;
        }

        public GeckoElement CastToGeckoElement()
        {
            return element;
        }
    }

    public class DomEventArgs : EventArgs
    {
        public DomEventArgs(DomEventTarget target)
        {
            Target = target;
        }

        public DomEventTarget Target { get; private set; }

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
        public DomMouseEventArgs(DomEventTarget target, int detail) : base(target)
        {
            Detail = detail;
        }

        /// <summary>
        /// For a scroll, the lines moved: positive down, negative up.
        /// </summary>
        public int Detail { get; private set; }
    }

    public class DomKeyEventArgs : DomEventArgs
    {
        public DomKeyEventArgs(DomEventTarget target, uint keyCode, bool ctrlKey) : base(target)
        {
            KeyCode = keyCode;
            CtrlKey = ctrlKey;
        }

        public uint KeyCode { get; private set; }

        public bool CtrlKey { get; private set; }
    }

    public class GeckoContextMenuEventArgs : EventArgs
    {
        public GeckoContextMenuEventArgs(ContextMenuStrip contextMenu)
        {
            ContextMenu = contextMenu;
        }

        public ContextMenuStrip ContextMenu { get; private set; }
    }
}
