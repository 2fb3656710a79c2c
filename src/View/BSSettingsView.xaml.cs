/*
 * Builds the bookshelf settings panel, whose height limits follow the main window height. AddItems
 * fills itemGrid with one row per account, and the publisher branding and the Scholar flag decide
 * which row type is used and which accounts appear. When a publisher reader has no accounts, a
 * login view is shown instead; its button raises PublisherLogin and then LoginCloseEvent. Other
 * handlers start an update check or trim a label under custom login, and fixed properties expose
 * application identity and the update address.
 */
using System;
using System.Windows.Controls;
using WinOfflineReader.Utils;
using System.Windows;
using System.Windows.Input;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Enum;
using WinOfflineReader.ViewModel;
using System.Linq;
using System.Windows.Media;
using WinOfflineReader.Commands;
using WinOfflineReader.Properties;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSSettingsView.xaml
    /// </summary>
    public partial class BSSettingsView : UserControl
    {
     
        /// <summary>
        /// Raised after PublisherLoginEvent when the embedded publisher login button is clicked,
        /// with that button as sender.
        /// </summary>
        public delegate void LoginCloseEventHandler(object sender, EventArgs e);
        public event LoginCloseEventHandler LoginCloseEvent;

        //Check for color theme feature
        public BSSettingsView()
        {
            InitializeComponent();

            // With the color theme feature on, the three theme rows get fixed heights of 5, 20 and
            // 40 pixels; otherwise they collapse to zero so the section takes no space.
            if (OfflineModel.Instance.colorTheme)
            {
                themeSection1.Height = new GridLength(5);
                themeSection2.Height = new GridLength(20);
                themeSection3.Height = new GridLength(40);
            }
            else
            {
                themeSection1.Height = new GridLength(0);
                themeSection2.Height = new GridLength(0);
                themeSection3.Height = new GridLength(0);
            }
            // The limits come from the main window height at construction. A 900-pixel window
            // gives MaxHeight 600, itemGrid 582 and ScrollViewer1 577, so the grid is 18 pixels
            // and the scroller 23 pixels shorter than the panel.
            double mainWindowHeight = System.Windows.Application.Current.MainWindow.ActualHeight;
            double settingsMaxHeight = mainWindowHeight / 1.5;
            this.MaxHeight = settingsMaxHeight;
            itemGrid.MaxHeight = settingsMaxHeight - 18;
            ScrollViewer1.MaxHeight = settingsMaxHeight - 23;
            Console.WriteLine(ScrollViewer1.Height.ToString() + " // " + this.Height.ToString() + " // " + (System.Windows.Application.Current.MainWindow.ActualHeight / 3).ToString());
            // This subscription keeps the limits in step with later window resizes, and
            // MainWindow_SizeChanged repeats the same arithmetic.
            System.Windows.Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored because none of the limits depends on width.
            if (e.HeightChanged)
            {
                double mainWindowHeight = System.Windows.Application.Current.MainWindow.ActualHeight;
                double settingsMaxHeight = mainWindowHeight / 1.5;
                this.MaxHeight = settingsMaxHeight;
                itemGrid.MaxHeight = settingsMaxHeight - 18;
                ScrollViewer1.MaxHeight = settingsMaxHeight - 23;

            }
        }
        /// <summary>
        /// Backing field for Instance. It is never reset here, so every reader of Instance gets the
        /// same view, and the constructor and its SizeChanged subscription run once through that
        /// path.
        /// </summary>
        private static BSSettingsView _instance = null;
        public static BSSettingsView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BSSettingsView();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Rows are only appended to itemGrid and never cleared here, so each call adds another
        /// full set. Each row receives the account's position in AccountsNor or Accounts rather
        /// than a running row count, so skipped accounts leave gaps in the indexes passed.
        /// </summary>
        public void AddItems()
        {
            // Under either of these two branding resources, normal accounts get BSCustomLogoutItem
            // rows instead of BSSettingsItemView rows.
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera || OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader)
            {
                for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                {
                    if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                        itemGrid.Children.Add(new BSCustomLogoutItem(i));
                }
            }
         
            else if(OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
            {
                
                if (!OfflineModel.Instance.Scholar)
                {
                    // A publisher reader with no accounts shows the login view, and its button is
                    // wired to login_Click.
                    if (BookShelfViewModel.Instance.AccountsNor.Count == 0)
                    {
                        BSPublisherLoginView login = new BSPublisherLoginView();
                        login.login.Click += login_Click;
                        itemGrid.Children.Add(login);
                    }
                    else
                    {
                        for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                        {
                            if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                                itemGrid.Children.Add(new BSSettingsItemView(i));
                        }
                    }
                }
                else if (OfflineModel.Instance.Scholar)
                {
                    #region*Changes for handling same host and vendor id of ixbetor ebooks  
                    // For every Scholar branding except this one, a single row is shown. While the
                    // network is reachable, the loop keeps the last account that is not
                    // institutional. For example, with accounts [institutional, normal, normal]
                    // online, email_count ends at 2.
                    if (OfflineModel.Instance.publisher_branding != Properties.Resources.Ixbetor_eBooks) 
                    {                       
                        int email_count = -1;
                        for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                        {
                            if(BookShelfViewModel.Instance.Accounts[i].usertype != AccountType.INSTITUTIONAL.Value && NetworkMonitor.Instance.netAvailable())
                            {
                                email_count = i;
                            }
                        }
                        // If no account qualified, for example when offline, the row falls back to
                        // the account whose site_id equals currentSiteID parsed as a long.
                        // long.Parse throws if that id is not numeric.
                        if (email_count == -1)
                        {
                            email_count = BookShelfViewModel.Instance.Accounts.IndexOf(BookShelfViewModel.Instance.Accounts.Where(x => x.site_id == long.Parse(OfflineModel.Instance.currentSiteID)).FirstOrDefault());
                        }
                        itemGrid.Children.Add(new BSSettingsItemView(email_count));
                    }
                    else
                    {
                        // Under this branding every account, institutional ones included, gets its
                        // own row.
                        if(BookShelfViewModel.Instance.Accounts.Count > 0)
                        {
                            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                            {
                               itemGrid.Children.Add(new BSSettingsItemView(i));
                            }
                        }
                    }
                    #endregion
                }
            }
           else
            {
                // Any other branding lists only accounts whose usertype is "normal", using the
                // same row type as the publisher reader.
                for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                {
                    if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                        itemGrid.Children.Add(new BSSettingsItemView(i));
                }
            }
        }
        /// <summary>
        /// A bubbling routed event, so an ancestor element can react to the publisher login click
        /// without holding a reference to this view.
        /// </summary>
        public static readonly RoutedEvent PublisherLoginEvent = EventManager.RegisterRoutedEvent(
                              "PublisherLogin", RoutingStrategy.Bubble,
                               typeof(RoutedEventHandler), typeof(BSSettingsView));
       
        private void login_Click(object sender, RoutedEventArgs e)
        {
            // The routed event is raised before LoginCloseEvent, so handlers up the tree see the
            // login before the panel's owner reacts to the close.
            RaiseEvent(new RoutedEventArgs(PublisherLoginEvent));
            if (LoginCloseEvent != null)
            {
                LoginCloseEvent(sender, e);
            }
        }
        
        private void applicationUpdate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty string is passed as the address to test. Without a connection only a toast
            // appears and no update check starts.
            if (!RESTService.Instance.IsInternetAvailable(""))
            {
               Toast.Show(Properties.Resources.Please_Check_InternetConnection);
            }
            else
            {
                BSGetBooksLoginScreen sync = new BSGetBooksLoginScreen();
                // The flag is set before Check_VersionUpdate, so it is already true while that
                // call runs.
                OfflineModel.Instance.checkUpdateAvailable = true;
                sync.Check_VersionUpdate();
            }
        }

        /// <summary>
        /// ApplicationNames and ApplicationID both return the fixed string "appIPC".
        /// </summary>
        public string ApplicationNames
        {
            get { return "appIPC"; }
        }

        public string ApplicationID
        {
            get { return "appIPC"; }
        }

        /// <summary>
        /// Returns the assembly containing this view's code; ApplicationIcon and Context both
        /// return null.
        /// </summary>
        public System.Reflection.Assembly ApplicationAssembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        public System.Drawing.Icon ApplicationIcon
        {
            get
            {
                return null;
            }
        }

        public Uri UpdateXmlLocation
        {
            // A new Uri is built on each read. The Uri constructor throws if pub_UpdateURL is null
            // or is not a valid absolute address.
            get { return new Uri(OfflineModel.Instance.pub_UpdateURL); }
        }

        public System.Windows.Forms.Form Context
        {
            get { return null; }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // TrimEnd drops every trailing copy of the last character, for example "Accounts:"
            // becomes "Accounts". Loaded can fire again when the control is re-attached, so the
            // handler detaches itself after the first run. Empty text would throw here.
            if (OfflineModel.Instance.customLogin)
            {
                TextBlock txtBlock = sender as TextBlock;
                txtBlock.Loaded -= TextBlock_Loaded;
                string text = txtBlock.Text;
                txtBlock.Text = text.TrimEnd(text[text.Length - 1]);
            }
        }
    }

}
