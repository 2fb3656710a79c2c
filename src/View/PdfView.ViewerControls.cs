/*
 * Code-behind for the PDF viewer's controls. BuildTOC_Tree turns the bookmark outline into
 * TreeView items. The mouse handlers follow link annotations, reopen the popup for a stored
 * highlight, or place the highlight, note and copy popup over a new text selection. The zoom and
 * page boxes drive the view, and LoadViewer applies the stored reader settings. Every handler
 * reads the viewer from PDFGrid.Children[0], which LoadViewer fills, so LoadViewer must run first.
 * Mouse-down stores a time, a screen position and some flags that mouse-up reads, and each change
 * of page, zoom or size ends with RemoveNoteIcons followed by NoteIconSet so note icons match the
 * new screen positions.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using pdftron.PDF;
using System.Windows.Controls;
using pdftron.PDF.Tools;
using pdftron.SDF;
using pdftron.PDF.Annots;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinOfflineReader.Utils;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using System.Windows.Threading;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Commands;
using Point = System.Drawing.Point;
using static pdftron.PDF.PDFViewWPF;
using WinOfflineReader.Services;
using WinOfflineReader.View;
using WinOfflineReader.Properties;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {

        /// <summary>
        /// Walks one level of the outline from item through GetNext until IsValid is false, adding
        /// one TreeViewItem per bookmark to nodes. It calls itself on GetFirstChild for bookmarks
        /// with children, so the tree has the same depth as the outline. width sets the size of the
        /// header grid built for top-level entries.
        /// </summary>
        public static void BuildTOC_Tree(pdftron.PDF.Bookmark item, ItemCollection nodes, double width)
        {
            // index counts siblings at this level only and starts again at 0 in each recursive
            // call, so the alternating shading restarts under every parent.
            int index = 0;
            for (; item.IsValid(); item = item.GetNext(), index++)
            {
                TreeViewItem node = new TreeViewItem();
                // Titles can contain NUL characters. Replacing them with spaces and trimming gives
                // a readable header, which is also reused as the tooltip.
                node.Header = item.GetTitle().Replace('\0', ' ').Trim();
                node.Margin = new Thickness(0, 1, 0, 1);
                ToolTipService.SetToolTip(node, node.Header);
                nodes.Add(node);
                // An entry whose parent's cleaned title is empty is handled as top level and gets
                // the badge header built below. Every other entry keeps its plain text header and
                // only gets indenting.
                string parent = item.GetParent().GetTitle().Replace('\0', ' ').Trim();
                if (parent == "")
                {
                    Grid tocHeader = new Grid();
                    tocHeader.VerticalAlignment = VerticalAlignment.Top;
                    // The header grid is 20 narrower than width, and the title text is 90 narrower
                    // to leave room for the 29-wide badge. For example, width 300 gives a 280 grid
                    // and a 210 text block, with longer titles cut off by an ellipsis.
                    tocHeader.Width = width - 20;
                    tocHeader.Height = 35;
                    tocHeader.Margin = new Thickness(0, -5, 0, 0);
                    tocHeader.Background = Brushes.Transparent;
                    TextBlock content = new TextBlock();
                    content.Background = Brushes.Transparent;
                    Border border = new Border();
                    border.Width = 29;
                    border.Height = 29;
                    border.HorizontalAlignment = HorizontalAlignment.Left;
                    border.VerticalAlignment = VerticalAlignment.Top;
                    border.Background = Brushes.Gray;
                    border.Margin = new Thickness(0, 0, 0, 2);
                    border.CornerRadius = new CornerRadius(3);
                    content.TextAlignment = TextAlignment.Center;
                    string title = item.GetTitle();
                    // The badge shows the first two characters of the raw, uncleaned title, so
                    // "Chapter 1" becomes "Ch". Titles of two characters or fewer are shown whole.
                    content.Text = title.Length > 2 ? title.Substring(0, 2) : title;
                    content.Padding = new Thickness(0, 6, 0, 0);
                    TextBlock contentTxt = new TextBlock();
                    contentTxt.Width = width - 90;
                    contentTxt.Text = item.GetTitle().Replace('\0', ' ').Trim();
                    contentTxt.TextTrimming = TextTrimming.CharacterEllipsis;
                    contentTxt.Margin = new Thickness(0, 0, 0, 0);
                    contentTxt.Padding = new Thickness(0, 6, 0, 0);
                    border.Child = content;
                    tocHeader.Children.Add(border);
                    tocHeader.Children.Add(contentTxt);
                    node.Header = tocHeader;
                }
                else
                {
                    // Entries with an indent greater than 2 are shown in italics.
                    if (item.GetIndent() > 2)
                    {
                        node.FontStyle = FontStyles.Italic;
                    }

                    // Left padding grows by 10 for each level of the parent's indent. A parent
                    // indent of 1 gives 35 + 10 = 45, and an indent of 3 gives 65.
                    node.Padding = new Thickness(35 + item.GetParent().GetIndent() * 10, 7.5, 0, 0);
                }
                // The bookmark itself is kept in Tag so code working with the tree item can get
                // back to the outline entry.
                node.Tag = item;
                // Even positions (first, third, fifth sibling…) get the grey #C7C7C7 background
                // and odd positions get white.
                if (index % 2 == 0)
                {
                    node.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#C7C7C7")));
                }
                else {
                    node.Background = Brushes.White;
                }

                if (item.IsOpen())
                    node.IsExpanded = false;


                if (item.HasChildren())
                {
                    BuildTOC_Tree(item.GetFirstChild(), node.Items, width);
                }
            }
        }
        /// <summary>
        /// Scrolling moves the page under the popups, so all three popups are hidden. Their margins
        /// were computed from screen points that are no longer valid.
        /// </summary>
        private void PDFScroll_changed()
        {
            gridPopup.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;
            gridNote.Visibility = Visibility.Hidden;
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
            // Note icons are rebuilt only when at least one stored note has the current page
            // number. The icons are removed first so they are not drawn twice.
            if (PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo.Equals(view.GetCurrentPageNumber())).Count() > 0)
            {
                RemoveNoteIcons();
                NoteIconSet();
            }
            // Focus is taken back so keyboard input keeps reaching this control after scrolling.
            this.Focus();
        }
        /// <summary>
        /// Does the same as scrolling: after a resize it hides the popups and redraws the current
        /// page's note icons at their new positions.
        /// </summary>
        private void size_changed(object sender, SizeChangedEventArgs e)
        {
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
            gridPopup.Visibility = Visibility.Hidden;
            gridNote.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;
            Console.WriteLine(PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo.Equals(view.GetCurrentPageNumber())).Count());
            if (PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo.Equals(view.GetCurrentPageNumber())).Count() > 0)
            {
                RemoveNoteIcons();
                NoteIconSet();
            }
        }
        /// <summary>
        /// Hides every overlay panel in one call; the mouse-down handler uses it when the user
        /// clicks on the page.
        /// </summary>
        public void hideScreeens()
        {
            gridPopup.Visibility = Visibility.Hidden;
            gridNote.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;
            sidebarBorder.Visibility = Visibility.Hidden;
            SettingsBorder.Visibility = Visibility.Hidden;
            searchGridBorder.Visibility = Visibility.Hidden;
            // The CITATIONCLOSED insight is sent only if the citation panel was visible and
            // Scholar is on, so closing an already hidden panel sends nothing.
            if (CitationBorder.IsVisible)
            {
                CitationBorder.Visibility = Visibility.Hidden;
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.CITATIONCLOSED);
                }
            }
            printPreView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts a click gesture. It clears the flags that the mouse-up handler checks and records
        /// the press time and screen position in clicktime, x and y.
        /// </summary>
        private void ViewMouseLeftbuttonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            overlapped = false;
            clicktime = DateTime.Now.TimeOfDay;
            note_clicked = false;
            copy_clicked = false;
            // popoutClicked lets a single click leave the overlays open. The flag is cleared here,
            // so the next click hides them again.
            if (popoutClicked == false)
                hideScreeens();
            else
                popoutClicked = false;
            // MousePosition is in screen coordinates, so x and y are screen pixels rather than
            // positions inside the view.
            Point start = System.Windows.Forms.Control.MousePosition;
            x = start.X;
            y = start.Y;
        }

        /// <summary>
        /// Finishes the gesture started on mouse-down. It either acts on an annotation under the
        /// pointer or treats the release as the end of a text selection.
        /// </summary>
        private void ViewMouseLeftbuttonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var span = DateTime.Now.TimeOfDay - clicktime;
            dragged = false;
            Console.WriteLine(span.TotalMilliseconds);
            // A press held longer than 200 ms counts as a drag. For example, a press at .100 s and
            // a release at .450 s gives 350 ms, so dragged is set to true.
            if (span.TotalMilliseconds > 200)
                dragged = true;
            double marginLeft = 0;
            double marginTop = 0;

            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;

            // ViewPoint is relative to the view control. The sidebar width is subtracted below
            // before any hit test on the page.
            ViewPoint = e.GetPosition(view);
            double sideorg = 0;
            if (sideView.IsVisible)
                sideorg = sideView.ActualWidth;
            // The hit-test X is moved left by the sidebar width and by another 50. A click at X
            // 400 with a 250-wide sidebar tests at X 100.
            Obj obj = view.Current_View.GetAnnotationAt(ViewPoint.X - sideorg - 50, ViewPoint.Y);
            if (obj != null)
            {
                // A click on an annotation is never handled as a selection drag, whatever its
                // duration.
                dragged = false;
                annotEdit = true;
                annot = new pdftron.PDF.Annot(obj);


                if (annot.GetType() == Annot.Type.e_Link)
                {
                    pdftron.PDF.Annots.Link link = new pdftron.PDF.Annots.Link(annot);
                    pdftron.PDF.Action action = link.GetAction();

                    if (action.GetType() == pdftron.PDF.Action.Type.e_GoTo)
                    {
                        if (action.IsValid())
                        {
                            // The zoom is saved before the action runs and set back afterwards if
                            // running the GoTo changed it.
                            double orgzoom = view.GetZoom();
                            clickfromLink = true;
                            int current = view.GetCurrentPageNumber();
                            // The current page is added to History only if it differs from the
                            // last entry. With History [3, 7], a link clicked on page 7 leaves the
                            // list unchanged, while one clicked on page 9 makes it [3, 7, 9].
                            if (OfflineModel.Instance.History.Count > 0)
                            {
                                if (OfflineModel.Instance.History[OfflineModel.Instance.History.Count - 1] != current)
                                    OfflineModel.Instance.History.Add(current);
                            }
                            else
                                OfflineModel.Instance.History.Add(current);
                            // Execute action.
                            view.BackToPage();
                            view.Current_View.ExecuteAction(action);
                            ComboBox_SelectionChanged(null, null);

                            if (view.GetZoom() != orgzoom)
                                view.SetZoom(orgzoom);
                        }
                        // The INTERNALLINK insight is sent for every GoTo link, whether or not its
                        // action was valid.
                        if (OfflineModel.Instance.Scholar)
                        {
                            CCRInsightCall(ScholarInsightType.INTERNALLINK);
                        }
                    }
                    else if (action.GetType() == pdftron.PDF.Action.Type.e_URI)
                    {
                        // The target is read as PDF text from the URI entry of the action
                        // dictionary.
                        string linkUri = action.GetSDFObj().Get("URI").Value().GetAsPDFText();
                        Uri parsedUri;
                        // Only absolute http, https and mailto addresses are handed to the shell.
                        // Any other scheme or an unparsable string opens nothing, but the
                        // EXTERNALLINK insight is still sent.
                        if (Uri.TryCreate(linkUri, UriKind.Absolute, out parsedUri) &&
                            (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps || parsedUri.Scheme == Uri.UriSchemeMailto))
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(parsedUri.AbsoluteUri));
                        }
                        if (OfflineModel.Instance.Scholar)
                        {
                            CCRInsightCall(ScholarInsightType.EXTERNALLINK);
                        }
                    }
                }
                else
                {
                    clickfromLink = false;
                    // Annotation contents hold a type and an id separated by '#', so
                    // "highlight#42" gives type "highlight" and id "42". Search marks and contents
                    // without '#' get no popup.
                    string[] getList = annot.GetContents().Split('#');
                    annotType = getList[0].ToString();
                    if (annotType != "search" && getList.Length > 1)
                    {
                        annotid = getList[1].ToString();
                        ImageBrush backgroundBrush = new ImageBrush();
                        System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                        if (annotType == "highlight")
                        {
                            // marginTop is 0, so the test is whether the press was more than 225
                            // screen pixels from the top. If so, the popup goes above the click
                            // with the imgHighlightBg image; otherwise it goes below with the
                            // TopArrow image.
                            if (y > marginTop + 225)
                            {
                                image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBg.png"));
                                // The left edge sits 0.45 of the popup width left of the click:
                                // with width 320 and x 600, 600 − 64 − 80 = 456. The vertical
                                // offset grows with zoom, 20 per zoom unit above and 10 below.
                                gridhighlight.Margin = new Thickness(x - marginLeft - gridhighlight.Width * 0.2 - gridhighlight.Width / 4.0, y - marginTop - gridhighlight.Height - view.GetZoom() * 20, 0, 0);
                            }
                            else
                            {
                                gridhighlight.Margin = new Thickness(x - marginLeft - gridhighlight.Width * 0.2 - gridhighlight.Width / 4.0, y - marginTop + gridhighlight.Height / 4.0 + view.GetZoom() * 10, 0, 0);
                                image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBgTopArrow.png"));
                            }
                            backgroundBrush.ImageSource = image.Source;
                            gridhighlight.Background = backgroundBrush;
                            HighlightpopupVisiblity = Visibility.Visible;
                            PDFHighlightCommand getSelHighlight = new PDFHighlightCommand();
                            // The id taken from the contents becomes the highlight id, so that
                            // highlight's stored colour can be shown as selected in the popup.
                            getSelHighlight.highlightid = Convert.ToInt64(annotid);
                            setSelectedNoteImage(getSelHighlight.getHighlightColor(), getSelHighlight.getHighlightColor(), "highlight");

                        }
                    }
                }


                // Any annotation click leaves the highlight popup in its wide layout, 320/290 with
                // h7 and h8 shown. The selection path below switches to a narrow layout.
                gridhighlight.Width = 320;
                highlightstack.Width = 290;
                h8.Visibility = Visibility.Visible;
                h7.Visibility = Visibility.Visible;

            }
            else
            {
                // On a click in an empty area, annotEdit stays set only while a note or highlight
                // mode is pending.
                if (!ToNote && !ToHighlight)
                    annotEdit = false;
                if (note_clicked == false)
                {
                    if (view != null)
                    {
                        OfflineModel.Instance.pdfSelectedText = "";
                        // The page under the pointer is found with the sidebar offset only,
                        // without the extra 50 used in the annotation hit test.
                        int page = view.Current_View.GetPageNumberFromScreenPt(ViewPoint.X - sideorg, ViewPoint.Y);
                        PDFViewWPF.Selection selectedText = view.Current_View.GetSelection(page);
                        // The selected text is stored on OfflineModel for use outside this
                        // handler. It is reset to "" first so that an earlier selection does not
                        // carry over.
                        OfflineModel.Instance.pdfSelectedText = selectedText.GetAsUnicode();

                        // The copy configuration is read for the current book. Only when pub_Name
                        // matches the zalleNor_Reader resource are the copy counters loaded, and
                        // they come from the first row of the result.
                        DataTable dtDatas = DBQueryManager.Instance.getCopyConfiguration(ReaderViewModel.Instance.Book.site_id, ReaderViewModel.Instance.Book.user_id, Convert.ToInt64(ReaderViewModel.Instance.Book.dams_id));
                        if (OfflineModel.Instance.pub_Name == WinOfflineReader.Properties.Resources.zalleNor_Reader)
                        {
                            OfflineModel.Instance.copyTextLength = Convert.ToInt64(dtDatas.Rows[0]["currentCopy"].ToString());
                            OfflineModel.Instance.copyLimit = Convert.ToInt64(dtDatas.Rows[0]["copyLimit"].ToString());
                        }

                        // GetQuads returns eight numbers per selected text rectangle, the x,y
                        // pairs of its four corners.
                        double[] quads = view.Current_View.GetSelection(page).GetQuads();
                        StringBuilder builder = new StringBuilder();

                        if (quads.Length != 0)
                        {
                            for (int i = 0; i < quads.Length; i++)
                            {
                                builder.Append(quads[i]);
                                if ((((quads.Length - 1) != i)))
                                {
                                    builder.Append(",");
                                }
                            }
                        }

                        // The number of rectangles is the value count divided by 8, so 24 values
                        // give 3. With none, the selection is cleared and the method returns
                        // early, before the popup layout reset and the grid refreshes at its end.
                        int quad_vals = quads.Length / 8;
                        if (quad_vals == 0)
                        {
                            view.Current_View.ClearSelection();
                            view.ToolManager.ClearSelectedTextHighlighting();
                            return;
                        }
                        // Quads with no text fall through to the drag branch. That branch only
                        // resets dragged.
                        if (OfflineModel.Instance.pdfSelectedText != "")
                        {
                            // If overlapped was set during this press, the selection is discarded
                            // and a toast says a note or highlight already exists there.
                            if (overlapped)
                            {
                                Toast.Show(WinOfflineReader.Properties.Resources.NtOrHlAllreadyExist);
                                view.Current_View.ClearSelection();
                                view.ToolManager.ClearSelectedTextHighlighting();
                            }
                            else
                            {
                                if (quads.Length == 0)
                                {
                                    view.Current_View.ClearSelection();
                                    view.ToolManager.ClearSelectedTextHighlighting();
                                    Toast.Show(WinOfflineReader.Properties.Resources.Please_select_properly);
                                }
                                else {
                                    // The anchor uses two corners of the first rectangle, values
                                    // 0–1 and values 4–5. These are changed from page space to
                                    // screen space below.
                                    double q0 = quads[0];
                                    double q1 = quads[1];
                                    double q6 = quads[4];
                                    double q7 = quads[5];
                                    Console.WriteLine(quads.Count());
                                    for (int j = 0; j < quad_vals; j++)
                                    {
                                        int q = j * 8;
                                        double q0_0 = quads[q];
                                        double q0_1 = quads[q + 1];

                                        double q0_2 = quads[q + 2];

                                        double q0_5 = quads[q + 5];
                                    }

                                    view.Current_View.ConvPagePtToScreenPt(ref q0, ref q1, page);
                                    view.Current_View.ConvPagePtToScreenPt(ref q6, ref q7, page);

                                    // The anchor X is the midpoint of the two converted X values,
                                    // plus the sidebar width, minus 35. Screen X 200 and 400 with
                                    // no sidebar give 265, so the popup's left edge is 265 −
                                    // MinWidth/2 + 90.
                                    double resizableLength = (q0 + q6) / 2 + sideorg + marginLeft - 35;
                                    ImageBrush backgroundBrush = new ImageBrush();
                                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                                    ImageBrush backgroundAddNoteBrush = new ImageBrush();
                                    System.Windows.Controls.Image noteimage = new System.Windows.Controls.Image();
                                    // If the selection starts more than 225 pixels down, the
                                    // popups go above it at q1 − height + 40. Otherwise they go
                                    // below it, measured from q7. The note background uses
                                    // imgAddNoteBg only from 325 pixels down.
                                    if (q1 > marginTop + 225)
                                    {
                                        image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBg.png"));
                                        if (q1 >= marginTop + 325)
                                        {
                                            noteimage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBg.png"));
                                        }
                                        else
                                        {
                                            noteimage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBgTop.png"));
                                        }

                                        gridhighlight.Margin = new Thickness(resizableLength - gridhighlight.Width / 2 + 90, q1 - gridhighlight.Height + 40, 0, 0);
                                        // Forces a pending layout pass before gridPopup's size
                                        // properties are used to place it.
                                        gridPopup.UpdateLayout();
                                        gridPopup.Margin = new Thickness(resizableLength - gridPopup.MinWidth / 2 + 90, q1 - gridPopup.Height + 40, 0, 0);
                                        var lftMargin = 20;
                                        // promtAuto gets a left margin of 10 instead of 20 when
                                        // the note or the highlight feature is turned off.
                                        if (!OfflineModel.Instance.noteFeautureEnabled || !OfflineModel.Instance.highlightFeautureEnabled)
                                            lftMargin = 10;
                                        promtAuto.Margin = new Thickness(lftMargin, 0, 10, 0);



                                    }
                                    else
                                    {
                                        gridPopup.Margin = new Thickness(resizableLength - gridPopup.MinWidth / 2 + 90, q7 + gridPopup.Height - 20, 0, 0);
                                        gridhighlight.Margin = new Thickness(resizableLength - gridhighlight.Width / 2 + 90, q7 + gridhighlight.Height - 20, 0, 0);

                                        image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBgTopArrow.png"));
                                        noteimage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBgTop.png"));
                                    }

                                    // In single-page mode the note panel is centred on the primary
                                    // screen. In facing mode its edge sits on the screen's centre
                                    // line, on the same half as the click: the right half if
                                    // ViewPoint.X is past the middle, otherwise the left half.
                                    if (isSinglePage)
                                    {
                                        gridNote.Margin = new Thickness(SystemParameters.PrimaryScreenWidth / 2 - (gridNote.Height / 2), SystemParameters.PrimaryScreenHeight / 2 - (gridNote.Height / 2), 0, 0);
                                    }
                                    else
                                    {
                                        if (Convert.ToDouble(ViewPoint.X) > (SystemParameters.PrimaryScreenWidth / 2))
                                        {
                                            gridNote.Margin = new Thickness(SystemParameters.PrimaryScreenWidth / 2, SystemParameters.PrimaryScreenHeight / 2 - gridNote.Height / 2, 0, 0);
                                        }
                                        else
                                        {
                                            gridNote.Margin = new Thickness(SystemParameters.PrimaryScreenWidth / 2 - gridNote.Width, SystemParameters.PrimaryScreenHeight / 2 - gridNote.Height / 2, 0, 0);
                                        }
                                    }
                                    backgroundBrush.ImageSource = image.Source;
                                    backgroundAddNoteBrush.ImageSource = noteimage.Source;
                                    gridNote.Background = backgroundAddNoteBrush;
                                    gridPopup.Background = backgroundBrush;
                                    gridhighlight.Background = backgroundBrush;

                                    // The narrow 250/220 highlight layout with h7 and h8 hidden is
                                    // used for the popup over a new selection.
                                    h8.Visibility = Visibility.Hidden;
                                    h7.Visibility = Visibility.Hidden;
                                    gridhighlight.Width = 250;
                                    highlightstack.Width = 220;
                                    // The popup appears only if at least one of highlight, note or
                                    // copy is enabled. A copy click during this gesture hides it
                                    // again.
                                    if (OfflineModel.Instance.highlightFeautureEnabled == true || OfflineModel.Instance.noteFeautureEnabled || OfflineModel.Instance.copyFeautureEnabled)
                                    {
                                        gridPopup.Visibility = Visibility.Visible;
                                    }
                                    if (copy_clicked == true)
                                        gridPopup.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                        else
                        if (dragged == true)
                        {

                            dragged = false;

                        }
                        // Whatever branch ran above, this path ends with the wide highlight layout
                        // and refreshes the highlight and note lists.
                        gridhighlight.Width = 320;
                        highlightstack.Width = 290;
                        h8.Visibility = Visibility.Visible;
                        h7.Visibility = Visibility.Visible;

                        RefreshHighlightGrid();
                        RefreshNoteGrid();
                    }
                }
            }
            // overlapped is cleared so it affects only one release.
            overlapped = false;
        }
        /// <summary>
        /// Passes the search to the current view. Results come back later through
        /// FindTextFinishedHandler, which hands them to the find dialog if it is open.
        /// </summary>
        public void FindText(String str, bool match_case, bool match_whole_word, bool search_up, bool reg_exp)
        {
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;

            if (view != null)
            {
                view.FindText(str, match_case, match_whole_word, search_up, reg_exp);
            }
        }

        public void UpdateSidewindowButtons()
        {

        }

        /// <summary>
        /// Copies the view's ZoomLevel into the slider and the text box; if PDFGrid does not hold a
        /// PDFViewControl, nothing is updated.
        /// </summary>
        public void UpdateZoomState()
        {
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
            if (view == null)
                return;
            SetZoomValue(view.ZoomLevel);
            this.Focus();
        }

        public void SetZoomValue(double zoom)
        {
            // Forwarding is turned off while the slider is set from code, so
            // slider_zoom_ValueChanged does not write the same zoom back to the view. It is turned
            // on again right after.
            _sliderShouldForwardValue = false;
            slider_zoom.Value = zoom;
            _sliderShouldForwardValue = true;
            string value = String.Format("{0,0:1}", zoom);
            // The text box shows the zoom as a percentage with at most one decimal place: 1.255
            // shows as "125.5" and 1.0 as "100".
            txtbox_zoom.Text = String.Format("{0:0.#}", (zoom * 100));
            this.Focus();
        }


        public void FindTextFinishedHandler(PDFViewWPF viewer, bool found, PDFViewWPF.Selection selection)
        {
            if (_findTextDialog != null)
            {
                _findTextDialog.TextSearchFinished(viewer, found, selection);
            }
        }

        /// <summary>
        /// Only changes made by the user reach the view, because SetZoomValue turns forwarding off.
        /// Each forwarded change also redraws the note icons.
        /// </summary>
        private void slider_zoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_sliderShouldForwardValue)
            {
                PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
                if (view != null)
                {
                    view.ZoomLevel = slider_zoom.Value;
                    RemoveNoteIcons();
                    NoteIconSet();
                }
            }
        }

        /// <summary>
        /// On Return, an integer in the page box jumps to that page. Text that does not parse is
        /// ignored, and no range check is done here.
        /// </summary>
        private void txtbox_pagenum_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return &&
    !string.IsNullOrWhiteSpace(txtbox_pagenum.Text))
            {
                Int32 num;
                if (Int32.TryParse(txtbox_pagenum.Text, out num))
                {
                    PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
                    if (view != null)
                    {
                        view.SetCurrentPage(num);
                    }
                }
            }
        }

        /// <summary>
        /// The zoom box takes a percentage, so "150" sets ZoomLevel to 1.5. Parsing uses the
        /// current culture's number format.
        /// </summary>
        private void txtbox_zoom_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return &&
    !string.IsNullOrWhiteSpace(txtbox_zoom.Text))
            {
                Double num;
                if (Double.TryParse(txtbox_zoom.Text, out num))
                {
                    PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
                    if (view != null)
                    {
                        view.ZoomLevel = (num / 100);
                    }
                }
            }
        }

        private void btnOpen_Clicked(object sender, RoutedEventArgs e)
        {
        }


        private void btnOpenUrl_Clicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets up a new viewer: it turns on text selection, reads the stored settings and applies
        /// them, then makes the view the only child of PDFGrid. After that the other handlers can
        /// find it at Children[0].
        /// </summary>
        private void LoadViewer(PDFViewControl view, string title)
        {
            view.ToolManager.CreateTool(ToolManager.ToolType.e_text_select, null);

            PDFSettingsCommand setting = new PDFSettingsCommand();
            setting.action = PDFSettingsEvent.GETSETTINGS.Value;
            setting.execute();

            settingsItems = setting.settingsItems;

            // With no stored settings, scroll view is chosen and ADDSETTINGS is run on the same
            // command object. The screen then shows single continuous pages at fit width, with the
            // double-page option disabled.
            if (settingsItems.Count == 0)
            {
                OfflineModel.Instance.PDFViewType = ReaderViewType.SCROLL.Value;
                setting.action = PDFSettingsEvent.ADDSETTINGS.Value;
                setting.execute();

                brightness_slider.Value = BrightnessLevel.DefaultBrigthtness.Value;
                scrollTick.Visibility = Visibility.Visible;
                swipeTick.Visibility = Visibility.Hidden;
                singleTick.Visibility = Visibility.Visible;
                doubleTick.Visibility = Visibility.Hidden;
                isSinglePage = true;
                swipeEnable = false;

                doublePage.IsEnabled = false;

                // The presentation mode and the view mode are each changed only when they differ
                // from the current ones.
                if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_single_continuous))
                {
                    view.PageSingleContinuous();
                }
                if (!(view.Current_View.GetPageViewMode() == PDFViewWPF.PageViewMode.e_fit_width))
                    view.Current_View.SetPageViewMode(PDFViewWPF.PageViewMode.e_fit_width);
            }
            else
            {

                brightness_slider.Value = settingsItems[0].brightness;

                // Only the first stored settings row is used. Scroll view always means single
                // continuous pages at fit width, with the double-page and cover controls disabled
                // at half opacity, while the cover icons still show the stored choice.
                if (settingsItems[0].pdfView == ReaderViewType.SCROLL.Value)
                {
                    isSinglePage = true;
                    singleTick.Visibility = Visibility.Visible;
                    doubleTick.Visibility = Visibility.Hidden;



                    view.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    OfflineModel.Instance.PDFViewType = ReaderViewType.SCROLL.Value;
                    scrollTick.Visibility = Visibility.Visible;
                    swipeTick.Visibility = Visibility.Hidden;
                    nextPage.Visibility = Visibility.Hidden;
                    prevgrid.Visibility = Visibility.Hidden;
                    swipeEnable = false;
                    if (settingsItems[0].coverView == "On")
                    {
                        coverEnable = true;
                        imgCover.Visibility = Visibility.Visible;
                        imgNoCover.Visibility = Visibility.Hidden;

                    }
                    else
                    {
                        coverEnable = false;

                        imgCover.Visibility = Visibility.Hidden;
                        imgNoCover.Visibility = Visibility.Visible;

                    }
                    doublePage.IsEnabled = false;
                    coverGrid.IsEnabled = false;

                    doublePage.Opacity = 0.5;
                    coverGrid.Opacity = 0.5;

                    screenFit.SelectedIndex = 0;
                    if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_single_continuous))
                    {
                        view.PageSingleContinuous();
                    }
                    if (!(view.Current_View.GetPageViewMode() == PDFViewWPF.PageViewMode.e_fit_width))
                        view.Current_View.SetPageViewMode(PDFViewWPF.PageViewMode.e_fit_width);
                }
                else
                {
                    // Swipe view depends on the cover choice. With the cover on, a double-page
                    // view uses facing-with-cover; with it off, plain facing. Either way, a
                    // single-page view uses single page.
                    if (settingsItems[0].pdfView == ReaderViewType.SWIPE.Value && settingsItems[0].coverView == "On")
                    {

                        OfflineModel.Instance.PDFViewType = ReaderViewType.SWIPE.Value;
                        swipeEnable = true;
                        scrollTick.Visibility = Visibility.Hidden;
                        swipeTick.Visibility = Visibility.Visible;
                        coverEnable = true;
                        imgCover.Visibility = Visibility.Visible;
                        imgNoCover.Visibility = Visibility.Hidden;
                        if (settingsItems[0].pageView == PageType.SINGLE.Value)
                        {
                            singleTick.Visibility = Visibility.Visible;
                            doubleTick.Visibility = Visibility.Hidden;

                            if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_single_page))
                            {
                                view.PageSingle();
                            }
                        }
                        else
                        {
                            singleTick.Visibility = Visibility.Hidden;
                            doubleTick.Visibility = Visibility.Visible;
                            if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_facing_cover))
                            {
                                view.PageFacingCover();
                            }
                        }
                    }
                    else if (settingsItems[0].pdfView == ReaderViewType.SWIPE.Value && settingsItems[0].coverView == "Off")
                    {
                        OfflineModel.Instance.PDFViewType = ReaderViewType.SWIPE.Value;
                        swipeEnable = true;
                        scrollTick.Visibility = Visibility.Hidden;
                        swipeTick.Visibility = Visibility.Visible;
                        coverEnable = false;
                        imgCover.Visibility = Visibility.Hidden;
                        imgNoCover.Visibility = Visibility.Visible;
                        if (settingsItems[0].pageView == PageType.SINGLE.Value)
                        {
                            singleTick.Visibility = Visibility.Visible;
                            doubleTick.Visibility = Visibility.Hidden;
                            if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_single_page))
                            {
                                view.PageSingle();
                            }
                        }
                        else
                        {
                            singleTick.Visibility = Visibility.Hidden;
                            doubleTick.Visibility = Visibility.Visible;
                            if (!(view.Current_View.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_facing))
                            {
                                view.PageFacing();
                            }
                        }

                    }
                    // These lines run for any non-scroll view, including a pdfView value that
                    // matched neither swipe case. In that case only the controls are enabled and
                    // fit page is applied.
                    doublePage.IsEnabled = true;
                    coverGrid.IsEnabled = true;

                    doublePage.Opacity = 1;
                    coverGrid.Opacity = 1;

                    // Non-scroll views select the second screen-fit entry and switch the view to
                    // fit page if it is not already.
                    screenFit.SelectedIndex = 1;
                    if (view.Current_View.GetPageViewMode() != PDFViewWPF.PageViewMode.e_fit_page)
                        view.FitPage();
                }

            }

            view.UpdatePresentationModeButtonStates();
            view.Background = System.Windows.Media.Brushes.White;
            // Any previous viewer is removed, so PDFGrid holds exactly this view.
            PDFGrid.Children.Clear();
            PDFGrid.Children.Add(view);

            // Here the icons are redrawn if any note exists at all, not only notes on the current
            // page.
            if (PDFViewModel.Instance.PdfNoteArrColl.Count > 0)
            {
                RemoveNoteIcons();
                NoteIconSet();
            }
        }

        /// <summary>
        /// Steps back one page and redraws the note icons for the newly shown page.
        /// </summary>
        private void btn_Prev_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
            if (view != null)
            {
                view.PrevPage();
                RemoveNoteIcons();
                NoteIconSet();
            }
        }

        /// <summary>
        /// Steps forward one page and redraws the note icons for the newly shown page.
        /// </summary>
        private void btn_Next_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl view = PDFGrid.Children[0] as PDFViewControl;
            if (view != null)
            {

                view.NextPage();
                RemoveNoteIcons();
                NoteIconSet();

            }
        }

    }
}
