// Stand-in for PDFTron: annotations, actions and the outline (Annot, Action, Destination,
// Bookmark). An Annot is a plain data holder seen through its SDF object, so every Annot made from
// the same Obj shares the same data. Actions and outline entries come only from document content,
// which the stand-in does not read, so those it hands out are invalid.
using pdftron.SDF;

namespace pdftron.PDF
{
    public class Annot
    {
        public enum Type
        {
            e_Link,
            e_Highlight,
            e_Underline,
            e_Popup,
            e_Widget,
            e_3D,
            e_Unknown
        }

        public enum Flag
        {
            e_hidden
        }

        internal class Data
        {
            public Type Kind = Type.e_Unknown;
            public bool[] Flags = new bool[3];
            public string Contents = "";
            public Rect Rect = new Rect(0, 0, 0, 0);
        }

        private readonly Obj sdf;
        private readonly Data data;

        public Annot(Obj d)
        {
            sdf = d;
            data = d.Owner as Data;
            if (data == null)
            {
                data = new Data();
                d.Owner = data;
            }
        }

        /// <summary>Makes a new annotation of the given type; it is on no page until pushed.</summary>
        public static Annot Create(PDFDoc doc, Type type, Rect pos)
        {
            Annot annot = new Annot(new Obj());
            annot.data.Kind = type;
            annot.data.Rect = pos;
            return annot;
        }

        public bool IsValid()
        {
            return sdf != null;
        }

        internal Obj GetSDFObj()
        {
            return sdf;
        }

        public new Type GetType()
        {
            return data.Kind;
        }

        public bool GetFlag(Flag flag)
        {
            return data.Flags[(int)flag];
        }

        public string GetContents()
        {
            return data.Contents;
        }

        public void SetContents(string contents)
        {
            data.Contents = contents;
        }

        internal Rect GetRect()
        {
            return data.Rect;
        }

        /// <summary>The stand-in draws no annotation, so it keeps no colour.</summary>
        public void SetColor(ColorPt color)
        {
        }
    }

    /// <summary>
    /// What a link or outline entry does. The stand-in reads no document content, so every action
    /// it hands out is invalid: of unknown type, with an empty dictionary and no destination page.
    /// </summary>
    public class Action
    {
        public enum Type
        {
            e_GoTo,
            e_URI,
            e_Unknown
        }

        private readonly Obj sdf = new Obj();

        internal Action()
        {
        }

        public bool IsValid()
        {
            return false;
        }

        public new Type GetType()
        {
            return Type.e_Unknown;
        }

        /// <summary>The action dictionary (a URI action would hold its address under "URI").</summary>
        public Obj GetSDFObj()
        {
            return sdf;
        }

        public Destination GetDest()
        {
            return new Destination();
        }
    }

    public class Destination
    {
        internal Destination()
        {
        }

        /// <summary>The target page; invalid, as no destination is read.</summary>
        public Page GetPage()
        {
            return new Page();
        }
    }

    /// <summary>
    /// An outline entry. The stand-in reads no outline, so every entry is invalid: untitled, with
    /// no parent, sibling or child, and an invalid action.
    /// </summary>
    public class Bookmark
    {
        internal Bookmark()
        {
        }

        public bool IsValid()
        {
            return false;
        }

        public string GetTitle()
        {
            return "";
        }

        public Bookmark GetParent()
        {
            return new Bookmark();
        }

        public Bookmark GetNext()
        {
            return new Bookmark();
        }

        public bool HasChildren()
        {
            return false;
        }

        public Bookmark GetFirstChild()
        {
            return new Bookmark();
        }

        /// <summary>Depth in the outline (1 for a top-level entry); 0 here.</summary>
        public int GetIndent()
        {
            return 0;
        }

        public bool IsOpen()
        {
            return false;
        }

        public Action GetAction()
        {
            return new Action();
        }
    }
}
