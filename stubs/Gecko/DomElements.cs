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
        internal GeckoTextAreaElement() : base("textarea")
        {
        }

        /// <summary>
        /// The text typed in: nothing is typed into the stand-in, so the element's text content.
        /// </summary>
        public string Value
        {
            get { return TextContent; }
        }
    }

    public class GeckoImageElement : GeckoHtmlElement
    {
        internal GeckoImageElement() : base("img")
        {
        }

        public string Src
        {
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
