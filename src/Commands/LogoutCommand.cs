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
        /// Deletes the downloaded books of the sub-user accounts (their user folders under the
        /// site), whose rows subuserLoginDeleteTable removes.
        /// </summary>
        public void DeleteDownloadBookFolder()
        {
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                if (BookShelfViewModel.Instance.Accounts[i].usertype == AccountType.INSTITUTIONAL_USER.Value)
                    deleteSiteFolder(BookShelfViewModel.Instance.Accounts[i].site_id + "\\" + BookShelfViewModel.Instance.Accounts[i].user_id);
            }
        }

        /// <summary>
        /// Deletes the folder under the program's folder (a site's, or a user's under its site).
        /// </summary>
        private static void deleteSiteFolder(string folder)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + folder;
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
