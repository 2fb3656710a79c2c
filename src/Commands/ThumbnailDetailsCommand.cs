using System;
using System.Data;
using System.IO;
using System.Threading;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Fetches the covers of the shelf's books that have none on disk yet. Runs on a pool thread;
    /// for each cover saved it raises CompleteEvent with a sender carrying that book's dams_id and
    /// the cover's path (thumbFile).
    /// </summary>
    class ThumbnailDetailsCommand : AbstractCommand
    {
        public string dams_id;
        public string thumbFile;

        public override void execute()
        {
            ThreadPool.QueueUserWorkItem(_ => fetchCovers());
        }

        private void fetchCovers()
        {
            try
            {
                // The shelf (DBQueryManager.bsUpdateData) looks for covers at this path.
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "/images/";
                Directory.CreateDirectory(folder);
                DataTable books = DBManager.Instance.returnDataTable("SELECT DISTINCT site_id, user_id, dams_id, bookthumbnailimage FROM ioffline_site_user_book");
                foreach (DataRow book in books.Rows)
                {
                    string url = book["bookthumbnailimage"].ToString();
                    string path = folder + book["site_id"] + "-" + book["user_id"] + "-" + book["dams_id"] + ".jpg";
                    if (File.Exists(path) || !url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (RESTService.Instance.Download(url, path))
                    {
                        notifyComplete(new ThumbnailDetailsCommand { dams_id = book["dams_id"].ToString(), thumbFile = path }, null);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ThumbnailDetailsCommand :: " + e.Message);
                notifyError("");
            }
        }
    }
}
