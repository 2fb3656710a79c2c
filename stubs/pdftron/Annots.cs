// Stand-in for PDFTron: pdftron.PDF.Annots, the annotation kinds the program names (Link, Markup).
// A Link is a view over the same data as the Annot it is made from; Markup is only named as a type.
namespace pdftron.PDF.Annots
{
    public class Link : Annot
    {
        public Link(Annot annot) : base(annot.GetSDFObj())
        {
        }

        /// <summary>The link's action; invalid, as no link target is read from a document.</summary>
        public Action GetAction()
        {
            return new Action();
        }
    }

    public class Markup
    {
    }
}
