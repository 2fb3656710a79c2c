/*
 * Calculate starts a pass that runs on the browser's load events. counter_DocumentCompleted styles
 * and measures each loaded chapter, then calls LoadNext, which loads the next chapter or calls
 * Finish when none are left. Finish and StopCalculation both go through Close, which disposes the
 * browser and clears IsBusy. The layout values are read once, at the start of Calculate, so the
 * result describes the layout that was measured. IsBusy is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gecko;
using Gecko.Events;
using WinOfflineReader.Model;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Counts the pages of every chapter in swipe mode: each chapter is laid out in a browser of
    /// the view's size with the view's column style, and its scroll width over the browser width,
    /// rounded up, is its page count. CalcualteCompletedEvent reports the result of one
    /// Calculate: its handlers are dropped when it is raised or the pass is stopped, so a caller
    /// subscribes before each Calculate.
    /// </summary>
    public class PageInfo
    {
        public delegate void CalcualteCompletedHandler(PageCalculateEventArgs e);
        public static event CalcualteCompletedHandler CalcualteCompletedEvent;

        /// <summary>
        /// True while a pass runs.
        /// </summary>
        public static bool IsBusy { get; private set; }

        /// <summary>
        /// True once the pass has finished or been stopped.
        /// </summary>
        public bool Disposed { get; private set; }

        private EpubSPView view;
        private GeckoWebBrowser counter;
        private List<int> pages;
        private int chapter;
        private PageCalculateEventArgs layout;

        public PageInfo(EpubSPView view)
        {
            Initialize(view);
        }

        public void Initialize(EpubSPView view)
        {
            this.view = view;
            Disposed = false;
        }

        public void Calculate()
        {
            IsBusy = true;
            Disposed = false;
            // Resets the pages, the chapter position and the layout, so the same instance can run
            // another pass.
            pages = new List<int>();
            chapter = 0;
            layout = new PageCalculateEventArgs
            {
                AppWidth = Application.Current.MainWindow.ActualWidth,
                AppHeight = Application.Current.MainWindow.ActualHeight,
                BrowserWidth = view.gridWeb.ActualWidth,
                BrowserHeight = view.gridWeb.ActualHeight,
                Font = ReaderViewModel.Instance.font,
                Margin = OfflineModel.Instance.epubMargin,
                ZoomIndex = OfflineModel.Instance.ePubZoomIndex
            };
            counter = new GeckoWebBrowser();
            // The same size as the reading browser, so column and page widths match what the
            // reader shows.
            counter.Size = view.browser.Size;
            counter.DocumentCompleted += counter_DocumentCompleted;
            LoadNext();
        }

        public void StopCalculation()
        {
            // With the handlers dropped, a later Calculate does not report to them; Close raises
            // nothing, so the stopped pass sends no result.
            CalcualteCompletedEvent = null;
            Close();
        }

        private void LoadNext()
        {
            // Chapters are taken by position in DictChapters; chapter equals the number of pages
            // already added.
            if (chapter < EPUBModel.Instance.DictChapters.Count)
            {
                counter.LoadHtml(EPUBModel.Instance.DictChapters.ElementAt(chapter).Value, EPUBModel.Instance.rootDirectory);
            }
            else
            {
                Finish(false);
            }
        }

        private void counter_DocumentCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
            // A load that completes after Close has set Disposed is ignored.
            if (Disposed)
            {
                return;
            }
            try
            {
                // ZoomIndex steps by 10 percent: 0 gives 100%, 3 gives 130%, -2 gives 80%.
                int zoomPercent = 100 + layout.ZoomIndex * 10;
                GeckoElement style = counter.Document.CreateElement("style");
                // Columns a third of the browser wide and as tall as the browser make the chapter
                // flow sideways.
                style.TextContent = "html {margin: 0px 0px 0px " + layout.Margin + "px; height:" + counter.Height + "px;"
                    + "-moz-column-height:" + counter.Height + "px; -moz-column-fill: balance; "
                    + "-moz-column-gap:" + layout.Margin + "px; -moz-column-width:" + (counter.Width / 3) + "px; }"
                    + " body {font-size: " + zoomPercent + "%; overflow: hidden; font-family:" + layout.Font + " !important;}";
                counter.Document.GetElementsByTagName("head")[0].AppendChild(style);
                int width = counter.Width;
                // A chapter 2700 px wide in a 900 px browser is 3 pages and 2701 px is 4; a
                // zero-width browser counts 0 instead of dividing by zero.
                pages.Add(width > 0 ? (int)Math.Ceiling((double)counter.Document.DocumentElement.ScrollWidth / width) : 0);
                chapter++;
                LoadNext();
            }
            catch (Exception)
            {
                // Any failure while styling or measuring ends the pass, which reports the pages
                // counted so far with the error flag set.
                Finish(true);
            }
        }

        private void Finish(bool error)
        {
            Close();
            layout.ListOfChapter = pages;
            // For pages 3, 5 and 2 this gives MaxPage 10 and MaxChapter 3; after an error,
            // MaxChapter is lower than the number of chapters.
            layout.MaxPage = pages.Sum();
            layout.MaxChapter = pages.Count;
            layout.IsBusy = false;
            layout.IsErrorOccured = error;
            // The event is cleared before the handlers run, so a handler that subscribes again for
            // a new Calculate keeps that subscription.
            CalcualteCompletedHandler handlers = CalcualteCompletedEvent;
            CalcualteCompletedEvent = null;
            if (handlers != null)
            {
                handlers(layout);
            }
        }

        private void Close()
        {
            Disposed = true;
            IsBusy = false;
            if (counter != null)
            {
                // Unsubscribed before disposal, so this pass gets no further loads from the
                // browser.
                counter.DocumentCompleted -= counter_DocumentCompleted;
                counter.Dispose();
                counter = null;
            }
        }
    }
}
