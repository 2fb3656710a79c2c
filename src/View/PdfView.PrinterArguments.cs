/*
 * Holds what a print request needs and passes it as one value: the document, printer name, file
 * name, page settings, printer mode and optional-content context, all set by a single constructor
 * call.
 */
using pdftron.PDF;
using pdftron.PDF.OCG;
using System;
using System.Drawing.Printing;
using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {
    /// <summary>
    /// Being a struct, copies share the PageSettings object, since that is a class.
    /// </summary>
    public struct PrinterArguments
    {
        public pdftron.PDF.PDFDoc DocToPrint;
        public string PrinterName;
        public string FileName;
        public PageSettings PageSet;
        public PrinterMode PrinterMode;
        public pdftron.PDF.OCG.Context OCG;

        public PrinterArguments(PDFDoc docToPrint, string printerName, string fileName, PageSettings pageSet, PrinterMode printerMode, Context ocg)
        {
            DocToPrint = docToPrint;
            PrinterName = printerName;
            FileName = fileName;
            PageSet = pageSet;
            PrinterMode = printerMode;
            OCG = ocg;
        }
    }

    /// <summary>
    /// Same signature as EventHandler.
    /// </summary>
    public delegate void ReaderEventHandler(object sender, EventArgs e);
    }
}
