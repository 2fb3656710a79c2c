/*
 * Shows a citation for the book open in ReaderViewModel in one of three styles, MLA, APA or
 * Chicago, which is held in the citation field. Clicking a style label stores its name, rebuilds
 * the text with loadCitation and recolours the three labels. The chosen label turns blue, and the
 * other two follow the ePub reading mode. The copy button can put the text on the clipboard, and
 * in Scholar mode it records an insight event naming the style through ScholarInsightCommand.
 */
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;
using WinOfflineReader.View;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for citationView.xaml
    /// </summary>
    public partial class citationView : UserControl
    {
        /// <summary>
        /// Holds the selected style. loadCitation matches it exactly against "APA", "MLA" and
        /// "Chicago", and any other value leaves txtContent unchanged.
        /// </summary>
        private string citation = "MLA";
        public citationView()
        {
            InitializeComponent();
            // In the designer the singletons are not touched and no citation is built.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // MLA starts highlighted to match the field's default value.
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                if (ReaderViewModel.Instance.Book.fileformat == BookType.EPUB.Value)
                {
                    // For EPUB books the control's merged dictionaries are cleared and replaced by
                    // the ePub resource set, so any dictionaries merged earlier are dropped.
                    ResourceDictionary dictionary = ePubResourceChecking.Instance.getResource();
                    this.Resources.MergedDictionaries.Clear();
                    this.Resources.MergedDictionaries.Add(dictionary);

                }

                loadCitation();
            }
        }

        public void loadCitation()
        {
            // A null book leaves txtContent as it was.
            WinOfflineReader.Model.BSBookModel BK = ReaderViewModel.Instance.Book;
            if (BK != null)
            {
                // published_date is read as seconds after midnight on 1 Jan 1970 local time, so
                // 86400 gives 2 Jan 1970. It is computed for every style, though APA uses
                // published_date_str instead.
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local).AddSeconds(Convert.ToDouble(BK.published_date));

                switch (citation)
                {
                    case "APA":
                        {
                            // APA joins only the non-empty parts, separated by a period with no
                            // space. Author "Ann", date "2020", title "Book" and publisher "Pub"
                            // give "Ann.(2020).Book.Pub".
                            List<string> a = new List<string>();
                            if (!string.IsNullOrEmpty(BK.author_name))
                            {
                                a.Add(BK.author_name);
                            }
                            if (!string.IsNullOrEmpty(BK.published_date_str))
                            {
                                a.Add("(" + BK.published_date_str + ")");
                            }
                            if (!string.IsNullOrEmpty(BK.title))
                            {
                                a.Add(BK.title);
                            }
                            // The publisher comes from the first account on the book's site. If
                            // none matches, null is added and StringBuilder appends nothing for
                            // it, so the text ends in a period. The log line below looks in
                            // AccountsNor instead.
                            a.Add(BookShelfViewModel.Instance.Accounts.Where(X => X.site_id == BK.site_id).Select(X => X.publishername).FirstOrDefault());
                            Console.WriteLine("Publisher name ::" + BookShelfViewModel.Instance.AccountsNor.Where(X => X.site_id == BK.site_id).Select(X => X.publishername).FirstOrDefault());

                            StringBuilder s = new StringBuilder();
                            for (int i = 0; i < a.Count; i++)
                            {
                                s.Append(a[i]);
                                if (i != a.Count - 1) { s.Append("."); }
                            }

                            txtContent.Text = s.ToString();
                        }
                        break;
                    case "MLA":

                        // A zero published_date drops the date segment. Author "Ann", title
                        // "Book", publisher "Pub", fileformat "F" and a date of 2 Jan 1970 give
                        // "Ann. Book. Pub. 1. F. 02-01-1970.", and null fields concatenate as
                        // empty text.
                        if (BK.published_date != 0)
                        {
                            txtContent.Text = BK.author_name + ". " + BK.title + ". " + BK.publishername + ". 1. " + BK.fileformat + ". " + time.ToString("dd-MM-yyyy") + ".";

                        }
                        else
                        {
                            txtContent.Text = BK.author_name + ". " + BK.title + ". " + BK.publishername + ". 1. " + BK.fileformat + ".";

                        }
                        break;
                    case "Chicago":
                        // Chicago uses only the year. The same book gives "Ann, Book.
                        // (Pub,1970).1.", or "Ann, Book. (Pub,).1." when there is no date.
                        if (BK.published_date != 0)
                        {
                            txtContent.Text = BK.author_name + ", " + BK.title + ". (" + BK.publishername + "," + time.Year.ToString() + ").1.";

                        }
                        else
                        {
                            txtContent.Text = BK.author_name + ", " + BK.title + ". (" + BK.publishername + ",).1.";

                        }
                        break;
                }
            }
        }

        private void MLA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            citation = "MLA";
            // The text is rebuilt before recolouring. If ePubMode matches none of the three modes,
            // the label colours stay as they were.
            loadCitation();
            // All three modes give the selected label #0F5DD5. The other two get #808080 in
            // Normal, #cc5b23 in Sepia and #FFFFFF in Night.
            if (OfflineModel.Instance.ePubMode == ePubModes.Normal.Value)
            {
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Sepia.Value)
            {
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Night.Value)
            {
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            }
        }

        private void APA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Follows the same pattern as the MLA handler, with APA as the highlighted label.
            citation = "APA";
            loadCitation();
            if (OfflineModel.Instance.ePubMode == ePubModes.Normal.Value)
            {
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Sepia.Value)
            {
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Night.Value)
            {
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            }
        }

        private void Chicago_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Follows the same pattern, with Chicago as the highlighted label.
            citation = "Chicago";
            loadCitation();
            if (OfflineModel.Instance.ePubMode == ePubModes.Normal.Value)
            {
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#808080");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Sepia.Value)
            {
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#cc5b23");
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Night.Value)
            {
                Chicago.Foreground = (Brush)new BrushConverter().ConvertFromString("#0F5DD5");
                MLA.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                APA.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Button copyButton = sender as Button;
            // Only a button tagged "1" copies to the clipboard. Any other tag skips the copy but
            // still records the insight below.
            if (copyButton.Tag.ToString() == "1") Clipboard.SetText(txtContent.Text);

            // Each style maps to its own insight type, and nothing is recorded unless Scholar is
            // on.
            if (citation == "APA")
            {
                if (OfflineModel.Instance.Scholar)
                {
                    CitiationCopiedInsight(ScholarInsightType.APACITATION);
                }
            }
            else if (citation == "MLA")
            {
                if (OfflineModel.Instance.Scholar)
                {
                    CitiationCopiedInsight(ScholarInsightType.MLACITATION);
                }
            }
            else if (citation == "Chicago")
            {
                if (OfflineModel.Instance.Scholar)
                {
                    CitiationCopiedInsight(ScholarInsightType.CHICAGOCITATION);
                }
            }
           
        }
        /// <summary>
        /// Builds an insight record from the open book and session state and hands it to
        /// ScholarInsightCommand. Event_type carries the citation style, while MetricType is set to
        /// ITEMREQUEST.
        /// </summary>
        private void CitiationCopiedInsight(ScholarInsightType scholarInsightType)
        {
            Console.WriteLine("Ixbetor CCR5 Events :::" + scholarInsightType.Value.ToString());
            ScholarInsightModel model = new ScholarInsightModel();
            model.DamsId = ReaderViewModel.Instance.Book.dams_id;
            model.UserId = ReaderViewModel.Instance.Book.user_id;
            model.SiteId = ReaderViewModel.Instance.Book.site_id;
            model.FileFormat = ReaderViewModel.Instance.Book.fileformat;
            model.Event_type = scholarInsightType.Value;
            model.EventTime = DateConversion.Instance.Millis;
            // The shelf copy of the book is matched by dams_id, compared as a string, and by
            // site_id. It supplies the ISBN and the published date string.
            BSBookModel BK = BooksViewModel.Instance.BookArrColl.Where(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id).FirstOrDefault();
            string isbn = "";
            // Added for checking bind API item if it returns empty string it will override by BK's ISBN
            if (isbn == "0" || string.IsNullOrEmpty(isbn)) isbn = BK.ISBN13.ToString();
            // isbn starts empty, so the check above passes on every call and the value is
            // BK.ISBN13 as text.
            model.Isbn = isbn;
            model.TenantId = OfflineModel.Instance.TenantId;
            model.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
            model.PublishDate = BK.published_date_str;
            model.InstitutionId = OfflineModel.Instance.currentInstitutionId;
            // UserType is taken from the first entry in Accounts, not from the account on the
            // book's site.
            model.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
            // Chapter and section titles both get the book title, and page number and chapter
            // count are fixed at "0".
            model.ChapterTitle = ReaderViewModel.Instance.Book.title;
            model.SectitonTitle = ReaderViewModel.Instance.Book.title;
            model.PageNumber = "0";
            model.MetricType = ScholarInsightType.ITEMREQUEST.Value;
            model.SearchKeyword = "";
            model.AppUUID = ReaderViewModel.Instance.encryptKey;
            model.SessionID = OfflineModel.Instance.SessionId;
            model.ChapterCount = "0";
            var track = new ScholarInsightCommand();
            track.DataModel = model;
            // The same model object is assigned to DataModel and passed to SetOfflineInsight.
            track.SetOfflineInsight(model);
        }

    }
}
