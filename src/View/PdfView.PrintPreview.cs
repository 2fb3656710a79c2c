/*
 * Handles the print-preview step of the PDF reader and builds the insight record for the open
 * book. printValidation reads the pages already printed for the current user and book from
 * application settings. It then works out how many pages the user may still print under a
 * percentage or page-count allowance and shows the totals. printpreView_Click puts the chosen
 * range in order, drops pages already printed, and checks the rest against that allowance before
 * passing the PDF control and path to PrintPageSettingCommand. The two methods share state only
 * through the PrintModel.Instance singleton, so the click relies on printValidation having already
 * filled the printed-page list and the printable count for this book. CCRInsightCall gathers book,
 * shelf, account and session values into a ScholarInsightModel and passes it to
 * ScholarInsightCommand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    public partial class PdfView : UserControl
    {
        #region -VARIABLE DECLARATION
        /// <summary>
        /// Bubbling routed event registered under the name "Fullscreen", so handlers on ancestor
        /// elements of a PdfView can receive it.
        /// </summary>
        public static readonly RoutedEvent FullScreenEvent =
EventManager.RegisterRoutedEvent(
"Fullscreen", RoutingStrategy.Bubble,
typeof(RoutedEventHandler), typeof(PdfView));

        /// <summary>
        /// Static field, so Instance() runs once, when PdfView's static members are initialized,
        /// and not once per view.
        /// </summary>
        private static pdftron.PDFNetLoader pdfNetLoader = pdftron.PDFNetLoader.Instance();

        #endregion

        #region -EVENTS

        private void printpreView_Click(object sender, RoutedEventArgs e)
        {
            // A reversed range is swapped, so entering 9 to 4 is treated as 4 to 9.
            if (PrintModel.Instance.startPage > PrintModel.Instance.endPage)
            {
                int _tempVariable = PrintModel.Instance.startPage;
                PrintModel.Instance.startPage = PrintModel.Instance.endPage;
                PrintModel.Instance.endPage = _tempVariable;
            }
            // Counts the pages in the range, both ends included: pages 3 to 7 give 7 - (3 - 1) =
            // 5.
            int currentPrint = PrintModel.Instance.endPage - (PrintModel.Instance.startPage - 1);

            // Rebuilt on each click, so it holds only the pages in the current range that have not
            // been printed before.
            PrintModel.Instance.userUpdatedPageArray = new List<int>();
            if (PrintModel.Instance.userPrintedPageArray != null && PrintModel.Instance.userPrintedPageArray.Count() > 0)
            {
                // With pages 2 and 4 already printed, a range of 1 to 5 leaves 1, 3 and 5 in
                // userUpdatedPageArray.
                for (int pageNo = PrintModel.Instance.startPage; pageNo <= PrintModel.Instance.endPage; pageNo++)
                {
                    int printedIndex = PrintModel.Instance.userPrintedPageArray.FindIndex(x => x == pageNo);
                    Console.WriteLine(printedIndex.ToString() + "--- " + pageNo.ToString());
                    if (printedIndex == -1)
                    {
                        PrintModel.Instance.userUpdatedPageArray.Add(pageNo);
                    }
                }
                Console.WriteLine(PrintModel.Instance.userPrintablePages.ToString() + " // " + PrintModel.Instance.userPrintedPageArray.Count.ToString() + " // " + PrintModel.Instance.userUpdatedPageArray.Count().ToString());
            }
            else
            {
                for (int pageNo = PrintModel.Instance.startPage; pageNo <= PrintModel.Instance.endPage; pageNo++)
                {
                    PrintModel.Instance.userUpdatedPageArray.Add(pageNo);
                }
            }
            Console.WriteLine(PrintModel.Instance.userPrintablePages.ToString() + " // " + PrintModel.Instance.userPrintedPageArray.Count.ToString() + " // " + PrintModel.Instance.userUpdatedPageArray.Count().ToString());
            Console.WriteLine("--------------------------------------------------------");
            Console.WriteLine((PrintModel.Instance.userPrintablePages < PrintModel.Instance.userUpdatedPageArray.Count()).ToString());

            // The checks run in order and the first match sets the message. They are: an empty
            // start box, no allowance left, more new pages than the allowance, and a range whose
            // full length is over the allowance. The last check counts pages that were already
            // printed, while the third does not.
            if (string.IsNullOrWhiteSpace(startRange.Text))
            {
                printViewError.Content = WinOfflineReader.Properties.Resources.Invalid_page_range;
            }
            else if (PrintModel.Instance.userPrintablePages == 0)
            {
                printViewError.Content = WinOfflineReader.Properties.Resources.Print_Error;
            }
            else if (PrintModel.Instance.userPrintablePages < PrintModel.Instance.userUpdatedPageArray.Count())
            {
                printViewError.Content = WinOfflineReader.Properties.Resources.Print_Error;
            }
            else if (currentPrint > PrintModel.Instance.userPrintablePages)
            {
                printViewError.Content = WinOfflineReader.Properties.Resources.Print_Error;
            }
            else
            {
                hideScreeens();
                // The cast needs PDFGrid's first child to be a PDFViewControl; any other element
                // there throws InvalidCastException.
                PDFViewControl pdfControl = (PDFViewControl)PDFGrid.Children[0];
                      
                PrintPageSettingCommand _cmd = new PrintPageSettingCommand();
                _cmd.execute(pdfControl, cpPdfPath);
            }
        }
        private void printValidation()
        {
            // Clears both range boxes so each validation starts with no range entered.
            if (endRange != null)
                endRange.Text = null;
            if (startRange != null)
                startRange.Text = null;
            PDFViewControl pdfControl = (PDFViewControl)PDFGrid.Children[0];
            PrintModel.Instance.totalBookPages = pdfControl.GetPageCount();
            string printUserInfo = WinOfflineReader.Properties.Settings.Default["printUserInfo"].ToString();
            // The setting holds a JSON object that maps a user-and-book key to a comma-separated
            // list of printed page numbers.
            Dictionary<string, string> jsonResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(printUserInfo);
            // The key is the user id and the book id joined by " $ ", and it must match how the
            // stored entries were written.
            string userBookString = PrintModel.Instance.userId + " $ " + PrintModel.Instance.bookid;
            PrintModel.Instance.userPrintedPageArray = new List<int>();
            // Any exception in this block is swallowed, for example a null or empty JSON result or
            // a page number that fails to parse. userPrintedPageArray then stays the empty list
            // created above.
            try
            {
                if (jsonResponse.Count > 0)
                {

                    if (jsonResponse.ContainsKey(userBookString))
                    {
                        string userPrintedPage = jsonResponse[userBookString];
                        // This is the raw count, duplicates included, while the array below is
                        // distinct. A stored value of "3,5,5" gives userPrintedPage 3 but an array
                        // of [3, 5].
                        PrintModel.Instance.userPrintedPage = userPrintedPage.Split(',').Length;
                        PrintModel.Instance.userPrintedPageArray = Array.ConvertAll(userPrintedPage.Split(','), int.Parse).Distinct().ToList();
                    }
                    else
                    {
                        PrintModel.Instance.userPrintedPage = 0;
                    }
                }
            }catch(Exception)
            {

            }

            // The allowance is either a percentage of the book's total pages or a fixed number of
            // pages. percentageToPages holds the allowance as a page count in both cases, and the
            // label below shows it.
            if (PrintModel.Instance.pageRangeType == "PERCENTAGE")
            {
                percentageToPages = PrintPagesUtils.getPercentageToPages(PrintModel.Instance.totalBookPages, PrintModel.Instance.pageRange);
                // In this branch the result is not clamped, so it can go below zero when more
                // pages were printed than the percentage allows.
                PrintModel.Instance.userPrintablePages = percentageToPages - Convert.ToInt32(PrintModel.Instance.userPrintedPage);
                remainPercentage = PrintPagesUtils.getPagesToPercentage(PrintModel.Instance.totalBookPages, PrintModel.Instance.userPrintablePages);

            }
            else if (PrintModel.Instance.pageRangeType == "PAGES")
            {
                percentageToPages = Convert.ToInt32(PrintModel.Instance.pageRange);
                // With an allowance of 10 pages and 4 printed, this gives 6. With 12 printed it
                // gives -2, which the check below clamps to 0.
                PrintModel.Instance.userPrintablePages = Convert.ToInt32(PrintModel.Instance.pageRange) - Convert.ToInt32(PrintModel.Instance.userPrintedPage);
                if (!(PrintModel.Instance.userPrintablePages > 0))
                {
                    PrintModel.Instance.userPrintablePages = 0;
                }
            }
            else
            {
                // For any other range type, a visible error is cleared and the preview button is
                // enabled again.
                if (printViewError.Content != null)
                {
                    printpreView.IsEnabled = true;
                    printViewError.Content = null;
                }

            }
            // Shows the total allowance from percentageToPages, not the pages still remaining.
            remainPages.Content = WinOfflineReader.Properties.Resources.Print_You_can + percentageToPages.ToString() + WinOfflineReader.Properties.Resources.Print_X_Distinct;
            printedPages.Content = PrintModel.Instance.userPrintedPage.ToString() + WinOfflineReader.Properties.Resources.Print_Y_Distance;


        }

        private void onPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Space as handled stops it from reaching later handlers and the control's
            // default key handling.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
      
        #endregion

        #region ScholarHelper

        private void zallenorInsightCmd_ErrorEvent(string msg)
        {

        }

        private void zallenorInsightCmd_CompleteEvent(object sender, EventArgs e)
        {

        }

        private void CCRInsightCall(ScholarInsightType scholarInsightType)
        {
            Console.WriteLine("::::Ixbetor CCRInsight Call ::" + scholarInsightType.Value.ToString());

            ScholarInsightModel _objInsight = new ScholarInsightModel();
            _objInsight.DamsId = ReaderViewModel.Instance.Book.dams_id;
            _objInsight.UserId = ReaderViewModel.Instance.Book.user_id;
            _objInsight.SiteId = ReaderViewModel.Instance.Book.site_id;
            _objInsight.FileFormat = ReaderViewModel.Instance.Book.fileformat;

            _objInsight.Event_type = scholarInsightType.Value;
            _objInsight.EventTime = DateConversion.Instance.Millis;


            // Finds the shelf entry with the same dams_id and site_id as the open book, for the
            // ISBN, publish date and institution values below.
            BSBookModel bookmodel1 = Enumerable.FirstOrDefault(BooksViewModel.Instance.BookArrColl, x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
            string ISBN12 = "";

            // ISBN12 is always empty at this point, so the ISBN sent is always the shelf entry's
            // ISBN13.
            if (ISBN12 == "0" || string.IsNullOrEmpty(ISBN12))
                ISBN12 = bookmodel1.ISBN13.ToString();//0 will not be sending 


            _objInsight.Isbn = ISBN12;
            _objInsight.TenantId = OfflineModel.Instance.TenantId;
            _objInsight.Insight_SiteId = OfflineModel.Instance.pub_SiteId;

            _objInsight.PublishDate = bookmodel1.published_date_str;
            _objInsight.InstitutionId = bookmodel1.institution_id;

            // The user type always comes from the first account in the list.
            _objInsight.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;

            _objInsight.ChapterTitle = ReaderViewModel.Instance.Book.title;
            _objInsight.SectitonTitle = ReaderViewModel.Instance.Book.title;
            _objInsight.PageNumber = txtbox_pagenum.Text.ToString();
            // Event_type takes the value passed in, while MetricType is always ITEMREQUEST.
            _objInsight.MetricType = ScholarInsightType.ITEMREQUEST.Value;
            _objInsight.SearchKeyword = "";
            _objInsight.AppUUID = ReaderViewModel.Instance.encryptKey;
            _objInsight.SessionID = OfflineModel.Instance.SessionId;
            _objInsight.ChapterCount = "0";

            ScholarInsightCommand _objXmlCooperation = new ScholarInsightCommand();
            // The model is set as DataModel and is also passed to SetOfflineInsight.
            _objXmlCooperation.DataModel = _objInsight;
            _objXmlCooperation.SetOfflineInsight(_objInsight);

        }
        #endregion  --->ScholarHelper
    }
}
