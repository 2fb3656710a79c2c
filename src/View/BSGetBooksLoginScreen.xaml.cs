/*
 * Runs the sign-in screen of the reader as a WPF user control and reports the result to its host
 * through LoginScreenCloseEvent, which carries "Success" or "Cancel". The dictionary constructor
 * builds a plain screen for one given publisher. The parameterless constructor reads the app's
 * publisher from OfflineModel and picks a layout by branding and flags: a Scholar flow that goes
 * from e-mail to tenant chooser to password, a launch-token splash, or a CYTEZA_EU panel with a
 * forgot-password view. Buttons and Enter keys lead to signIn, which checks the Username and
 * Password fields and then runs a LogInActionCommand on the thread pool. The completion handlers
 * return to the UI thread, close the screen, pick a shelf and fill the toolbar. The LoginClicked
 * flag stops a second login from starting while one is running, and much of the shared state lives
 * in the OfflineModel, BookShelfViewModel and GetBooksViewModel singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;


using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Commands;
using WinOfflineReader.Model;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Enum;

using Newtonsoft.Json;
using System.Threading;
using WinOfflineReader.Services;
using System.Windows.Media;
using WinOfflineReader.Properties;

namespace WinOfflineReader.View
{
    /// <summary>
    /// BSGetBooksLogin that displays content
    /// </summary>
    public partial class BSGetBooksLoginScreen : UserControl
    {
        /// <summary>
        /// Signature of LoginScreenCloseEvent. In this control the status passed is "Success" from
        /// login_CompleteEvent or "Cancel" from the cancel paths.
        /// </summary>
        public delegate void ClickedEventHandler( string status );
        /// <summary>
        /// Raised once a login finishes or the user cancels. Every raise in this control first
        /// checks for null, so with no subscriber a cancel does nothing visible, and a successful
        /// login skips the whole block that holds the first-login prompt.
        /// </summary>
        public event ClickedEventHandler LoginScreenCloseEvent;

        /// <summary>
        /// Backing field for Instance. It is filled only by the Instance getter; the dictionary
        /// constructor does not store the object it creates here.
        /// </summary>
        private static BSGetBooksLoginScreen instance;
        /// <summary>
        /// Starts as "0" until a constructor or a tenant choice replaces it. signIn sends it as
        /// both site_id and publisherID, and the JALLAZO branch of login_CompleteEvent compares it
        /// with each shelf's site_id.
        /// </summary>
        private string _accountId = "0";
        private string imgLogoUrl;
        private string portalURL;
        private string accountName;
        /// <summary>
        /// Set to true once signIn passes its checks, or when an e-mail lookup starts, and set back
        /// to false by the error, complete and cancel paths. The sign-in buttons and the Enter
        /// handlers test it so that a second login is not started while one is in progress.
        /// </summary>
        private bool LoginClicked = false;
        /// <summary>
        /// Holds the name that signIn submits. It is filled from whichever box was used
        /// (UserNameTxt, Username_Txt or Email_TextBox), or from the first stored account, and
        /// LoadScholarPasswordScreen shows it on the password step.
        /// </summary>
        public String Username = "";
        /// <summary>
        /// Held between the typing of the password and the call to signIn. The Scholar password
        /// step only sets this field, because Username was already filled at the e-mail step.
        /// </summary>
        private String Password = "";

        /// <summary>
        /// Builds the control lazily on the first read with the parameterless constructor, so
        /// OfflineModel.Instance must already hold the publisher values that constructor reads.
        /// Because it creates a WPF control, the first read has to happen on the UI thread.
        /// </summary>
        public static BSGetBooksLoginScreen Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BSGetBooksLoginScreen();
                }

                return instance;
            }
        }

        /// <summary>
        /// Plain wrapper over _accountId. It does no checks, so any string, including a non-numeric
        /// one, can be stored.
        /// </summary>
        private string accountId
        {
            get { return _accountId; }
            set { _accountId = value; }
        }

        /// <summary>
        /// Creates the login screen for the publisher described by the given details.
        /// </summary>
        public BSGetBooksLoginScreen( Dictionary<string, string> PubDet )
        {
            // PubDet must contain the keys logoURL, portalURL, accountID and accountName. The
            // Dictionary indexer throws KeyNotFoundException for a missing key, and it does so
            // here before any field is set.
            InitializeComponent();
            Console.WriteLine(" LogoURL:" + PubDet["logoURL"] + " PortalURL:" + PubDet["portalURL"] + " AccountName:" + PubDet["accountName"]);
            this.imgLogoUrl = PubDet["logoURL"] as string;
            this.portalURL = PubDet["portalURL"] as string;
            this.accountId = PubDet["accountID"] as string;
            this.accountName = PubDet["accountName"] as string;

            // Must run after imgLogoUrl is assigned, because loadStyle reads that field to load
            // the connect logo. It also replaces this.Resources, so any style set on
            // this.Resources before this point would be lost.
            loadStyle();
            txtTitle.Text = PubDet["accountName"] as string;
            // Both texts are built from localized resources with the account name in single
            // quotes. For example, an account named Demo gives the connect text followed by "
            // 'Demo'.".
            txtConnect.Text = Properties.Resources.The_app_JALLAZO_Connect + " '" + this.accountName + "'.";
            txtLogin.Text = Properties.Resources.Please_login_with_your + " '" + this.accountName + "' " + Properties.Resources.Retail_username_and_password;
            // In this layout the title and connect texts stand in for the branded logo, so the
            // custom-login status line and PubLogo start hidden.
            ErrorMsgCustomLogin.Visibility = Visibility.Collapsed;
            PubLogo.Visibility = Visibility.Collapsed;
            LoginSignIn.Background = new SolidColorBrush(Colors.White);


            // These element styles come from a separate BookShelfStyle.xaml dictionary built here.
            // They do not come from this.Resources, which loadStyle has already set to
            // BSGetBooksStyle.xaml.
            var dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/BookShelfStyle.xaml", UriKind.RelativeOrAbsolute);
            this.txtborder.Style = dictionary["JALLAZOBorder"] as Style;
            Passwordborder.Style = dictionary["JALLAZOBorder"] as Style;
            Userpanel.Style = dictionary["JALLAZOStackPanel"] as Style;
            Passwordpanel.Style = dictionary["JALLAZOStackPanel"] as Style;
            UserNameTxt.Style = dictionary["JALLAZOTextBox"] as Style;
            PasswordTxt.Style = dictionary["JALLAZOPasswordBox"] as Style;
            LoginSignIn.Style = dictionary["JALLAZODefaultButton"] as Style;

            // Cancel and Sign In share Btn_Click, which tells them apart by the x:Name of the
            // sending button ("LoginCancel" or "LoginSignIn").
            LoginCancel.Click += new RoutedEventHandler( Btn_Click );
            LoginSignIn.Click += new RoutedEventHandler( Btn_Click );
            // Puts the caret in the username box so the user can start typing at once.
            UserNameTxt.Focus();
        }

        /// <summary>
        /// Parameterless constructor used by Instance. It takes every publisher value from
        /// OfflineModel.Instance instead of from a dictionary, then picks a layout from the
        /// customLogin, Scholar, AccountSwitch and publisher_branding values and from whether a
        /// launch token is waiting.
        /// </summary>
        public BSGetBooksLoginScreen()
        {
            InitializeComponent();

             // pub_SiteId becomes accountId, which signIn later sends as both site_id and
             // publisherID.
             this.imgLogoUrl = OfflineModel.Instance.pub_LogoURL;            
            // Adds a marker line to the log file named by OfflineModel.Instance.LogFile so that
            // the construction of this screen can be traced.
            File.AppendAllLines(WinOfflineReader.Model.OfflineModel.Instance.LogFile, new[] { "\n BSGetBooksLoginScreen......."});
            this.portalURL = OfflineModel.Instance.pub_SiteURL;
            this.accountId = OfflineModel.Instance.pub_SiteId;
            this.accountName = OfflineModel.Instance.pub_Name;

            loadStyle();
            
            // The login image may be a relative or an absolute URI, because
            // UriKind.RelativeOrAbsolute accepts both.
            PubLogo.Source = new BitmapImage(new Uri(OfflineModel.Instance.pub_Login_Image, UriKind.RelativeOrAbsolute));
            PubLogo.Margin = new Thickness(0, 45, 0, 10);
            ButtonStack.Margin = new Thickness(0, 20, 115, 0);
            // This layout uses ErrorMsgCustomLogin for status text, so ErrorMsg, the title, the
            // logo grid and the connect and login texts are collapsed below.
            ErrorMsgCustomLogin.Visibility = Visibility.Visible;

            horizontalLine.Visibility = Visibility.Collapsed;
            ErrorMsg.Visibility = Visibility.Collapsed;
            PubLogo.Visibility = Visibility.Visible;
            txtTitle.Visibility = Visibility.Collapsed;
            logoGrid.Visibility = Visibility.Collapsed;
            txtConnect.Visibility = Visibility.Collapsed;
            txtLogin.Visibility = Visibility.Collapsed;
            txtLogin.Visibility = Visibility.Collapsed;
          
            // The shared Btn_Click handles Sign In, Cancel and EU_Login. The three EU
            // forgot-password buttons get their own handlers. All of these are wired for every
            // branding, even though only CYTEZA_EU shows the EU buttons.
            LoginCancel.Click += new RoutedEventHandler( Btn_Click );
            LoginSignIn.Click += new RoutedEventHandler( Btn_Click );
            EU_ResetPassword.Click += new RoutedEventHandler(EU_ResetPassword_Click);
            EU_ForgetPassword.Click += new RoutedEventHandler(EU_ForgetPassword_Click);
            EU_Cancel.Click += new RoutedEventHandler(EU_Cancel_Click);
            EU_Login.Click += new RoutedEventHandler(Btn_Click);

            // A fresh BookShelfStyle.xaml dictionary is built again here, separate from the one
            // loadStyle installs as this.Resources.
            var dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/BookShelfStyle.xaml", UriKind.RelativeOrAbsolute);
            this.txtborder.Style = dictionary["JALLAZOBorder"] as Style;
            this.Passwordborder.Style = dictionary["JALLAZOBorder"] as Style;
            this.Userpanel.Style = dictionary["JALLAZOStackPanel"] as Style;
            this.Passwordpanel.Style = dictionary["JALLAZOStackPanel"] as Style;
            this.UserNameTxt.Style = dictionary["JALLAZOTextBox"] as Style;
            this.PasswordTxt.Style = dictionary["JALLAZOPasswordBox"] as Style;
            this.LoginSignIn.Style = dictionary["JALLAZODefaultButton"] as Style;
            // This assignment replaces the style set on the line above, and the CYLATIX and
            // CYTEZA branches below can replace it again.
            LoginSignIn.Style = dictionary["CustomLoginButton"] as Style;

            // Focus is set before the branding branches run. The token splash layout below
            // collapses Userpanel, so in that case the box that has focus is not visible.
            UserNameTxt.Focus();
            // CustomLoginMsg follows the customLogin flag at this point. The Scholar branches, the
            // CYLATIX text and UserControl_Loaded for West_academic can change it again
            // afterwards.
            if( OfflineModel.Instance.customLogin )
                CustomLoginMsg.Visibility = Visibility.Visible;
            else
                CustomLoginMsg.Visibility = Visibility.Collapsed;            

            // Scholar layouts have no Cancel. The Ixbetor_eBooks branding gets its own form or a
            // splash, and the other brandings either open the tenant chooser or show the e-mail
            // step.
            if( OfflineModel.Instance.Scholar )
            {
                // LoginCancelButton is hidden for every Scholar branding, while the non-Scholar
                // branch leaves it as the XAML defines it.
                this.LoginCancelButton.Visibility = Visibility.Collapsed;
                // Ixbetor layout. When a launch token is present the screen is only a black splash,
                // and UserControl_Loaded starts the token login.
                if( OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks )
                {
                    if (!string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey))
                    {
                        // Splash mode: the background is black and the ring and text are white,
                        // and every input panel and button is collapsed. In this mode the user
                        // types nothing; the waiting token is sent by Btn_Click when
                        // UserControl_Loaded runs.
                        progressRing.Foreground = Brushes.White;
                        ErrorMsgCustomLogin.Text = "Intializing...";
                        ErrorMsgCustomLogin.Foreground = Brushes.White;
                        ErrorMsgCustomLogin.Margin = new Thickness(0, 0, 0, 0);
                        LoginScreenGrid.Background = Brushes.Black;
                        PubLogo.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/IxbetorLaunch.png", UriKind.RelativeOrAbsolute));
                        PubLogo.Margin = new Thickness(0, 0, 0, 0);
                        CustomLoginMsg.Visibility = Visibility.Collapsed;
                        Nouncepanel.Visibility = Visibility.Collapsed;
                        ButtonStack.Visibility = Visibility.Collapsed;
                        Userpanel.Visibility = Visibility.Collapsed;
                        Passwordpanel.Visibility = Visibility.Collapsed;
                        PasswordLabelpanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // No token is waiting, so the Ixbetor_eBooks form is shown: the plain
                        // labels are replaced by the Scholar labels, the Ixbetor styles from the
                        // same dictionary are applied, and the Sign In button is centred and
                        // captioned LOGIN_Caps.
                        this.CustomLoginMsg.Visibility = Visibility.Collapsed;
                        this.LoginCancel.Visibility = Visibility.Collapsed;
                        this.Usernamelabel.Visibility = Visibility.Collapsed;
                        this.PasswordLabel.Visibility = Visibility.Collapsed;
                        this.Nouncepanel.Visibility = Visibility.Collapsed;
                        this.ButtonStack.HorizontalAlignment = HorizontalAlignment.Center;
                        this.ButtonStack.Margin = new Thickness(20, 10, 20, 0);
                        UsernameLabelpanel.Visibility = Visibility.Visible;
                        PasswordLabelpanel.Visibility = Visibility.Visible;
                        ScholarUsernamelabel.Visibility = Visibility.Visible;
                        ScholarPasswordLabel.Visibility = Visibility.Visible;
                        Passwordpanel.Style = dictionary["IxbetorPanel"] as Style;
                        Userpanel.Style = dictionary["IxbetorPanel"] as Style;
                        txtborder.Style = dictionary["IxbetorBorder"] as Style;
                        UserNameTxt.Style = dictionary["IxbetorTextBox"] as Style;
                        Passwordborder.Style = dictionary["IxbetorBorder"] as Style;
                        PasswordTxt.Style = dictionary["IxbetorPasswordBox"] as Style;
                        LoginSignIn.Content = WinOfflineReader.Properties.Resources.LOGIN_Caps;
                        LoginSignIn.Style = dictionary["IxbetorLoginButton"] as Style;
                        NounceLabelpanel.Visibility = Visibility.Collapsed;
                        ScholarOrlable.Visibility = Visibility.Hidden;
                    }
                }
                else if( GetBooksViewModel.Instance.PublisherList.Count > 0 && string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey) && BookShelfViewModel.Instance.Accounts.Count > 0)
                {
                    // Reached when publishers and an account are already stored and no launch
                    // token is waiting: the tenant chooser opens straight away under the first
                    // stored account's username. (Tenants are stored at the e-mail step, before a
                    // sign-in succeeds; without an account the e-mail step is shown.)
                    Username = BookShelfViewModel.Instance.Accounts[0].username;
                    LoadScholarTenantScreen( GetBooksViewModel.Instance.PublisherList );
                }
                else
                {
                    // Shows the e-mail step grid in place of the classic username and password
                    // stack. When a launch token is waiting, the e-mail form itself is also
                    // hidden, because UserControl_Loaded sends the token as soon as the control
                    // loads.
                    this.LoginScreenStack.Visibility = Visibility.Collapsed;
                    ScholarLoginGrid.Visibility = Visibility.Visible;
                    if( !string.IsNullOrEmpty( OfflineModel.Instance.LoginTokenKey ) )
                    {
                        ScholarLogin.Visibility = Visibility.Collapsed;
                    }
                }
                // During an account switch a back button appears. BackToButton_Click uses it to
                // return to the shelf of currentSiteID without signing in again.
                if ( OfflineModel.Instance.AccountSwitch )
                {
                    this.BackToButton.Visibility = Visibility.Visible;
                }
                
            }
            else
            {
                // For non-Scholar brandings the publisher logo is capped at 260 by 100
                // device-independent pixels.
                this.PubLogo.MaxHeight = 100;
                this.PubLogo.MaxWidth = 260;
            }

            // These branding checks run after the Scholar block, so the button style and message
            // set here replace whatever that block chose.
            if( OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader )
            {
                this.CustomLoginMsg.Text = Properties.Resources.CYLATIX_login_message;
                this.LoginSignIn.Style = dictionary["CYLATIXCustomLoginButton"] as Style;
            }
            // CYTEZA_EU swaps the standard username and password fields for its own EU fields. Its
            // Sign In path is the EU_Login button, which Btn_Click reads from Username_Txt and
            // Password_Txt.
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYTEZA_EU)
            {
                Console.WriteLine("CYTEZA EU Login Screen Intialization.");
                LoginSignIn.Content = Properties.Resources.LOGIN_Caps;
                LoginSignIn.Style = dictionary["IxbetorLoginButton"] as Style;
                AHAEU_Loginscreen();
            }
        }

        /// <summary>
        /// Replaces this control's whole Resources with BSGetBooksStyle.xaml and, for JALLAZO
        /// branding only, loads the connect logo.
        /// </summary>
        private void loadStyle()
        {
            // Builds the BSGetBooksStyle.xaml dictionary from the assembly named by
            // OfflineModel.Instance.AssemblyName.
            var dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/BSGetBooksStyle.xaml", UriKind.RelativeOrAbsolute);
            // Assigning a new dictionary drops every resource set earlier on this control. Both
            // constructors therefore call this method before they apply any other style.
            this.Resources = dictionary;

            // An empty, null or "no_value" logo URL falls back to the bundled noCoverImage.jpg
            // under the application base directory.
            if ( this.imgLogoUrl == "" || this.imgLogoUrl == null || this.imgLogoUrl == "no_value" )
                this.imgLogoUrl = AppDomain.CurrentDomain.BaseDirectory + "/Images/noCoverImage.jpg";
            try
            {
                // Only the JALLAZOReader branding fills cimg. new Uri(string) needs an absolute
                // URI, and the fallback path above is absolute because BaseDirectory is. Any
                // exception from building the image is caught, so the constructor goes on and cimg
                // keeps no image.
                if( OfflineModel.Instance.publisher_branding == ApplicationName.JALLAZOReader.Value )
                    cimg.ImageSource = new BitmapImage( new Uri( this.imgLogoUrl ) );
            }
            catch( Exception e )
            {
               
            }
        }

        /// <summary>
        /// Empty body; calling it changes nothing.
        /// </summary>
        public void updateData()
        {
        }

        /// <summary>
        /// Handles the sign-in, cancel and token login buttons.
        /// </summary>
        public void Btn_Click( object sender, RoutedEventArgs e )
        {
            // Stays "" on the token path, so no case of the switches below matches when a token
            // was waiting.
            string name = "";
            // Token path: the key is copied into ScholarToken and then cleared from OfflineModel,
            // so the next call is handled as a normal button click. This check comes before the
            // sender is read because UserControl_Loaded passes the control itself rather than a
            // Button, and that sender would give null at the Name lookup.
            if( !string.IsNullOrEmpty( OfflineModel.Instance.LoginTokenKey ) )
            {
                ScholarToken.Text = OfflineModel.Instance.LoginTokenKey;
                File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Landing Button Click ::" });
                OfflineModel.Instance.LoginTokenKey = "";
                Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
                {
                    progressRing.IsActive = true;
                } ) );
            }
            else
            {
                // The case labels below match the x:Name values of the buttons. A sender that is
                // not a Button makes the cast give null.
                name = (sender as Button).Name;
            }
            Console.WriteLine( "Login...." );
            Console.WriteLine( name );
            // Scholar with at least one box filled: the same switch as the final branch runs. For
            // example, a typed username with an empty password sends LoginSignIn to signIn, which
            // then reports that the password cannot be empty.
            if( OfflineModel.Instance.Scholar && ( UserNameTxt.Text != "" || PasswordTxt.Password != "" ) )
            {
                switch (name)
                {
                    case "LoginSignIn":
                        if (!LoginClicked)
                        {
                            Username = UserNameTxt.Text;
                            Password = PasswordTxt.Password;
                            this.signIn();
                        }
                        break;
                    case "EU_Login":
                        if (!LoginClicked)
                        {
                            Username = Username_Txt.Text;
                            Password = Password_Txt.Password;
                            OfflineModel.Instance.Login = true;
                            this.signIn();
                        }
                        break;
                    case "LoginCancel":
                        if (LoginScreenCloseEvent != null)
                        {
                            LoginClicked = false;
                            LoginScreenCloseEvent("Cancel");
                        }
                        break;
                }

            }
            else if( OfflineModel.Instance.Scholar && ScholarToken.Text != "" )
            {
                // Scholar token login. It needs a network check first; without a connection only
                // an error is shown and LoginClicked is left unchanged.
                if (RESTService.Instance.IsInternetAvailable(""))
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        progressRing.IsActive = true;
                    }));
                    // Before the token command starts, the main window is fixed at 1000 by 620 and
                    // can no longer be resized.
                    Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
                    Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    Application.Current.MainWindow.Height = 620;
                    Application.Current.MainWindow.Width = 1000;
                    // The command gets the key as noncekey and reports back through
                    // TLC_CompleteEvent or TLC_ErrorEvent. execute is called directly here, while
                    // signIn queues its command on the thread pool.
                    TokenLoginCommand loginCommand = new TokenLoginCommand();
                    loginCommand.noncekey = ScholarToken.Text.ToString();
                    loginCommand.CompleteEvent += TLC_CompleteEvent;
                    loginCommand.ErrorEvent += TLC_ErrorEvent;
                    loginCommand.execute();
                }
                else
                {
                    this.ErrorMsg.Visibility = Visibility.Visible;
                    this.ErrorMsg.Text = WinOfflineReader.Properties.Resources.Please_Check_InternetConnection;
                    this.ErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
            else if( OfflineModel.Instance.Scholar && ScholarToken.Text == ""
                && UserNameTxt.Text == "" && PasswordTxt.Password == "" )
            {
                // A Scholar screen with no token, username or password starts nothing; it only
                // shows the empty-name message and returns focus to the username box.
                ErrorMsgCustomLogin.Text = WinOfflineReader.Properties.Resources.User_Name_cannot_be_empty;
                this.LoginClicked = false;
                UserNameTxt.Focus();
            }
            else
            {
                // Non-Scholar path. When a token was waiting, name is "", so none of these cases
                // run and the token is only copied and cleared.
                switch (name)
                {
                    case "LoginSignIn":
                        if (!LoginClicked)
                        {
                            Username = UserNameTxt.Text;
                            Password = PasswordTxt.Password;
                            this.signIn();
                        }
                        break;
                    case "EU_Login":
                        if (!LoginClicked)
                        {
                            // The EU panel reads its own boxes and sets
                            // OfflineModel.Instance.Login to true before signing in, unlike the
                            // LoginSignIn case.
                            Username =Username_Txt.Text;
                            Password = Password_Txt.Password;
                            OfflineModel.Instance.Login = true;
                            this.signIn();
                        }
                        break;
                    case "LoginCancel":
                        if (LoginScreenCloseEvent != null)
                        {
                            LoginClicked = false;
                            LoginScreenCloseEvent.Invoke("Cancel");
                        }
                        break;
                }

            }

        }

        /// <summary>
        /// Checks Username and then Password, and on success starts the login in the background.
        /// The values are compared with "" only and are not trimmed, so a name made of spaces
        /// counts as filled and is sent as it is.
        /// </summary>
        public void signIn()
        {
            if( Username == "" )
            {

                // CYTEZA EU shows its own error labels and focuses the EU boxes; other brandings
                // write to ErrorMsg or ErrorMsgCustomLogin depending on customLogin.
                if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYTEZA_EU)
                {
                    // Both branches show the same EU label, so for CYTEZA_EU the customLogin flag
                    // makes no difference here.
                    if (!OfflineModel.Instance.customLogin)
                    {
                        EU_UsernameError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        EU_UsernameError.Visibility = Visibility.Visible;
                    }
                    LoginClicked = false;
                    Username_Txt.Focus();
                }
                else
                {
                    // Without customLogin the message goes to ErrorMsg; with it, to
                    // ErrorMsgCustomLogin, the line that the custom layouts leave visible.
                    if (!OfflineModel.Instance.customLogin)
                        ErrorMsg.Text = WinOfflineReader.Properties.Resources.User_Name_cannot_be_empty;
                    else
                        ErrorMsgCustomLogin.Text = WinOfflineReader.Properties.Resources.User_Name_cannot_be_empty;

                    LoginClicked = false;
                    UserNameTxt.Focus();
                }
            }
            else if( Password == "" )
            {
                if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYTEZA_EU)
                {
                    // The username error from an earlier attempt is hidden, because the name is
                    // now filled and only the password is missing.
                    EU_UsernameError.Visibility = Visibility.Hidden;
                    if (!OfflineModel.Instance.customLogin)
                    {
                        EU_PasswordError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        EU_PasswordError.Visibility = Visibility.Visible;
                    }
                    LoginClicked = false;
                    Password_Txt.Focus();
                }
                else
                {
                    if (!OfflineModel.Instance.customLogin)
                        ErrorMsg.Text = WinOfflineReader.Properties.Resources.Password_cannot_be_empty;
                    else
                        ErrorMsgCustomLogin.Text = WinOfflineReader.Properties.Resources.Password_cannot_be_empty;
                    LoginClicked = false;
                    PasswordTxt.Focus();
                }
            }
            else
            {
                // Raised before any work starts, so further Enter presses or clicks are ignored
                // until login_ErrorEvent or login_CompleteEvent clears it.
                LoginClicked = true;
                bool IsSubLogin = OfflineModel.Instance.IsSubLogin;

                // For a sub-user login, the downloaded book folder is deleted and the sub-user
                // tables are cleared through DBQueryManager. This happens before the login command
                // is started.
                if (IsSubLogin)
                {
                    LogoutCommand logout = new LogoutCommand();
                    logout.DeleteDownloadBookFolder();
                    DBQueryManager.Instance.subuserLoginDeleteTable();
                }

                // UI changes go through the Dispatcher. The Sign In button is disabled and stays
                // disabled until login_ErrorEvent turns it back on.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    progressRing.IsActive = true;
                    LoginSignIn.IsEnabled = false;
                    if (!OfflineModel.Instance.customLogin)
                    {
                        ErrorMsg.Visibility = Visibility.Visible;
                        ErrorMsg.Text = WinOfflineReader.Properties.Resources.Authenticating + "...";
                        ErrorMsg.Foreground = new SolidColorBrush(Colors.Blue);
                    }
                    else
                    {
                        ErrorMsgCustomLogin.Visibility = Visibility.Visible;
                        ErrorMsgCustomLogin.Text = WinOfflineReader.Properties.Resources.Authenticating + "...";
                        ErrorMsgCustomLogin.Foreground = new SolidColorBrush(Colors.Blue);
                    }
                    // Forces a layout pass so the blue Authenticating text is measured and
                    // arranged before the command is queued.
                    this.UpdateLayout();
                }));
                // accountId is sent as both the site and the publisher id, and the account type is
                // fixed to NORMAL for this path.
                LogInActionCommand login = new LogInActionCommand
                {
                    username = Username,
                    password = Password,
                    siteUrl = portalURL,
                    site_id = accountId,
                    publisherID = accountId,
                    siteLogoUrl = imgLogoUrl,
                    userType = AccountType.NORMAL.Value,
                    publisherName = accountName
                };
                // All handlers are attached before the command is queued, so even an immediate
                // result from the worker reaches them.
                login.CompleteEvent += login_CompleteEvent;
                login.ErrorEvent += login_ErrorEvent;
                login.UpdateLoginMessage += login_UpdateLoginMessage;
                // execute runs on a thread-pool thread. This is why login_ErrorEvent and
                // login_CompleteEvent move their UI work onto Application.Current.Dispatcher.
                ThreadPool.QueueUserWorkItem( _ =>
                {
                    login.execute();
                } );

                ((Offline)Application.Current.MainWindow).progressRing.IsActive = true;

            }

        }
        /// <summary>
        /// Shows progress text sent by the login command in ErrorMsgCustomLogin and echoes it to
        /// the console. Only signIn subscribes it; SocialLogin does not.
        /// </summary>
        void login_UpdateLoginMessage( string val )
        {
            ErrorMsgCustomLogin.Text = val.ToString();
            Console.WriteLine( val.ToString() );
        }

        /// <summary>
        /// Logs the user in through a social login.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="userName">user full name</param>
        public void SocialLogin( string userId, string userName )
        {
            // Logs the ids, then signs in with an empty password through the two-argument execute
            // overload on the thread pool. Unlike signIn, it does not set LoginClicked, start a
            // progress ring or subscribe to progress messages.
            File.AppendAllLines(WinOfflineReader.Model.OfflineModel.Instance.LogFile, new[] { "\n SocialLogin :: USERID ::" + userId + " \n USER NAME::" + userName });
            LogInActionCommand login = new LogInActionCommand
            {
                username = userName,
                password = "",
                siteUrl = portalURL,
                site_id = accountId,
                publisherID = accountId,
                siteLogoUrl = imgLogoUrl,
                userType = AccountType.NORMAL.Value,
                publisherName = accountName
            };
            login.CompleteEvent += login_CompleteEvent;
            login.ErrorEvent += login_ErrorEvent;
            ThreadPool.QueueUserWorkItem( _ =>
            {
                login.execute( userId, userName );
            } );
        }

        /// <summary>
        /// Matches the parameterless, void lambda that DoEvents queues.
        /// </summary>
        private delegate void EmptyDelegate();

        public static void DoEvents()
        {

            // Queues an empty delegate at Background priority on the current thread's dispatcher
            // and waits for it to run. Queued work of higher priority, such as input and
            // rendering, is processed first.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Background, new EmptyDelegate( delegate { } ) );
        }

        /// <summary>
        /// Event when the LogInActionCommand finishes its execution by returning an error.
        /// </summary>
        /// <param name="msg">message</param>
        private void login_ErrorEvent( string msg )
        {
            // Error placement: ErrorMsg without customLogin; with customLogin, EU_PasswordError
            // for CYTEZA EU, ScholarPasswordError on the Scholar password screen for non-Ixbetor
            // brandings, and ErrorMsgCustomLogin otherwise.
            Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
            {
                if( !OfflineModel.Instance.customLogin )
                {
                    ErrorMsg.Foreground = new SolidColorBrush( Colors.Red );
                    ErrorMsg.Text = msg;
                }

                else
                {
                    ErrorMsgCustomLogin.Foreground = new SolidColorBrush( Colors.Red );

                    if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYTEZA_EU)
                    {
                        Console.WriteLine(":: Password Error Setup  For CYTEZA EU  ::");
                        ErrorMsgCustomLogin.Visibility = Visibility.Collapsed;
                        EU_PasswordError.Visibility = Visibility.Visible;
                        EU_PasswordError.Foreground = Brushes.Red;
                        EU_PasswordError.Text = msg;
                    }
                    else
                    {
                        if( OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding != Properties.Resources.Ixbetor_eBooks )
                        {
                            ScholarPasswordError.Visibility = Visibility.Visible;
                            ScholarPasswordError.Text = msg;
                        }
                        else
                        {
                            ErrorMsgCustomLogin.Text = msg;
                        }
                    }
                }

                // Clearing the flag and turning the button back on lets the user correct the input
                // and try again after any error.
                LoginClicked = false;   
                progressRing.IsActive = false;
                LoginSignIn.IsEnabled = true;
            } ) );
        }

        /// <summary>
        /// Event when the LogInActionCommand finishes its execution perfectly.
        /// </summary>
        /// <param name="sender">LogInActionCommand that is finished</param>
        private void login_CompleteEvent( object sender, EventArgs e )
        {            
            // Moves to the UI thread because the login command raises this from a thread-pool
            // thread. Tenant_KeyDown, NextButton_Click and BackToButton_Click call it directly
            // from the UI thread.
            Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
            {
                if( LoginScreenCloseEvent != null )
                {
                    LoginClicked = false;                  
                    progressRing.IsActive = false;
                    // The host is told "Success" first, and only then is the token in
                    // OfflineModel.Instance.Token parsed. The tenant handlers load that token from
                    // the database before they call this method, while BackToButton_Click reuses
                    // the token already held.
                    LoginScreenCloseEvent( "Success" );
                    
                    AccountType.ScholarAccounttype( JsonConvert.DeserializeObject<Scholar_Token_Parser>( UserTokenParser.Instance.ParseUserInfoFromToken( OfflineModel.Instance.Token ) ) );
                    // The prompt needs all four flags. isFirstLogin is cleared before the box
                    // opens, so the prompt appears once. Yes marks a sub-login and opens the
                    // sub-user login screen, and No or a closed box leaves IsSubLogin false.
                    if (OfflineModel.Instance.IsInstCommonUser && PopUpAlert.IsNotification && PopUpAlert.IsFirstLogin && OfflineModel.Instance.isFirstLogin)
                    {
                        OfflineModel.Instance.isFirstLogin = false;
                        // The institution name is taken from the first stored account.
                        string messageBoxText = "You have successfully logged into \"" + BookShelfViewModel.Instance.Accounts[0].InstitutionName.ToString() + "\" , Please Login using your username/email Id to do personalization.";
                        string caption = "Information";
                        MessageBoxButton button = MessageBoxButton.YesNo;
                        MessageBoxImage icon = MessageBoxImage.Information;
                        MessageBoxResult result;
                        result = MessageBox.Show(messageBoxText, caption, button, icon);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                OfflineModel.Instance.IsSubLogin = true;
                                ((Offline)Application.Current.MainWindow).SubUserLoginScreen(null,null);
                                break;
                            case MessageBoxResult.No:
                                OfflineModel.Instance.IsSubLogin = false;
                                break;
                            case MessageBoxResult.Cancel:
                                OfflineModel.Instance.IsSubLogin = false;
                                break;
                        }
                    }
                }

                // Non-JALLAZO brandings select the first shelf anew (cleared first, so it loads the
                // books just synced); JALLAZO selects the shelf whose site_id matches accountId,
                // and with several matches the last one stays selected.
                if( OfflineModel.Instance.publisher_branding != ApplicationName.JALLAZOReader.Value )
                {
                    ShelvesView.Instance.shelvesList.SelectedIndex = -1;
                    ShelvesView.Instance.shelvesList.SelectedIndex = 0;
                    BSShelvesBookPanelView.Instance.BooksViews( OfflineModel.Instance.BookView );

                    if(OfflineModel.Instance.socialLogin)
                    {
                        if (((Offline)Application.Current.MainWindow).mainGrid.Children.Contains(((Offline)Application.Current.MainWindow).txtBlk) && ((Offline)Application.Current.MainWindow).txtBlk.Visibility == Visibility.Visible)
                        {
                            ((Offline)Application.Current.MainWindow).progressRing.IsActive = false;
                            ((Offline)Application.Current.MainWindow).IsEnabled = true;
                            ((Offline)Application.Current.MainWindow).txtBlk.Text = "";
                            ((Offline)Application.Current.MainWindow).txtBlk.Visibility = Visibility.Collapsed;
                            ((Offline)Application.Current.MainWindow).UpdateLayout();
                        }
                    }
                }
                else
                {
                    // Each stored normal account whose site_id, as text, equals accountId triggers
                    // PublishershelfSelection. For example, with matches at indexes 1 and 3, shelf
                    // 3 is left selected.
                    for( int i = 0; i < BookShelfViewModel.Instance.AccountsNor.Count; i++ )
                    {
                        if( BookShelfViewModel.Instance.AccountsNor[i].site_id.ToString() == accountId )
                            ShelvesView.Instance.PublishershelfSelection( i );
                    }
                }

                // Scholar toolbar: an INSTITUTIONAL first account shows its institution name, and
                // any other type shows the first name. currentSiteID then becomes the site and
                // tenant id, and the matching publisher's logo is applied only when the list has
                // one for that id.
                if( OfflineModel.Instance.Scholar )
                {
                    if( BookShelfViewModel.Instance.Accounts.Count > 0 )
                    {
                        if( BookShelfViewModel.Instance.Accounts[0].usertype == AccountType.INSTITUTIONAL.Value)
                        {
                            BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[0].InstitutionName.ToString();
                        }
                        else
                        {
                            BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[0].firstname.ToString();
                        }
                        OfflineModel.Instance.pub_SiteId = OfflineModel.Instance.currentSiteID;
                        OfflineModel.Instance.TenantId = OfflineModel.Instance.currentSiteID;

                        var logoUrl = GetBooksViewModel.Instance.PublisherList.Where(x => x.accountId == OfflineModel.Instance.currentSiteID).Select(x => x.logoUrl).FirstOrDefault();
                        if (logoUrl != null)
                        {
                            BSToolBar.Instance.TenantLogoUrl = logoUrl;
                        }
                    }
                }
            } ) );
        }

        /// <summary>
        /// Enter raises a Click on LoginSignIn so it follows the same Btn_Click path as a mouse
        /// click, unless a login is already running.
        /// </summary>
        private void signIn_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!LoginClicked)
                        LoginSignIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }));

            }
        }

        /// <summary>
        /// Enter on the Scholar password step. Username was set at the e-mail step, so only
        /// Password is filled here before signIn.
        /// </summary>
        private void password_signIn_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {

                if( string.IsNullOrEmpty( Password_TextBox.Password ) )
                {
                    ScholarPasswordError.Text = WinOfflineReader.Properties.Resources.Password_cannot_be_empty.ToString();
                    ScholarPasswordError.Visibility = Visibility.Visible;
                }
                else
                {
                    Password = Password_TextBox.Password.ToString();
                    ScholarErrorMessage.Visibility = Visibility.Hidden;
                    this.signIn();
                }
            }
        }

        /// <summary>
        /// Enter in the classic username box signs in only when the password box already holds text
        /// and no login is running.
        /// </summary>
        private void UserNameTxt_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                if( PasswordTxt.Password != "" )
                    if( !LoginClicked )
                    {
                        Username = UserNameTxt.Text;
                        Password = PasswordTxt.Password;
                        this.signIn();
                    }
                    else
                        PasswordTxt.Focus();
            }
        }

        /// <summary>
        /// Enter on the e-mail step does the same as LoginButton_Click: it checks the box and the
        /// network, marks a login as running, remembers the e-mail as Username for the password
        /// screen, and asks the server for this user's tenants.
        /// </summary>
        private void UserName_Email_Txt_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                if( string.IsNullOrEmpty( Email_TextBox.Text ) )
                {
                    ScholarErrorMessage.Text = WinOfflineReader.Properties.Resources.Username_Email_required.ToString();
                    ScholarErrorMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    if( RESTService.Instance.IsInternetAvailable( "" ) )
                    {
                        ScholarErrorMessage.Visibility = Visibility.Hidden;
                        LoginClicked = true;
                        ScholarLoginCommand login = new ScholarLoginCommand();
                        login.EmailId = Email_TextBox.Text.ToString();
                        Username = Email_TextBox.Text.ToString();
                        login.SiteUrl = OfflineModel.Instance.pub_SiteURL.ToString();
                        login.CompleteEvent += ScholarLogin_CompleteEvent;
                        login.ErrorEvent += ScholarLogin_ErrorEvent;
                        login.execute();
                    }
                    else
                    {
                        Toast.Show( WinOfflineReader.Properties.Resources.Please_Check_InternetConnection );
                    }
                }
            }
        }


        /// <summary>
        /// Enter on the tenant chooser does the same as NextButton_Click. AccountSwitch is cleared
        /// first, and nothing happens while no tenant is selected.
        /// </summary>
        private void Tenant_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                OfflineModel.Instance.AccountSwitch = false;
                if( TenantThumbnails.SelectedIndex != -1 )
                {
                    // The selected index is applied to the collection held in DataContext, which
                    // LoadScholarTenantScreen sets. Any other DataContext type would make this
                    // cast throw.
                    PublisherModel SelectedTenant = ( (ObservableCollection<PublisherModel>)this.DataContext )[TenantThumbnails.SelectedIndex];

                    // The chosen tenant becomes the current site, tenant and publisher id in both
                    // OfflineModel and accountId, so the later signIn and login_CompleteEvent use
                    // it.
                    OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                    OfflineModel.Instance.currentSiteID = SelectedTenant.accountId;
                    accountId = SelectedTenant.accountId;
                    OfflineModel.Instance.pub_SiteId = SelectedTenant.accountId;
                    OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                    // A tenant that already has a stored account is opened without a password. Its
                    // books are loaded, its saved token is read back, completion runs, and the
                    // shelf is refreshed. long.Parse throws FormatException if the tenant id is
                    // not numeric.
                    if( BookShelfViewModel.Instance.Accounts.Where( x => x.site_id == long.Parse( SelectedTenant.accountId ) ).Count() > 0 )
                    {
                        AccountModel account = new AccountModel();
                        account.site_id = Convert.ToInt32( SelectedTenant.accountId );
                        // Finds the position of the first stored account with this site_id. The
                        // Count check above ensures there is one, so the index is not -1.
                        var index = BookShelfViewModel.Instance.Accounts.IndexOf( BookShelfViewModel.Instance.Accounts.Where( x => x.site_id == long.Parse( SelectedTenant.accountId ) ).FirstOrDefault() );
                        account.user_id = BookShelfViewModel.Instance.Accounts[index].user_id;
                        OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                        BooksViewModel.instance.GetBooks( ShelvesEvent.PUBLISHERBOOKS.Value, account );
                        OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken( account.user_id.ToString(), Convert.ToInt64( SelectedTenant.accountId ) );
                        login_CompleteEvent( this, null );
                        DBQueryManager.Instance.bsGetShef();
                        // The stored token for this user and tenant, loaded above, is parsed to set
                        // the eLibrary and classroom flags.
                        OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>( UserTokenParser.Instance.ParseUserInfoFromToken( OfflineModel.Instance.Token ) );
                        OfflineModel.Instance.Elibrary = AccountType.ScholarBussinessmodel( OfflineModel.Instance.ParsedToken );
                        // The eLibrary and classroom flags are taken from the same parsed token.
                        OfflineModel.Instance.IsClassRoom = AccountType.IsClassroomModel( OfflineModel.Instance.ParsedToken );
                        // Individual users (INSTITUTIONAL_USER or NORMAL) are greeted as "Welcome"
                        // plus their first name; any other type gets "Welcome To" plus the
                        // institution name.
                        if( OfflineModel.Instance.Scholar && ( BookShelfViewModel.Instance.Accounts[index].usertype == AccountType.INSTITUTIONAL_USER.Value || BookShelfViewModel.Instance.Accounts[index].usertype == AccountType.NORMAL.Value ) )
                        {
                            BSToolBar.Instance.Welcome.Text = "Welcome";
                            BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[index].firstname;
                        }
                        else
                        {
                            BSToolBar.Instance.Welcome.Text = "Welcome To";
                            BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[index].InstitutionName;
                        }

                        // new Uri(string) requires logoUrl to be an absolute URI string.
                        BSToolBar.Instance.TenantLogo.Source = new BitmapImage( new Uri( SelectedTenant.logoUrl ) );
                    }
                    else
                    {
                        // No stored account for this tenant, so the user is sent to the password
                        // step for it.
                        this.LoadScholarPasswordScreen( SelectedTenant );
                        OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                        OfflineModel.Instance.pub_SiteId = SelectedTenant.accountId;
                        BSToolBar.Instance.TenantLogo.Source = new BitmapImage( new Uri( SelectedTenant.logoUrl ) );
                    }
                }
            }
        }

        /// <summary>
        /// West_academic always shows the custom message. A waiting launch token is sent through
        /// Btn_Click at Loaded priority, after the control has been laid out, so the splash is
        /// visible while the token login runs.
        /// </summary>
        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            if( OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic )
            {
                CustomLoginMsg.Visibility = Visibility.Visible;
            }
            Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Loaded, new Action( () =>
            {
                if( !string.IsNullOrEmpty( OfflineModel.Instance.LoginTokenKey ) )
                {
                    this.Btn_Click( this, null );
                }
            } ) );
        }

        #region CYTEZA EU Style Design
        /// <summary>
        /// Returns from the reset-mail confirmation to the EU login view, putting EU_MSG back at
        /// its usual margin.
        /// </summary>
        private void EU_BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            EU_BackToLogin.Visibility = Visibility.Collapsed;
            EU_MSG2.Visibility = Visibility.Collapsed;
            EU_MSG.Margin = new Thickness(80, 30, 0, 0);
            AHAEU_Loginscreen();
        }
        /// <summary>
        /// Switches to the CYTEZA_EU layout. The standard username, password and buttons are
        /// collapsed and the EU labels, boxes and forgot link are shown. Error labels are set to
        /// Hidden, not Collapsed, so they keep their space and showing them does not shift the
        /// form.
        /// </summary>
        private void AHAEU_Loginscreen()
        {

            EU_PasswordError.Visibility = Visibility.Hidden;
            EU_UsernameError.Visibility = Visibility.Hidden;
            CYTEZA_EU_Panel.Visibility = Visibility.Visible;
            EU_UsernameError.Visibility = Visibility.Hidden;
            EU_PasswordError.Visibility = Visibility.Hidden;
            EU_Login.Visibility = Visibility.Visible;
            PubLogo.Visibility = Visibility.Visible;
            CustomLoginMsg.Text = "";
            Usernamelabel.Visibility = Visibility.Collapsed;
            txtborder.Visibility = Visibility.Collapsed;
            UserNameTxt.Visibility = Visibility.Collapsed;
            PubLogo.MaxWidth = 250;
            PubLogo.Margin = new Thickness(0, 10, 0, 25);
            EU_MSG.Visibility = Visibility.Visible;
            PasswordLabel.Visibility = Visibility.Collapsed;
            Passwordborder.Visibility = Visibility.Collapsed;
            PasswordTxt.Visibility = Visibility.Collapsed;
            LoginSignIn.Visibility = Visibility.Collapsed;
            LoginCancel.Visibility = Visibility.Collapsed;
            EU_Required.Visibility = Visibility.Visible;
            EU_Username.Visibility = Visibility.Visible;
            Username_Txt.Visibility = Visibility.Visible;
            EU_Password.Visibility = Visibility.Visible;
            Password_Txt.Visibility = Visibility.Visible;
            EU_ForgetPassword.Visibility = Visibility.Visible;
            LoginSignIn.Background = Brushes.Red;
            // The base logo comes from OfflineModel.Instance.pub_Logo, which may be relative or
            // absolute.
            BaseLogo.Source = new BitmapImage(new Uri(Model.OfflineModel.Instance.pub_Logo, UriKind.RelativeOrAbsolute));
            BaseLogo.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Turns the EU panel into the forgot-password view. Both boxes are emptied, and
        /// Username_Txt stays visible because it is reused as the e-mail field for the reset.
        /// </summary>
        private void EU_ForgetPassword_Click(object sender, RoutedEventArgs e)
        {
            EU_MSG.Visibility = Visibility.Collapsed;
            EU_Password.Visibility = Visibility.Collapsed;
            Password_Txt.Visibility = Visibility.Collapsed;
            EU_ForgetPassword.Visibility = Visibility.Collapsed;
            LoginSignIn.Visibility = Visibility.Collapsed;
            EU_Username.Visibility = Visibility.Collapsed;
            BaseLogo.Visibility = Visibility.Collapsed;
            EU_Required.Visibility = Visibility.Collapsed;
            EU_Login.Visibility = Visibility.Collapsed;
            EU_UsernameError.Visibility = Visibility.Hidden;
            EU_PasswordError.Visibility = Visibility.Collapsed;
            PubLogo.Visibility = Visibility.Collapsed;
            EU_EmailId.Visibility = Visibility.Collapsed;

            Username_Txt.Text = "";
            Password_Txt.Password = "";
            Username_Txt.Visibility = Visibility.Visible;
            EU_EmailId_Forgetpassword.Visibility = Visibility.Visible;
            EU_Cancel.Visibility = Visibility.Visible;
            EU_ResetPassword.Visibility = Visibility.Visible;
            EU_Required1.Visibility = Visibility.Visible;
            EU_MSG1.Visibility = Visibility.Visible;
            EU_MSG2.Visibility = Visibility.Visible;
            EU_Required1.Margin = new Thickness(150, 50, 0, 0);
            EU_MSG1.Margin = new Thickness(75, 50, 0, 0);
        }
        /// <summary>
        /// An empty e-mail shows Email_Required under the box. Otherwise the reset request is sent
        /// and resultHandler is attached before the call so it receives the response.
        /// </summary>
        private void EU_ResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (Username_Txt.Text == "")
            {
                EU_UsernameError.Text= WinOfflineReader.Properties.Resources.Email_Required;
                EU_UsernameError.Visibility = Visibility.Visible;
            }
            else
            {
                // The path is appended straight to pub_SiteCustomURL with no separator added, so
                // that value has to end with a slash for the path to join correctly.
                string reset_api_url = OfflineModel.Instance.pub_SiteCustomURL + "api/v1/user/offlineforgetpassword";
                string[] _reset_api_param = new string[] { Username_Txt.Text.ToString() };
                RESTService.Instance.ResetPasswordCompletedEvent_AHAEU += resultHandler;
                RESTService.Instance.Resetpassword(reset_api_url, APIsConstants.APIsResetpasswordParaNameBRIVILIO, _reset_api_param);

            }
        }
        /// <summary>
        /// Detaches itself on the first response. Exactly "Success" switches to the mail-sent
        /// confirmation with a back button. Any other status shows the server message under the
        /// e-mail box. A null response is only written to the console, and the view stays as it
        /// was.
        /// </summary>
        public void resultHandler(ResetpasswordResponse_AHAEU response)
        {
            RESTService.Instance.ResetPasswordCompletedEvent_AHAEU -= resultHandler;
            if (response != null)
            {
                if (response.Status == "Success")
                {
                    EU_Cancel.Visibility = Visibility.Collapsed;
                    Username_Txt.Visibility = Visibility.Collapsed;
                    EU_Required1.Visibility = Visibility.Collapsed;
                    EU_EmailId.Visibility = Visibility.Collapsed;
                    EU_EmailId_Forgetpassword.Visibility = Visibility.Collapsed;
                    EU_ResetPassword.Visibility = Visibility.Collapsed;
                    EU_BackToLogin.Visibility = Visibility.Visible;
                    Username_Txt.Text = "";
                    EU_MSG2.Text = WinOfflineReader.Properties.Resources.Mail_Sent;
                    EU_MSG1.Text = WinOfflineReader.Properties.Resources.Forgot_Password_Confirmation;
                    EU_MSG1.Width = 400;
                    Console.WriteLine("Mail Sent Successfully for Reset Password." + response.Message.ToString());
                }

                else
                {
                    EU_UsernameError.Text = response.Message.ToString();
                    EU_UsernameError.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Console.WriteLine("Error Message Of forget password.");
            }
        }
        /// <summary>
        /// Leaves the forgot-password view and restores the EU login fields. Only the e-mail box is
        /// emptied, and both error labels are hidden.
        /// </summary>
        private void EU_Cancel_Click(object sender, RoutedEventArgs e)
        {
            PubLogo.Visibility = Visibility.Visible;
            EU_MSG.Visibility = Visibility.Visible;
            EU_Required.Visibility = Visibility.Visible;
            EU_Username.Visibility = Visibility.Visible;
            EU_UsernameError.Visibility = Visibility.Hidden;
            EU_Password.Visibility = Visibility.Visible;
            EU_PasswordError.Visibility = Visibility.Hidden;
            Username_Txt.Visibility = Visibility.Visible;
            Username_Txt.Text = "";
            EU_MSG.Visibility = Visibility.Visible;
            Password_Txt.Visibility = Visibility.Visible;
            EU_ForgetPassword.Visibility = Visibility.Visible;
            BaseLogo.Visibility = Visibility.Visible;
            EU_Login.Visibility = Visibility.Visible;
            EU_EmailId_Forgetpassword.Visibility = Visibility.Collapsed;
            EU_MSG1.Visibility = Visibility.Collapsed;
            EU_MSG2.Visibility = Visibility.Collapsed;
            EU_ResetPassword.Visibility = Visibility.Collapsed;
            EU_Required1.Visibility = Visibility.Collapsed;
            EU_Cancel.Visibility = Visibility.Collapsed;
            EU_EmailId.Visibility = Visibility.Collapsed;
        }

        #endregion


        /// <summary>
        /// Token login failure: error placement follows customLogin; for Scholar non-Ixbetor
        /// brandings the token error is also shown and the window is held at 1000 x 620.
        /// </summary>
        private void TLC_ErrorEvent( string msg )
        {
            Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
            {
                if( !OfflineModel.Instance.customLogin )
                {
                    ErrorMsg.Foreground = new SolidColorBrush( Colors.Red );
                    ErrorMsg.Text = msg;
                }
                else
                {
                    ErrorMsgCustomLogin.Foreground = new SolidColorBrush( Colors.Red );
                    ErrorMsgCustomLogin.Text = msg;
                    if( OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding != Properties.Resources.Ixbetor_eBooks )
                    {
                        ScholarTokenError.Text = msg;
                        ScholarTokenError.Visibility = Visibility.Visible;
                        Application.Current.MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        Application.Current.MainWindow.Height = 620;
                        Application.Current.MainWindow.Width = 1000;
                        Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;

                    }
                }
                // The same reset as login_ErrorEvent, so Sign In works again after a failed token
                // login.
                LoginClicked = false;
                progressRing.IsActive = false;
                LoginSignIn.IsEnabled = true;
            } ) );
        }

        /// <summary>
        /// Treats a successful token login like a password login. Neither argument is used by
        /// login_CompleteEvent.
        /// </summary>
        private void TLC_CompleteEvent( object sender, EventArgs e )
        {
            login_CompleteEvent( null, null );
        }

        /// <summary>
        /// First Scholar step: asks the server for this e-mail's tenants, and
        /// ScholarLogin_CompleteEvent or ScholarLogin_ErrorEvent continues the flow. Username keeps
        /// the e-mail so the password step can submit it.
        /// </summary>
        private void LoginButton_Click( object sender, RoutedEventArgs e )
        {
            if( string.IsNullOrEmpty( Email_TextBox.Text ) )
            {
                ScholarErrorMessage.Text = WinOfflineReader.Properties.Resources.Username_Email_required.ToString();
                ScholarErrorMessage.Visibility = Visibility.Visible;
            }
            else
            {
                if( RESTService.Instance.IsInternetAvailable( "" ) )
                {
                    ScholarErrorMessage.Visibility = Visibility.Hidden;
                    LoginClicked = true;
                    ScholarLoginCommand login = new ScholarLoginCommand();
                    login.EmailId = Email_TextBox.Text.ToString();
                    Username = Email_TextBox.Text.ToString();
                    login.SiteUrl = OfflineModel.Instance.pub_SiteURL.ToString();
                    login.CompleteEvent += ScholarLogin_CompleteEvent;
                    login.ErrorEvent += ScholarLogin_ErrorEvent;
                    login.execute();
                }
                else
                {
                    Toast.Show( WinOfflineReader.Properties.Resources.Please_Check_InternetConnection );
                }
            }
        }

        /// <summary>
        /// Clears the sub-login flag and tells the host the screen was cancelled. LoginClicked is
        /// not changed here.
        /// </summary>
        private void LoginCancel_Click( object sender, RoutedEventArgs e )
        {
            OfflineModel.Instance.IsSubLogin = false;
            if (LoginScreenCloseEvent != null) LoginScreenCloseEvent("Cancel");
        }

        /// <summary>
        /// Shows an e-mail step or tenant error and clears LoginClicked so another e-mail can be
        /// tried. ScholarLogin_CompleteEvent also calls it when no tenants come back.
        /// </summary>
        private void ScholarLogin_ErrorEvent( string msg )
        {
            Console.WriteLine( "ScholarLogin Error " + msg );
            Application.Current.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
            {
                LoginClicked = false;
                progressRing.IsActive = false;
                ScholarErrorMessage.Text = msg;
                ScholarErrorMessage.Visibility = Visibility.Visible;
            } ) );
        }

        /// <summary>
        /// The sender has to be a List of Tenants_Data, because the cast that follows throws
        /// otherwise. PublisherList is emptied first, so the count checks below reflect only this
        /// response.
        /// </summary>
        private void ScholarLogin_CompleteEvent( object sender, EventArgs e )
        {
            GetBooksViewModel.Instance.PublisherList.Clear();
            Console.WriteLine( "ScholarLogin Complete" );
            Email_TextBox.Text = "";
            ObservableCollection<Tenants_Data> Tenants = new ObservableCollection<Tenants_Data>( (List<Tenants_Data>)sender );

            // For a sub-login, only one stored account is allowed. The tenant whose id matches
            // that account's INSTITUTIONAL site_id is kept, and SyncCommand only carries the id
            // here. Example: a single NORMAL account leaves NormalSiteID empty, nothing matches,
            // and the Error_Unknown branch below runs.
            if (OfflineModel.Instance.IsSubLogin)
            {
                string NormalSiteID = "";
                if (BookShelfViewModel.Instance.Accounts.Count == 1)
                {
                    for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                    {
                        if (BookShelfViewModel.Instance.Accounts[i].usertype == AccountType.INSTITUTIONAL.Value)
                        {
                            SyncCommand sync = new SyncCommand { site_id = BookShelfViewModel.Instance.Accounts[i].site_id.ToString() };
                            NormalSiteID = sync.site_id;
                        }
                    }

                    for (int i = 0; i < Tenants.Count; i++)
                    {
                        if(Tenants[i].TenantId==NormalSiteID)
                        {
                            if (Tenants[i].Logo == null)
                            {
                                // A tenant without a logo gets the packaged Scholar logo, so later
                                // BitmapImage calls have an absolute pack URI.
                                Tenants[i].Logo = "pack://application:,,,/Images/Scholar/Apps_Scholar_Logo.png";
                            }

                            // Each kept tenant is written to the publisher table and added to
                            // PublisherList. Convert.ToInt32 throws if the tenant id is not a
                            // number that fits in 32 bits.
                            DBQueryManager.Instance.BSPublisherInsert(Convert.ToInt32(Tenants[i].TenantId), Tenants[i].Tenantname, Tenants[i].Logo, Tenants[i].UserVerified.ToString());
                            GetBooksViewModel.Instance.PublisherList.Add(new PublisherModel() { accountId = Tenants[i].TenantId, accountName = Tenants[i].Tenantname, logoUrl = Tenants[i].Logo, enable = Tenants[i].UserVerified });

                        }
                    }
                    
                }
            }
            else
            {
                for( int i = 0; i < Tenants.Count; i++ )
                {
                    if( Tenants[i].Logo == null )
                    {
                        Tenants[i].Logo = "pack://application:,,,/Images/Scholar/Apps_Scholar_Logo.png";
                    }

                    DBQueryManager.Instance.BSPublisherInsert( Convert.ToInt32( Tenants[i].TenantId ), Tenants[i].Tenantname, Tenants[i].Logo, Tenants[i].UserVerified.ToString() );
                    GetBooksViewModel.Instance.PublisherList.Add( new PublisherModel() { accountId = Tenants[i].TenantId, accountName = Tenants[i].Tenantname, logoUrl = Tenants[i].Logo, enable = Tenants[i].UserVerified } );
                }
            }

            // More than one tenant opens the chooser, and exactly one goes straight to its
            // password screen. With none, an unknown error is shown.
            if( GetBooksViewModel.Instance.PublisherList.Count > 1 )
            {
                this.DataContext = GetBooksViewModel.Instance.PublisherList;

                LoadScholarTenantScreen( GetBooksViewModel.Instance.PublisherList );

            }
            else if( GetBooksViewModel.Instance.PublisherList.Count == 1 )
            {
                // With exactly one tenant, the chooser is skipped. Its id becomes the tenant, site
                // and current id, and the user goes straight to its password step.
                OfflineModel.Instance.TenantId = GetBooksViewModel.Instance.PublisherList[0].accountId;
                OfflineModel.Instance.pub_SiteId = OfflineModel.Instance.TenantId;
                OfflineModel.Instance.currentSiteID = OfflineModel.Instance.TenantId;
                if( GetBooksViewModel.Instance.PublisherList[0].logoUrl != null)
                {
                    BSToolBar.Instance.TenantLogo.Source = new BitmapImage(new Uri(GetBooksViewModel.Instance.PublisherList[0].logoUrl));
                }
                LoadScholarPasswordScreen( GetBooksViewModel.Instance.PublisherList[0] );
            }
            else
            {
                // No usable tenant: the standard error path shows the message and clears
                // LoginClicked.
                ScholarLogin_ErrorEvent( WinOfflineReader.Properties.Resources.Error_Unknown );
            }

        }

        /// <summary>
        /// Password button of the Scholar password step. It does the same as pressing Enter there:
        /// an empty box shows an error, and otherwise signIn runs with the remembered Username.
        /// </summary>
        private void PasswordSiginButton_Click( object sender, RoutedEventArgs e )
        {
            if( string.IsNullOrEmpty( Password_TextBox.Password ) )
            {
                ScholarPasswordError.Text = WinOfflineReader.Properties.Resources.Password_cannot_be_empty.ToString();
                ScholarPasswordError.Visibility = Visibility.Visible;
            }
            else
            {
                Password = Password_TextBox.Password.ToString();
                ScholarErrorMessage.Visibility = Visibility.Hidden;
                this.signIn();
            }
        }

        /// <summary>
        /// The password is cleared when going back. With more than one tenant the user returns to
        /// the chooser; otherwise the user returns to the e-mail step.
        /// </summary>
        private void BackButton_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            Password_TextBox.Password = "";
            if( GetBooksViewModel.Instance.PublisherList.Count > 1 )
            {
                LoadScholarTenantScreen( GetBooksViewModel.Instance.PublisherList );
            }
            else
            {
                LoginScreenStack.Visibility = Visibility.Collapsed;
                ScholarPasswordGrid.Visibility = Visibility.Collapsed;
                ScholarLoginGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Confirms the tenant chosen in the chooser. Its steps match Tenant_KeyDown: the tenant
        /// becomes current, a tenant with a stored account opens directly with its saved token, and
        /// a tenant without one leads to the password step.
        /// </summary>
        private void NextButton_Click( object sender, RoutedEventArgs e )
        {
            OfflineModel.Instance.AccountSwitch = false;
            if( TenantThumbnails.SelectedIndex != -1 )
            {
                PublisherModel SelectedTenant = ( (ObservableCollection<PublisherModel>)this.DataContext )[TenantThumbnails.SelectedIndex];

                OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                OfflineModel.Instance.currentSiteID = SelectedTenant.accountId;
                accountId = SelectedTenant.accountId;
                OfflineModel.Instance.pub_SiteId = SelectedTenant.accountId;
                OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                if( BookShelfViewModel.Instance.Accounts.Where( x => x.site_id == long.Parse( SelectedTenant.accountId ) ).Count() > 0 )
                {
                    AccountModel account = new AccountModel();
                    account.site_id = Convert.ToInt32( SelectedTenant.accountId );
                    var index = BookShelfViewModel.Instance.Accounts.IndexOf( BookShelfViewModel.Instance.Accounts.Where( x => x.site_id == long.Parse( SelectedTenant.accountId ) ).FirstOrDefault() );
                    account.user_id = BookShelfViewModel.Instance.Accounts[index].user_id;
                    OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                    BooksViewModel.instance.GetBooks( ShelvesEvent.PUBLISHERBOOKS.Value, account );

                    // The token must be loaded before login_CompleteEvent, which parses
                    // OfflineModel.Instance.Token for the account type.
                    OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken( account.user_id.ToString(), Convert.ToInt64( SelectedTenant.accountId ) );
                    login_CompleteEvent( this, null );
                    DBQueryManager.Instance.bsGetShef();
                    OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>( UserTokenParser.Instance.ParseUserInfoFromToken( OfflineModel.Instance.Token ) );
                    OfflineModel.Instance.Elibrary = AccountType.ScholarBussinessmodel( OfflineModel.Instance.ParsedToken );
                    OfflineModel.Instance.IsClassRoom = AccountType.IsClassroomModel( OfflineModel.Instance.ParsedToken );
                    if( OfflineModel.Instance.Scholar && ( BookShelfViewModel.Instance.Accounts[index].usertype == AccountType.INSTITUTIONAL_USER.Value || BookShelfViewModel.Instance.Accounts[index].usertype == AccountType.NORMAL.Value ) )
                    {
                        BSToolBar.Instance.Welcome.Text = "Welcome";
                        BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[index].firstname;
                    }
                    else
                    {
                        BSToolBar.Instance.Welcome.Text = "Welcome To";
                        BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[index].InstitutionName;
                    }

                    BSToolBar.Instance.TenantLogo.Source = new BitmapImage( new Uri( SelectedTenant.logoUrl ) );
                }
                else
                {
                    this.LoadScholarPasswordScreen( SelectedTenant );
                    OfflineModel.Instance.TenantId = SelectedTenant.accountId;
                    OfflineModel.Instance.pub_SiteId = SelectedTenant.accountId;
                    BSToolBar.Instance.TenantLogo.Source = new BitmapImage( new Uri( SelectedTenant.logoUrl ) );
                }

            }
        }

        /// <summary>
        /// Ends an account switch by loading the books of currentSiteID and running completion
        /// without asking for credentials. The token already in OfflineModel is reused, and
        /// Convert.ToInt32 needs currentSiteID to be numeric.
        /// </summary>
        private void BackToButton_Click( object sender, RoutedEventArgs e )
        {
            OfflineModel.Instance.AccountSwitch = false;
            AccountModel account = new AccountModel();
            account.site_id = Convert.ToInt32( OfflineModel.Instance.currentSiteID );
            OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
            BooksViewModel.instance.GetBooks( ShelvesEvent.PUBLISHERBOOKS.Value, account );
            login_CompleteEvent( this, null );
        }

        /// <summary>
        /// Loads the Scholar app login selection screen with given collection of publishers.
        /// </summary>
        private void LoadScholarTenantScreen( ObservableCollection<PublisherModel> publisherList )
        {
            // DataContext has to be this collection, because Tenant_KeyDown and NextButton_Click
            // index into it with the chooser's selected index.
            this.DataContext = publisherList;
            this.ScholarLoginGrid.Visibility = Visibility.Collapsed;
            this.ScholarPasswordGrid.Visibility = Visibility.Collapsed;
            this.ScholarTenantGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Loads the Scholar app login password screen with given publisher details.
        /// </summary>
        private void LoadScholarPasswordScreen( PublisherModel publisherModel )
        {
            // The tenant logo is set only when a URL is present, and that URL must be absolute for
            // new Uri to accept it.
            if( publisherModel.logoUrl != null )
            {
                TenantLogo.Source = new BitmapImage( new Uri( publisherModel.logoUrl ) );
            }

            ScholarTenantGrid.Visibility = Visibility.Collapsed;
            ScholarLoginGrid.Visibility = Visibility.Collapsed;
            // An error left over from an earlier attempt is hidden, and the name from the e-mail
            // step is shown so the user can see which account the password is for.
            ScholarPasswordError.Visibility = Visibility.Collapsed;
            ScholarPasswordGrid.Visibility = Visibility.Visible;
            UsernameDisplay.Text = Username;
        }
    }
}
