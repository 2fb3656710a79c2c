// Stand-in for GeckoFx: the html element classes the program casts to, made by
// GeckoDomDocument.CreateElement from the tag name.
namespace Gecko.DOM
{
    public class GeckoBodyElement : GeckoHtmlElement
    {
        internal GeckoBodyElement() : base("body")
        {
        }
    }

    public class GeckoButtonElement : GeckoHtmlElement
    {
        internal GeckoButtonElement() : base("button")
        {
        }

        public bool Disabled
        {
            get { return HasAttribute("disabled"); }
            set
            {
                if (value)
                {
                    SetAttribute("disabled", "");
                }
                else
                {
                    RemoveAttribute("disabled");
                }
            }
        }
    }

    public class GeckoTextAreaElement : GeckoHtmlElement
    {
        private string value;

        internal GeckoTextAreaElement() : base("textarea")
        {
        }

        /// <summary>
        /// The text typed in; until set, the element's text content.
        /// </summary>
        public string Value
        {
            get { return value ?? TextContent; }
            set { this.value = value; }
        }
    }

    public class GeckoImageElement : GeckoHtmlElement
    {
        internal GeckoImageElement() : base("img")
        {
        }

        public string Src
        {
            get { return GetAttribute("src") ?? ""; }
            set { SetAttribute("src", value); }
        }
    }

    public class GeckoAnchorElement : GeckoHtmlElement
    {
        internal GeckoAnchorElement() : base("a")
        {
        }
    }

    public class GeckoUListElement : GeckoHtmlElement
    {
        internal GeckoUListElement() : base("ul")
        {
        }
    }
}
