/*
 * Startup, single-instance handoff, file and URL-scheme registration, lifecycle logging and
 * usage-insight events for the reader application. Application_Startup logs the launch, registers
 * the .ipef association and reads any command-line argument. If another process with the
 * assembly's name is running, it writes the arguments to OfflineModel.Instance.ParameterFile,
 * signals that process's main window and shuts down. Otherwise it shows the main window according
 * to branding and login state. When the application is activated, Application_Activated reads and
 * deletes that parameter file and turns its contents into a login token or a content file to open.
 * Most state is shared through the OfflineModel, BookShelfViewModel and BooksViewModel singletons,
 * and each insight event needs at least one account because CCRInsightCall reads Accounts[0].
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Runtime.InteropServices;


namespace WinOfflineReader
{
    public partial class App : Application
    {
		public string Tokenn="";
        /// <summary>
        /// ShowWindow command values passed to ShowWindowAsync when another running instance's
        /// window is handled during startup.
        /// </summary>
        const int SW_SHOWMINIMIZED = 2;
        const int SW_RESTORE = 9;
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// Public so other code can call it; here it is called at the end of Associate, after the
        /// registry writes.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        /// <summary>
        /// Used only by ToShortPathName, which fills a caller-supplied StringBuilder buffer.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath, [Out] StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// The main window, created at the start of Application_Startup and used later for its
        /// title, Show and loadCp.
        /// </summary>
        public View.Offline wnd;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Handlers are attached before any other work, so failures later in startup are
            // written to the log instead of going unseen.
            Exit += new ExitEventHandler(App_Exit);
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            wnd = new View.Offline();
            // The UI culture is rebuilt from the current thread culture's name, so resource
            // lookups follow the same culture as formatting.
            System.Globalization.CultureInfo cul = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cul.Name);
            // Raises the per-host limit on concurrent HTTP connections so many downloads or
            // requests can run in parallel instead of queuing.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1000;
            // A null default proxy makes WebRequest calls connect directly, skipping proxy
            // detection.
            System.Net.WebRequest.DefaultWebProxy= null;   
            // This log folder under Personal must already exist, because AppendAllLines creates
            // the file but not a missing directory, and this call is not inside a try block.
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application started. DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });

            // Runs on every start, so the per-user registry entries are rewritten each launch with
            // the current executable location and branding icon.
            Associate();

            // A second .ipef association goes through the helper, which is given the branding text
            // as the description, the branding icon and the running assembly's location as the
            // program.
            Utils.AF_FileAssociator fa = new Utils.AF_FileAssociator(".ipef");
            fa.Create("WinOfflineReader", Model.OfflineModel.Instance.publisher_branding + " File", new Utils.ProgramIcon(Model.OfflineModel.Instance.openWithIcon),
            new Utils.ExecApplication(System.Reflection.Assembly.GetExecutingAssembly().Location), new Utils.OpenWithList(new string[] { "WinOfflineReader" }));

            try
            {
                // An existing model log file is emptied on each start, so it only holds entries
                // from the current session.
                if (File.Exists(Model.OfflineModel.Instance.LogFile))
                {
                    File.WriteAllText(Model.OfflineModel.Instance.LogFile, string.Empty);
                    var dInfo = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + Model.OfflineModel.Instance.ApplicationFolder + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
                    if (dInfo.Attributes == FileAttributes.Hidden) { } else { dInfo.Attributes = FileAttributes.Hidden; }
                }
            }
            catch (Exception ex)
            {
                File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application start Exception." + ex + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
            }
            try
            {
                // Sets Tahoma as the default font for all text elements and TextBlocks. WPF
                // rejects overriding the same type's metadata a second time, so a failure is
                // logged and startup goes on.
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily("Tahoma")));
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("Tahoma")));
            }
            catch (System.Exception ex11)
            {
                File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application start font family Exception." + ex11 + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
            }
            // Argument handling runs in every process, including one that is about to forward its
            // arguments and exit.
            if (e.Args.Length > 0)
            {
                File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "App Args Place 1." + e.Args.Length + " Publisher ::" + Model.OfflineModel.Instance.publisher_branding.ToString() + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                Console.WriteLine("Args" + e.Args[0].ToString());
                // For the two URL-scheme brandings, the first argument is a launch URI whose
                // scheme prefix is stripped to leave the token. For example, "scheme:abc123"
                // becomes "abc123".
                if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                {
                    Model.OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString().Replace("wileysgp".ToString()+":", "");

                }
                if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
                {
                    Model.OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString().Replace("wileyindia:", "");
                }
            }
            string processName = Process.GetCurrentProcess().ProcessName;

            // Instances are matched by the assembly name, so a count above one means this process
            // plus at least one other copy is running.
            Process[] processes = Process.GetProcessesByName(this.GetType().Assembly.GetName().Name);
            if (processes.Length > 1)
            {
                // A leftover parameter file is removed before any new one is written, so the
                // running instance never reads stale arguments.
                if (File.Exists(Model.OfflineModel.Instance.ParameterFile))
                {
                    try
                    {
                        File.Delete(Model.OfflineModel.Instance.ParameterFile);
                    }
                    catch (System.Exception)
                    {
                    }
                }

                if (e.Args.Length > 0)
                {
					if (Model.OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.Ixbetor_eBooks||Model.OfflineModel.Instance.publisher_branding!=WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
					{
						// Arguments are joined with single spaces and trimmed. A path split at its
						// space, such as "C:\My" and "Book.ipef", is rebuilt as "C:\My Book.ipef"
						// for the running instance to read.
						string args = "";
						for (var i = 0; i < e.Args.Length; i++)
						{
							args += e.Args[i] + " ";
						}

						try
						{
							File.WriteAllText(Model.OfflineModel.Instance.ParameterFile, args.Trim());
						}
						catch (System.Exception er)
						{
							File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application start process Exception." + er + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
						}
					}
					else
					{
					 // This path also stores the raw first argument as the login token, prefix
					 // included, before forwarding all arguments through the parameter file.
					 string args = "";
					 Console.WriteLine("Args" + e.Args[0].ToString());
					 Model.OfflineModel.Instance.LoginTokenKey = e.Args[0].ToString();
						for (var i = 0; i < e.Args.Length; i++)
						{
							args += e.Args[i] + " ";
						}

						try
						{
							File.WriteAllText(Model.OfflineModel.Instance.ParameterFile, args.Trim());
						}
						catch (System.Exception)
						{

						}
					}
                }

                // Only one other process is signalled. If processes[0] is this process, index 1 is
                // used. For example, with Ids [40 (self), 52], the window of 52 is chosen.
                Process current = Process.GetCurrentProcess();
                int index = 0;
                if (processes[0].Id == current.Id)
                    index = 1;

                // Both ShowWindowAsync requests are asynchronous and go to the other instance's
                // main window handle before this process shuts down.
                IntPtr handle = processes[index].MainWindowHandle;
                if (IsIconic(handle))
                    ShowWindowAsync(handle, SW_RESTORE);
                ShowWindowAsync(handle, SW_SHOWMINIMIZED);
                // Shutdown does not return from this method, so execution still reaches the
                // account and insight check at the end.
                Application.Current.Shutdown();
            }
            else
            {
                // A launch counts as a file open only when arguments exist and the branding is
                // neither URL-scheme branding. In that case the cursor shows a wait state until
                // the content loads.
                if (e.Args.Length > 0 && Model.OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.Ixbetor_eBooks&&Model.OfflineModel.Instance.publisher_branding!=WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
                {
                    Model.OfflineModel.Instance.isAppAssociated = true;
                    System.Windows.Input.Mouse.SetCursor(Cursors.Wait);
                }
                else
                {
                    Model.OfflineModel.Instance.isAppAssociated = false;
                    System.Windows.Input.Mouse.SetCursor(Cursors.Arrow);
                }
                // The window title is the PublisherReader name only for that branding. Every other
                // branding gets the IPCReader name.
                if (Model.OfflineModel.Instance.publisher_branding == Enum.ApplicationName.PublisherReader.Value)
                {
                    wnd.Title = Enum.ApplicationName.PublisherReader.Value;

                }
                else
                {
                    wnd.Title = Enum.ApplicationName.IPCReader.Value;

                }
                // With social login, the result of checkPublisherLogin decides the screen. On
                // success the window opens minimized with IsGotUserId false. Otherwise the local
                // login flow is flagged with IsGotUserId true.
                if (Model.OfflineModel.Instance.socialLogin)
                {

                    Commands.GetBooksCommand g = new Commands.GetBooksCommand();
                    if (g.checkPublisherLogin())
                    {
                        Model.OfflineModel.Instance.SociallogWin.IsGotUserId = false;
                        wnd.WindowState = WindowState.Minimized;
                        wnd.Show();
                    }
                    else
                    {
                        // The progress ring is started only when no page is current yet.
                        if (Model.OfflineModel.Instance.currentPage == null)
                        {
                            wnd.progressRing.IsActive = true;
                        }
                        //start the local login screen 
                        Model.OfflineModel.Instance.SociallogWin.IsGotUserId = true;
                        wnd.Show();
                    }
                }
                else
                {
                    if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks || Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
                    {
                        // For the URL-scheme brandings, the login screen is opened before the
                        // window is shown, but only when an account exists and a token was taken
                        // from the arguments.
                        if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0 && !string.IsNullOrEmpty(Model.OfflineModel.Instance.LoginTokenKey))
                        {
                            (System.Windows.Application.Current.MainWindow as View.Offline).LoginScreen(null, null);

                            wnd.Show();
                        }
                        else {
                            wnd.Show();
                        }
                    }
                    else {
                        wnd.Show();
                    }
                   
                }

                
                // A file-open launch needs connectivity, except for the West_academic branding.
                // Returning early here also skips the APPOPEN insight below.
                if ((Model.OfflineModel.Instance.isAppAssociated) && Model.OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.West_academic)
                {
                    if (!Services.RESTService.Instance.IsInternetAvailable(string.Empty))
                    {
                        Utils.Toast.Show(WinOfflineReader.Properties.Resources.Please_Check_InternetConnection);
                        return;
                    }
                }
                
            }


           

          // Accounts[0] is read inside CCRInsightCall, so the account count is checked before
          // every insight call.
          if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0)
            {


                if (Model.OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(Enum.ScholarInsightType.APPOPEN);
                }
            }
           
        }
            
        /// <summary>
        /// Signs out one site's user and rebuilds the shelf. It updates the database, reloads the
        /// book list, recounts books per account, deletes that site's local folder and returns to
        /// the login screen.
        /// </summary>
        private void LogoutExistinguser(string site_id, string user_id)
        {
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Logout User" });
            Managers.DBQueryManager.Instance.bsLogout(site_id, user_id);
            Managers.DBQueryManager.Instance.accQueryUserTable();
            // The PublisherReader branding reloads every book, while other brandings reload only
            // downloaded books. Both are ordered by title.
            if (Model.OfflineModel.Instance.publisher_branding == Enum.ApplicationName.PublisherReader.Value)
                Managers.DBQueryManager.Instance.bsGetAllBooks("b.title");
            else
                Managers.DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");
            // AllBookList is replaced with the freshly loaded collection before the per-account
            // counts below are computed from it.
            ViewModel.BooksViewModel.instance.AllBookList = ViewModel.BooksViewModel.Instance.BookArrColl;
            ViewModel.BooksViewModel.Instance.AllBooksCount = ViewModel.BooksViewModel.Instance.BookArrColl.Count;
            // Each account's subscript shows how many loaded books share its site_id. For example,
            // three matching books produce "(3)".
            for (int i = 0; i < ViewModel.BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                //For the new created bookshelf loading the booklist from all book

                var linqBookIndex = from x in ViewModel.BooksViewModel.instance.AllBookList
                                    where x.site_id.Equals(ViewModel.BookShelfViewModel.Instance.Accounts[i].site_id)
                                    select x;
                var TempBookList = new ObservableCollection<Model.BSBookModel>(linqBookIndex);
                ViewModel.BookShelfViewModel.Instance.Accounts[i].subscript = "(" + TempBookList.Count + ")";
            }


            // Shelf records are updated only after every account's subscript has been
            // recalculated.
            Managers.DBQueryManager.Instance.bsShelfUpdate();


            // The site's content folder is Personal, then the application folder, then the
            // site_id, and it is deleted recursively.
            string myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + Model.OfflineModel.Instance.ApplicationFolder + "\\" + site_id;
            try
            {
                if (Directory.Exists(myDocPath))
                {
                    Directory.Delete(myDocPath, true);
                }
            }
            catch (Exception ec)
            {
                Console.WriteLine("Message : : : :" + ec.ToString());
                // The recursive delete is tried once more after a failure, and a second failure is
                // ignored, so the logout still finishes.
                try
                {
                    if (Directory.Exists(myDocPath))
                    {
                        Directory.Delete(myDocPath, true);
                    }
                }
                catch (Exception)
                { }
            }

            // The shelf view is re-sorted before switching to the login screen, so it reflects the
            // removed books.
            View.BSShelvesBookPanelView.Instance.SortRefresh();
            (System.Windows.Application.Current.MainWindow as View.Offline).LoginScreen(null, null);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs the exception object with a timestamp. This handler does not mark anything
            // handled.
            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "CurrentDomain_UnhandledException ::::" + e.ExceptionObject.ToString() + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
        }

        /// <summary>
        /// UI-thread exceptions are logged with the message, inner exception and base exception,
        /// then marked handled, so the application keeps running instead of closing.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string Innerexception = "";
            if (e.Exception.InnerException != null) { Innerexception = e.Exception.InnerException.ToString(); }
            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "App_DispatcherUnhandledException" + e.Exception.Message + "::::" + Innerexception.ToString() + "::::" + e.Exception.GetBaseException().ToString() + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
            e.Handled = true;
        }
        void App_Exit(object sender, ExitEventArgs e)
        {
            // The stored clock time is advanced only when the value from convertDate(null) is
            // newer, so the saved time is never moved backwards.
            long cDate = Utils.DateConversion.Instance.convertDate(null);
            if (Model.OfflineModel.Instance.clockRecentTime < cDate)
            {
                Commands.DateCheckOffline.Instance.updateLocalTime(cDate);
            }
            // Download state is updated before the exit log entry and before the APPCLOSE insight
            // event.
            Managers.DownloadVedioManager.downloadManager.UpdateAppClose();
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application Exit . DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });

            if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0)
                {
                    if (Model.OfflineModel.Instance.Scholar)
                    {
                        CCRInsightCall(Enum.ScholarInsightType.APPCLOSE);
                    }
                }
           
        }
        /// <summary>
        /// Scans every running process and returns true at the first one whose name matches
        /// exactly, including case. Each name examined is written to the console.
        /// </summary>
        public bool IsProcessOpen(string name)
        {

            //here we're going to get a list of all running processes on
            //the computer
            foreach (Process clsProcess in Process.GetProcesses())
            {
                Console.WriteLine(clsProcess.ProcessName);
                if (clsProcess.ProcessName == name)
                {
                    //if the process is found to be running then we
                    //return a true
                    return true;
                }
            }
            //otherwise we return a false
            return false;
        }

        /// <summary>
        /// Returns true when the FileExts subkey for .ipef cannot be opened, and false when it
        /// exists.
        /// </summary>
        public static bool IsAssociated()
        {
            bool isAssociated = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsorft\windows\CurrentVersion\Explorer\FileExts\.ipef", false) == null;
            return isAssociated;
        }

        /// <summary>
        /// Writes the per-user registry entries for .ipef. These are the extension's icon and
        /// perceived type, an Applications entry with an open command, and a UserChoice progid
        /// pointing at that entry. For the two URL-scheme brandings it also registers a URL
        /// protocol.
        /// </summary>
        public static void Associate()
        {

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\classes\.ipef");
            Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\classes\Applications\WinOfflineReader.exe");
            Microsoft.Win32.RegistryKey key3 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsorft\windows\CurrentVersion\Explorer\FileExts\.ipef");
            Uri pubIcon;
            // The icon is a pack URI to an application resource. The IPCReader branding uses
            // ipc_Icon and every other branding uses pub_Icon.
            if (Model.OfflineModel.Instance.publisher_branding == Enum.ApplicationName.IPCReader.Value)
            {
                pubIcon = new Uri("pack://application:,,,/" + Model.OfflineModel.Instance.ipc_Icon, UriKind.RelativeOrAbsolute);
            }
            else
            {
                pubIcon = new Uri("pack://application:,,,/" + Model.OfflineModel.Instance.pub_Icon, UriKind.RelativeOrAbsolute);
            }
            key.CreateSubKey("DefaultIcon").SetValue("", pubIcon);
            key.CreateSubKey("PerceivedType").SetValue("", "xml");

            // The executable path is quoted so paths with spaces survive, and %1 receives the
            // opened file's path.
            key2.CreateSubKey("shell\\open\\command").SetValue("",
            "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" %1");

            key2.CreateSubKey("DefaultIcon").SetValue("", pubIcon);
            // The UserChoice progid sends .ipef opens to the Applications entry written above.
            key3.CreateSubKey("UserChoice").SetValue("Progid", @"Applications\WinOfflineReader.exe");
            // The shell change notification is sent only after every association key has been
            // written.
            SHChangeNotify(0x8000000, 0, IntPtr.Zero, IntPtr.Zero);

            if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
            {
                // CreateSubKey opens the key if it already exists, so repeated launches overwrite
                // the same protocol entry.
                Microsoft.Win32.RegistryKey mainkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + "wileysgp".ToString());
                mainkey.SetValue("", "URL:" + "wileysgp".ToString() + " Protocol");
                // An empty "URL Protocol" value is what marks this key as a URL scheme handler for
                // Windows.
                mainkey.SetValue("URL Protocol", "");

                // The launched command receives the full URI as %1, which the startup code later
                // strips of its scheme prefix to get the token.
                mainkey.CreateSubKey(@"shell\open\command").SetValue("", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Ixbetor\\GardeNex\\Ixbetor\\GardeNex.exe" + " %1");
                Console.WriteLine("My Foledr:"+ Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            }
            if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
            {
                Microsoft.Win32.RegistryKey mainkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + "wileyindia");
                mainkey.SetValue("", "URL:" + WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks + " Protocol");
                mainkey.SetValue("URL Protocol", "");

                mainkey.CreateSubKey(@"shell\open\command").SetValue("", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Ixbetor\\Ixbetor eBooks\\IxbetorIndia\\WileyeBooks.exe" + " %1");
                Console.WriteLine("My Foledr:" + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            }

           
        }

        /// <summary>
        /// The extension string is used as a subkey path directly under the HKCU root. The method
        /// returns true exactly when that key exists.
        /// </summary>
        public static bool IsAssociatedToApp(string extension)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"" + extension + "", false);
            bool isAssociated = key != null;
            return isAssociated;
        }

        /// <summary>
        /// Find out the 8.3 format path of the long file name
        /// </summary>
        /// <param name="longName"></param>
        /// <returns></returns>
        static string ToShortPathName(string longName)
        {
            //preparing a stringBuilder to receive the short path name
            var stringBuilder = new StringBuilder(1000);

            //get the lenght of the short path name
            uint bufferSize = (uint)stringBuilder.Capacity;

            //call the api
            uint result = GetShortPathName(longName, stringBuilder, bufferSize);

            //return the resut
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The extension key's default value names the progID. Description, icon and command are
        /// written only when given, and the icon and application paths are converted to short form
        /// first.
        /// </summary>
        public static void AppAssociate(string extension, string progID,
                                                string description, string icon, string application)
        {
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"" + extension + "").SetValue("", progID);
            if (progID != null && progID.Length > 0)
            {
                //we create a subkey where the fileextension and program related to it are stored.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(progID))
                {
                    //if a description has been given to the file we store it .
                    if (description != null)
                        key.SetValue("", description);

                    // here we create a subkey where the location to the icon is stored.
                    if (icon != null)
                        //we need to use short path name because otherwise the Icon in 
                        //the registry will not be correctly displayed.
                        key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(icon));

                    //here we create a subkey wherle the application , which can open the file is stored.
                    if (application != null)
                    {
                        // The application path is shortened, but the %1 argument is quoted so file
                        // paths containing spaces arrive as one argument.
                        key.CreateSubKey(@"Shell\Open\Command").SetValue("", ToShortPathName(application) + " \"%1\"");
                    }
                }
            }
        }

        /// <summary>
        /// Runs each time the application gains focus. This is how a running instance picks up
        /// arguments that a second launch left in the parameter file.
        /// </summary>
        private void Application_Activated(object sender, EventArgs e)
        {
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application Activated. DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
            Console.WriteLine("My Folder::" + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
            {
                RegisterUriScheme("wileysgp".ToString(), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Ixbetor\\Ixbetor eText\\Ixbetor\\GardeNex.exe");
            }
            if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
            {
                RegisterUriScheme("wileyindia", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Ixbetor\\Ixbetor eText\\IxbetorIndia\\WileyeBooks.exe");
            }

            // The file is deleted right after it is read, so each forwarded launch is handled on
            // only one activation, and a failed delete is ignored.
            if (File.Exists(Model.OfflineModel.Instance.ParameterFile))
            {
                string[] args = File.ReadAllLines(Model.OfflineModel.Instance.ParameterFile);
                try
                {
                    File.Delete(Model.OfflineModel.Instance.ParameterFile);
                }
                catch (System.Exception)
                {

                }
                try {
					// For the URL-scheme brandings, the first line is the launch URI. Its scheme
					// prefix is removed to get the token, as in Application_Startup. An empty file
					// makes args[0] throw, and the outer catch writes that to the console.
					if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks||Model.OfflineModel.Instance.publisher_branding==WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
                    {
                        if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                        {
                            Model.OfflineModel.Instance.LoginTokenKey = args[0].ToString().Replace("wileysgp".ToString() + ":", "");
                        }
                        else {
                            Model.OfflineModel.Instance.LoginTokenKey = args[0].ToString().Replace("wileyindia:", "");
                        }
                        if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0 && !string.IsNullOrEmpty(Model.OfflineModel.Instance.LoginTokenKey) && (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks || Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks))
                        {
                            (System.Windows.Application.Current.MainWindow as View.Offline).LoginScreen(null, null);
                        }

                        // For this branding, the log records only whether a token exists, shown as
                        // "[hidden]", never the token itself. It then opens the login screen
                        // whatever the account count.
                        if (Model.OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks)
                        {
                            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "::::Login Token :::::" + (string.IsNullOrEmpty(Model.OfflineModel.Instance.LoginTokenKey) ? "" : "[hidden]") + "::Publishername : -: " + Model.OfflineModel.Instance.publisher_branding });
                            (System.Windows.Application.Current.MainWindow as View.Offline).LoginScreen(null, null);
                        }

                    }
                    // The file-open path requires an empty login token. An internet check comes
                    // first, and failing it shows a toast and returns, which also skips the
                    // APPFOREGROUND insight.
                    if (string.IsNullOrEmpty(Model.OfflineModel.Instance.LoginTokenKey) && (Model.OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.Ixbetor_eBooks || Model.OfflineModel.Instance.publisher_branding != WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks))
                    {
                        if (!Services.RESTService.Instance.IsInternetAvailable("http://www.google.com/"))
                        {
                            Utils.Toast.Show(WinOfflineReader.Properties.Resources.Please_Check_InternetConnection);
                            return;
                        }
                        // The lines are joined with spaces and trimmed, like the arguments written
                        // in Application_Startup. For example, ["C:\Books\a.ipef"] becomes
                        // "C:\Books\a.ipef".
                        string openArgs = "";
                        for (var i = 0; i < args.Length; i++)
                        {
                            openArgs += args[i] + " ";
                        }

                        string str = openArgs;
                        openArgs = openArgs.Trim();
                        // These diagnostic entries are best effort, so a logging failure here does
                        // not stop the file from opening.
                        try
                        {
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "APP XML - CP Opening - Place 2 DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "-----------------------------------------------" });
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "String Before Triming: " + str + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "String After Triming: " + openArgs + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "File Exists: " + File.Exists(openArgs) + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "Extention Check: " + Path.GetExtension(openArgs).ToLower() + " DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                        }
                        catch (System.Exception)
                        {
                        }
                        // The extension comparison ignores case, so ".IPEF" and ".Ipe" are
                        // accepted. A path with no extension gives "", which takes the error
                        // branch.
                        if (Path.GetExtension(openArgs).ToLower() == ".ipef" || Path.GetExtension(openArgs).ToLower() == ".ipe")
                        {
                            System.Windows.Input.Mouse.SetCursor(Cursors.Wait);
                            Model.OfflineModel.Instance.isAppAssociated = true;
                            // The association is rewritten before the content loads, and the wait
                            // cursor stays until loadCp changes it.
                            Associate();
                            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new[] { "Application_Activated:::: wnd.loadCp DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                            wnd.loadCp(openArgs);

                        }
                        else
                        {
                            // isAppAssociated is reset so later logic does not treat this
                            // activation as a file open.
                            Model.OfflineModel.Instance.isAppAssociated = false;
                            Utils.Toast.Show(WinOfflineReader.Properties.Resources.Incorrect_file_path);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                       Console.WriteLine("The Error Msg here "+ ex.ToString());
                }
               
            }

            // Sends APPFOREGROUND on every activation that reaches this point, under the same
            // account and Scholar checks used at startup and exit.
            if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (Model.OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(Enum.ScholarInsightType.APPFOREGROUND);
                }
            }
            }

        private static void RegisterUriScheme(string protocolName, string applicationPath)
        {
        }

        /// <summary>
        /// APPBACKGROUND is sent before the deactivation log entry. Both happen on every focus
        /// loss.
        /// </summary>
        private void Application_Deactivated(object sender, EventArgs e)
        {
            if (ViewModel.BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                    if (Model.OfflineModel.Instance.Scholar)
                    {
                        CCRInsightCall(Enum.ScholarInsightType.APPBACKGROUND);
                    }
                }
			File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Application Deactivated. DateTime ::" + System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
        }

        /// <summary>
        /// Builds one insight record for the given lifecycle event and hands it to
        /// ScholarInsightCommand. The caller must make sure at least one account exists, because
        /// the user id and user type come from Accounts[0].
        /// </summary>
        private void CCRInsightCall(Enum.ScholarInsightType scholarInsightType)
        {
			// Fields not related to a book or page, such as DamsId, Isbn, titles and page number,
			// are sent as empty strings, and ChapterCount is "0".
			Model.ScholarInsightModel ScholarData = new Model.ScholarInsightModel();
            ScholarData.DamsId = "";
            ScholarData.UserId = ViewModel.BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
            // SiteId is pub_SiteId converted to a 64-bit integer, while Insight_SiteId keeps
            // pub_SiteId unconverted.
            ScholarData.SiteId = Convert.ToInt64(Model.OfflineModel.Instance.pub_SiteId);
            ScholarData.FileFormat = "";
            // Event_type changes per call, while MetricType is always ITEMREQUEST.
            ScholarData.Event_type = scholarInsightType.Value;
            // EventTime is the current value of DateConversion's Millis, taken when the record is
            // built.
            ScholarData.EventTime = Utils.DateConversion.Instance.Millis;
            ScholarData.Isbn = "";
            ScholarData.TenantId = Model.OfflineModel.Instance.TenantId;
            ScholarData.Insight_SiteId = Model.OfflineModel.Instance.pub_SiteId;
            ScholarData.PublishDate = "";
            ScholarData.InstitutionId = Model.OfflineModel.Instance.currentInstitutionId;
            ScholarData.UserType = ViewModel.BookShelfViewModel.Instance.Accounts[0].usertype;
            ScholarData.ChapterTitle = "";
            ScholarData.SectitonTitle = "";
            ScholarData.PageNumber = "";
            ScholarData.MetricType = Enum.ScholarInsightType.ITEMREQUEST.Value;
            ScholarData.SearchKeyword = "";
            // AppUUID and SessionID tie the event to this installation's key and the current
            // session.
            ScholarData.AppUUID = ViewModel.ReaderViewModel.Instance.encryptKey;
            ScholarData.SessionID = Model.OfflineModel.Instance.SessionId;
            ScholarData.ChapterCount = "0";
          
			// The record is assigned to DataModel and also passed to SetOfflineInsight.
			Commands.ScholarInsightCommand scholarInsightCommand = new Commands.ScholarInsightCommand();
            scholarInsightCommand.DataModel = ScholarData;
            scholarInsightCommand.SetOfflineInsight(ScholarData);
		}

    }
}
