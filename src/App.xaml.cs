/*
 * Starts the WPF reader and decides between two startup paths. If another process with the same
 * assembly name is running, it hands its command-line arguments to that process through
 * OfflineModel.ParameterFile, nudges that process's window and shuts itself down. Otherwise it
 * shows the main Offline window according to branding and login mode, and opens a .ipef/.ipe file
 * given on the command line. Application_Activated later consumes the parameter file. Registry
 * writes set up the .ipef file association and the custom URI schemes. Startup, activation,
 * deactivation and exit each send a usage insight event when a Scholar build has at least one
 * account.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WinOfflineReader.View;
using Microsoft.Win32;
using System.Reflection;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.Enum;
using System.Globalization;
using System.Threading;
using WinOfflineReader.Managers;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.Model;
using WinOfflineReader.Commands;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Properties;
using System.Collections.ObjectModel;

namespace WinOfflineReader
{
    public partial class App : Application
    {
        /// <summary>
        /// ShowWindowAsync command values, used only on the other instance's main window when a
        /// second instance starts.
        /// </summary>
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Win32 imports used to inspect and change another process's window state from the
        /// duplicate-instance branch of startup.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        
        /// <summary>
        /// Called after the file-association keys are written, so the shell is told of the change
        /// without a restart.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath, [Out] StringBuilder lpszShortPath, uint cchBuffer);
        public string Tokenn = "";
        /// <summary>
        /// The main window, created at the start of Application_Startup; Application_Activated
        /// reuses it to load a file handed over by a later instance.
        /// </summary>
        public Offline wnd;

        /// <summary>
        /// Runs once per process, and the order matters: handlers are attached first, then the
        /// model is initialised and the log is reset before any token, argument or single-instance
        /// handling.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The handlers are registered before anything else, so a failure later in startup
            // still reaches the log.
            Exit += new ExitEventHandler(App_Exit);
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            wnd = new Offline();
            InitApplication();
            // Logger
            try
            {
                // An existing log is emptied on every start, so it only ever holds the current
                // session. The application folder under Documents is marked hidden only when the
                // log already exists, and any failure here is ignored.
                if (File.Exists(OfflineModel.Instance.LogFile))
                {
                    File.WriteAllText(OfflineModel.Instance.LogFile, string.Empty);
                    string folderFullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    DirectoryInfo booksFolderDi = new DirectoryInfo(folderFullPath + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder);
                    if (booksFolderDi.Attributes != FileAttributes.Hidden) booksFolderDi.Attributes = FileAttributes.Hidden;
                }
            }
            catch (Exception) { }
            StartApplication();
            // The UI culture is rebuilt from the current (regional) culture's name, so resource
            // lookups follow the user's regional setting.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture.Name);
            // These settings are process-wide: they raise the per-host connection cap and turn off
            // the default proxy for every later WebRequest.
            ServicePointManager.DefaultConnectionLimit = 1000;
            WebRequest.DefaultWebProxy = null;

            // Runs on every start, so the association and URI-scheme keys are rewritten each time.
            Associate();

            // When no token is stored, one is looked up from the local database for a chosen
            // account. site_id must end up non-empty for the lookup at the end to happen.
            if (string.IsNullOrEmpty(OfflineModel.Instance.Token))
            {
                string uid = "";
                string uid1 = "";
                string site_id = "";

                // With several accounts, each non-institutional account overwrites uid1 and
                // site_id, so the last one wins. For example, with [institutional, A, B] the ids
                // of B are used. With no match, uid becomes "0" but site_id stays empty, so no
                // lookup is made.
                if (BookShelfViewModel.Instance.Accounts.Count > 1)
                {
                    for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                    {
                        if (BookShelfViewModel.Instance.Accounts[i].usertype != AccountType.INSTITUTIONAL.Value)
                        {
                            SyncCommand sc = new SyncCommand();
                            sc.uid = BookShelfViewModel.Instance.Accounts[i].user_id.ToString();
                            sc.site_id = BookShelfViewModel.Instance.Accounts[i].site_id.ToString();
                            uid1 = sc.uid;
                            site_id = sc.site_id;
                        }
                    }
                    uid = uid1 != "" ? uid1 : "0";
                }
                else if (BookShelfViewModel.Instance.Accounts.Count == 1)
                {
                    for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                    {
                        // A single account is used only when it is institutional. The SyncCommand
                        // objects in both loops only carry the string forms of the ids.
                        if (BookShelfViewModel.Instance.Accounts[i].usertype == AccountType.INSTITUTIONAL.Value)
                        {
                            SyncCommand sc = new SyncCommand();
                            sc.uid = BookShelfViewModel.Instance.Accounts[i].user_id.ToString();
                            sc.site_id = BookShelfViewModel.Instance.Accounts[i].site_id.ToString();
                            uid1 = sc.uid;
                            site_id = sc.site_id;
                        }
                    }
                    uid = uid1 != "" ? uid1 : "0";
                }

                // site_id holds the string form of the account's numeric site id, so it is parsed
                // back to a long for the query.
                if (!string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(site_id))
                {
                    OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken(uid, Int64.Parse(site_id));
                }
            }
            

            // Set Font
            try
            {
                // OverrideMetadata throws if the same type's metadata was already overridden,
                // which is why the call is guarded. It makes Tahoma the default font for all text
                // elements.
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily("Tahoma")));
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("Tahoma")));
            }
            catch (Exception) { }

            // Scholar builds are launched through their URI scheme, so the first argument looks
            // like "scholar:abc123". Stripping the prefix leaves the token "abc123". The prefix
            // depends on branding and matches the scheme that Associate registers.
            if (e.Args.Length > 0 && OfflineModel.Instance.Scholar)
            {
                if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                {
                    Console.WriteLine("Args" + e.Args[0].ToString());
                    OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString().Replace("wileysgp:", "");
                }
                else
                {
                    OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString().Replace("scholar:", "");
                }
            }
            String thisprocessname = Process.GetCurrentProcess().ProcessName;
            // The list includes this process too, so a length above one means another copy is
            // already running.
            Process[] processes = Process.GetProcessesByName(this.GetType().Assembly.GetName().Name);

            if (processes.Length > 1)
            {
                // A leftover parameter file is deleted first, so the running instance never reads
                // stale arguments when no new ones are written.
                if (File.Exists(OfflineModel.Instance.ParameterFile))
                {
                    try
                    {
                        File.Delete(OfflineModel.Instance.ParameterFile);
                    }
                    catch (Exception) { }
                }

                // Arguments are rejoined with single spaces and trimmed. A path the shell split,
                // such as ["C:\My", "Books\a.ipef"], becomes "C:\My Books\a.ipef" again. Both
                // branches write the same text to the file.
                if (e.Args.Length > 0)
                {
                    if (OfflineModel.Instance.Scholar)
                    {
                        string temp = "";
                        Console.WriteLine("Args" + e.Args[0].ToString());
                        OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString();
                        for (int i = 0; i < e.Args.Length; i++)
                        {
                            temp = temp + e.Args[i] + " ";
                        }
                        try
                        {
                            File.WriteAllText(OfflineModel.Instance.ParameterFile,temp.Trim());
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        string temp = "";
                        for (int i = 0; i < e.Args.Length; i++)
                        {
                            temp = temp + e.Args[i] + " ";
                        }
                        try
                        {
                            File.WriteAllText(OfflineModel.Instance.ParameterFile, temp.Trim());
                        }
                        catch (Exception) { }
                    }
                }

                // processes[0] may be this process. In that case index 1 is taken, so the handle
                // belongs to the other instance.
                var curr = Process.GetCurrentProcess();
                int i1 = 0;
                if (processes[0].Id == curr.Id) i1 = 1;
                var handle = processes[i1].MainWindowHandle;
                // The other window is restored if it is minimized, then a show-minimized command
                // is sent. Both calls are asynchronous.
                if (IsIconic(handle)) ShowWindowAsync(handle, SW_RESTORE);
                ShowWindowAsync(handle, SW_SHOWMINIMIZED);

                // Shutdown does not leave this method, so the insight block after the if/else
                // still runs in this instance.
                Application.Current.Shutdown();
            }
            else
            {
                // For a non-Scholar build, any argument means the app was opened through a file
                // association. isAppAssociated drives the file-opening block further down.
                if (e.Args.Length > 0 && !OfflineModel.Instance.Scholar)
                {
                    OfflineModel.Instance.isAppAssociated = true;
                    Mouse.SetCursor(Cursors.Wait);
                }
                else
                {
                    OfflineModel.Instance.isAppAssociated = false;
                    Mouse.SetCursor(Cursors.Arrow);
                }
                if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
                {
                    wnd.Title = ApplicationName.PublisherReader.Value;
                }
                else
                {
                    wnd.Title = ApplicationName.IPCReader.Value;
                }

                // In social-login mode, the window starts minimized when checkPublisherLogin
                // succeeds. Otherwise it shows a progress ring if no page is loaded yet.
                if (OfflineModel.Instance.socialLogin)
                {
                    GetBooksCommand getbooks = new GetBooksCommand();
                    if (getbooks.checkPublisherLogin())
                    {
                        OfflineModel.Instance.SociallogWin.IsGotUserId = false;
                        wnd.WindowState = WindowState.Minimized;
                        wnd.Show();
                    }
                    else
                    {
                        if (OfflineModel.Instance.currentPage == null)
                        {
                            wnd.progressRing.IsActive = true;
                        }
                        OfflineModel.Instance.SociallogWin.IsGotUserId = true;
                        wnd.Show();
                    }
                }
                else
                {
                    if (OfflineModel.Instance.Scholar)
                    {
                        // For this branding, a new token arriving while accounts exist first logs
                        // out the first account's user and clears its data. The other Scholar
                        // branding goes straight to the login screen. Count > 0 guarantees that
                        // FirstOrDefault finds an account.
                        if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                        {
                            if (BookShelfViewModel.Instance.Accounts.Count > 0 && !string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey))
                            {
                                this.LogoutExistinguser(Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.site_id).FirstOrDefault()), Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.user_id).FirstOrDefault()));
                                wnd.Show();
                            }
                            else
                            {
                                wnd.Show();
                            }
                        }
                        else
                        {
                            if (BookShelfViewModel.Instance.Accounts.Count > 0 && !string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey))
                            {
                                ((Offline)Application.Current.MainWindow).LoginScreen(null, null);
                                wnd.Show();
                            }
                            else
                            {
                                wnd.Show();
                            }
                        }
                    }
                    else
                    {
                        wnd.Show();
                    }
                }

                // Runs only for file-association launches and not for the West_academic branding.
                // A failed internet check returns early, which also skips the APPOPEN insight
                // event at the end.
                if (OfflineModel.Instance.isAppAssociated && OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.West_academic)
                {
                    if (!RESTService.Instance.IsInternetAvailable("http://www.google.com/"))
                    {
                        Toast.Show(WinOfflineReader.Properties.Resources.Please_Check_InternetConnection);
                        return;
                    }
                    Console.WriteLine(IsAssociated().ToString() + " // " + e.Args.Length.ToString());
                    // Arguments are rejoined as in the duplicate-instance branch, and both the
                    // untrimmed and trimmed forms are logged for diagnosis.
                    string temp ="";
                    for (int i = 0; i < e.Args.Length; i++)
                    {
                        temp = temp + e.Args[i] + " ";
                    }
                    string temporg = temp;
                    temp = temp.Trim();

                    try
                    {
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "APP XML - CP Opening - Place 1" });
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "-----------------------------------------------" });
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "String Before Triming: " + temporg });
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "String After Triming: " + temp });
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "File Exists: " + File.Exists(temp).ToString() });
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "Extention Check: " + Path.GetExtension(temp).ToLower() });
                    }catch(Exception) {
                    
                    }

                
                    // The extension check ignores case, so "C:\Books\Unit1.IPEF" yields ".ipef"
                    // and is loaded. Any other extension only shows a toast with the path.
                    if (Path.GetExtension(temp).ToLower() == ".ipef" || Path.GetExtension(temp).ToLower() == ".ipe")
                    {
                        Mouse.SetCursor(Cursors.Wait);
                        File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "Application_Startup:::: wnd.loadCp" });
                        wnd.loadCp(temp);
                    }
                    else
                    {
                        Toast.Show(WinOfflineReader.Properties.Resources.Incorrect_file_path + " " + temp);
                    }
                }
            }



            // Insight events are sent only for scholar builds that have at least one account,
            // because DALROTIXInsightCall reads Accounts[0].
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (OfflineModel.Instance.Scholar)
                {
                    DALROTIXInsightCall(ScholarInsightType.APPOPEN);
                }
            }
        }
        /// <summary>
        /// Logs out one account and rebuilds everything that depends on it. It clears the database
        /// session, reloads the account table and the book list, recounts the books per account,
        /// updates the shelf, deletes the site's download folder, and finally returns to the login
        /// screen.
        /// </summary>
        private void LogoutExistinguser(string site_id, string user_id)
        {
            // Unlike the rest of the class, this log line goes to a path built from Documents and
            // a fixed folder name, not to OfflineModel.LogFile.
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Logout User" });
            DBQueryManager.Instance.bsLogout(site_id,user_id);
            DBQueryManager.Instance.bsScholarLogout();
            DBQueryManager.Instance.accQueryUserTable();
            // The branding decides whether the whole catalogue or only downloaded books are
            // reloaded, sorted by title in both cases.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value) DBQueryManager.Instance.bsGetAllBooks("b.title");
            else DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;
            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;

            // Each account's subscript becomes its book count in parentheses. For example, an
            // account with site_id 5 and three books whose site_id is 5 shows "(3)".
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                var y = from x in BooksViewModel.instance.AllBookList
                        where x.site_id.Equals(BookShelfViewModel.Instance.Accounts[i].site_id)
                        select x;
                ObservableCollection<BSBookModel> LessonList = new ObservableCollection<BSBookModel>(y);
                BookShelfViewModel.Instance.Accounts[i].subscript = "(" + LessonList.Count + ")";
            }

            DBQueryManager.Instance.bsShelfUpdate();

            // The folder is named after the site id, under the application folder in Documents.
            // Everything in it is removed recursively.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + site_id;

            try
            {
                if (System.IO.Directory.Exists(filePath))
                {
                    System.IO.Directory.Delete(filePath, true);
                }
            }
            catch (Exception eq)
            {
                Console.WriteLine("Message : : : :" + eq.ToString());
                // After a failed delete, one more attempt is made, and a failure of that attempt
                // is ignored.
                try
                {
                    if (System.IO.Directory.Exists(filePath))
                    {
                        System.IO.Directory.Delete(filePath, true);
                    }
                }
                catch (Exception)
                { }
            }
            BSShelvesBookPanelView.Instance.SortRefresh();
            ((Offline)Application.Current.MainWindow).LoginScreen(null, null);
        }

        /// <summary>
        /// Only logs the exception. It does not stop the process from terminating.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "CurrentDomain_UnhandledException ::::" + e.ExceptionObject.ToString() });
        }

        /// <summary>
        /// Logs the message, the inner exception and the base exception. It then marks the
        /// exception handled, so UI-thread errors do not close the app.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            String InnerExceptionMessage = "";
            if(e.Exception.InnerException != null)
            {
                InnerExceptionMessage = e.Exception.InnerException.ToString();
            }
            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "App_DispatcherUnhandledException" + e.Exception.Message + "::::" + InnerExceptionMessage.ToString() + "::::" + e.Exception.GetBaseException().ToString() });
            e.Handled = true;
        }

        /// <summary>
        /// On exit, the stored clock value is only moved forward. It is updated when the current
        /// converted time is greater than clockRecentTime. The download manager is then told the
        /// app is closing, and the APPCLOSE event is sent.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            long a = DateConversion.Instance.convertDate();
            if (OfflineModel.Instance.clockRecentTime < a)
            {
                DateCheckOffline.Instance.updateLocalTime(a);
            }
            DownloadVedioManager.downloadManager.UpdateAppClose();
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (OfflineModel.Instance.Scholar)
                {
                    DALROTIXInsightCall(ScholarInsightType.APPCLOSE);
                }
            }
        }

        /// <summary>
        /// Scans every running process and prints each name to the console. It returns true on the
        /// first exact, case-sensitive name match.
        /// </summary>
        public bool IsProcessOpen(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                Console.WriteLine(clsProcess.ProcessName);
                if (clsProcess.ProcessName == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the per-user FileExts key for .ipef is absent, and false when it
        /// exists. In this file its result is only written to the console.
        /// </summary>
        public static bool IsAssociated()
        {
            return (Registry.CurrentUser.OpenSubKey("Software\\Microsorft\\windows\\CurrentVersion\\Explorer\\FileExts\\.ipef", false) == null);
        }

        /// <summary>
        /// Writes per-user file-association keys. CreateSubKey opens a key that already exists, so
        /// repeated calls overwrite the same values. Only .ipef is registered here, although .ipe
        /// files are also accepted when opening.
        /// </summary>
        public static void Associate()
        {
            RegistryKey extensionSubKey = Registry.CurrentUser.CreateSubKey("Software\\classes\\.ipef");
            RegistryKey appsSubKey = Registry.CurrentUser.CreateSubKey("Software\\classes\\Applications\\WinOfflineReader.exe");
            RegistryKey userChoiceKey = Registry.CurrentUser.CreateSubKey("Software\\Microsorft\\windows\\CurrentVersion\\Explorer\\FileExts\\.ipef");
            // Environment.ProcessPath is the running executable, so the open command always points
            // at the current install location.
            string location = Environment.ProcessPath;
            Uri IconPath;
            // The icon is a pack URI into the application's resources, chosen by branding.
            // SetValue stores its string form.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
            {
                IconPath = new Uri(@"pack://application:,,,/" + OfflineModel.Instance.ipc_Icon, UriKind.RelativeOrAbsolute);
            }
            else
            {
                IconPath = new Uri(@"pack://application:,,,/" + OfflineModel.Instance.pub_Icon, UriKind.RelativeOrAbsolute);
            }

            extensionSubKey.CreateSubKey("DefaultIcon").SetValue("", IconPath);
            extensionSubKey.CreateSubKey("PerceivedType").SetValue("", "xml");
            // The executable path is quoted so that paths with spaces survive. %1 passes the
            // opened file as the first argument, which startup reads from e.Args.
            appsSubKey.CreateSubKey("shell\\open\\command").SetValue("", "\"" + location + "\" %1");
            appsSubKey.CreateSubKey("DefaultIcon").SetValue("", IconPath);
            // UserChoice points the extension at the Applications entry written just above.
            userChoiceKey.CreateSubKey("UserChoice").SetValue("Progid", "Applications\\WinOfflineReader.exe");
            App.SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            // Scholar builds also register their URI scheme, so links like "scholar:..." launch
            // this executable.
            if (OfflineModel.Instance.Scholar)
            {
                if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                {
                    RegisterUriScheme("wileysgp", location);
                }
                else
                {
                    RegisterUriScheme("scholar", location);
                }
            }
        }

        /// <summary>
        /// Runs on every activation, including when a second instance nudges this one. It consumes
        /// any parameter file the second instance wrote, then sends the APPFOREGROUND event.
        /// </summary>
        private void Application_Activated(object sender, EventArgs e)
        {
            if (OfflineModel.Instance.Scholar)
            {
                if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                {
                    RegisterUriScheme("wileysgp", @"C:\Program Files (x86)\Wiley\Ixbetor eText\Ixbetor\WileyeText.exe");
                }
            }

            // The file is deleted right after reading, so each handed-over argument set is
            // processed only once. An empty file makes temp[0] throw, and the catch below only
            // prints the error.
            if (File.Exists(OfflineModel.Instance.ParameterFile))
            {
                string[] temp = File.ReadAllLines(OfflineModel.Instance.ParameterFile);
                try
                {
                    File.Delete(OfflineModel.Instance.ParameterFile);
                }
                catch (Exception) { }

                try
                {
                    if (OfflineModel.Instance.Scholar)
                    {
                        if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                        {
                            // temp[0] holds the arguments the second instance joined into one
                            // line, for example "wileysgp:abc123", which becomes the token
                            // "abc123".
                            OfflineModel.Instance.LoginTokenKey = temp[0].ToString().Replace("wileysgp:", "");
                            if (BookShelfViewModel.Instance.Accounts.Count > 0 && !string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey) && OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                            {                      
                                this.LogoutExistinguser(Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.site_id).FirstOrDefault()), Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.user_id).FirstOrDefault()));
                            }
                        }
                        else
                        {
                            OfflineModel.Instance.LoginTokenKey = temp[0].ToString().Replace("scholar:", "");
                            ((Offline)Application.Current.MainWindow).LoginScreen(null, null);
                        }
                    }
                    // For non-Scholar builds, the handed-over text is a file path. Lines are
                    // rejoined with spaces and trimmed before the extension check. A failed
                    // internet check returns early and skips the APPFOREGROUND event.
                    if (string.IsNullOrEmpty(OfflineModel.Instance.LoginTokenKey) && !OfflineModel.Instance.Scholar)
                    {
                        if (!RESTService.Instance.IsInternetAvailable("http://www.google.com/"))
                        {
                            Toast.Show(WinOfflineReader.Properties.Resources.Please_Check_InternetConnection);
                            return;
                        }
                        string temp1 = "";
                        for (int i = 0; i < temp.Length; i++)
                        {
                            temp1 = temp1 + temp[i] + " ";
                        }
                        string temporg = temp1;
                        temp1 = temp1.Trim();
                        try
                        {
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "APP XML - CP Opening - Place 2" });
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "-----------------------------------------------" });
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "String Before Triming: " + temporg });
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "String After Triming: " + temp1 });
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "File Exists: " + File.Exists(temp1).ToString() });
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "Extention Check: " + Path.GetExtension(temp1).ToLower() });
                        }
                        catch (Exception) {}
                        
                        if (Path.GetExtension(temp1).ToLower() == ".ipef" || Path.GetExtension(temp1).ToLower() == ".ipe")
                        {
                            Mouse.SetCursor(Cursors.Wait);
                            OfflineModel.Instance.isAppAssociated = true;
                            // Opening a valid file marks the app as associated and rewrites the
                            // association keys before the file is loaded into the existing window.
                            Associate();
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "Application_Activated:::: wnd.loadCp" });
                            wnd.loadCp(temp1);
                        }
                        else
                        {
                            OfflineModel.Instance.isAppAssociated = false;
                            Toast.Show(WinOfflineReader.Properties.Resources.Incorrect_file_path);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("The Error Msg here " + ex.ToString());
                }
            }
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (OfflineModel.Instance.Scholar)
                {
                    DALROTIXInsightCall(ScholarInsightType.APPFOREGROUND);
                }
            }
        }

        /// <summary>
        /// The shell\open\command value quotes the executable path, so a path containing spaces
        /// resolves to that executable. Failures are only written to the console.
        /// </summary>
        private static void RegisterUriScheme(string protocolName, string applicationPath)
        {
            try
            {
                // Both keys are opened writable, because CreateSubKey below needs write access to
                // Software\Classes.
                RegistryKey user = Registry.CurrentUser.OpenSubKey("Software",true).OpenSubKey("Classes",true);
                RegistryKey key = user.CreateSubKey(protocolName);
                // The "URL Protocol" value is what makes Windows treat this key as a URI scheme
                // handler.
                key.SetValue("URL Protocol", protocolName);
                key.CreateSubKey(@"shell\open\command").SetValue("", "\"" + applicationPath + "\" %1");
            }
            catch(Exception ex)
            {
                 Console.WriteLine("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the APPBACKGROUND event when the app loses focus, under the same Scholar and
        /// account conditions as the other events.
        /// </summary>
        private void Application_Deactivated(object sender, EventArgs e)
        {
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (OfflineModel.Instance.Scholar)
                {
                    DALROTIXInsightCall(ScholarInsightType.APPBACKGROUND);
                }
            }
        }

        /// <summary>
        /// Builds one insight record from the first account and the current session, then hands it
        /// to ScholarInsightCommand. Book-specific fields are left empty or "0", and the metric
        /// type is always ITEMREQUEST. pub_SiteId must be convertible to a long, or Convert.ToInt64
        /// throws.
        /// </summary>
        private void DALROTIXInsightCall(ScholarInsightType scholarInsightType)
        {
            ScholarInsightModel tempSIModel = new ScholarInsightModel()
            {
                DamsId = "",
                UserId = BookShelfViewModel.Instance.Accounts[0].user_id.ToString(),
                SiteId = Convert.ToInt64(OfflineModel.Instance.pub_SiteId),
                FileFormat = "",
                Event_type = scholarInsightType.Value,
                EventTime = DateConversion.Instance.Millis,
                Isbn = "",
                TenantId = OfflineModel.Instance.TenantId,
                Insight_SiteId = OfflineModel.Instance.pub_SiteId,
                PublishDate = "",
                InstitutionId = OfflineModel.Instance.currentInstitutionId,
                UserType = BookShelfViewModel.Instance.Accounts[0].usertype,
                ChapterTitle = "",
                SectitonTitle = "",
                PageNumber = "",
                MetricType = ScholarInsightType.ITEMREQUEST.Value,
                SearchKeyword = "",
                AppUUID = ReaderViewModel.Instance.encryptKey,
                SessionID = OfflineModel.Instance.SessionId,
                ChapterCount = "0"
            };

            // The same model is both assigned to DataModel and passed to SetOfflineInsight.
            ScholarInsightCommand tempSIcmd = new ScholarInsightCommand();
            tempSIcmd.DataModel = tempSIModel;
            tempSIcmd.SetOfflineInsight(tempSIModel);
        }
    }
}
