/*
 * Toolbar, settings-panel and popup handlers for the reader's PDF view, each forwarding a click to
 * the viewer control held as the first child of PDFGrid. Zoom steps snap to 20% increments and
 * enable or disable the zoom buttons. Tool buttons switch the ToolManager's active tool. The
 * scroll, swipe and cover handlers share the swipeEnable, isSinglePage and coverEnable fields to
 * pick one of six page layouts and save the choice through PDFSettingsCommand. The highlight,
 * colour and copy handlers share the annot, annotEdit and ToHighlight fields, and the copy handler
 * enforces a running character quota for one publisher.
 */
using pdftron.PDF.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Commands;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System.Windows;
using pdftron.Common;
using pdftron.PDF;
using WinOfflineReader.Enum;
using System.Windows.Threading;
using WinOfflineReader.Managers;
using WinOfflineReader.Properties;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raises zoom to the next multiple of 20%, keeps it applied only within 50%–300%, and
        /// updates the button states and the percentage label.
        /// </summary>
        private void btn_ZoomIn_Clicked(object sender, RoutedEventArgs e)
        {
            // Every handler reads the viewer from PDFGrid.Children[0]; the cast is repeated in
            // each handler instead of being stored in a field.
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            var currentZoom = current_view.GetZoom() * 100;
            // Truncating the quotient snaps a zoom that is between steps down to its step before
            // adding one; for example 1.1 gives 110 / 20 = 5.5, then 5, then 6, so 1.2.
            var newZoom = (int)(currentZoom / 20);
            newZoom = newZoom + 1;

            // Dividing by 100 turns the step count back into a zoom factor, so 6 steps become 1.2
            // and 15 steps become exactly 3.0, which the equality test below catches.
            currentZoom = (double)(newZoom * 20) / 100;
            {
                if (currentZoom == 3)
                {
                    btnZoomIn.IsEnabled = false;
                }
                if (currentZoom == 0.5)
                {
                    btnZoomOut.IsEnabled = false;
                }
                // Inside the open range both buttons are enabled again, undoing an earlier disable
                // at either end.
                if (currentZoom > 0.5 && currentZoom < 3)
                {
                    btnZoomOut.IsEnabled = true;
                    btnZoomIn.IsEnabled = true;
                }

            }

            // SetZoom is called only inside the range; a value past 3.0 still reaches the label
            // line below but leaves the viewer's zoom as it was.
            if (currentZoom >= 0.5 && currentZoom <= 3)
            {
                btnZoomOut.IsEnabled = true;
                current_view.SetZoom(currentZoom);
            }

            // The label shows the factor as a percentage, for example 1.2 becomes "120%".
            screenFit.Text = ((double)(currentZoom * 100)).ToString() + "%";

            // In Scholar mode each zoom-in sends three insight events: font size increased, zoom,
            // and font size change.
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.FONTSIZEINCREASED);
                CCRInsightCall(ScholarInsightType.ZOOM);
                CCRInsightCall(ScholarInsightType.FONTSIZECHANGE);
            }
        }

        /// <summary>
        /// Lowers zoom to the previous multiple of 20%, never below 50%, with the same button and
        /// label updates as zoom in.
        /// </summary>
        private void btn_ZoomOut_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            var currentZoom = current_view.GetZoom() * 100;
            // The same truncation applies: 1.0 gives 5 steps, minus one is 4, so 0.8; from 0.6, 3
            // steps minus one is 2, giving 0.4.
            var newZoom = (int)(currentZoom / 20);
            newZoom = newZoom - 1;

            currentZoom = (double)(newZoom * 20) / 100;
            {
                if (currentZoom == 3)
                {
                    btnZoomIn.IsEnabled = false;
                }
                // Results under the floor, such as the 0.4 from 0.6, are clamped to 0.5, so the
                // next test disables zoom out.
                if (currentZoom < 0.5)
                {
                    currentZoom = 0.5;
                }
                if (currentZoom == 0.5)
                {
                    btnZoomOut.IsEnabled = false;
                }
                // Both buttons are re-enabled only above 0.6, so stepping down to 0.6 leaves the
                // current button states untouched.
                if (currentZoom > 0.6 && currentZoom < 3)
                {
                    btnZoomOut.IsEnabled = true;
                    btnZoomIn.IsEnabled = true;
                }

            }

            if (currentZoom >= 0.5 && currentZoom <= 3)
            {
                current_view.SetZoom(currentZoom);
            }

            screenFit.Text = ((double)(currentZoom * 100)).ToString() + "%";
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.FONTSIZECHANGE);
                CCRInsightCall(ScholarInsightType.ZOOM);
                CCRInsightCall(ScholarInsightType.FONTSIZEDECREASED);
            }
        }

        /// <summary>
        /// The exit button passes its sender and arguments unchanged to ReaderEvent, the same event
        /// the back-to-shelf handler raises.
        /// </summary>
        private void btnExit_Clicked(object sender, RoutedEventArgs e)
        {
            ReaderEvent(sender, e);
        }

        /// <summary>
        /// The page-navigation, rotation, fit and layout handlers below each call one matching
        /// viewer method, guarded by a null check on the fetched viewer.
        /// </summary>
        private void btn_LastPage_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.LastPage();
            }
        }

        private void btn_FirstPage_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.FirstPage();
            }
        }

        private void btn_RotateCCW_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.RotateCounterClockwise();
            }
        }

        private void btn_RotateCW_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.RotateClockwise();
            }
        }

        private void FitWidth_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.FitWidth();
            }
        }

        private void FitPageClicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.FitPage();
            }
        }

        private void SinglePage_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageSingle();
            }
        }

        private void SingleContinuous_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageSingleContinuous();
            }
        }

        private void Facing_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageFacing();
            }
        }

        private void FacingContinuous_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageFacingContinuous();
            }
        }

        private void FacingCoverContinuous_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageFacingCoverContinous();
            }
        }

        private void FacingCover_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.PageFacingCover();
            }
        }

        /// <summary>
        /// Asks the viewer to close its navigation bar; no field in this file changes.
        /// </summary>
        private void btnCollapsed_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.CloseNavibar();
            }
        }

        /// <summary>
        /// Select all and deselect all act on the viewer's text selection through its own methods.
        /// </summary>
        private void btnSelectAll_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.SelectAll();
            }
        }

        private void btnDeselectAll_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.DeselectAll();
            }
        }

        /// <summary>
        /// The tool handlers below replace the ToolManager's active tool; pan, both selection tools
        /// and annotation editing call CreateTool with two arguments.
        /// </summary>
        private void PanTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_pan, null);
            }
        }

        private void TextSelectStruct_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_select, null);
            }
        }

        private void TextSelectRect_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_select_rectangular, null);
            }
        }

        private void AnnotationEditTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_annot_edit, null);
            }
        }

        /// <summary>
        /// The line, shape, ink, text-markup, free-text and sticky-note tools pass an extra true
        /// argument to CreateTool, unlike the pan, selection and edit tools above.
        /// </summary>
        private void LineTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_line_create, null, true);
            }
        }

        private void ArrowTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_arrow_create, null, true);
            }
        }

        private void OvalTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_oval_create, null, true);
            }
        }

        private void RectangleTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_rect_create, null, true);
            }
        }

        private void InkTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_ink_create, null, true);
            }
        }

        private void HighlightTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_highlight, null, true);
            }
        }

        private void UnderlineTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_underline, null, true);
            }
        }

        private void StrikeoutTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_strikeout, null, true);
            }
        }

        private void SquigglyTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_squiggly, null, true);
            }
        }

        private void FreeTextToolTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_text_annot_create, null, true);
            }
        }

        private void StickyNoteTool_Clicked(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.ToolManager.CreateTool(ToolManager.ToolType.e_sticky_note_create, null, true);
            }
        }

        /// <summary>
        /// Leaves the reader for the bookshelf, resetting shared reader state both when a viewer
        /// exists and when it does not.
        /// </summary>
        public void btnPdfShelf_Click(object sender, RoutedEventArgs e)
        {
            PDFViewControl current_view;

            // The child count is checked first because indexing an empty Children collection would
            // throw, so closing is handled even when no document is loaded.
            if (PDFGrid.Children.Count > 0)
            {
                current_view = (PDFViewControl)PDFGrid.Children[0];
            }
            else
            {
                current_view = null;
            }
            // With no viewer there is no page to save, so only the model state is reset before
            // ReaderEvent is raised.
            if (current_view == null)
            {
                // backtoshelfClicked is set, gotoPage and the brightness level are reset, and the
                // note list is emptied, so the next book does not open with this book's notes or
                // settings.
                OfflineModel.Instance.backtoshelfClicked = true;
                OfflineModel.Instance.gotoPage = 0;
                PDFViewModel.Instance.PdfNoteArrColl.Clear();
                OfflineModel.Instance.brightnesslevel = BrightnessLevel.DefaultBrigthtness.Value;
                // Full screen is left first by calling the normal-screen handler directly when its
                // button is showing.
                if (btnNormalcreen.IsVisible)
                    btnNormalScreen_Click(null, null);
                ReaderEvent(sender, e);
            }
            else
            {
                // The current page is saved as the last-read page before the viewer is disposed,
                // because GetCurrentPageNumber cannot be read after Dispose.
                BooksDetailsCommand bookDetail = new BooksDetailsCommand();
                bookDetail.UpdateLastReadPage(current_view.GetCurrentPageNumber(), 0);
                OfflineModel.Instance.backtoshelfClicked = true;
                OfflineModel.Instance.gotoPage = 0;
                PDFViewModel.Instance.PdfNoteArrColl.Clear();
                OfflineModel.Instance.brightnesslevel = BrightnessLevel.DefaultBrigthtness.Value;
                if (btnNormalcreen.IsVisible)
                    btnNormalScreen_Click(null, null);
                // The viewer is disposed before ReaderEvent is raised, so anything that handles
                // the event sees a viewer already released.
                current_view.Dispose();
                ReaderEvent(sender, e);
                // Insight events are sent only on this branch, after navigation; closing with no
                // viewer sends none.
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.BACKTOBOOKSHELF);
                    CCRInsightCall(ScholarInsightType.LASTREADLOCATION);
                    CCRInsightCall(ScholarInsightType.LASTPAGECLICK);
                }
            }

           


        }

        /// <summary>
        /// Dims the page by setting the opacity of an overlay layer from the slider value, then
        /// saves the level.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;

            // Opacity is the inverse of the slider percentage: a value of 60 gives 0.4 and a value
            // of 10 gives 0.9.
            BrightnessLayer.Opacity = 1 - (slider.Value / 100);
            Console.WriteLine(slider.Value / 100);
            // Opacity is capped at 0.8 so the page stays visible; in the example above 0.9 becomes
            // 0.8.
            if (BrightnessLayer.Opacity >= 0.8) BrightnessLayer.Opacity = 0.8;
            // The brightness is saved through PDFSettingsCommand with the UPDATEBRIGHTNESS action
            // and the value truncated to a short, and OfflineModel keeps the unrounded double.
            PDFSettingsCommand setBrightness = new PDFSettingsCommand();
            setBrightness.action = PDFSettingsEvent.UPDATEBRIGHTNESS.Value;
            setBrightness.brightness = (short)brightness_slider.Value;
            OfflineModel.Instance.brightnesslevel = brightness_slider.Value;
            setBrightness.execute();

        }


        /// <summary>
        /// Switches to scroll mode: the double-page and cover controls are disabled and dimmed, and
        /// the layout becomes a continuous variant.
        /// </summary>
        private void scroll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // swipeEnable is the flag the cover handlers read to choose between continuous and
            // paged layouts.
            swipeEnable = false;
            doublePage.IsEnabled = false;
            coverGrid.IsEnabled = false;
            doublePage.Opacity = 0.5;
            coverGrid.Opacity = 0.5;
            // The single-page handler runs first, then fit selection index 0 is chosen.
            single_MouseLeftButtonDown(null, null);
            screenFit.SelectedIndex = 0;
            swipeTick.Visibility = Visibility.Hidden;
            scrollTick.Visibility = Visibility.Visible;
            OfflineModel.Instance.PDFViewType = ReaderViewType.SCROLL.Value;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                // The vertical scrollbar is hidden in scroll mode, while swipe mode sets it to
                // Auto.
                current_view.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                // Continuous layout is picked from the shared flags: single page gives
                // single-continuous; otherwise the cover flag picks facing-cover-continuous or
                // facing-continuous.
                if (isSinglePage)
                {
                    current_view.PageSingleContinuous();
                }
                else
                {
                    if (coverEnable)
                        current_view.PageFacingCoverContinous();
                    else
                        current_view.PageFacingContinuous();
                }
                // UpdatePresentationModeButtonStates is called after each layout change so the
                // viewer's own mode buttons match the new layout.
                current_view.UpdatePresentationModeButtonStates();
            }
            // The previous and next page arrows are hidden because scroll mode pages by scrolling.
            nextPage.Visibility = Visibility.Hidden;
            prevgrid.Visibility = Visibility.Hidden;
            // The view type is saved as SCROLL through the settings command, in addition to
            // OfflineModel.PDFViewType set above.
            PDFSettingsCommand scroll = new PDFSettingsCommand();
            scroll.action = PDFSettingsEvent.UPDATEVIEW.Value;
            scroll.pdfView = ReaderViewType.SCROLL.Value;
            scroll.execute();
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.NAVIGATION);
            }
        }

        /// <summary>
        /// Switches to swipe (paged) mode, the counterpart of the scroll handler: the double-page
        /// and cover controls come back, fit-page is applied, and a non-continuous layout is used.
        /// </summary>
        private void swipe_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            swipeEnable = true;
            doublePage.IsEnabled = true;
            coverGrid.IsEnabled = true;
            doublePage.Opacity = 1;
            coverGrid.Opacity = 1;
            screenFit.SelectedIndex = 1; ;
            // Fit selection index 1 is paired with an immediate fit-page call.
            FitPageClicked(null, null);
            swipeTick.Visibility = Visibility.Visible;
            scrollTick.Visibility = Visibility.Hidden;
            OfflineModel.Instance.PDFViewType = ReaderViewType.SWIPE.Value;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // This uses the same flag choice as scroll mode, mapped to the paged methods
                // PageSingle, PageFacingCover and PageFacing.
                if (isSinglePage)
                {
                    current_view.PageSingle();
                }
                else
                {
                    if (coverEnable)
                        current_view.PageFacingCover();
                    else
                        current_view.PageFacing();
                }
                current_view.UpdatePresentationModeButtonStates();
            }
            // Saves SWIPE as the view type through the settings command.
            PDFSettingsCommand singleswipe = new PDFSettingsCommand();
            singleswipe.action = PDFSettingsEvent.UPDATEVIEW.Value;
            singleswipe.pdfView = ReaderViewType.SWIPE.Value;
            singleswipe.execute();
            // Note icons are removed and set again after the layout change, the same pair the
            // page-turn handlers call.
            RemoveNoteIcons();
            NoteIconSet();
            this.Focus();
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.NAVIGATION);
            }
        }

        /// <summary>
        /// Turns the cover page on, swaps which cover image is shown, reapplies the layout for the
        /// current mode, and saves "On".
        /// </summary>
        private void imgNoCover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            coverEnable = true;
            imgCover.Visibility = Visibility.Visible;
            imgNoCover.Visibility = Visibility.Hidden;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            // swipeEnable decides between paged and continuous methods; in single-page mode the
            // cover flag does not affect which method is called.
            if (swipeEnable)
            {
                if (isSinglePage)
                {
                    current_view.PageSingle();
                }
                else
                {
                    // coverEnable was just set to true, so the facing case here always calls the
                    // cover variant.
                    if (coverEnable)
                        current_view.PageFacingCover();
                    else
                        current_view.PageFacing();
                }
                current_view.UpdatePresentationModeButtonStates();
            }
            else
            {
                if (isSinglePage)
                {
                    current_view.PageSingleContinuous();
                }
                else
                {
                    if (coverEnable)
                        current_view.PageFacingCoverContinous();
                    else
                        current_view.PageFacingContinuous();
                }
                current_view.UpdatePresentationModeButtonStates();
            }
            // The cover setting is saved as the string "On"; the opposite handler saves "Off".
            PDFSettingsCommand singleswipe = new PDFSettingsCommand();
            singleswipe.action = PDFSettingsEvent.UPDATECOVER.Value;
            singleswipe.coverView = "On";
            singleswipe.execute();
        }

        /// <summary>
        /// Turns the cover page off, mirroring the handler above; with coverEnable false the facing
        /// case calls the plain facing layouts.
        /// </summary>
        private void imgCover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            coverEnable = false;
            imgNoCover.Visibility = Visibility.Visible;
            imgCover.Visibility = Visibility.Hidden;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (swipeEnable)
            {
                if (isSinglePage)
                {
                    current_view.PageSingle();
                }
                else
                {
                    if (coverEnable)
                        current_view.PageFacingCover();
                    else
                        current_view.PageFacing();
                }
                current_view.UpdatePresentationModeButtonStates();
            }
            else
            {
                if (isSinglePage)
                {
                    current_view.PageSingleContinuous();
                }
                else
                {
                    if (coverEnable)
                        current_view.PageFacingCoverContinous();
                    else
                        current_view.PageFacingContinuous();
                }
                current_view.UpdatePresentationModeButtonStates();
            }
            PDFSettingsCommand singleswipe = new PDFSettingsCommand();
            singleswipe.action = PDFSettingsEvent.UPDATECOVER.Value;
            singleswipe.coverView = "Off";
            singleswipe.execute();
        }

        /// <summary>
        /// Toggles the settings panel; hideScreeens runs in both branches, so opening it first
        /// closes any other panel.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!SettingsBorder.IsVisible)
            {
                hideScreeens();
                SettingsBorder.Visibility = Visibility.Visible;
                Console.WriteLine("SETTINGCLICK::");
                // The insight event is sent only when the panel opens, not when it closes.
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.SETTINGCLICK);
                }

            }
            else
            {
                hideScreeens();
            }
        }


        /// <summary>
        /// Turning a page first hides the settings screens, the selection popup, the highlight
        /// popup and the note panel, because they belong to the page being left.
        /// </summary>
        private void prevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            hideScreeens();
            gridPopup.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;
            gridNote.Visibility = System.Windows.Visibility.Hidden;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                // After the page changes, note icons are removed and set again for the new page.
                current_view.PrevPage();
                RemoveNoteIcons();
                NoteIconSet();
            }
        }

        /// <summary>
        /// Same as the previous-page handler but moves forward.
        /// </summary>
        private void nextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            hideScreeens();
            gridPopup.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;
            gridNote.Visibility = System.Windows.Visibility.Hidden;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                current_view.NextPage();
                RemoveNoteIcons();
                NoteIconSet();
            }

        }
        public object selection_changed { get; set; }

        /// <summary>
        /// Highlights the current selection in the default colour, finds the annotation that was
        /// created, and arms a one-shot timer that shows the colour popup.
        /// </summary>
        private void highlight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // note_clicked is cleared so later handlers treat this as a highlight rather than a
            // note.
            note_clicked = false;
            gridPopup.Visibility = Visibility.Hidden;
            gridNote.Visibility = Visibility.Hidden;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                // textHighlight returns a list whose second-to-last item is the page number and
                // whose last item is the new annotation's contents string; both are read below.
                List<string> highlightText = current_view.textHighlight(OfflineModel.Instance.defaultColorCode);
                sideView.addHighlight();
                int sideHighlightcolor = sideView.highlight_color;
                // The page number arrives as a string and is converted with Convert.ToInt32 before
                // GetPage.
                pdftron.PDF.Page page = current_view.GetPDFDoc().GetPage(Convert.ToInt32(highlightText[highlightText.Count - 2]));

                // The page's annotations are scanned for the first whose contents equal that
                // string, and the loop stops at the first match.
                for (int i = 0; i < page.GetNumAnnots(); i++)
                {
                    Annot selected_annot = page.GetAnnot(i);

                    if (selected_annot.GetContents()== highlightText[highlightText.Count - 1])
                    {
                        annot = selected_annot;
                        // annotid is the text after the last '#' in the contents; for contents
                        // "x#y#17" it would be "17".
                        annotid = highlightText[highlightText.Count - 1].Split('#').Last();
                        break;
                    }
                }
                // annotEdit makes the h1/h2 colour handlers recolour this stored annotation
                // instead of creating a new highlight.
                annotEdit = true;
            }
            // A new timer is created on each click; time_Tick stops it on its first tick, so the
            // popup appears once, 500 ms after the highlight.
            DispatcherTimer timer = new DispatcherTimer(); timer.Tick += new EventHandler(time_Tick);
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Start();
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTADD);
                CCRInsightCall(ScholarInsightType.HIGHLIGHTSAVE);
            }
        }

        /// <summary>
        /// Copies the current page's copy text to the clipboard, subject to a running character
        /// quota when the publisher name matches a specific resource string.
        /// </summary>
        private void copy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            copy_clicked = true;
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            if (current_view != null)
            {
                int page = current_view.GetCurrentPageNumber();
                string getcopytxt = current_view.getCopyText(page);
                if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
                {
                    // copyTextLength is the number of characters already copied for this book;
                    // once it reaches copyLimit, only the limit-reached toast is shown and nothing
                    // is copied.
                    if(OfflineModel.Instance.copyLimit > OfflineModel.Instance.copyTextLength)
                    {
                        int charLength = getcopytxt.Length;
                        string getToastMsg;
                        string copyTxt = "";
                        // On the first copy, text longer than the quota is cut to exactly
                        // copyLimit characters and the count jumps to the limit; for example limit
                        // 100 and text 150 copies 100, and the toast reports 0 left.
                        if (OfflineModel.Instance.copyTextLength == 0 && OfflineModel.Instance.copyLimit < getcopytxt.Length)
                        {//when only copy limit is entered
                            OfflineModel.Instance.copyTextLength = OfflineModel.Instance.copyLimit;
                            copyTxt = getcopytxt.Substring(0, Convert.ToInt32(OfflineModel.Instance.copyLimit));
                            getToastMsg = Properties.Resources.Copy_Limit_Exceeded + (OfflineModel.Instance.copyLimit).ToString() + Properties.Resources.Copy_Limit_Exceeded1 + "0 " + Properties.Resources.Copy_Limit_Exceeded2;
                            Toast.Show(getToastMsg);
                        }
                        else if (OfflineModel.Instance.copyLimit < (OfflineModel.Instance.copyTextLength + charLength))
                        {
                            copyTxt = getcopytxt.Substring(0, Convert.ToInt32(OfflineModel.Instance.copyLimit - OfflineModel.Instance.copyTextLength));
                            OfflineModel.Instance.copyTextLength = OfflineModel.Instance.copyTextLength + copyTxt.Length;
                            // The toast is built from three resource fragments around the limit
                            // and the remaining count, computed after the count has been updated.
                            getToastMsg = Properties.Resources.Copy_Limit_Exceeded + (OfflineModel.Instance.copyLimit).ToString() + Properties.Resources.Copy_Limit_Exceeded1 + (OfflineModel.Instance.copyLimit - OfflineModel.Instance.copyTextLength).ToString() + Properties.Resources.Copy_Limit_Exceeded2;
                            Toast.Show(getToastMsg);
                        }
                        else
                        {
                            // If the text fits within the remaining quota, it is copied whole and
                            // its length is added to the count.
                            copyTxt = getcopytxt;
                            OfflineModel.Instance.copyTextLength = OfflineModel.Instance.copyTextLength + copyTxt.Length;
                        }
                        // The new total is saved to the database under the book's site, user and
                        // dams ids, before the clipboard is set, so the count is stored before
                        // anything is placed on the clipboard.
                        DBQueryManager.Instance.UpdateeLibroCopyCount(ReaderViewModel.Instance.Book.site_id, ReaderViewModel.Instance.Book.user_id, Convert.ToInt64(ReaderViewModel.Instance.Book.dams_id), OfflineModel.Instance.copyTextLength);
                        Clipboard.SetText(copyTxt);

                    }
                    else
                    {
                        Toast.Show(Properties.Resources.Copy_Limit_Reached);
                    }

                }
                else
                {
                    // For other publishers the whole text is copied with no counting.
                    Clipboard.SetText(getcopytxt);
                }
            }
            // The selection is cleared and the popup hidden after any copy attempt, including one
            // refused by the quota.
            current_view.Current_View.ClearSelection();
            gridPopup.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// One-shot tick: the timer stops itself, then the highlight colour popup is made visible.
        /// </summary>
        private void time_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            HighlightpopupVisiblity = Visibility.Visible;
        }

        /// <summary>
        /// Opens the note panel for the current selection: it sets note_clicked, hides both popups,
        /// resets the N controls' spacing, and clears the text box for a new note.
        /// </summary>
        private void note_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            note_clicked = true;
            gridPopup.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;

            // N1 has a left margin of 10 and the other reset N controls 15; N9 is also hidden.
            N1.Margin = new Thickness(10, 10, 0, 0);
            N2.Margin = new Thickness(15, 10, 0, 0);
            N3.Margin = new Thickness(15, 10, 0, 0);
            N4.Margin = new Thickness(15, 10, 0, 0);
            N5.Margin = new Thickness(15, 10, 0, 0);
            N6.Margin = new Thickness(15, 10, 0, 0);
            N7.Margin = new Thickness(15, 10, 0, 0);
            N9.Margin = new Thickness(15, 10, 0, 0);
            N9.Visibility = Visibility.Hidden;

            gridNote.Visibility = Visibility.Visible;
            HighlightpopupVisiblity = Visibility.Collapsed;
            txtNote.Text = "";
            txtNote.IsEnabled = true;
        }

        /// <summary>
        /// Applies colour 1 and makes it the default colour, which the highlight handler passes to
        /// textHighlight on the next highlight.
        /// </summary>
        private void h1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            OfflineModel.Instance.defaultColorCode = 1;
            if (current_view != null)
            {
                // The else clauses bind to the nearest if: when annotEdit and ToHighlight are both
                // true, the stored annot is converted with ToHighlight; when only annotEdit is
                // true, the stored annot is recoloured; when annotEdit is false, a new highlight
                // is made from the selection.
                if (annotEdit)
                    if (ToHighlight)
                    {
                        current_view.ToHighlight(1, annot);
                        // The conversion path also closes the note panel through cancelNote_Click,
                        // rebuilds note icons, and clears ToHighlight so the next colour click
                        // only recolours.
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        ToHighlight = false;
                    }
                    else
                    {
                        current_view.textHighlight(1, annot);
                    }
                else
                    current_view.textHighlight(1);
                // The side view's highlight list is refreshed on each path that has a viewer.
                sideView.addHighlight();
            }
            HighlightpopupVisiblity = Visibility.Collapsed;
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }

        }

        /// <summary>
        /// Same three-way logic as h1 with colour code 2, also saved as the new default colour.
        /// </summary>
        private void h2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PDFViewControl current_view = (PDFViewControl)PDFGrid.Children[0];
            OfflineModel.Instance.defaultColorCode = 2;
            if (current_view != null)
            {
                if (annotEdit)
                    if (ToHighlight)
                    {
                        current_view.ToHighlight(2, annot);
                        cancelNote_Click(sender, e);
                        RemoveNoteIcons();
                        NoteIconSet();
                        ToHighlight = false;
                    }
                    else
                    {
                        current_view.textHighlight(2, annot);
                    }
                else
                    current_view.textHighlight(2);
                sideView.addHighlight();
            }
            HighlightpopupVisiblity = Visibility.Collapsed;
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTUPDATE);
            }
        }
    }
}
