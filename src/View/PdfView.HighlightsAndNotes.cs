#pragma warning disable 0108

namespace WinOfflineReader.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using WinOfflineReader.Model;
    using WinOfflineReader.Enum;
    using System.Security.Cryptography;
    using Ionic.Zip;
    using pdftron.SDF;
    using System.IO.IsolatedStorage;
    using WinOfflineReader.Services;
    using System.Net.Sockets;
    using System.Net.NetworkInformation;
    using pdftron.PDF;
    using Amazon;
    using System.Resources;

    /// <summary>
    /// PdfView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PdfView : System.Windows.Controls.UserControl
    {
        // highlight color chage by click
        private void h3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 선택한 하이라이트 색상 지정
            OfflineModel.Instance.defaultColorCode = 3;
            // The viewer is taken as the first child of PDFGrid and cast to PDFViewControl; every
            // handler in this file reads it the same way.
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];

            // With no viewer, the highlight and the side-panel call are skipped, but the popup
            // below is still collapsed and the Scholar insight is still sent.
            if (viewControl != null)
            {
                // annotEdit chooses between working on the existing annotation in annot and
                // highlighting the current text selection, which passes null in its place.
                if (annotEdit)
                {
                    // ToHighlight asks for the edited annotation to be turned into a highlight of
                    // colour 3, not just recoloured; after that the note popup is reset and the
                    // note icons are removed and set again.
                    if (ToHighlight)
                    {
                        viewControl.ToHighlight(3, annot);
                        // cancelNote_Click does not use sender or e, so passing the mouse event
                        // through is harmless; it resets the note swatches, empties txtNote and
                        // collapses gridNote.
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        // Clearing the flag means a later swatch click while still editing takes
                        // the textHighlight branch and only recolours.
                        ToHighlight = false;
                    }
                    else
                    {
                        // The edited annotation keeps its kind and gets colour 3.
                        viewControl.textHighlight(3, annot);
                    }
                }
                else
                    viewControl.textHighlight(3, null);

                // sideView.addHighlight runs after both new and edited highlights, but not when no
                // viewer was found.
                sideView.addHighlight();
            }

            // The popup is hidden in every case, including when no viewer was found.
            HighlightpopupVisiblity = Visibility.Collapsed;
            // For Scholar users each swatch click reports HIGHLIGHTUPDATE, whether it made a new
            // highlight, recoloured one or converted one.
            if (OfflineModel.Instance.Scholar)
            {                
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }
        }
        
        // highlight color chage by click
        private void h4_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 선택한 하이라이트 색상 지정
            OfflineModel.Instance.defaultColorCode = 4;
            // Same flow as h3 with code 4; since 4 was stored first, a later RefreshHighlightGrid
            // marks h4 with imgHighlightSel103.png.
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];

            if (viewControl != null)
            {
                // annot is only used when annotEdit is set; otherwise the selection is highlighted
                // with null.
                if (annotEdit)
                {
                    // Conversion path: after ToHighlight(4, annot) the note popup is reset and the
                    // icons rebuilt, as in h3.
                    if (ToHighlight)
                    {
                        viewControl.ToHighlight(4, annot);
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        // Without this reset, the next colour click during the same edit would
                        // convert again instead of recolouring.
                        ToHighlight = false;
                    }
                    else
                    {
                        // Recolours the edited annotation to code 4.
                        viewControl.textHighlight(4, annot);
                    }
                }
                else
                    viewControl.textHighlight(4, null);

                // Runs for both branches above, so the side panel sees new and edited highlights
                // alike.
                sideView.addHighlight();
            }

            HighlightpopupVisiblity = Visibility.Collapsed;
            // The insight is sent even when the viewer was missing and nothing was highlighted.
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }
        }

        // highlight color chage by click      
        private void h5_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 선택한 하이라이트 색상 지정
            OfflineModel.Instance.defaultColorCode = 5;

            // Code 5 is stored before the viewer lookup, so the choice is kept as the default even
            // if no viewer is found.
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];

            if (viewControl != null)
            {
                // Edit mode works on annot; otherwise a new highlight of colour 5 is made on the
                // selection.
                if (annotEdit)
                {
                    if (ToHighlight)
                    {
                        // Converts the edited annotation to a colour-5 highlight, then resets the
                        // note popup and rebuilds the note icons.
                        viewControl.ToHighlight(5, annot);
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        // Reset so a following click on another swatch only recolours.
                        ToHighlight = false;
                    }
                    else
                    {
                        // Recolours the edited annotation to code 5.
                        viewControl.textHighlight(5, annot);
                    }
                }
                else
                    viewControl.textHighlight(5, null);

                // Called after either edit branch or a new highlight.
                sideView.addHighlight();
            }

            //popup창 감춤
            HighlightpopupVisiblity = Visibility.Collapsed;
            // Scholar users get HIGHLIGHTUPDATE for every click here, also when no viewer was
            // present.
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }
        }

        // highlight color chage by click
        private void h6_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 선택한 하이라이트 색상 지정
            OfflineModel.Instance.defaultColorCode = 6;
            // Same flow with code 6, the last highlight swatch; RefreshHighlightGrid would then
            // mark h6 with imgHighlightSel105.png.
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];

            if (viewControl != null)
            {
                // annotEdit picks the edited annotation; otherwise null makes textHighlight act on
                // the selection.
                if (annotEdit)
                {
                    if (ToHighlight)
                    {
                        // Converts annot to a colour-6 highlight, then resets the note popup and
                        // note icons as the other swatches do.
                        viewControl.ToHighlight(6, annot);
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        // Clearing ToHighlight keeps a second click from converting again.
                        ToHighlight = false;
                    }
                    else
                    {
                        // Recolours the edited annotation to code 6.
                        viewControl.textHighlight(6, annot);
                    }
                }
                else
                    viewControl.textHighlight(6, null);

                // Side panel update for both new and edited highlights.
                sideView.addHighlight();
            }

            //popup창 감춤
            HighlightpopupVisiblity = Visibility.Collapsed;
            // Reported for Scholar users whatever branch ran above.
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }
        }

        // addNote popup event
        private void cancelNote_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // 노트 팝업창 초기화
            N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
            // All seven note swatches get their Nor image so none shows as selected; note_color
            // and defaultColorCode are left unchanged, so the next save without a new pick keeps
            // the last colour.
            N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
            N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
            N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
            N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
            N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
            N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
            // saveNote_Click reads txtNote.Text before calling this method; this line empties the
            // box, so it must keep running after the text has been used.
            txtNote.Text = "";
            // Hides the note popup; the highlight popup is handled separately through
            // HighlightpopupVisiblity.
            gridNote.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Saves the text in txtNote as a note with the colour in note_color, either as a new note
        /// on the selection or by changing or converting the annotation in annot. Each path resets
        /// the popup through cancelNote_Click after the viewer call, then updates sideView and the
        /// note icons.
        /// </summary>
        private void saveNote_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only an exactly empty string is refused; then nothing happens and the popup stays
            // open. Text made of spaces is passed on.
            if (txtNote.Text != "")
            {
                // Same viewer lookup as the highlight handlers; with no viewer, nothing is saved
                // and the popup stays as it is.
                PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];

                if (viewControl != null)
                {
                    if (annotEdit)
                    {
                        // ToNote asks for the edited annotation to be turned into a note; this
                        // path sends no Scholar insight.
                        if (ToNote)
                        {
                            // txtNote.Text is passed here, before cancelNote_Click on the next
                            // line empties it.
                            viewControl.ToNote(txtNote.Text, note_color, annot);
                            cancelNote_Click(sender, e);
                            // In this path the note icons are removed and set here and again after
                            // sideView.addNote below.
                            RemoveNoteIcons();
                            NoteIconSet();
                            // Cleared so a later save while still editing takes the textNote
                            // branch.
                            ToNote = false;
                        }
                        else
                        {
                            // Changing an existing annotation passes both annot and annotid.
                            viewControl.textNote(txtNote.Text, note_color, annot, annotid);
                            cancelNote_Click(sender, e);
                            if (OfflineModel.Instance.Scholar)
                            {
                                // Changing a note reports NOTEUPDATE only.
                                CCRInsightCall(ScholarInsightType.NOTEUPDATE);
                            }

                        }
                    }
                    else
                    {
                        // A new note passes null for the annotation but still passes annotid as it
                        // stands.
                        viewControl.textNote(txtNote.Text, note_color, null, annotid);
                        cancelNote_Click(sender, e);

                        if (OfflineModel.Instance.Scholar)
                        {
                            // A new note reports two insights, NOTEADD first and then NOTESAVE.
                            CCRInsightCall(ScholarInsightType.NOTEADD);
                            CCRInsightCall(ScholarInsightType.NOTESAVE);
                        }
                    }
                    // All three branches reach this point, so every non-empty save with a viewer
                    // updates the side panel and sets the note icons again.
                    sideView.addNote();
                    RemoveNoteIcons();
                    NoteIconSet();
                }
            }
        }

        /// <summary>
        /// Shows which of the six highlight swatches matches the shared default code, giving it the
        /// Sel image and the rest Nor images. Each image number is the code plus 99; for example,
        /// code 4 gives h4 imgHighlightSel103.png. Only the images change; no colour is applied.
        /// </summary>
        public void RefreshHighlightGrid()
        {
            // The code may also come from a note swatch, and RefreshNoteGrid accepts 7, for which
            // this grid has no swatch.
            switch (OfflineModel.Instance.defaultColorCode)
            {
                case 1:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
                case 2:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
                case 3:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
                case 4:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
                case 5:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
                case 6:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel105.png"));
                    break;
                // Any other code, 7 included, shows all six swatches unselected.
                default:
                    h1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    h2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    h3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    h4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    h5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    h6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    break;
            }
        }

        /// <summary>
        /// Marks the note swatch for the shared default code and sets note_color from it, so a save
        /// made without picking a swatch still has a colour. The note grid has seven swatches using
        /// images 100 to 106, one more than the highlight grid. For codes 1 to 7, note_color equals
        /// the code.
        /// </summary>
        public void RefreshNoteGrid()
        {
            // The code is shared with the highlight swatches: after h5 stores 5, this selects N5
            // with imgHighlightSel104.png and sets note_color to 5.
            switch (OfflineModel.Instance.defaultColorCode)
            {
                case 1:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 1;
                    break;
                case 2:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 2;
                    break;
                case 3:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 3;
                    break;
                case 4:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 4;
                    break;
                case 5:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 5;
                    break;
                case 6:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 6;
                    break;
                case 7:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel106.png"));
                    note_color = 7;
                    break;
                // An unknown code shows the fourth swatch selected and uses colour 4. Every branch
                // here leaves note_color between 1 and 7.
                default:
                    N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
                    N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
                    N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
                    N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel103.png"));
                    N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
                    N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
                    N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
                    note_color = 4;
                    break;
            }
        }

        // note color chage
        private void N1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks N1 as selected, sets note_color to 1 and copies it into the shared default
            // code. Nothing is saved until saveNote_Click runs.
            N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel100.png"));
            N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
            N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
            N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
            N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
            N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
            N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
            note_color = 1;
            // Because of this write, a later RefreshHighlightGrid marks h1 as selected and a later
            // RefreshNoteGrid selects N1 again.
            OfflineModel.Instance.defaultColorCode = note_color;
        }

        // note color chage
        private void N2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The clicked swatch is set first and the rest after; the order has no effect, as each
            // image belongs to its own control.
            N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel101.png"));
            N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
            N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor102.png"));
            N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
            N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
            N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
            N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
            note_color = 2;
            // Shares the note choice, 2, with the highlight grid through the default code.
            OfflineModel.Instance.defaultColorCode = note_color;
        }

        // note color chage
        private void N3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selects N3 with imgHighlightSel102.png and clears the other six.
            N3.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightSel102.png"));
            N1.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor100.png"));
            N2.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor101.png"));
            N4.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor103.png"));
            N5.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor104.png"));
            N6.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor105.png"));
            N7.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgHighlightNor106.png"));
            note_color = 3;
            // A later RefreshHighlightGrid then marks h3 as selected, the same swatch that
            // h3_MouseLeftButtonDown sets.
            OfflineModel.Instance.defaultColorCode = note_color;
        }
    }
}
