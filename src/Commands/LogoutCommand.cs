using System;
using System.IO;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Signs an account out: frees the device at the site (webcall deregisterdevice), removes the
    /// account, its books and its downloaded files, reloads accounts and books, then completes.
    /// </summary>
    class LogoutCommand : AbstractCommand
    {
        public string site_id;
        public string user_id;
        public string user_type;
        public string siteUrl;

        public override void execute()
        {
            if (!OfflineModel.Instance.Scholar)
            {
                string[] values = { "en_IN", ReaderViewModel.Instance.physicalKey, "1", Constants.version, user_id };
                RESTService.Instance.Post(siteUrl + APIsConstants.APIsWebcall + APIsConstants.APIsLogoutURL, APIsConstants.APIsLogoutParaName, values);
            }
            DBQueryManager.Instance.bsLogout(site_id, user_id);
            DBQueryManager.Instance.bsScholarLogout();
            DBQueryManager.Instance.accQueryUserTable();
            if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
                DBQueryManager.Instance.bsGetAllBooks("b.title");
            else
                DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;
            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;
            DBQueryManager.Instance.bsShelfUpdate();
            deleteSiteFolder(site_id);
            notifyComplete(this, null);
        }

        /// <summary>
        /// Deletes the downloaded books of every stored account (their site folders).
        /// </summary>
        public void DeleteDownloadBookFolder()
        {
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                deleteSiteFolder(BookShelfViewModel.Instance.Accounts[i].site_id.ToString());
            }
        }

        private static void deleteSiteFolder(string site)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + site;
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Logout :: " + path + " :: " + e.Message);
            }
        }
    }
}
