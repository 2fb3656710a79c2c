/*
 * Checks a remote XML manifest for a newer application version. With the user's consent it
 * downloads the installer into the user's Downloads folder, runs it and deletes the downloaded
 * copies. Control runs CheckLatestVersion, GetVersionDetails, IsNewerVersion, Update and
 * DownloadFile, then asynchronously Completed, InstallFile and RunExe. The steps share static
 * fields for the download URL, folder and target path, and OfflineModel flags set around each
 * Update_MessageBox.Show call. Failures after the version check are written to the log file and
 * not rethrown; errors from loading the manifest reach the caller of CheckLatestVersion.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using WinOfflineReader.Model;
using static WinOfflineReader.Utils.UpdateMessageBoxCustom;

namespace WinOfflineReader
{
    public static class VersionUpdater
    {
        /// <summary>
        /// Built in Update from the folder and the URL's file name, then used by DownloadFile and
        /// RunExe.
        /// </summary>
        static string msiFilePath = string.Empty;
        /// <summary>
        /// Set by CheckLatestVersion; Update, InstallFile and the download all rely on it being set
        /// first.
        /// </summary>
        static string downLoadFile_URL = string.Empty;
        /// <summary>
        /// Set only just before Update runs, so Update must not be called before a check has filled
        /// it.
        /// </summary>
        static string downloadFolderPath = string.Empty;
        static string fileName = string.Empty;

        /// <summary>
        /// Remove earlier downloads of the installer
        /// And call for file download method
        /// </summary>
        static void Update()
        {
            try
            {
                // A URL ending in "Setup.msi" gives "<Downloads>\Setup.msi".
                msiFilePath = downloadFolderPath + "\\" + Path.GetFileName(downLoadFile_URL);
                //Remove if file already exist
                string[] filesRemove = Directory.GetFiles(downloadFolderPath, "*" + Path.GetFileNameWithoutExtension(downLoadFile_URL) + "*");
                foreach (String file in filesRemove)
                {
                    if ((System.IO.Path.GetExtension(file) == (System.IO.Path.GetExtension(downLoadFile_URL))))
                    {
                        File.Delete(file);
                    }
                }

                //Download File
                DownloadFile();
            }
            catch (Exception ex)
            {
                // Logs the exception with a timestamp and the method name and swallows it, so a
                // failed clean-up also skips the download.
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "LOGIN Catch Error ::" + ex.ToString() + " DateTime ::"
                                    + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), MethodBase.GetCurrentMethod().Name });
            }
        }

        /// <summary>
        /// Checking for the latest version
        /// which means version from response xml file
        /// </summary>
        public static void CheckLatestVersion(int flag)
        {
            // Both flags are cleared on every call so a previous check's state does not leak into
            // the prompts shown here.
            OfflineModel.Instance.install_Latestversion = false;
            OfflineModel.Instance.updateAvailable = false;
            //Getting current running assembly version 
            String currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //Getting version,file URl from response file
            Tuple<string, string> result = GetVersionDetails(OfflineModel.Instance.pub_UpdateURL);
            string latestVersion = result.Item1;
            downLoadFile_URL = result.Item2;
            // In the mandatory path, no message appears when the version is not newer; only the
            // optional path reports "no update".
            if (OfflineModel.Instance.mandatoryUpdate)
            {
                if (IsNewerVersion(latestVersion, currentVersion))
                {
                    OfflineModel.Instance.updateAvailable = true;
                    MessageBoxResult res = Update_MessageBox.Show();
                    if (res == MessageBoxResult.YES)
                    {
                        // downloadingFile is true only for the duration of this second Show call
                        // and is cleared right after it returns.
                        OfflineModel.Instance.downloadingFile = true;
                        MessageBoxResult downloadfile = Update_MessageBox.Show();
                        OfflineModel.Instance.downloadingFile = false;
                        // If USERPROFILE is unset, the null concatenates as empty and the folder
                        // becomes "\Downloads".
                        downloadFolderPath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\Downloads";
                        Update();
                    }
                }
            }
            else
            {
                if (IsNewerVersion(latestVersion, currentVersion))
                {
                    OfflineModel.Instance.updateAvailable = true;
                    MessageBoxResult res = Update_MessageBox.Show();
                    if (res == MessageBoxResult.YES)
                    {
                        OfflineModel.Instance.downloadingFile = true;
                        MessageBoxResult downloadfile = Update_MessageBox.Show();
                        OfflineModel.Instance.downloadingFile = false;
                        downloadFolderPath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\Downloads";
                        Update();
                    }
                }
                else
                {
                    // A flag of 1 always shows the no-update message. Any other value shows it
                    // only while checkUpdateAvailable is set, and clears that flag so it appears
                    // once.
                    if (flag == 1)
                    {
                        OfflineModel.Instance.updateAvailable = false;
                        MessageBoxResult update = Update_MessageBox.Show();
                    }
                    else
                    {
                        if (OfflineModel.Instance.checkUpdateAvailable)
                        {
                            OfflineModel.Instance.checkUpdateAvailable = false;
                            MessageBoxResult update = Update_MessageBox.Show();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Compares version numbers part by part,
        /// falling back to a text comparison when they cannot be parsed
        /// </summary>
        static bool IsNewerVersion(string latestVersion, string currentVersion)
        {
            Version latest;
            Version current;
            if (Version.TryParse(latestVersion, out latest) && Version.TryParse(currentVersion, out current))
            {
                return latest > current;
            }
            return string.Compare(latestVersion, currentVersion) > 0;
        }

        public static bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Returns true only when there are no SSL policy errors, so certificates are judged as
            // the default check would judge them.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Fetch url from response xml file
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        static Tuple<string, string> GetVersionDetails(string url)
        {

            // ServicePointManager settings are process-wide, so this callback and protocol choice
            // also apply to every later connection in the application.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptAllCertifications);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;

            //Getting response file from url
            XmlDocument xmlDoc = new XmlDocument();
            // Fetches and parses the manifest in one call; network or XML errors throw here and
            // are not caught in this class.
            xmlDoc.Load(url);

            //Root element
            XmlElement root = xmlDoc.DocumentElement;
            XmlNodeList rootChilds = root.ChildNodes;

            //Get the version number
            string version = string.Empty;
            string download_url = string.Empty;
            // Only direct children of the root named exactly "version" or "url" are read; if one
            // repeats, the last wins, and if one is missing its value stays empty.
            foreach (XmlNode childnode in rootChilds)
            {
                switch (childnode.Name)
                {
                    case "version":
                        version = childnode.InnerText;
                        break;
                    case "url":
                        download_url = childnode.InnerText;
                        break;
                }
            }

            return new Tuple<string, string>(version, download_url);
        }

        /// <summary>
        /// Downloading the file into user download folder
        /// </summary>
        static void DownloadFile()
        {
            WebClient webClient = new WebClient();
            try
            {
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                // The download starts asynchronously and this returns at once, so only immediate
                // failures such as an empty or malformed URL reach the catch below.
                webClient.DownloadFileAsync(new Uri(downLoadFile_URL), msiFilePath);
            }
            catch (Exception ex)
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "Download File Error ::" + ex.ToString() + " DateTime ::"
                                    + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), MethodBase.GetCurrentMethod().Name });
            }
        }

        /// <summary>
        /// Event on downloaded complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void Completed(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled or failed download is logged and stops here, so nothing is installed.
            if (e.Cancelled || e.Error != null)
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "Download File Error ::" + (e.Error != null ? e.Error.ToString() : "Cancelled") + " DateTime ::"
                                    + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), MethodBase.GetCurrentMethod().Name });
                return;
            }
            InstallFile();
        }

        /// <summary>
        /// Install downlaoded file
        /// </summary>
        static void InstallFile()
        {
            try
            {
                // Set before the prompt, then used by the message box to offer installation.
                OfflineModel.Instance.install_Latestversion = true;
                MessageBoxResult res = Update_MessageBox.Show();
                if (res == MessageBoxResult.YES)
                {
                    // RunExe waits for the installer to exit, so the downloaded file is not
                    // deleted while it is still in use.
                    RunExe(msiFilePath);
                    //Remove if file already exist
                    string[] filesRemove = Directory.GetFiles(downloadFolderPath, "*" + Path.GetFileNameWithoutExtension(downLoadFile_URL) + "*");
                    foreach (String file in filesRemove)
                    {
                        if ((System.IO.Path.GetExtension(file) == (System.IO.Path.GetExtension(downLoadFile_URL))))
                        {
                            File.Delete(file);
                        }
                    }
                }
                else
                {
                    // Declining also deletes the download, with the same name-and-extension match
                    // as in Update.
                    string[] filesRemove = Directory.GetFiles(downloadFolderPath, "*" + Path.GetFileNameWithoutExtension(downLoadFile_URL) + "*");
                    foreach (String file in filesRemove)
                    {
                        if ((System.IO.Path.GetExtension(file) == (System.IO.Path.GetExtension(downLoadFile_URL))))
                        {
                            File.Delete(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "InstallFile Error ::" + ex.ToString() + " DateTime ::"
                                    + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), MethodBase.GetCurrentMethod().Name });
            }

        }

        /// <summary>
        /// Running downloaded file 
        /// and waiting until it exits
        /// </summary>
        /// <param name="filePath"></param>
        static void RunExe(string filePath)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = filePath;
                // Shell execution lets a file such as an .msi open through its associated program
                // instead of being started directly.
                p.StartInfo.UseShellExecute = true;
                p.Start();
                // Blocks the calling thread until the installer process ends.
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "Process Error ::" + ex.ToString() + " DateTime ::"
                                    + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), MethodBase.GetCurrentMethod().Name });
            }
        }
    }
}
