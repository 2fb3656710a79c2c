using System;
using System.Globalization;
using System.Linq;
using pdftron.PDF;
using WinOfflineReader.Enum;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Pdf
{
    /// <summary>
    /// Makes the page annotations that show highlights, notes and search hits. An annotation is
    /// found again by its contents: "highlight#id", "note#id" or "search".
    /// </summary>
    public class PdfHighlight
    {
        /// <summary>
        /// The stored colour of a palette code: 1 purple, 2 light blue, 3 light green, 4 yellow,
        /// 5 red, 6 underline, 7 white; any other code is yellow, as in the note palette.
        /// </summary>
        public static string ColorFromCode(int code)
        {
            switch (code)
            {
                case 1:
                    return ColorCode.purple.Value;
                case 2:
                    return ColorCode.lightBlue.Value;
                case 3:
                    return ColorCode.lightGreen.Value;
                case 5:
                    return ColorCode.red.Value;
                case 6:
                    return ColorCode.underline.Value;
                case 7:
                    return ColorCode.white.Value;
                default:
                    return ColorCode.yellow.Value;
            }
        }

        /// <summary>
        /// The palette code of a stored colour, 0 for one that is not in the palette.
        /// </summary>
        public static int CodeFromColor(string color)
        {
            for (int code = 1; code <= 7; code++)
            {
                if (ColorFromCode(code) == color)
                {
                    return code;
                }
            }
            return 0;
        }

        /// <summary>
        /// A highlight annotation over rect in the given colour, not yet on a page.
        /// </summary>
        public Annot CreateHighlightAnnot(PDFDoc doc, Rect rect, ColorPt color, string contents)
        {
            Annot annot = Annot.Create(doc, Annot.Type.e_Highlight, rect);
            annot.SetColor(color);
            annot.SetContents(contents);
            return annot;
        }

        /// <summary>
        /// An underline annotation below the text of rect, drawn in black.
        /// </summary>
        public Annot CreateUnderlineAnnot(PDFDoc doc, Rect rect, string contents)
        {
            Annot annot = Annot.Create(doc, Annot.Type.e_Underline, rect);
            annot.SetColor(new ColorPt(0, 0, 0));
            annot.SetContents(contents);
            return annot;
        }

        /// <summary>
        /// Puts the annotations of a stored highlight or note on its page: one per quad of the
        /// comma-separated quads (eight numbers, four x,y corners, per quad), made from corner 1
        /// and the far corner as the search hits are.
        /// </summary>
        public void AddAnnotations(PDFDoc doc, int pageNumber, string quads, string color, string contents)
        {
            Page page = doc.GetPage(pageNumber);
            if (!page.IsValid() || string.IsNullOrEmpty(quads))
            {
                return;
            }
            double[] values = quads.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            for (int j = 0; j + 7 < values.Length; j += 8)
            {
                Rect rect = new Rect(values[j], values[j + 1], values[j + 2], values[j + 5]);
                if (color == ColorCode.underline.Value)
                {
                    page.AnnotPushBack(CreateUnderlineAnnot(doc, rect, contents));
                }
                else
                {
                    int[] rgb = new XfdfParser().HexToColor(color);
                    page.AnnotPushBack(CreateHighlightAnnot(doc, rect, new ColorPt(rgb[0] / 255.0, rgb[1] / 255.0, rgb[2] / 255.0), contents));
                }
            }
        }

        /// <summary>
        /// Takes every annotation with these contents off the page.
        /// </summary>
        public void RemoveAnnotations(PDFDoc doc, int pageNumber, string contents)
        {
            Page page = doc.GetPage(pageNumber);
            if (!page.IsValid())
            {
                return;
            }
            for (int j = page.GetNumAnnots() - 1; j >= 0; j--)
            {
                if (page.GetAnnot(j).GetContents() == contents)
                {
                    page.AnnotRemove(j);
                }
            }
        }

        /// <summary>
        /// Quads as the comma-separated text they are stored as.
        /// </summary>
        public static string FormatQuads(double[] quads)
        {
            return string.Join(",", quads.Select(q => q.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
