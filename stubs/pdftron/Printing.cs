// Stand-in for PDFTron: the printing types (PDFDraw, PDFRasterizer, PrinterMode, OCG.Context).
// PDFDraw rasterises nothing, so it keeps none of its settings: a page is drawn as a blank area.
using System;
using System.Drawing;

namespace pdftron.PDF
{
    public class PDFRasterizer
    {
        public enum Type
        {
            e_BuiltIn
        }
    }

    /// <summary>Print options handed along with a document to print; it carries none of its own.</summary>
    public class PrinterMode
    {
    }

    public class PDFDraw : IDisposable
    {
        public void SetPrintMode(bool printMode)
        {
        }

        public void SetRasterizerType(PDFRasterizer.Type type)
        {
        }

        public void SetRotate(Page.Rotate angle)
        {
        }

        public void SetDPI(double dpi)
        {
        }

        /// <summary>Draws page into rect of graphics; the stand-in has no renderer, so nothing is drawn.</summary>
        public void DrawInRect(Page page, Graphics graphics, Rect rect)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace pdftron.PDF.OCG
{
    /// <summary>Which optional content (layers) is shown; the stand-in has no layers.</summary>
    public class Context
    {
    }
}
