using System;
using System.Windows;
using System.Windows.Input;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The main window. It shows the bookshelf (bsView), lays the login screen over it, and puts
    /// the reader of an opened book into ViewGrid until the reader hands back.
    /// </summary>
    public partial class Offline : Window
    {
        /// <summary>
        /// The fixed-layout EPUB view of the book being read; Document adds it to its viewer.
        /// </summary>
        public static EpubView epubView;

        /// <summary>
        /// The login screen lying over the shelf, or null.
        /// </summary>
        private BSGetBooksLoginScreen loginScreen;

        private WindowState stateBeforeFullScreen = WindowState.Maximized;

        public Offline()
        {
            InitializeComponent();
            AddHandler(BSBookThumbItemView.OpenReaderEvent, new RoutedEventHandler(OpenReader_Handler));
            AddHandler(ShelvesView.LoginScreenEvent, new RoutedEventHandler(LoginScreen));
            AddHandler(BSSettingsItemView.LoginScreenEvent, new RoutedEventHandler(LoginScreen));
            AddHandler(BSCustomLogoutItem.LoginScreenEvent, new RoutedEventHandler(LoginScreen));
            AddHandler(BSSettingsView.PublisherLoginEvent, new RoutedEventHandler(LoginScreen));
            AddHandler(PdfView.FullScreenEvent, new RoutedEventHandler(FullScreen_Handler));
            AddHandler(RToolBar.FullScreenEvent, new RoutedEventHandler(FullScreen_Handler));
        }

        /// <summary>
        /// Shows the sign-in: the social login window for brandings that sign in that way,
        /// otherwise a new login screen over the shelf (the screen sets itself up for the
        /// account switch or the tenant list when it is built).
        /// </summary>
        public void LoginScreen(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.socialLogin)
            {
                if (!OfflineModel.Instance.SociallogWin.IsActive)
                {
                    OfflineModel.Instance.SociallogWin = new SocialLogin();
                }
                OfflineModel.Instance.SociallogWin.IsLogOut = false;
                OfflineModel.Instance.SociallogWin.ReInit(OfflineModel.Instance.socialLoginURL);
                OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(LoginScreenClose);
                OfflineModel.Instance.SociallogWin.ShowDialog();
            }
            else
            {
                ShowLoginScreen(new BSGetBooksLoginScreen());
            }
        }

        /// <summary>
        /// The personal sign-in of a user of an institution (OfflineModel.IsSubLogin is set by
        /// the caller).
        /// </summary>
        public void SubUserLoginScreen(object sender, RoutedEventArgs e)
        {
            ShowLoginScreen(new BSGetBooksLoginScreen());
        }

        /// <summary>
        /// Lays a login screen over the shelf; the login screen of a publisher on the get-books
        /// screen comes here as well.
        /// </summary>
        internal void ShowLoginScreen(BSGetBooksLoginScreen screen)
        {
            if (loginScreen != null && loginScreen != screen)
            {
                loginScreen.LoginScreenCloseEvent -= LoginScreenClose;
                mainGrid.Children.Remove(loginScreen);
            }
            loginScreen = screen;
            loginScreen.LoginScreenCloseEvent -= LoginScreenClose;
            loginScreen.LoginScreenCloseEvent += LoginScreenClose;
            if (!mainGrid.Children.Contains(loginScreen))
            {
                mainGrid.Children.Add(loginScreen);
            }
        }

        /// <summary>
        /// "Cancel" and "Success" take the login screen away (the social sign-in window has none);
        /// "Cancel" also ends the wait a failed sign-in left running, and "Success" brings back a
        /// minimized window. "IsLogOut" (the last social account signed out) brings the window
        /// back and asks for a sign-in again. Some callers subscribe this a second time, so a
        /// second call finds no screen to take away.
        /// </summary>
        public void LoginScreenClose(string status)
        {
            if (status == "IsLogOut")
            {
                Show();
                LoginScreen(null, null);
                return;
            }
            if (status == "Cancel")
            {
                progressclose();
            }
            if (status == "Success" && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Maximized;
            }
            if (loginScreen == null)
            {
                return;
            }
            loginScreen.LoginScreenCloseEvent -= LoginScreenClose;
            mainGrid.Children.Remove(loginScreen);
            loginScreen = null;
        }

        /// <summary>
        /// Ends the wait shown while the shelf fills.
        /// </summary>
        public void progressclose()
        {
            progressRing.IsActive = false;
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Opens a pre-entitlement package (.ipef/.ipe): the file is read and checked (publisher,
        /// format, expiry), then the user it names is signed in, which brings the book onto the
        /// shelf with the sync.
        /// </summary>
        public void loadCp(string path)
        {
            EntitlementModel.Instance.preEntitlePath = path;
            ReadPreEntitlementCommand command = new ReadPreEntitlementCommand();
            command.CompleteEvent += new AbstractCommand.Complete(preEntitlement_CompleteEvent);
            command.ErrorEvent += new AbstractCommand.Error(preEntitlement_ErrorEvent);
            command.readFile();
        }

        private void preEntitlement_CompleteEvent(object sender, EventArgs e)
        {
            Mouse.SetCursor(Cursors.Arrow);
            BSGetBooksLoginScreen.Instance.LoginScreenCloseEvent -= LoginScreenClose;
            BSGetBooksLoginScreen.Instance.LoginScreenCloseEvent += LoginScreenClose;
            BSGetBooksLoginScreen.Instance.SocialLogin(EntitlementModel.Instance.UserID, EntitlementModel.Instance.userName);
        }

        private void preEntitlement_ErrorEvent(string msg)
        {
            Mouse.SetCursor(Cursors.Arrow);
            Toast.Show(msg);
        }

        private void OpenReader_Handler(object sender, RoutedEventArgs e)
        {
            OpenReader();
        }

        /// <summary>
        /// Puts the reader of ReaderViewModel.Book over the shelf: PdfView for a PDF, otherwise
        /// the EPUB ReaderView.
        /// </summary>
        public void OpenReader()
        {
            ViewGrid.Children.Clear();
            if (ReaderViewModel.Instance.Book.fileformat == BookType.PDF.Value)
            {
                PdfView pdf = new PdfView();
                pdf.ReaderEvent += (s, e) => CloseReader();
                ViewGrid.Children.Add(pdf);
            }
            else
            {
                epubView = new EpubView();
                ViewGrid.Children.Add(new ReaderView());
            }
            bsView.Visibility = Visibility.Collapsed;
            ViewGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Takes the reader away and shows the shelf again, reloaded so that reading state and
        /// the Reading Now shelf are current.
        /// </summary>
        public void CloseReader()
        {
            ViewGrid.Children.Clear();
            ViewGrid.Visibility = Visibility.Collapsed;
            epubView = null;
            bsView.Visibility = Visibility.Visible;
            bsView.bsshelbookview.BsBooksView.ListRefresh();
        }

        /// <summary>
        /// The readers raise the full-screen event with true to enter and false to leave.
        /// </summary>
        private void FullScreen_Handler(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is bool && (bool)e.OriginalSource)
            {
                if (WindowStyle != WindowStyle.None)
                {
                    stateBeforeFullScreen = WindowState;
                }
                WindowStyle = WindowStyle.None;
                // Leaving Maximized first makes the borderless window cover the taskbar too.
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = stateBeforeFullScreen;
            }
        }
    }
}
