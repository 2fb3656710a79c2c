using System;
using System.IO;
using System.Reflection;
using System.Windows;
using WinOfflineReader.Commands;
using WinOfflineReader.Model;
using WinOfflineReader.View;

namespace WinOfflineReader
{
    public partial class App
    {
        /// <summary>
        /// The program's folder under Documents: the database, the books, the key file, the log
        /// and the hand-over file of a second copy live in it.
        /// </summary>
        private const string ApplicationFolderName = "My WinOffline Books";

        /// <summary>
        /// Runs right after the main window is created (the first use of OfflineModel creates a
        /// window of its own, which must not become the main window): sets the program's folder
        /// and files.
        /// </summary>
        private void InitApplication()
        {
            // The social login window OfflineModel creates is never closed, so the program ends
            // with the main window.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            OfflineModel.Instance.ApplicationFolder = ApplicationFolderName;
            OfflineModel.Instance.AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), OfflineModel.Instance.ApplicationFolder);
            Directory.CreateDirectory(folder);
            OfflineModel.Instance.LogFile = Path.Combine(folder, "iofflineLog.txt");
            OfflineModel.Instance.ParameterFile = Path.Combine(folder, "iofflineParameter.txt");
        }

        /// <summary>
        /// Runs the start-up command (device key, database, accounts, sync) once the log is
        /// cleared; when it completes, the current shelf is loaded anew so that it shows the books
        /// just synced. With no account stored, the shelves list asks for the login screen when it
        /// first loads.
        /// </summary>
        private void StartApplication()
        {
            ApplicationInitCommand init = new ApplicationInitCommand();
            init.CompleteEvent += (sender, e) => Dispatcher.BeginInvoke((Action)(() =>
            {
                int shelf = ShelvesView.Instance.shelvesList.SelectedIndex;
                ShelvesView.Instance.shelvesList.SelectedIndex = -1;
                ShelvesView.Instance.shelvesList.SelectedIndex = shelf;
            }));
            init.execute();
        }
    }
}
