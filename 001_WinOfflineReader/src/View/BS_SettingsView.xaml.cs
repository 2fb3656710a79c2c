/*
 * Builds the settings panel shown over the main window. Its height is capped at two thirds of the
 * main window and re-capped whenever that window's height changes. AddItems fills itemGrid with
 * per-account rows, and the kind of row depends on publisher branding, the Scholar flag and the
 * account lists. One shared instance is served through Instance. When the publisher reader has no
 * accounts, a login row is shown; its button raises the bubbling PublisherLogin routed event and
 * then LoginCloseEvent. A click handler starts an update check, and a set of read-only properties
 * supplies an application name, the assembly and the update feed location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using WinOfflineReader.Utils;
using System.Windows.Threading;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Properties;
using WinOfflineReader.ViewModel.Commands;
using WinOfflineReader.Controls;
using WinOfflineReader.Control;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using System.Windows.Resources;
using WinOfflineReader.Enum;
using WinOfflineReader.View.Dialog;
using WinOfflineReader.Commands;
using WinOfflineReader.Events;
using System.Windows.Interop;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BS_SettingsView.xaml
    /// </summary>
    public partial class BSSettingsView : System.Windows.Controls.UserControl
    {
        public BSSettingsView() : base()
        {
            InitializeComponent();

            // The three theme rows take space only when colorTheme is on. Setting them to zero
            // height hides the theme section without removing it from the layout.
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


            // Dividing by 1.5 caps the panel at two thirds of the main window: a 900-pixel window
            // gives MaxHeight 600, itemGrid 582 and ScrollViewer1 577. MainWindow must already
            // exist when this runs.
            double Height = (System.Windows.Application.Current.MainWindow.ActualHeight / 1.5);
            this.MaxHeight = Height;

            itemGrid.MaxHeight = Height - 18;
            ScrollViewer1.MaxHeight = Height - 23;

            Console.WriteLine(ScrollViewer1.Height.ToString() + " // " + this.Height.ToString() + " // " + (System.Windows.Application.Current.MainWindow.ActualHeight / 3).ToString());
            // The subscription keeps these three limits in step with the main window after
            // construction, and the handler repeats the same arithmetic.
            System.Windows.Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
        }

        /// <summary>
        /// Bubbling routed event raised by login_Click, so any ancestor in the visual tree can
        /// handle it without holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent PublisherLoginEvent =
            EventManager.RegisterRoutedEvent("PublisherLogin", // eventName
                RoutingStrategy.Bubble,    // event routing strategy
                typeof(RoutedEventHandler), // event handler's delegate type
                typeof(BSSettingsView));    // owner class type

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored because all three limits depend only on height.
            if (e.HeightChanged)
            {
                double Height = (System.Windows.Application.Current.MainWindow.ActualHeight / 1.5);
                this.MaxHeight = Height;
                itemGrid.MaxHeight = Height - 18;
                ScrollViewer1.MaxHeight = Height - 23;

            }
        }

        private static BSSettingsView _instance = null;
        /// <summary>
        /// Created lazily on first access and then reused, so the constructor's sizing and the
        /// SizeChanged subscription happen once for the shared instance.
        /// </summary>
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


        public delegate void LoginCloseEventHandler(object sender, EventArgs e);
        public event LoginCloseEventHandler LoginCloseEvent;
        /// <summary>
        /// Appends to itemGrid without clearing it, so each call adds another set of rows. In the
        /// loops the index passed is the account's position in the whole AccountsNor list, so
        /// skipped non-normal accounts leave gaps: with types normal, other, normal the rows get
        /// indexes 0 and 2.
        /// </summary>
        public void AddItems()
        {
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic || OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader)
            {
                for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                {
                    if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                    {
                        itemGrid.Children.Add(new BSCustomLogoutItem(i));
                    }
                }
            }
            else if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
            {
                // Outside Scholar mode, an empty AccountsNor yields a single login row instead of
                // account rows. The login row's button is wired to login_Click.
                if (!OfflineModel.Instance.Scholar)
                {

                    if (BookShelfViewModel.Instance.AccountsNor.Count == 0)
                    {
                        BSPublisherLoginView item1 = new BSPublisherLoginView();
                        item1.login.Click += login_Click;
                        itemGrid.Children.Add(item1);
                    }
                    else
                    {
                        for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                        {
                            if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                            {
                                itemGrid.Children.Add(new BSSettingsItemView(i));
                            }
                        }
                    }
                }
                else if (OfflineModel.Instance.Scholar)
                {
                    // In Scholar mode at most one row is added. It is built from index 0 and
                    // guarded by the count of Accounts rather than AccountsNor.
                    if (BookShelfViewModel.Instance.Accounts.Count > 0)
                    {
                        itemGrid.Children.Add(new BSSettingsItemView(0));

                    }
                }

            }
            else
            {
                for (int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++)
                {
                    if (BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                    {
                        itemGrid.Children.Add(new BSSettingsItemView(i));
                    }
                }
            }
        }

        private void login_Click(object sender, RoutedEventArgs e)
        {
            // The routed event goes out first, and then subscribers of LoginCloseEvent receive the
            // clicked button as sender.
            RaiseEvent(new RoutedEventArgs(BSSettingsView.PublisherLoginEvent));
            if (LoginCloseEvent != null)
            {
                LoginCloseEvent(sender, e);
            }
        }

        /// <summary>
        /// check for application updates 
        /// </summary>
        private void applicationUpdate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no connection only a toast is shown, and no state changes.
            if (!(RESTService.Instance.IsInternetAvailable("")))
            {
                Toast.Show(Properties.Resources.Please_Check_InternetConnection);
            }
            else
            {
                BSGetBooksLoginScreen sync = new BSGetBooksLoginScreen();
                // The flag is set before Check_VersionUpdate runs, so it is already in place
                // during the check.
                OfflineModel.Instance.checkUpdateAvailable = true;
                sync.Check_VersionUpdate();
            }
        }

        public string ApplicationNames
        {
            get { return "appIPC"; }
        }

        public string ApplicationID
        {
            get { return "appIPC"; }
        }


        public Assembly ApplicationAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public Icon ApplicationIcon
        {
            get { return null; }
        }

        public Uri UpdateXmlLocation
        {
            get
            {
                // Built on every read from pub_UpdateURL. The Uri constructor throws if that
                // string is null or is not an absolute URI.
                return new Uri(OfflineModel.Instance.pub_UpdateURL);
            }
        }

        public Form Context
        {
            get { return null; }
        }



        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // TrimEnd strips every trailing copy of the last character, so "Accounts:" becomes
            // "Accounts". Loaded can fire again when the control is re-attached, so the handler
            // detaches itself after the first run. Empty text would throw at the index.
            if (OfflineModel.Instance.customLogin)
            {
                TextBlock logoutItem = sender as TextBlock;
                logoutItem.Loaded -= TextBlock_Loaded;
                string ValueText = logoutItem.Text;
                logoutItem.Text = ValueText.TrimEnd(ValueText[ValueText.Length - 1]);
            }
        }
    }
}
