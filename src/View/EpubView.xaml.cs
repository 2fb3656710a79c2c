using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Gecko;
using Gecko.Events;
using WinOfflineReader.Commands;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The view of a fixed-layout (pre-paginated) book: one spine page at a time
    /// (EPUBModel.DictChapters), at a zoom, with the page's audio under the reader's control.
    /// </summary>
    public partial class EpubView : UserControl
    {
        private readonly GeckoWebBrowser browser;
        private int page = -1;
        private int zoom = 100;

        /// <summary>
        /// Raised when a page is shown; OfflineModel.curEPubChapter holds its number from 1.
        /// </summary>
        public event Action PageShown;

        public EpubView()
        {
            InitializeComponent();
            browser = new GeckoWebBrowser();
            browser.DocumentCompleted += browser_DocumentCompleted;
            pageGrid.Children.Add(new WindowsFormsHost { Child = browser });
            Loaded += EpubView_Loaded;
        }

        /// <summary>
        /// action: playAudio, pauseAudio, stopAudio, volumeChange (value 0 to 100), nextPage,
        /// previousPage, gotoPage (value: a spine item id) or tocNavigation (value: a table of
        /// contents source).
        /// </summary>
        public void Control(string action, string value)
        {
            switch (action)
            {
                case "playAudio":
                    RunScript("var a = document.querySelector('audio'); if (a) { a.play(); }");
                    break;
                case "pauseAudio":
                    RunScript("var a = document.querySelector('audio'); if (a) { a.pause(); }");
                    break;
                case "stopAudio":
                    RunScript("var a = document.querySelector('audio'); if (a) { a.pause(); a.currentTime = 0; }");
                    break;
                case "volumeChange":
                    RunScript("var a = document.querySelector('audio'); if (a) { a.volume = " + (Convert.ToDouble(value) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "; }");
                    break;
                case "nextPage":
                    ShowPage(page + 1);
                    break;
                case "previousPage":
                    ShowPage(page - 1);
                    break;
                case "gotoPage":
                    ShowPage(EPUBModel.Instance.Spine.Values.ToList().FindIndex(x => x.ID == value));
                    break;
                case "tocNavigation":
                    ShowPage(Spine.IndexOf(value, EPUBModel.Instance.tocPath));
                    break;
            }
        }

        /// <summary>
        /// action: zoomIn or zoomOut (10 % steps, not below 10 %), or ZoomValue (value in percent,
        /// "150" or "150%").
        /// </summary>
        public void zoomControl(string action, string value)
        {
            switch (action)
            {
                case "zoomIn":
                    zoom += 10;
                    break;
                case "zoomOut":
                    zoom = Math.Max(10, zoom - 10);
                    break;
                case "ZoomValue":
                    zoom = Math.Max(10, Convert.ToInt32(value.Trim().TrimEnd('%')));
                    break;
            }
            ApplyZoom();
        }

        /// <summary>
        /// Opens at the page the shelf chose (OfflineModel.gotoChapter from 1: the last one read or
        /// the cover), or at the contents page (gotoPage -1) or the one after it (-2), as the
        /// flowing reader does; both are used once.
        /// </summary>
        private void EpubView_Loaded(object sender, RoutedEventArgs e)
        {
            if (page < 0)
            {
                int toc = EPUBModel.Instance.Spine.Values.ToList().FindIndex(x => x.ID.Trim().ToLower() == "toc");
                ShowPage(Math.Max(0, OfflineModel.Instance.gotoPage == -1 ? toc : OfflineModel.Instance.gotoPage == -2 ? toc + 1 : OfflineModel.Instance.gotoChapter - 1));
                OfflineModel.Instance.gotoPage = 0;
                OfflineModel.Instance.gotoChapter = 0;
            }
        }

        /// <summary>
        /// A position outside the spine leaves the page shown; a shown page is stored as the last
        /// one read.
        /// </summary>
        private void ShowPage(int position)
        {
            if (position < 0 || position >= EPUBModel.Instance.DictChapters.Count)
            {
                return;
            }
            page = position;
            OfflineModel.Instance.curEPubChapter = position + 1;
            string file = Spine.LocalPath(EPUBModel.Instance.Spine.ElementAt(position).Value.Source);
            browser.LoadHtml(EPUBModel.Instance.DictChapters.ElementAt(position).Value, Path.GetDirectoryName(file));
            new BooksDetailsCommand().UpdateLastReadPage(1, OfflineModel.Instance.curEPubChapter);
            if (PageShown != null)
            {
                PageShown();
            }
        }

        private void browser_DocumentCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            if (browser.Document.Body != null)
            {
                browser.Document.Body.Style.CssText = "transform: scale(" + (zoom / 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "); transform-origin: 0 0;";
            }
        }

        private void RunScript(string script)
        {
            using (AutoJSContext context = new AutoJSContext(browser.Window))
            {
                context.EvaluateScript(script, browser.Window.DomWindow);
            }
        }
    }
}
