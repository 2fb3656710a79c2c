/*
 * Shows a citation in MLA, APA or Chicago style for the book open in the reader, and lets the user
 * copy it. The citation field holds the chosen style. Each tab click sets it, calls loadCitation
 * to rebuild txtContent from ReaderViewModel.Instance.Book, and recolors the three tab labels for
 * the current ePub mode. Copying records a scholar insight event for the chosen style:
 * CitiationCopiedInsight fills a ScholarInsightModel from the reader's book, the matching shelf
 * entry in BooksViewModel and the shared OfflineModel, then hands it to ScholarInsightCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WinOfflineReader.Commands;

namespace WinOfflineReader.View
{
    /// <summary>
	/// Interaction logic for citationView.xaml
	/// </summary>
    public partial class citationView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Starts as MLA to match the tab the constructor highlights. loadCitation switches on this
        /// exact text, so any other value leaves the shown citation unchanged.
        /// </summary>
        string citation = "MLA";

        /// <summary>
		/// Initializes a new instance of the citationView class.
		/// </summary>
        public citationView()
            : base()
        {
            this.InitializeComponent();

            // Skipped in the designer because the steps below read the reader's current book and
            // shared models.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));

                // EPUB books have every merged dictionary replaced with the single one from
                // ePubResourceChecking, so only that set's resources are merged into this view.
                if (ViewModel.ReaderViewModel.Instance.Book.fileformat == Enum.BookType.EPUB.Value)
                {
                    ResourceDictionary res = Utils.ePubResourceChecking.Instance.getResource();

                    this.Resources.MergedDictionaries.Clear();
                    this.Resources.MergedDictionaries.Add(res);
                }

                loadCitation();
            }

        }


        public void loadCitation()
        {
            // Does nothing when the reader has no book.
            Model.BSBookModel BK = ViewModel.ReaderViewModel.Instance.Book;
            if (BK != null)
            {
                // published_date is read as seconds after midnight on 1 January 1970 in local
                // time, not UTC, so 86400 gives 2 January 1970. The value is computed for every
                // style, but only MLA and Chicago use it.
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                time = time.AddSeconds(Convert.ToDouble(BK.published_date.ToString()));
                switch (citation)
                {

                    case "APA":
                        // Non-empty parts are collected in the order author, date in parentheses,
                        // title and publisher. Null or empty parts are dropped, so no empty
                        // separator appears.
                        List<string> _arrListStr = new List<string>();

                        if (!string.IsNullOrEmpty(BK.author_name))
                        {
                            _arrListStr.Add(BK.author_name.ToString());
                        }

                        if (!string.IsNullOrEmpty(BK.published_date_str))
                        {
                            _arrListStr.Add("(" + BK.published_date_str + ")");
                        }

                        if (!string.IsNullOrEmpty(BK.title))
                        {
                            _arrListStr.Add(BK.title.ToString());
                        }

                        // The publisher name comes from the account whose site_id matches the
                        // book, not from the book's own publishername. When found, it is the last part.
                        string publisherName = (from X in WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.Where(X => X.site_id == BK.site_id) select X.publishername.ToString()).FirstOrDefault();
                        if (!string.IsNullOrEmpty(publisherName))
                        {
                            _arrListStr.Add(publisherName);
                        }

                        Console.WriteLine("Publisher name ::" + (from X in WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor.Where(X => X.site_id == BK.site_id) select X.publishername.ToString()).FirstOrDefault());



                        // Parts are joined with a bare dot and no space. For example, author A,
                        // date 2020, title T and publisher P give A.(2020).T.P, and a single part
                        // gets no dot at all.
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < _arrListStr.Count; i++)
                        {
                            sb.Append(_arrListStr[i].ToString());

                            if (i != _arrListStr.Count - 1)
                            {
                                sb.Append(".");
                            }
                        }

                        txtContent.Text = sb.ToString();
                        break;


                    case "MLA":
                        // A zero date drops the date part. Otherwise the date is printed
                        // day-month-year, so 86400 gives 02-01-1970. A literal 1 and the file
                        // format follow the publisher, and the fixed link comes last.
                        if (BK.published_date == 0)
                        {
                            txtContent.Text = BK.author_name + ". " + BK.title + ". " + BK.publishername + ". 1. " + BK.fileformat + ". " + "https://publisher-portal.example";

                        }
                        else
                        {
                            txtContent.Text = BK.author_name + ". " + BK.title + ". " + BK.publishername + ". 1. " + BK.fileformat + ". " + time.ToString("dd-MM-yyyy") + ". " + "https://publisher-portal.example";


                        }
                        break;

                    case "Chicago":
                        // Chicago shows only the year. With a zero date the parentheses still hold
                        // the publisher and a trailing comma.
                        if (BK.published_date == 0)
                        {
                            txtContent.Text = BK.author_name + ", " + BK.title + ". (" + BK.publishername + ",)." + "1." + "https://publisher-portal.example";
                        }
                        else
                        {

                            txtContent.Text = BK.author_name + ", " + BK.title + ". (" + BK.publishername + "," + time.Year.ToString() + ")." + "1." + "https://publisher-portal.example";

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each tab handler follows the same pattern. The clicked label always gets the same
        /// highlight color, and the other two get the idle color for the current mode. If ePubMode
        /// matches none of the three modes, the citation still changes but the colors stay as they
        /// were.
        /// </summary>
        private void MLA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            citation = "MLA";
            loadCitation();

            if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Normal.Value)
            {
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Sepia.Value)
            {
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Night.Value)
            {
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }

        }

        /// <summary>
        /// Same pattern as the MLA handler, with APA as the highlighted label.
        /// </summary>
        private void APA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            citation = "APA";
            loadCitation();

            if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Normal.Value)
            {
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Sepia.Value)
            {
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Night.Value)
            {
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }
        }

        /// <summary>
        /// Same pattern again, with Chicago as the highlighted label.
        /// </summary>
        private void Chicago_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            citation = "Chicago";
            loadCitation();

            if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Normal.Value)
            {
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Sepia.Value)
            {
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc5b23"));
            }
            else if (Model.OfflineModel.Instance.ePubMode == Enum.ePubModes.Night.Value)
            {
                Chicago.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
                MLA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                APA.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }
        }


        private void Copy_Click(object sender, RoutedEventArgs e)
        {

            // Only a button whose Tag reads 1 copies the text, but the insight below is recorded
            // in either case.
            Button _sender = sender as Button;
            if (_sender.Tag.ToString() == "1")
                Clipboard.SetText(txtContent.Text);

            // The insight event type follows the selected style. A style outside the three records
            // nothing.
            if (citation == "APA")
            {
                CitiationCopiedInsight(WinOfflineReader.Enum.ScholarInsightType.APACITATION);
            }
            else if (citation == "MLA")
            {
                CitiationCopiedInsight(WinOfflineReader.Enum.ScholarInsightType.MLACITATION);

            }
            else if (citation == "Chicago")
            {
                CitiationCopiedInsight(WinOfflineReader.Enum.ScholarInsightType.CHICAGOCITATION);
            }
        }

        private void CitiationCopiedInsight(Enum.ScholarInsightType scholarInsightType)
        {
            Console.WriteLine("Ixbetor CCR5 Events :::" + scholarInsightType.Value.ToString());
           // The identity fields are taken from the reader's current book.
           Model.ScholarInsightModel InsightModel = new Model.ScholarInsightModel();
            InsightModel.DamsId = ViewModel.ReaderViewModel.Instance.Book.dams_id;
            InsightModel.UserId = ViewModel.ReaderViewModel.Instance.Book.user_id;
            InsightModel.SiteId = ViewModel.ReaderViewModel.Instance.Book.site_id;
            InsightModel.FileFormat = ViewModel.ReaderViewModel.Instance.Book.fileformat;
            InsightModel.Event_type = scholarInsightType.Value;
            InsightModel.EventTime = Utils.DateConversion.Instance.Millis;
            // The shelf entry is matched on dams_id converted to text and on site_id. It supplies
            // the ISBN, publish date string and institution, so a matching entry must exist.
            Model.BSBookModel book = ViewModel.BooksViewModel.Instance.BookArrColl.Where(x => x.dams_id == ViewModel.ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ViewModel.ReaderViewModel.Instance.Book.site_id).FirstOrDefault();
            string Isbn = "";
            // Isbn starts empty, so it is always taken from the entry's ISBN13.
            if (Isbn == "0" || string.IsNullOrEmpty(Isbn))
                Isbn = book.ISBN13.ToString();
            InsightModel.Isbn = Isbn;
            InsightModel.TenantId = WinOfflineReader.Model.OfflineModel.Instance.TenantId;
            InsightModel.Insight_SiteId = WinOfflineReader.Model.OfflineModel.Instance.pub_SiteId;
            InsightModel.PublishDate = book.published_date_str;
            InsightModel.InstitutionId = book.institution_id;
            // The user type comes from the first account, so Accounts needs at least one entry.
            InsightModel.UserType = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].usertype;
            // The chapter and section titles both carry the book title. Page number and chapter
            // count are fixed at 0, and the metric type is ITEMREQUEST for every citation style.
            InsightModel.ChapterTitle = ViewModel.ReaderViewModel.Instance.Book.title;
            InsightModel.SectitonTitle = ViewModel.ReaderViewModel.Instance.Book.title;
            InsightModel.PageNumber = "0";
            InsightModel.MetricType = Enum.ScholarInsightType.ITEMREQUEST.Value;
            InsightModel.SearchKeyword = "";
            InsightModel.AppUUID = ViewModel.ReaderViewModel.Instance.encryptKey;
            InsightModel.SessionID = Model.OfflineModel.Instance.SessionId;
            InsightModel.ChapterCount = "0";

            // The same model is set as the command's DataModel and also passed to
            // SetOfflineInsight.
            ScholarInsightCommand command = new ScholarInsightCommand();
            command.DataModel = InsightModel;
            command.SetOfflineInsight(InsightModel);
        }

    }
}
