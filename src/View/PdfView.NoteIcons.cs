/*
 * Places clickable note icons over the PDF viewer for the notes stored on the page or pages now
 * shown, and opens the note panel when one is clicked. NoteIconSet reads the viewer's page
 * presentation mode to decide which one or two pages are visible. It filters the shared note list
 * PDFViewModel.Instance.PdfNoteArrColl by page number, attaches each note to its matching PDF
 * annotation, and adds one 30-by-30 button per note to PDFGrid at a screen position converted from
 * page coordinates. Each button carries its note model in Tag, which NoteIconClick reads to fill
 * the note panel and to set the class fields annotEdit, annotType, bt, annotid and annot. Both
 * methods expect PDFGrid's first child to be the PDFViewControl, because they read it from index
 * 0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using pdftron.PDF;
using pdftron.PDF.Annots;
using System.Windows.Threading;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Model;
using WinOfflineReader.Commands;
using pdftron.SDF;
using Geometry = System.Windows.Media.Geometry;
using MahApps.Metro.Controls;
using System.Collections.ObjectModel;
using Rectangle = System.Windows.Shapes.Rectangle;
using Image = System.Windows.Controls.Image;
using System.Windows.Ink;
using System.Windows.Shapes;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;
using System.Data;
using System.Windows.Media.Animation;
using Ionic.Zip;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {
        /// <summary>
        /// Adds one icon button per note found for the visible pages and leaves any buttons already
        /// in PDFGrid in place. Icons go into a margin beside the left-hand page and past the right
        /// edge of the right-hand page. A button is added only when its converted top lies within
        /// the viewer's height.
        /// </summary>
        public void NoteIconSet()
        {
            // Does nothing when the grid is empty. A non-empty grid must hold the viewer as its
            // first child, or the cast throws.
            PDFViewControl pdfView = PDFGrid.Children.Count > 0 ? (PDFViewControl)PDFGrid.Children[0] : null;
            if (pdfView != null)
            {
                // The viewer's current page number is the starting point for every mode. In facing
                // modes the code works out the partner page from its parity.
                long pagenoForNote = pdfView.GetCurrentPageNumber();
                if (pdfView.Current_View.GetPagePresentationMode() == pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing_cover || pdfView.Current_View.GetPagePresentationMode() == pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing_continuous_cover)
                {
                    // In the two cover modes, odd pages are treated as the right-hand page of a
                    // spread, so an even current page is moved up by one. Example: current page 4
                    // becomes 5, and the spread handled is 4 and 5.
                    if (pagenoForNote % 2 == 0)
                    {
                        pagenoForNote += 1;
                    }
                }
                // Notes on the adjusted page. The single-page case uses this list as it is, while
                // the facing cases rebuild it for each page of the spread.
                var v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == pagenoForNote);
                ObservableCollection<PDFNoteModel> list = new ObservableCollection<PDFNoteModel>(v);
                // Writes the mode name to the console only; placement does not depend on it.
                Console.WriteLine(pdfView.Current_View.GetPagePresentationMode().ToString());
                // Only the six modes listed below place icons. Any other mode leaves the grid
                // unchanged.
                switch (pdfView.Current_View.GetPagePresentationMode())
                {
                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing:
                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing_continuous:
                        // Without a cover page, a spread pairs an odd left page with the next even
                        // page. Example: current page 4 shows pages 3 and 4, and current page 5
                        // shows pages 5 and 6.
                        int curPageNo = (int)pagenoForNote;
                        if (curPageNo % 2 == 0)
                        {
                            // An even current page is the right-hand page, so the left-hand pass
                            // takes its notes from curPageNo - 1.
                            list.Clear();
                            v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == curPageNo - 1);
                            list = new ObservableCollection<PDFNoteModel>(v);
                            for (int i = 0; i < list.Count; i++)
                            {
                                Button nbt = new Button();
                                // The page is fetched again for every note. Its annotations are
                                // scanned for the one whose contents read "note#" followed by this
                                // note's id.
                                pdftron.PDF.Page page1 = pdfView.Current_View.GetDoc().GetPage(curPageNo - 1);
                                int count = page1.GetNumAnnots();
                                for (int j = 0; j < count; ++j)
                                {
                                    Annot annot = page1.GetAnnot(j);
                                    // Skips annotations that are invalid or hidden, and those of
                                    // link, widget, popup or 3D type, because note markers are
                                    // never matched against these.
                                    if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                    string ss = annot.GetContents();
                                    // Contents are split on '#'. The first part must be the
                                    // literal "note" and the second is compared with the model's
                                    // note_id.
                                    string[] contents = ss.Split('#');
                                    if (contents[0].ToString() == "note")
                                    {
                                        // If several annotations carry the same id, the last one
                                        // scanned is the one kept on the model.
                                        if (contents[1].ToString() == list[i].note_id)
                                            list[i].annot = annot;
                                    }

                                }
                                // The model travels with the button so that NoteIconClick can
                                // recover the note and its annotation without another lookup.
                                nbt.Tag = list[i];
                                nbt.Click += NoteIconClick;
                                // Each button's name is built from its note id.
                                nbt.Name = "bt" + list[i].note_id;
                                Image img = new Image();
                                // The same packed resource image is used for every note icon: 25
                                // by 25 inside a transparent, borderless 30-by-30 button.
                                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                                img.Height = 25;
                                img.Width = 25;
                                img.Stretch = System.Windows.Media.Stretch.Uniform;
                                img.Margin = new Thickness(0, 0, 0, 0);
                                nbt.Background = System.Windows.Media.Brushes.Transparent;
                                nbt.BorderThickness = new Thickness(0);
                                nbt.Content = img;
                                // Left-page icons sit 30 page units from the page's left edge, at
                                // the note's stored y1 height.
                                double page_pt_left = 30;
                                // If y1 is text, invariant culture makes '.' the decimal separator
                                // whatever the system locale is.
                                double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                                // Converts both values in place from the coordinate space of the
                                // given page to screen coordinates of the viewer.
                                pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)(curPageNo - 1));
                                // With the navigation panel open, its width is added so the icon
                                // sits beside the panel. The absolute value keeps a negative
                                // converted x from pushing the icon further left.
                                if (pdfView.IsNaviOpen)
                                {
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left ) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                                }
                                else
                                {
                                    nbt.Margin = new Thickness(page_pt_left, page_pt_top, 0, 0);
                                }
                                nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                nbt.VerticalAlignment = VerticalAlignment.Top;
                                nbt.Width = 30;
                                nbt.Height = 30;
                                // Icons whose converted top is above the viewer or below its
                                // bottom are not added. Example: with ActualHeight 800, tops of
                                // 820 or -5 are skipped and a top of 400 is added.
                                if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                                {
                                    PDFGrid.Children.Add(nbt);
                                }

                            }
                            // Second pass for the right-hand page, which is curPageNo itself when
                            // the current page is even.
                            list.Clear();
                            Console.WriteLine(curPageNo);
                            v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == curPageNo);
                            list = new ObservableCollection<PDFNoteModel>(v);
                            for (int i = 0; i < list.Count; i++)
                            {
                                Button nbt = new Button();
                                // The right-hand page is both the page searched for the matching
                                // annotation and the page whose coordinates are converted below.
                                pdftron.PDF.Page page2 = pdfView.Current_View.GetDoc().GetPage(curPageNo);
                                int count = page2.GetNumAnnots();

                                for (int j = 0; j < count; ++j)
                                {

                                    Annot annot = page2.GetAnnot(j);
                                    if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                    string ss = annot.GetContents();
                                    string[] contents = ss.Split('#');
                                    if (contents[0].ToString() == "note")
                                    {
                                        if (contents[1].ToString() == list[i].note_id)
                                            list[i].annot = annot;
                                    }

                                }
                                nbt.Tag = list[i];
                                nbt.Click += NoteIconClick;
                                nbt.Name = "bt" + list[i].note_id;
                                Image img = new Image();
                                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                                img.Height = 25;
                                img.Width = 25;
                                img.Stretch = System.Windows.Media.Stretch.Uniform;
                                nbt.Background = System.Windows.Media.Brushes.Transparent;
                                nbt.BorderThickness = new Thickness(0);
                                nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                                img.Margin = new Thickness(0, 0, 0, 0);
                                nbt.Content = img;

                                // Right-page icons start 40 page units beyond the page width,
                                // outside its right edge. When the navigation panel is closed, 25
                                // more screen units are added after conversion.
                                double page_pt_left = page2.GetPageWidth() + 40;
                                double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                                // Conversion uses the right-hand page number, so the icon follows
                                // that page's position on screen rather than the left page's.
                                pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)curPageNo);
                                if (pdfView.IsNaviOpen)
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                                else
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left) + 25, page_pt_top, 0, 0);
                                nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                nbt.VerticalAlignment = VerticalAlignment.Top;
                                nbt.Width = 30;
                                nbt.Height = 30;
                                if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                                {
                                    PDFGrid.Children.Add(nbt);
                                }
                            }
                        }
                        else
                        {
                            // An odd current page is the left-hand page, and the list from the
                            // first filter already holds its notes.
                            for (int i = 0; i < list.Count; i++)
                            {
                                Button nbt = new Button();
                                pdftron.PDF.Page page2 = pdfView.Current_View.GetDoc().GetPage(curPageNo);
                                int count = page2.GetNumAnnots();

                                for (int j = 0; j < count; ++j)
                                {

                                    Annot annot = page2.GetAnnot(j);
                                    if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                    string ss = annot.GetContents();
                                    string[] contents = ss.Split('#');
                                    if (contents[0].ToString() == "note")
                                    {
                                        if (contents[1].ToString() == list[i].note_id)
                                            list[i].annot = annot;
                                    }

                                }
                                nbt.Tag = list[i];
                                nbt.Click += NoteIconClick;
                                nbt.Name = "bt" + list[i].note_id;
                                Image img = new Image();
                                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                                img.Height = 25;
                                img.Width = 25;
                                img.Stretch = System.Windows.Media.Stretch.Uniform;
                                img.Margin = new Thickness(0, 0, 0, 0);
                                nbt.Background = System.Windows.Media.Brushes.Transparent;
                                nbt.BorderThickness = new Thickness(0);
                                nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                                nbt.Content = img;
                                // Same 30-unit left margin as the even-page branch, converted
                                // against the current page.
                                double page_pt_left = 30;
                                double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                                pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)curPageNo);
                                if (pdfView.IsNaviOpen)
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                                else
                                    nbt.Margin = new Thickness(page_pt_left, page_pt_top, 0, 0);
                                nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                nbt.VerticalAlignment = VerticalAlignment.Top;
                                nbt.Width = 30;
                                nbt.Height = 30;
                                if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                                {
                                    PDFGrid.Children.Add(nbt);
                                }
                            }
                            // The right-hand partner of an odd current page is curPageNo + 1.
                            // Example: current page 5 places notes for page 6 here.
                            list.Clear();
                            v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == curPageNo + 1);
                            list = new ObservableCollection<PDFNoteModel>(v);
                            for (int i = 0; i < list.Count; i++)
                            {
                                Button nbt = new Button();
                                // Page curPageNo + 1 is used both for the annotation search and
                                // for the coordinate conversion.
                                pdftron.PDF.Page page3 = pdfView.Current_View.GetDoc().GetPage(curPageNo + 1);
                                int count = page3.GetNumAnnots();

                                for (int j = 0; j < count; ++j)
                                {

                                    Annot annot = page3.GetAnnot(j);
                                    if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                    string ss = annot.GetContents();
                                    string[] contents = ss.Split('#');
                                    if (contents[0].ToString() == "note")
                                    {
                                        if (contents[1].ToString() == list[i].note_id)
                                            list[i].annot = annot;
                                    }

                                }
                                nbt.Tag = list[i];
                                nbt.Click += NoteIconClick;
                                nbt.Name = "bt" + list[i].note_id;
                                Image img = new Image();
                                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                                img.Height = 25;
                                img.Width = 25;
                                img.Stretch = System.Windows.Media.Stretch.Uniform;
                                nbt.Background = System.Windows.Media.Brushes.Transparent;
                                nbt.BorderThickness = new Thickness(0);
                                nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                                img.Margin = new Thickness(0, 0, 0, 0);
                                nbt.Content = img;
                                // Same placement rule as the other right-hand pass: 40 page units
                                // past the page width, then 25 screen units more when the panel is
                                // closed.
                                double page_pt_left = page3.GetPageWidth() + 40;
                                double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                                pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)(curPageNo + 1));
                                if (pdfView.IsNaviOpen)
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                                else
                                    nbt.Margin = new Thickness(Math.Abs(page_pt_left) + 25, page_pt_top, 0, 0);
                                nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                nbt.VerticalAlignment = VerticalAlignment.Top;
                                nbt.Width = 30;
                                nbt.Height = 30;
                                if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                                {
                                    PDFGrid.Children.Add(nbt);
                                }
                            }
                        }
                        break;

                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing_cover:
                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_facing_continuous_cover:
                        // The cover modes handle the left-hand page as pagenoForNote - 1, which
                        // after the earlier adjustment is always even.
                        list.Clear();
                        // For pagenoForNote 1 this looks for notes on page 0, so notes on page 1
                        // are placed only by the right-hand pass below.
                        v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == pagenoForNote - 1 );
                        list = new ObservableCollection<PDFNoteModel>(v);
                        for (int i1 = 0; i1 < list.Count; i1++)
                        {
                            Button nbt = new Button();
                            // The page index drops by one except when pagenoForNote is 1. In that
                            // case page 1 itself is used for the annotation search and the
                            // conversion.
                            pdftron.PDF.Page page4 = pdfView.Current_View.GetDoc().GetPage((int)pagenoForNote - (pagenoForNote == 1 ? 0 : 1) );
                            int count = page4.GetNumAnnots();
                            for (int j1 = 0; j1 < count; ++j1)
                            {

                                Annot annot = page4.GetAnnot(j1);
                                if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                string ss = annot.GetContents();
                                string[] contents = ss.Split('#');
                                if (contents[0].ToString() == "note")
                                {
                                    if (contents[1].ToString() == list[i1].note_id)
                                        list[i1].annot = annot;
                                }

                            }
                            nbt.Tag = list[i1];
                            nbt.Click += NoteIconClick;
                            nbt.Name = "bt" + list[i1].note_id;
                            Image img = new Image();
                            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                            img.Height = 25;
                            img.Width = 25;
                            img.Stretch = System.Windows.Media.Stretch.Uniform;
                            nbt.Background = System.Windows.Media.Brushes.Transparent;
                            nbt.BorderThickness = new Thickness(0);
                            nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                            img.Margin = new Thickness(0, 0, 0, 0);
                            nbt.Content = img;

                            // The cover modes use a 25-unit left margin, where the other modes use
                            // 30.
                            double page_pt_left = 25;
                            double page_pt_top = Convert.ToDouble(list[i1].y1, System.Globalization.CultureInfo.InvariantCulture);
                            // Conversion uses the same page index as the annotation lookup, so
                            // both fall back to page 1 at the start of the document.
                            pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)pagenoForNote - (pagenoForNote == 1 ? 0 : 1));
                            if (pdfView.IsNaviOpen)
                                nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                            else
                                nbt.Margin = new Thickness(page_pt_left, page_pt_top, 0, 0);
                            nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            nbt.VerticalAlignment = VerticalAlignment.Top;
                            nbt.Width = 30;
                            nbt.Height = 30;
                            if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                            {
                                PDFGrid.Children.Add(nbt);
                            }

                        }
                        list.Clear();
                        // The right-hand page is pagenoForNote itself. Example: current page 4,
                        // adjusted to 5, places notes for page 5 past that page's right edge.
                        v = PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == pagenoForNote );
                        list = new ObservableCollection<PDFNoteModel>(v);
                        for (int i = 0; i < list.Count; i++)
                        {
                            Button nbt = new Button();
                            // The page is fetched by its adjusted odd number, matching the filter
                            // above.
                            pdftron.PDF.Page page2 = pdfView.Current_View.GetDoc().GetPage((int)pagenoForNote);
                            int count = page2.GetNumAnnots();
                            for (int i1 = 0; i1 < count; ++i1)
                            {

                                Annot annot = page2.GetAnnot(i1);
                                if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                string ss = annot.GetContents();
                                string[] contents = ss.Split('#');
                                if (contents[0].ToString() == "note")
                                {
                                    if (contents[1].ToString() == list[i].note_id)
                                        list[i].annot = annot;
                                }

                            }
                            nbt.Tag = list[i];
                            nbt.Click += NoteIconClick;
                            nbt.Name = "bt" + list[i].note_id;
                            Image img = new Image();
                            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                            img.Height = 25;
                            img.Width = 25;
                            img.Stretch = System.Windows.Media.Stretch.Uniform;
                            nbt.Background = System.Windows.Media.Brushes.Transparent;
                            nbt.BorderThickness = new Thickness(0);
                            nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                            img.Margin = new Thickness(0, 0, 0, 0);
                            nbt.Content = img;
                            // The offset rule is the same as in the non-cover right-hand passes,
                            // so icons sit just outside the right page in every facing mode.
                            double page_pt_left = page2.GetPageWidth() + 40;
                            double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                            pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)pagenoForNote);
                            if (pdfView.IsNaviOpen)
                                nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                            else
                                nbt.Margin = new Thickness(Math.Abs(page_pt_left) + 25, page_pt_top, 0, 0);
                            nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            nbt.VerticalAlignment = VerticalAlignment.Top;
                            nbt.Width = 30;
                            nbt.Height = 30;
                            if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                            {
                                PDFGrid.Children.Add(nbt);
                            }
                        }
                        break;

                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_single_page:
                    case pdftron.PDF.PDFViewWPF.PagePresentationMode.e_single_continuous:
                        // In single-page modes no adjustment was made, so the list from the first
                        // filter holds exactly the current page's notes.
                        for (int i = 0; i < list.Count; i++)
                        {
                            Button nbt = new Button();
                            // The click handler is attached here before Tag is set. This is
                            // harmless, because Tag is assigned before the button can be shown or
                            // clicked.
                            nbt.Click += NoteIconClick;
                            // The page number is read from the viewer again. It is the same page
                            // the note list was filtered by.
                            pdftron.PDF.Page page5 = pdfView.Current_View.GetDoc().GetPage(pdfView.GetCurrentPageNumber());
                            int count1 = page5.GetNumAnnots();
                            for (int j = 0; j < count1; ++j)
                            {

                                Annot annot = page5.GetAnnot(j);
                                if (!annot.IsValid() || annot.GetFlag(Annot.Flag.e_hidden) || annot.GetType() == Annot.Type.e_Link || annot.GetType() == Annot.Type.e_Widget || annot.GetType() == Annot.Type.e_Popup || annot.GetType() == Annot.Type.e_3D) continue;
                                string ss = annot.GetContents();
                                string[] contents = ss.Split('#');
                                if (contents[0].ToString() == "note")
                                {
                                    if (contents[1].ToString() == list[i].note_id)
                                        list[i].annot = annot;
                                }

                            }
                            nbt.Tag = list[i];
                            nbt.Name = "bt" + list[i].note_id;
                            Image img = new Image();
                            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNote.png"));
                            img.Height = 25;
                            img.Width = 25;
                            img.Stretch = System.Windows.Media.Stretch.Uniform;
                            img.Margin = new Thickness(0, 0, 0, 0);
                            nbt.Background = System.Windows.Media.Brushes.Transparent;
                            nbt.BorderThickness = new Thickness(0);
                            nbt.BorderBrush = System.Windows.Media.Brushes.Transparent;
                            nbt.Content = img;
                            // Single-page icons use the 30-unit left margin, converted against the
                            // current page.
                            double page_pt_left = 30;
                            double page_pt_top = Convert.ToDouble(list[i].y1, System.Globalization.CultureInfo.InvariantCulture);
                            pdfView.Current_View.ConvPagePtToScreenPt(ref page_pt_left, ref page_pt_top, (int)pdfView.GetCurrentPageNumber());
                            // Both margin paths take the absolute x, adding the navigation panel
                            // width only when that panel is open.
                            if (pdfView.IsNaviOpen)
                                nbt.Margin = new Thickness(Math.Abs(page_pt_left) + pdfView.NaviBarGrid.ActualWidth, page_pt_top, 0, 0);
                            else
                                nbt.Margin = new Thickness(Math.Abs(page_pt_left), page_pt_top, 0, 0);
                            nbt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            nbt.VerticalAlignment = VerticalAlignment.Top;
                            nbt.Width = 30;
                            nbt.Height = 30;
                            if (pdfView.ActualHeight >= page_pt_top && page_pt_top >= 0.0)
                            {
                                PDFGrid.Children.Add(nbt);
                            }
                        }
                        break;
                }
            }
            // Gives focus to this view once placement is done, whether or not a viewer was found.
            this.Focus();
        }

        /// <summary>
        /// Opens the note panel for the clicked icon. It stores the note and its annotation in
        /// class fields, which keep their values after the handler returns.
        /// </summary>
        private void NoteIconClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks that an existing note annotation is being edited and records its kind as
                // "note".
                annotEdit = true;
                annotType = "note";
                // The sender must be one of the buttons from NoteIconSet, whose Tag holds a
                // PDFNoteModel. Any other sender leads to an exception that the catch below
                // swallows.
                bt = sender as Button;
                PDFNoteModel val = (PDFNoteModel)bt.Tag;
                // Keeps the note id as its stored text, alongside the clicked button in bt.
                annotid = val.note_id;
                PDFNoteCommand obj = new PDFNoteCommand();
                obj.noteid = Convert.ToInt64(val.note_id);
                // This is the annotation matched during icon placement. If no annotation matched,
                // it is whatever value the model already held.
                annot = val.annot;
                ImageBrush b = new ImageBrush();
                Image img = new Image();
                PDFViewControl pdfView = (PDFViewControl)PDFGrid.Children[0];
                // A note with no origin and no description shows the text it was created from.
                // Otherwise the panel shows the saved description.
                if (val.Origin == "" && val.note_description == "")
                {
                    txtNote.Text = val.selectedtext;
                }
                else
                {
                    txtNote.Text = val.note_description;
                }
                // In single-page mode the panel is placed from the middle of the primary screen,
                // using the panel's height for both offsets.
                if (isSinglePage)
                {
                    gridNote.Margin = new Thickness((SystemParameters.PrimaryScreenWidth / 2) - gridNote.Height / 2, (SystemParameters.PrimaryScreenHeight / 2) - gridNote.Height / 2, 0, 0);
                }

                else
                {
                    // In two-page layouts the panel opens on the same half of the primary screen
                    // as the icon. Example: on a screen 1920 wide, an icon with left margin 1200
                    // puts the panel's left edge at 960, and one at 300 puts the panel's right
                    // edge at 960.
                    if (Convert.ToDouble(bt.Margin.Left) > (SystemParameters.PrimaryScreenWidth / 2))
                    {
                        gridNote.Margin = new Thickness((SystemParameters.PrimaryScreenWidth / 2), (SystemParameters.PrimaryScreenHeight / 2) - gridNote.Height / 2, 0, 0);
                    }
                    else
                    {
                        gridNote.Margin = new Thickness((SystemParameters.PrimaryScreenWidth / 2) - gridNote.Width, (SystemParameters.PrimaryScreenHeight / 2) - gridNote.Height / 2, 0, 0);
                    }

                }
                // A note_color of "0" opens the panel read-only. Every other value lets the text
                // be edited.
                if (val.note_color == "0")
                {
                    txtNote.IsEnabled = false;
                }
                else
                {
                    txtNote.IsEnabled = true;
                }
                // Shows the note panel and its companion element and hides the highlight popup, so
                // that only one of the two popups is visible.
                N9.Visibility = Visibility.Visible;
                gridNote.Visibility = Visibility.Visible;
                HighlightpopupVisiblity = Visibility.Collapsed;
                // Passes the note's color and underline values with the "note" kind so that the
                // panel reflects the note's current style.
                setSelectedNoteImage(val.note_color, val.underline, "note");
            }
            catch
            { }
        }



    }
}
