// Stand-in for GeckoFx: a plain in-memory element tree. There is no HTML parser, layout or style
// engine here: markup given as InnerHtml stays a string, and every size and position is 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Gecko.DOM;

namespace Gecko
{
    public class GeckoNode : nsISupports
    {
        internal readonly List<GeckoNode> children = new List<GeckoNode>();
        internal GeckoNode parent;
        internal string text = "";

        internal GeckoNode()
        {
        }

        public GeckoNode ParentNode
        {
            get { return parent; }
        }

        public GeckoElement ParentElement
        {
            get { return parent as GeckoElement; }
        }

        public bool HasChildNodes
        {
            // Text set through TextContent or InnerHtml is kept in the node's own field, not as a
            // child node, so an element that holds only text gives false here, where a browser
            // counts the text node as a child.
            get { return children.Count > 0; }
        }

        public GeckoNodeCollection ChildNodes
        {
            // Gives a copy of the children taken at the call, which leaves out text held in the
            // node's own field, unlike a browser's child node list, which is live and includes
            // text nodes.
            get { return new GeckoNodeCollection(children); }
        }

        public nsISupports DomObject
        {
            get { return this; }
        }

        /// <summary>
        /// The node's own text followed by that of its children, in order.
        /// </summary>
        public string TextContent
        {
            get
            {
                StringBuilder builder = new StringBuilder(text);
                foreach (GeckoNode child in children)
                {
                    builder.Append(child.TextContent);
                }
                return builder.ToString();
            }
            set { SetText(value); }
        }

        public GeckoNode AppendChild(GeckoNode child)
        {
            if (child.parent != null)
            {
                child.parent.children.Remove(child);
            }
            // Appending an ancestor of this node is not refused, so a loop can form, unlike a
            // browser DOM, which throws on such an insert.
            children.Add(child);
            child.parent = this;
            return child;
        }

        public GeckoNode RemoveChild(GeckoNode child)
        {
            if (child == null || child.parent != this)
            {
                throw new ArgumentException("The node is not a child of this node.");
            }
            children.Remove(child);
            child.parent = null;
            return child;
        }

        internal void SetText(string value)
        {
            foreach (GeckoNode child in children)
            {
                child.parent = null;
            }
            children.Clear();
            text = value ?? "";
        }

        /// <summary>
        /// The elements below this node, depth first in document order.
        /// </summary>
        internal IEnumerable<GeckoHtmlElement> Descendants()
        {
            foreach (GeckoNode child in children)
            {
                GeckoHtmlElement element = child as GeckoHtmlElement;
                if (element != null)
                {
                    yield return element;
                }
                foreach (GeckoHtmlElement below in child.Descendants())
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// The result is a copy taken at the call, whereas a browser's list by tag name is live and
        /// follows later changes.
        /// </summary>
        internal GeckoElementCollection ElementsByTagName(string tagName)
        {
            return new GeckoElementCollection(Descendants()
                .Where(e => tagName == "*" || string.Equals(e.TagName, tagName, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class GeckoAttribute
    {
        internal GeckoAttribute(string name)
        {
            Name = name;
            Value = "";
        }

        public string Name { get; private set; }

        public string Value { get; set; }
    }

    public class GeckoElement : GeckoNode
    {
        private readonly List<GeckoAttribute> attributes = new List<GeckoAttribute>();

        internal GeckoElement(string tagName)
        {
            TagName = tagName.ToUpperInvariant();
        }

        /// <summary>
        /// The tag name in upper case, as HTML documents report it.
        /// </summary>
        public string TagName { get; private set; }

        public string Id
        {
            get { return GetAttribute("id") ?? ""; }
            set { SetAttribute("id", value); }
        }

        public string ClassName
        {
            get { return GetAttribute("class") ?? ""; }
            set { SetAttribute("class", value); }
        }

        public int ScrollWidth
        {
            get { return 0; }
        }

        public int ScrollHeight
        {
            get { return 0; }
        }

        public int ClientHeight
        {
            get { return 0; }
        }

        /// <summary>
        /// Gives no rectangles at all, where a browser gives one for each box of a rendered
        /// element.
        /// </summary>
        public Rectangle[] ClientRects
        {
            get { return new Rectangle[0]; }
        }

        public Rectangle GetBoundingClientRect()
        {
            return Rectangle.Empty;
        }

        public GeckoAttribute GetAttributeNode(string name)
        {
            string key = name.ToLowerInvariant();
            return attributes.FirstOrDefault(a => a.Name == key);
        }

        public void SetAttributeNode(GeckoAttribute attribute)
        {
            RemoveAttribute(attribute.Name);
            attributes.Add(attribute);
        }

        public string GetAttribute(string name)
        {
            GeckoAttribute attribute = GetAttributeNode(name);
            return attribute == null ? null : attribute.Value;
        }

        public void SetAttribute(string name, string value)
        {
            GeckoAttribute attribute = GetAttributeNode(name);
            if (attribute == null)
            {
                attribute = new GeckoAttribute(name.ToLowerInvariant());
                attributes.Add(attribute);
            }
            attribute.Value = value ?? "";
        }

        public bool HasAttribute(string name)
        {
            return GetAttributeNode(name) != null;
        }

        public void RemoveAttribute(string name)
        {
            attributes.RemoveAll(a => a.Name == name.ToLowerInvariant());
        }

        public GeckoElementCollection GetElementsByTagName(string tagName)
        {
            return ElementsByTagName(tagName);
        }
    }

    public class GeckoHtmlElement : GeckoElement
    {
        internal GeckoHtmlElement(string tagName) : base(tagName)
        {
        }

        public GeckoStyle Style
        {
            get { return new GeckoStyle(this); }
        }

        public GeckoHtmlElement Parent
        {
            get { return ParentElement as GeckoHtmlElement; }
        }

        /// <summary>
        /// With no layout, no element is positioned, so this is the parent.
        /// </summary>
        public GeckoHtmlElement OffsetParent
        {
            get { return Parent; }
        }

        public int OffsetWidth
        {
            get { return 0; }
        }

        public int OffsetHeight
        {
            get { return 0; }
        }

        public int OffsetTop
        {
            get { return 0; }
        }

        /// <summary>
        /// Kept as a plain string: setting it replaces the children and is not parsed.
        /// </summary>
        public string InnerHtml
        {
            set { SetText(value); }
        }

        public nsISupports DOMHtmlElement
        {
            get { return this; }
        }
    }

    /// <summary>
    /// The inline style of an element, read from and written to its style attribute.
    /// </summary>
    public class GeckoStyle
    {
        private readonly GeckoElement element;

        internal GeckoStyle(GeckoElement element)
        {
            this.element = element;
        }

        public string CssText
        {
            get { return element.GetAttribute("style") ?? ""; }
            set { element.SetAttribute("style", value); }
        }

        /// <summary>
        /// The value of the named property in CssText without its "!important", or "" when the
        /// property is not set.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            foreach (string declaration in CssText.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon > 0 && string.Equals(declaration.Substring(0, colon).Trim(), propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    string value = declaration.Substring(colon + 1).Trim();
                    int important = value.IndexOf("!important", StringComparison.OrdinalIgnoreCase);
                    return (important >= 0 ? value.Substring(0, important) : value).Trim();
                }
            }
            return "";
        }
    }

    public class GeckoNodeCollection : IEnumerable<GeckoNode>
    {
        private readonly List<GeckoNode> nodes;

        internal GeckoNodeCollection(IEnumerable<GeckoNode> nodes)
        {
            this.nodes = nodes.ToList();
        }

        public int Length
        {
            get { return nodes.Count; }
        }

        public GeckoNode this[int index]
        {
            get { return nodes[index]; }
        }

        public IEnumerator<GeckoNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GeckoElementCollection : IEnumerable<GeckoHtmlElement>
    {
        private readonly List<GeckoHtmlElement> elements;

        internal GeckoElementCollection(IEnumerable<GeckoHtmlElement> elements)
        {
            this.elements = elements.ToList();
        }

        public int Length
        {
            get { return elements.Count; }
        }

        public GeckoHtmlElement this[int index]
        {
            get { return elements[index]; }
        }

        public IEnumerator<GeckoHtmlElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GeckoDomDocument : GeckoNode
    {
        internal GeckoDomDocument()
        {
        }

        public GeckoElement DocumentElement
        {
            get { return children.OfType<GeckoElement>().FirstOrDefault(); }
        }

        /// <summary>
        /// Nothing has focus without input, so this is the body.
        /// </summary>
        public GeckoHtmlElement ActiveElement
        {
            get { return ElementsByTagName("body").FirstOrDefault(); }
        }

        /// <summary>
        /// Makes the element class the tag calls for ("img" gives a GeckoImageElement).
        /// </summary>
        public GeckoElement CreateElement(string tagName)
        {
            switch (tagName.ToLowerInvariant())
            {
                case "body":
                    return new GeckoBodyElement();
                case "button":
                    return new GeckoButtonElement();
                case "textarea":
                    return new GeckoTextAreaElement();
                case "img":
                    return new GeckoImageElement();
                case "a":
                    return new GeckoAnchorElement();
                case "ul":
                    return new GeckoUListElement();
                default:
                    return new GeckoHtmlElement(tagName);
            }
        }

        public GeckoAttribute CreateAttribute(string name)
        {
            return new GeckoAttribute(name.ToLowerInvariant());
        }

        public GeckoElement GetElementById(string id)
        {
            return Descendants().FirstOrDefault(e => e.GetAttribute("id") == id);
        }

        public GeckoHtmlElement GetHtmlElementById(string id)
        {
            return GetElementById(id) as GeckoHtmlElement;
        }

        public GeckoElementCollection GetElementsByTagName(string tagName)
        {
            return ElementsByTagName(tagName);
        }

        /// <summary>
        /// The elements whose class list holds every one of the space-separated names.
        /// </summary>
        public GeckoNodeCollection GetElementsByClassName(string classNames)
        {
            string[] wanted = (classNames ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (wanted.Length == 0)
            {
                return new GeckoNodeCollection(new GeckoNode[0]);
            }
            // A copy taken at the call, where a browser's list by class name is live.
            return new GeckoNodeCollection(Descendants().Where(e =>
            {
                string[] classes = e.ClassName.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return wanted.All(w => classes.Contains(w));
            }));
        }
    }

    /// <summary>
    /// An html element holding a head and a body. The head and body markup of the loaded html is
    /// kept as their InnerHtml, unparsed.
    /// </summary>
    public class GeckoDocument : GeckoDomDocument
    {
        private readonly GeckoHtmlElement body;

        internal GeckoDocument(string html)
        {
            GeckoHtmlElement root = new GeckoHtmlElement("html");
            GeckoHtmlElement head = new GeckoHtmlElement("head");
            body = new GeckoBodyElement();
            AppendChild(root);
            root.AppendChild(head);
            root.AppendChild(body);
            head.InnerHtml = Inner(html, "head", "");
            // When the markup has no body tag pair, everything inside the html tags, head markup
            // included, becomes the body's text, or the whole string if there is no html pair
            // either; a browser's parser would also keep the attributes written on these tags,
            // which are dropped here.
            body.InnerHtml = Inner(html, "body", Inner(html, "html", html));
        }

        public GeckoHtmlElement Body
        {
            get { return body; }
        }

        /// <summary>
        /// No style engine reads the page's style sheets, so there are none.
        /// </summary>
        public StyleSheetCollection StyleSheets
        {
            get { return new StyleSheetCollection(); }
        }

        /// <summary>
        /// The markup between the first opening tag of this name and its last closing tag, or
        /// fallback when there is no such pair.
        /// </summary>
        private static string Inner(string html, string tag, string fallback)
        {
            int open = html.IndexOf("<" + tag, StringComparison.OrdinalIgnoreCase);
            int close = html.LastIndexOf("</" + tag, StringComparison.OrdinalIgnoreCase);
            int start = open < 0 ? -1 : html.IndexOf('>', open);
            if (start < 0 || close <= start)
            {
                return fallback;
            }
            return html.Substring(start + 1, close - start - 1);
        }

        public class StyleSheetCollection
        {
            internal StyleSheetCollection()
            {
            }

            public int Count
            {
                get { return 0; }
            }

            public GeckoStyleSheet this[int index]
            {
                get { throw new ArgumentOutOfRangeException("index"); }
            }
        }
    }

    public class GeckoStyleSheet
    {
        internal GeckoStyleSheet()
        {
            CssRules = new List<string>();
        }

        public List<string> CssRules { get; private set; }
    }

    public class GeckoRange
    {
        internal GeckoRange()
        {
        }

        public Rectangle BoundingClientRect
        {
            get { return Rectangle.Empty; }
        }

        public Rectangle[] ClientRects
        {
            get { return new Rectangle[0]; }
        }

        public GeckoNode CloneContents()
        {
            // Gives a new empty node, where a browser range returns copies of the nodes it covers.
            return new GeckoNode();
        }
    }

    public class GeckoSelection
    {
        private readonly List<GeckoRange> ranges = new List<GeckoRange>();

        internal GeckoSelection()
        {
        }

        public int RangeCount
        {
            get { return ranges.Count; }
        }

        public GeckoRange GetRangeAt(int index)
        {
            return ranges[index];
        }

        public void AddRange(GeckoRange range)
        {
            ranges.Add(range);
        }

        public void RemoveAllRanges()
        {
            ranges.Clear();
        }

        /// <summary>
        /// Ranges here hold no nodes, so no node is ever in the selection.
        /// </summary>
        public bool ContainsNode(GeckoNode node, bool partlyContained)
        {
            return false;
        }
    }
}
