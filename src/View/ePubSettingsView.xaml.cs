/*
 * Builds and runs a settings window for the ePub reader covering margin, colour theme, font size,
 * font face, scroll or swipe navigation and screen brightness. Each control writes its choice into
 * the shared OfflineModel.Instance or ReaderViewModel.Instance state and then raises one of the
 * public events so the owning reader can re-render. The constructor and the Loaded handler read
 * that same shared state to set the initial toggle, button and slider states. When the Scholar
 * flag is set, most handlers finish by sending an insight record through CCRInsightCall.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for ePubSettingsView.xaml
    /// </summary>
    public partial class ePubSettingsView : Window
    {
        /// <summary>
        /// Raised with no arguments when Escape is pressed in the window, so the owner can close or
        /// hide it.
        /// </summary>
        public delegate void KeyDownEventHandler();
        public event KeyDownEventHandler KeyDownEvent;
        /// <summary>
        /// The action argument is "zoomin" or "zoomout", and zoomval carries the zoomVal field; the
        /// new size step is already stored in OfflineModel.Instance.ePubZoomIndex when this fires.
        /// </summary>
        public delegate void ClickedEventHandler(object sender, System.EventArgs e, string action,int zoomval);
        public event ClickedEventHandler zoomClickedEvent;
        public delegate void SwipeEventHandler();
        public event SwipeEventHandler swipeClickedEvent;
        /// <summary>
        /// Receives the margin that should actually be applied, which for Wide can differ from the
        /// stored margin mode (see wide_MouseLeftButtonDown).
        /// </summary>
        public delegate void MarginEventHandler(ePubMargin margin);
        public event MarginEventHandler marginClickedEvent;
        /// <summary>
        /// Passes the theme ResourceDictionary just loaded for this window, so the subscriber can
        /// merge the same styles.
        /// </summary>
        public delegate void ModeChanged(ResourceDictionary res);
        public event ModeChanged ModeChangedEvent;
        /// <summary>
        /// Raised after scroll navigation is chosen; epubHistory has already been cleared and
        /// ePubZoomIndex reset to 0 when it fires.
        /// </summary>
        public delegate void scrollEventHandler();
        public event scrollEventHandler scrollClickedEvent;
        /// <summary>
        /// The font argument is the DataContext string of the chosen ComboBoxItem.
        /// </summary>
        public delegate void fontChangedEventHandler(object sender, System.EventArgs e,string font);
        public event fontChangedEventHandler fontChangedEvent;
        /// <summary>
        /// Passed unchanged with every zoom event; this class never reassigns it, so subscribers
        /// receive 100 unless other code changes the public field.
        /// </summary>
        public int zoomVal = 100;


        /// <summary>
        /// Sets up every control from the shared model before the window is shown. Rows are hidden
        /// by giving them zero height, which shrinks the panel to a fixed 350 height for one
        /// publisher branding value. The ticker is unchecked for swipe mode and checked for scroll
        /// mode. A null ePubMarginMode is treated the same as Narrow. Finally the zoom buttons are
        /// enabled from ePubZoomIndex on a 0..8 scale: 5 enables both buttons, 8 or more disables
        /// increase only, and 0 or less disables decrease only.
        /// </summary>
        public ePubSettingsView()
        {
            
            InitializeComponent();
            Loaded += ePubSettingsView_Loaded;
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic)
            {
                NavstyleTextRow.Height = new GridLength(0);
                ScrollBtnRow.Height = new GridLength(0);
                SettingsBorder.Height = 350;
                gridSettings.Height = 350;
                ScrollbtnRow.Height = new GridLength(0);
                brightnessTextRow.Height = new GridLength(0);
            }
            if (OfflineModel.Instance.epubSwipeMode)
            {
                ticker.IsChecked = false;
            }else
            {
                ticker.IsChecked = true;
            }
            
            
            
            
            if (OfflineModel.Instance.ePubMarginMode == ePubMarginModes.Narrow.Value || OfflineModel.Instance.ePubMarginMode == null)
            {
                narrowToggle.IsChecked = true;
                mediumToggle.IsChecked = false;
                wideToggle.IsChecked = false;
            }
            else if (OfflineModel.Instance.ePubMarginMode == ePubMarginModes.Medium.Value)
            {
                narrowToggle.IsChecked = false;
                mediumToggle.IsChecked = true;
                wideToggle.IsChecked = false;
            }
            else if (OfflineModel.Instance.ePubMarginMode == ePubMarginModes.Wide.Value)
            {
                narrowToggle.IsChecked = false;
                mediumToggle.IsChecked = false;
                wideToggle.IsChecked = true;
            }

            // Fetched before the theme toggles are set but merged only after them, replacing any
            // dictionaries merged earlier so the window starts with a single theme dictionary.
            var res = ePubResourceChecking.Instance.getResource();
            
           
            // An ePubMode matching none of the three values leaves every theme toggle at its XAML
            // default.
            if (OfflineModel.Instance.ePubMode == ePubModes.Normal.Value)
            {
                normalThemeToggle.IsChecked = true;
                sepiaThemeToggle.IsChecked = false;
                nightThemeToggle.IsChecked = false;
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Sepia.Value)
            {
                normalThemeToggle.IsChecked = false;
                sepiaThemeToggle.IsChecked = true;
                nightThemeToggle.IsChecked = false;
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Night.Value)
            {
                normalThemeToggle.IsChecked = false;
                sepiaThemeToggle.IsChecked = false;
                nightThemeToggle.IsChecked = true;
            }
            this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(res);
            if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex > 0)
            {
                sizeIncrease.IsEnabled = true;
                sizeDecrees.IsEnabled = true;

            }
            else if (OfflineModel.Instance.ePubZoomIndex >= 8)
            {
                sizeDecrees.IsEnabled = true;
                sizeIncrease.IsEnabled = false;
            }
            else if (OfflineModel.Instance.ePubZoomIndex <= 0)
            {
                sizeDecrees.IsEnabled = false;
                sizeIncrease.IsEnabled = true;

            }



        }

        private void wide_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void PageInfo_CalcualteCompletedEvent(PageCalculateEventArgs e)
        {
        }

        private void PageInfo_OnBusyChanged(bool isBusy)
        {
        }
        /// <summary>
        /// Runs after layout, once the XAML-created controls exist. It repeats the zoom-button
        /// enabling only for an index below 0 or exactly 8, sets the brightness slider from the
        /// stored level, and selects the font entry. The order of case labels must match the item
        /// order in fontList, because each name maps to a fixed index. A font name not listed here,
        /// including null, leaves the current selection unchanged.
        /// </summary>
        private void ePubSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.ePubZoomIndex < 0)
            {
                sizeDecrees.IsEnabled = false;
                sizeIncrease.IsEnabled = true;
            }
            else if (OfflineModel.Instance.ePubZoomIndex == 8)
            {
                sizeDecrees.IsEnabled = true;
                sizeIncrease.IsEnabled = false;
            }

            brightness_slider.Value = OfflineModel.Instance.Epubbrightnesslevel;


            switch (ReaderViewModel.Instance.font)
            {
                case "Default":
                    fontList.SelectedIndex = 0;
                    break;
                case "Comic Sans MS":
                    fontList.SelectedIndex = 1;
                    break;
                case "Courier New":
                    fontList.SelectedIndex = 2;
                    break;
                case "Georgia":
                    fontList.SelectedIndex = 3;
                    break;
                case "Helvetica":
                    fontList.SelectedIndex = 4;
                    break;
                case "Palatino":
                    fontList.SelectedIndex = 5;
                    break;
                case "Verdana":
                    fontList.SelectedIndex = 6;
                    break;
            }
            
            
        }


        /// <summary>
        /// Shared pattern for all margin and theme handlers. If the toggle is found unchecked (the
        /// already-active option was clicked off), it is only re-checked so one option always stays
        /// on. Otherwise the setting is applied. The keyboard handlers call this with null
        /// arguments, which reaches the apply branch whenever the toggle is already checked.
        /// </summary>
        private void narrow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            mediumToggle.IsChecked = false;
            wideToggle.IsChecked = false;
            if (!narrowToggle.IsChecked.Value)
            {
                narrowToggle.IsChecked = true;
            }
            else
            {
                // Model writes and the event fire only when the stored mode actually changes, so
                // re-selecting Narrow sends no margin event; the insight call below still runs.
                if (OfflineModel.Instance.ePubMarginMode != ePubMarginModes.Narrow.Value)
                {
                    OfflineModel.Instance.ePubMarginMode = ePubMarginModes.Narrow.Value;
                    OfflineModel.Instance.epubMargin = ePubMargin.Narrow.Value;
                    
                    marginClickedEvent?.Invoke(ePubMargin.Narrow);
                }
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.MARGINESETTING);

                }
            }
        }

        private void Medium_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            narrowToggle.IsChecked = false;
            wideToggle.IsChecked = false;
            if (!mediumToggle.IsChecked.Value)
            {
                mediumToggle.IsChecked = true;
            }
            else
            {
                if (OfflineModel.Instance.ePubMarginMode != ePubMarginModes.Medium.Value)
                {
                    
                    OfflineModel.Instance.ePubMarginMode = ePubMarginModes.Medium.Value;
                    OfflineModel.Instance.epubMargin = ePubMargin.Medium.Value;
                    
                    marginClickedEvent?.Invoke(ePubMargin.Medium);
                }
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.MARGINESETTING);

                }
            }
        }

        /// <summary>
        /// Same toggle pattern as the narrow handler, with one special case: in pop-in display
        /// combined with swipe mode, Wide is stored as the margin mode, but the Medium margin is
        /// what gets stored in epubMargin and sent to subscribers.
        /// </summary>
        private void wide_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            narrowToggle.IsChecked = false;
            mediumToggle.IsChecked = false;
            if (!wideToggle.IsChecked.Value)
            {
                wideToggle.IsChecked = true;
            }
            else
            {
                if (OfflineModel.Instance.ePubMarginMode != ePubMarginModes.Wide.Value)
                {

                    OfflineModel.Instance.ePubMarginMode = ePubMarginModes.Wide.Value;
                    if (OfflineModel.Instance.isPopIn && OfflineModel.Instance.epubSwipeMode)
                    {
                        OfflineModel.Instance.epubMargin = ePubMargin.Medium.Value;
                        marginClickedEvent?.Invoke(ePubMargin.Medium);
                    }else
                    {
                        OfflineModel.Instance.epubMargin = ePubMargin.Wide.Value;
                        marginClickedEvent?.Invoke(ePubMargin.Wide);
                    }
                    
                }
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.MARGINESETTING);

                }
            }
        }

        /// <summary>
        /// Stores Normal as the mode before the checked test, so even the re-check branch leaves
        /// the model on Normal. In the apply branch it loads the normal toolbar style dictionary
        /// from this assembly.
        /// </summary>
        private void normal_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ePubMode = ePubModes.Normal.Value;
            
            sepiaThemeToggle.IsChecked = false;

            nightThemeToggle.IsChecked = false;
            if (!normalThemeToggle.IsChecked.Value)
            {
                normalThemeToggle.IsChecked = true;

            }
            else
            {
                OfflineModel.Instance.ePubMode = ePubModes.Normal.Value;
                
                        ResourceDictionary themeDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/EPubToolbarStyle.xaml", UriKind.RelativeOrAbsolute));

                // Clear the existing dictionaries and set the new one
                
                this.Resources.MergedDictionaries.Clear();
                this.Resources.MergedDictionaries.Add(themeDictionary);
                ModeChangedEvent?.Invoke(themeDictionary);
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.COLORTHEMECHANGED);

                }

            }
        }

        /// <summary>
        /// Night counterpart of the normal handler. The mode is written before the checked test and
        /// again in the apply branch, and the apply branch loads the night toolbar dictionary.
        /// </summary>
        private void night_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ePubMode = ePubModes.Night.Value;
            
            sepiaThemeToggle.IsChecked = false;
            
            normalThemeToggle.IsChecked = false;
            if (!nightThemeToggle.IsChecked.Value)
            {
                nightThemeToggle.IsChecked = true;
            }
            else
            {
                OfflineModel.Instance.ePubMode = ePubModes.Night.Value;

                ResourceDictionary themeDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/EPubToolbarNightStyle.xaml", UriKind.RelativeOrAbsolute));

                // Clear the existing dictionaries and set the new one
                
                this.Resources.MergedDictionaries.Clear();
                this.Resources.MergedDictionaries.Add(themeDictionary);
                ModeChangedEvent?.Invoke(themeDictionary);
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.COLORTHEMECHANGED);

                }
            }
        }

        /// <summary>
        /// Sepia counterpart of the theme handlers. Unlike the normal and night handlers, the mode
        /// is stored only in the apply branch, so a re-check leaves ePubMode untouched.
        /// </summary>
        private void sepia_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            nightThemeToggle.IsChecked = false;

            normalThemeToggle.IsChecked = false;
            if (!sepiaThemeToggle.IsChecked.Value)
            {
                sepiaThemeToggle.IsChecked = true;

            }
            else
            {
                OfflineModel.Instance.ePubMode = ePubModes.Sepia.Value;

                ResourceDictionary themeDictionary = (ResourceDictionary)Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/EPubToolbarSepiaStyle.xaml", UriKind.RelativeOrAbsolute));

                // Clear the existing dictionaries and set the new one
               
                this.Resources.MergedDictionaries.Clear();
                this.Resources.MergedDictionaries.Add(themeDictionary);
                ModeChangedEvent?.Invoke(themeDictionary);
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.COLORTHEMECHANGED);

                }
            }
        }










        /// <summary>
        /// Steps the font size up by one within the range 0..8 and notifies subscribers. The button
        /// states are then recomputed from the new index: starting at 7, the index becomes 8, so
        /// increase is disabled and decrease stays enabled. An index already at 8 is not changed,
        /// but the button states and the insight call still run.
        /// </summary>
        private void btn_ZoomIn_Clicked(object sender, RoutedEventArgs e)
        {
          
            // The lower bound is inclusive here so that the minimum step 0 can still grow to 1.
            if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex >= 0)
            {
                OfflineModel.Instance.ePubZoomIndex++;
                if (zoomClickedEvent != null)
                {
                    zoomClickedEvent.Invoke(sender,e,"zoomin",zoomVal);
                }
            }
           
            
            if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex > 0)
            {
                sizeIncrease.IsEnabled = true;
                sizeDecrees.IsEnabled = true;

            }
            else if (OfflineModel.Instance.ePubZoomIndex >= 8)
            {
                sizeDecrees.IsEnabled = true;
                sizeIncrease.IsEnabled = false;
            }
            else if (OfflineModel.Instance.ePubZoomIndex <= 0)
            {
                sizeDecrees.IsEnabled = false;
                sizeIncrease.IsEnabled = true;

            }
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.FONTSIZEINCREASED);

            }
        }

        /// <summary>
        /// Mirror of zoom in: an index in 1..8 drops by one before the event fires. From 1, the
        /// index goes to 0, which disables decrease and leaves increase enabled. At 0 the index
        /// stays put, while the state refresh and insight call still happen.
        /// </summary>
        private void btn_ZoomOut_Clicked(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.ePubZoomIndex <= 8 && OfflineModel.Instance.ePubZoomIndex > 0)
            {
                OfflineModel.Instance.ePubZoomIndex--;
                if (zoomClickedEvent != null)
                {
                    zoomClickedEvent.Invoke(sender, e, "zoomout",zoomVal);
                }
            }
           
            if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex > 0)
            {
                sizeIncrease.IsEnabled = true;
                sizeDecrees.IsEnabled = true;

            }
            else if (OfflineModel.Instance.ePubZoomIndex >= 8)
            {
                sizeDecrees.IsEnabled = true;
                sizeIncrease.IsEnabled = false;
            }
            else if (OfflineModel.Instance.ePubZoomIndex <= 0)
            {
                sizeDecrees.IsEnabled = false;
                sizeIncrease.IsEnabled = true;

            }
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.FONTSIZEDECREASED);

            }
        }

        /// <summary>
        /// Sends a font change when the user picks a different entry. If no font is stored yet
        /// (null or empty) and the first entry is selected, nothing happens, because that entry
        /// matches the default state. The event fires only when the item's DataContext string
        /// differs from ReaderViewModel.Instance.font. The insight call runs whenever the outer
        /// else branch is reached, even if the font did not change.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = fontList.SelectedItem as ComboBoxItem;
            if ((ReaderViewModel.Instance.font == null || ReaderViewModel.Instance.font == "") && fontList.SelectedIndex == 0)
            {

            }
            else
            {

                if (comboBoxItem != null)
                {
                    if (ReaderViewModel.Instance.font != comboBoxItem.DataContext.ToString())
                    {

                        if (fontChangedEvent != null)
                        {
                            // Any exception thrown by a subscriber is caught and discarded, so the
                            // selection change and the insight call that follows still complete.
                            try
                            {
                                fontChangedEvent.Invoke(sender, e, comboBoxItem.DataContext.ToString());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.FONTTYPECHANGE);

                }

            }

        }

        /// <summary>
        /// Flips the navigation toggle, then runs the same logic as a direct click on it. The flip
        /// has to come first, because ticker_Click reads the new IsChecked value to decide between
        /// swipe and scroll.
        /// </summary>
        private void scroll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
                if (ticker.IsChecked.Value)
                {
                    ticker.IsChecked = false;
                }
                else
                {
                    ticker.IsChecked = true;
                }



            ticker_Click(null,null);


        }

        /// <summary>
        /// Forces scroll navigation: swipe mode is switched off and the size step is reset to 0, so
        /// decrease is disabled and increase enabled. History is cleared only when someone is
        /// subscribed to scrollClickedEvent.
        /// </summary>
        private void swipe_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            
            
                OfflineModel.Instance.epubSwipeMode = false;
            
            // Resets the size step to 0 on every mode change, so the button refresh below always
            // takes the lowest branch.
            OfflineModel.Instance.ePubZoomIndex = 0;
            
            if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex > 0)
            {
                sizeIncrease.IsEnabled = true;
                sizeDecrees.IsEnabled = true;

            }
            else if (OfflineModel.Instance.ePubZoomIndex >= 8)
            {
                sizeDecrees.IsEnabled = true;
                sizeIncrease.IsEnabled = false;
            }
            else if (OfflineModel.Instance.ePubZoomIndex <= 0)
            {
                sizeDecrees.IsEnabled = false;
                sizeIncrease.IsEnabled = true;

            }
            if (scrollClickedEvent != null)
            {
                OfflineModel.Instance.epubHistory.Clear();
                scrollClickedEvent.Invoke();
            }




        }

        /// <summary>
        /// Applies and persists brightness on each slider move. The slider value is truncated to
        /// short (for example 63.8 becomes 63), stored in the model, and applied to the screen. It
        /// is then saved for the current book, keyed by its site id, dams id and user id, with the
        /// level sent as a string.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Brightness brightness = new Brightness();
            OfflineModel.Instance.Epubbrightnesslevel = (short)brightness_slider.Value;
            Console.WriteLine("Slider change" + OfflineModel.Instance.Epubbrightnesslevel.ToString());



            brightness.SetBrightness((short)brightness_slider.Value);
            BooksDetailsCommand BooksDetailsCommand = new BooksDetailsCommand();
            BooksDetailsCommand.updateEpubBrightness(ReaderViewModel.Instance.Book.site_id.ToString(), ReaderViewModel.Instance.Book.dams_id, ReaderViewModel.Instance.Book.user_id, OfflineModel.Instance.Epubbrightnesslevel.ToString());



        }

        /// <summary>
        /// Only Escape is handled; all other keys pass through untouched.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                KeyDownEvent?.Invoke();
            }
        }

        /// <summary>
        /// Switches navigation mode from the ticker's current state: unchecked means swipe, checked
        /// means scroll. Both paths reset ePubZoomIndex to 0. Swipe also zeroes EPubPageOffset and
        /// raises swipeClickedEvent. Scroll refreshes the zoom buttons and raises
        /// scrollClickedEvent. In each path epubHistory is cleared only when the matching event has
        /// a subscriber. Callers that invoke this directly must set ticker.IsChecked first.
        /// </summary>
        private void ticker_Click(object sender, RoutedEventArgs e)
        {
            if (!ticker.IsChecked.Value)
            {
                OfflineModel.Instance.epubSwipeMode = true;
                        OfflineModel.Instance.EPubPageOffset = 0;
                OfflineModel.Instance.ePubZoomIndex = 0;
                if (swipeClickedEvent != null)
                {
                    OfflineModel.Instance.epubHistory.Clear();
                    swipeClickedEvent.Invoke();
                }
            }
            else
            {
                OfflineModel.Instance.epubSwipeMode = false;
                OfflineModel.Instance.ePubZoomIndex = 0;
                
                if (OfflineModel.Instance.ePubZoomIndex < 8 && OfflineModel.Instance.ePubZoomIndex > 0)
                {
                    sizeIncrease.IsEnabled = true;
                    sizeDecrees.IsEnabled = true;

                }
                else if (OfflineModel.Instance.ePubZoomIndex >= 8)
                {
                    sizeDecrees.IsEnabled = true;
                    sizeIncrease.IsEnabled = false;
                }
                else if (OfflineModel.Instance.ePubZoomIndex <= 0)
                {
                    sizeDecrees.IsEnabled = false;
                    sizeIncrease.IsEnabled = true;

                }

                if (scrollClickedEvent != null)
                {
                    OfflineModel.Instance.epubHistory.Clear();
                    scrollClickedEvent.Invoke();
                    
                    
                }
            }
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.NAVIGATION);

            }
        }

        /// <summary>
        /// Index of the item highlighted while the font drop-down is open; it is written to
        /// SelectedIndex only on Return or Space.
        /// </summary>
        private int tempSelectionIndex;

        /// <summary>
        /// Keyboard handling for the font list. Down on a closed list saves the current index and
        /// opens it. While it is open, Up and Down move the saved index within 0..Count-1; with 7
        /// items, Down at index 6 stays at 6. Return or Space commits the saved index and closes
        /// the list, which raises SelectionChanged if the index differs.
        /// </summary>
        private void fontList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!fontList.IsDropDownOpen && e.Key == Key.Down)
            {
                tempSelectionIndex = fontList.SelectedIndex;
                fontList.IsDropDownOpen = true;
            }
            else if (fontList.IsDropDownOpen == true)
            {
                if (e.Key == Key.Up)
                {
                    if (tempSelectionIndex > 0)
                    {
                        tempSelectionIndex--;
                    }
                }
                if (e.Key == Key.Down)
                {
                    if (tempSelectionIndex < fontList.Items.Count - 1)
                    {
                        tempSelectionIndex++;
                    }
                }
                if (e.Key == Key.Return)
                {
                    fontList.SelectedIndex = tempSelectionIndex;
                    fontList.IsDropDownOpen = false;
                }
                else if (e.Key == Key.Space)
                {
                    fontList.SelectedIndex = tempSelectionIndex;
                    fontList.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Return and Space both run the narrow click logic, with the toggle's current checked
        /// state deciding what happens.
        /// </summary>
        private void narrow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                narrow_MouseLeftButtonDown(null, null);
            }
            else if (e.Key == Key.Space)
            {
                narrow_MouseLeftButtonDown(null, null);
            }
            
        }

        private void Medium_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Medium_MouseLeftButtonDown(null,null);
            }
            else if (e.Key == Key.Space)
            {
                Medium_MouseLeftButtonDown(null, null);
            }
        }

        private void wide_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                wide_MouseLeftButtonDown(null, null);
            }
            else if (e.Key == Key.Space)
            {
                wide_MouseLeftButtonDown(null, null);
            }
        }

        private void normal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                normal_MouseLeftButtonDown(null,null);
            }
            else if (e.Key == Key.Space)
            {
                normal_MouseLeftButtonDown(null, null);
            }
        }

        private void sepia_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                sepia_MouseLeftButtonDown(null,null);
            }
            else if (e.Key == Key.Space)
            {
                sepia_MouseLeftButtonDown(null, null);
            }
        }

        private void night_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                night_MouseLeftButtonDown(null,null);
            }
            else if (e.Key == Key.Space)
            {
                night_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// Return and Space each flip the ticker and then run ticker_Click, matching a mouse click
        /// on the scroll option.
        /// </summary>
        private void scroll_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (ticker.IsChecked.Value)
                {
                    ticker.IsChecked = false;
                }
                else
                {
                    ticker.IsChecked = true;
                }
                ticker_Click(null, null);
            }
            else if (e.Key == Key.Space)
            {
                if (ticker.IsChecked.Value)
                {
                    ticker.IsChecked = false;
                }
                else
                {
                    ticker.IsChecked = true;
                }
                ticker_Click(null, null);
            }
        }

        /// <summary>
        /// Sets the automation name when keyboard focus arrives: checked gives the swipe label and
        /// unchecked gives the scroll label, so screen readers announce the option the toggle
        /// offers.
        /// </summary>
        private void ticker_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (ticker.IsChecked.Value)
            {
                ticker.SetValue(AutomationProperties.NameProperty, @"EpubReader_Settings_swipe");
            }else
            {
                ticker.SetValue(AutomationProperties.NameProperty, @"EpubReader_Settings_scroll");
            }
        }

        /// <summary>
        /// Re-applies the stored reading brightness whenever the window becomes active.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            Brightness brightness = new Brightness();
            brightness.SetBrightness((short)OfflineModel.Instance.Epubbrightnesslevel);
        }
        /// <summary>
        /// Restores the default brightness level while the window is inactive, so the reading
        /// brightness only applies while the window is in front.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            Brightness brightness = new Brightness();
            brightness.SetBrightness((short)BrightnessLevel.DefaultBrigthtness.Value);
        }
        /// <summary>
        /// Builds one insight record for the current book and hands it to ScholarInsightCommand to
        /// store. Book identity, title and format come from ReaderViewModel.Instance.Book. ISBN,
        /// publish date and institution come from the shelf entry whose dams_id and site_id match
        /// that book. The page number is one-based: a currPageIndex of 4 is sent as "5". The user
        /// type is read from the first account in BookShelfViewModel.Instance.Accounts.
        /// </summary>
        private void CCRInsightCall(ScholarInsightType scholarInsightType)
        {
            Console.WriteLine("Ixbetor CCR5 Event Call");
            ScholarInsightModel model = new ScholarInsightModel();
            model.DamsId = ReaderViewModel.Instance.Book.dams_id;
            model.UserId = ReaderViewModel.Instance.Book.user_id;
            model.SiteId = ReaderViewModel.Instance.Book.site_id;
            model.FileFormat = ReaderViewModel.Instance.Book.fileformat;
            model.Event_type = scholarInsightType.Value;
            model.EventTime = WinOfflineReader.Utils.DateConversion.Instance.Millis;
            // dams_id is compared as a string against the book's dams_id converted with ToString,
            // while site_id is compared directly.
            var sitedamsid = WinOfflineReader.ViewModel.BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
            string taskId = "";
            // taskId starts empty, so this branch is always taken and the matched entry's ISBN13
            // becomes the ISBN.
            if (taskId == "0" || string.IsNullOrEmpty(taskId))
                taskId = sitedamsid.ISBN13.ToString();
            model.Isbn = taskId;
            model.TenantId = OfflineModel.Instance.TenantId;
            model.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
            model.PublishDate = sitedamsid.published_date_str;
            model.InstitutionId = sitedamsid.institution_id;
            model.UserType = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].usertype;
            model.ChapterTitle = ReaderViewModel.Instance.Book.title;
            // Both chapter and section titles are filled with the book title.
            model.SectitonTitle = ReaderViewModel.Instance.Book.title;
            model.PageNumber = (ReaderViewModel.Instance.currPageIndex+1).ToString();
            // Event_type carries the specific action, while MetricType is always the ITEMREQUEST
            // value.
            model.MetricType = ScholarInsightType.ITEMREQUEST.Value;
            model.SearchKeyword = "";
            model.AppUUID = ReaderViewModel.Instance.encryptKey;
            model.SessionID = OfflineModel.Instance.SessionId;
            model.ChapterCount = "0";
            var command = new ScholarInsightCommand();
            command.DataModel = model;
            command.SetOfflineInsight(model);
        }
    }
}
