using pdftron.PDF;
using System;
using System.Drawing.Printing;
using System.Drawing;
using static WinOfflineReader.View.PdfView;

namespace PDFPrintClass
{
    /**
    * Prints the pages of a PDF document by rasterizing each page
    * with the PDFDraw class and sending it to the selected printer.
    */
    public class PDFPrint
    {
        private static pdftron.PDFNetLoader pdfNetLoader = pdftron.PDFNetLoader.Instance();

        PDFDoc pdfdoc = null;
        PDFDraw pdfdraw = null;
        PageIterator pageitr = null;
        PrinterArguments printSett;

        public void Execute(PrinterArguments arg)
        {

            String fileName = arg.FileName;

             // Initialize PDFNet
            pdftron.PDFNet.Initialize("YOUR_PDFNET_LICENSE_KEY");

            printSett = arg;
            // Convert & Print the whole PDF document.
            try
            {
                pdfdoc = arg.DocToPrint;
                int pageCount = pdfdoc.GetPageCount();
                PrinterMode prMode = new PrinterMode();

                pageitr = pdfdoc.GetPageIterator();
                pdfdraw = new PDFDraw();

                // Set some global settings for the PDFDraw.
                pdfdraw.SetPrintMode(true);
                pdfdraw.SetRasterizerType(PDFRasterizer.Type.e_BuiltIn);

                // Printing in landscape mode

                if (!arg.PageSet.Landscape)
                {
                    pdfdraw.SetRotate(Page.Rotate.e_Rotate0);
                }
                else
                {
                    pdfdraw.SetRotate(Page.Rotate.e_Rotate270);
                }

                // Create a .NET print document object and give it a PDFDraw print page handler.
                PrintDocument doc = new PrintDocument();
                doc.DocumentName = pdfdoc.GetFileName();
                doc.PrinterSettings = printSett.PageSet.PrinterSettings;
                PrintController printController = new StandardPrintController();
                doc.PrintController = printController;

                doc.PrintPage += new PrintPageEventHandler(this.PrintPage);

                // fire off the print request
                doc.Print();

                // dispose of our renderer once printing has finished
                pdfdraw.Dispose();
            }
            catch (pdftron.Common.PDFNetException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void PrintPage(Object sender, PrintPageEventArgs ev)
        {
            // Graphics contains the Windows GDI object to render to.
            Graphics graphics = ev.Graphics;

            // We'll display the PDF in inch units.
            graphics.PageUnit = GraphicsUnit.Inch;

            // Limit the rendering resolution to 300 DPI so the generated printer
            // data does not overflow the printer buffer.

            float dpi = graphics.DpiX;
            if (dpi > 300)
            {
                dpi = 300;
            }

            bool useHardMargins = false;

            // Get the bounds of the page into a handier format (in hundredths of an inch).
            Rectangle pageBounds = ev.PageBounds;
            double screenTop;
            double screenBottom;
            double screenLeft;
            double screenRight;

            if (useHardMargins)
            {
                double hardMarginX = ev.PageSettings.HardMarginX;
                double hardMarginY = ev.PageSettings.HardMarginY;

                screenLeft = (pageBounds.Left - hardMarginX) / 100.0;
                screenRight = (pageBounds.Right - hardMarginX) / 100.0;
                screenTop = ((pageBounds.Top - hardMarginY) / 100.0);
                screenBottom = ((pageBounds.Bottom - hardMarginY) / 100.0);
            }
            else
            {
                screenLeft = pageBounds.Left / 100.0;
                screenRight = pageBounds.Right / 100.0;
                screenTop = (pageBounds.Top / 100.0);
                screenBottom = (pageBounds.Bottom / 100.0);
            }

            // Convert the client area rectangle into page units but leave it with y increasing upwards:
            Rect clientArea = new Rect(screenLeft * 72.0, screenBottom * 72.0, screenRight * 72.0, screenTop * 72.0);

            try
            {
                pdfdraw.SetDPI(dpi);
                // Ask the renderer to convert the next page for us.
                pdfdraw.DrawInRect(pageitr.Current(), graphics, clientArea);
            }
            catch (Exception e)
            {
                Console.WriteLine("Printing Error: " + e.ToString());
            }

            pageitr.Next();

            ev.HasMorePages = pageitr.HasNext();
        }
    }
}
