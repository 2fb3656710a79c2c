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
    /// Keeps a copy of each signed-in publisher's logo on disk, so the shelf shows it offline:
    /// fetches the logo of every site whose copy is missing and records the copy as the site's
    /// logo. Runs on a pool thread and completes when all sites were looked at.
    /// </summary>
    class LargeThumbImageCommand : AbstractCommand
    {
        public override void execute()
        {
            ThreadPool.QueueUserWorkItem(_ => fetchLogos());
        }

        private void fetchLogos()
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "/images/";
                Directory.CreateDirectory(folder);
                DataTable sites = DBManager.Instance.returnDataTable("SELECT site_id, logo_url, site_logo FROM ioffline_sites_master");
                foreach (DataRow site in sites.Rows)
                {
                    string url = site["logo_url"].ToString();
                    if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string path = folder + "logo-" + site["site_id"] + Path.GetExtension(new Uri(url).AbsolutePath);
                    if (File.Exists(path) || RESTService.Instance.Download(url, path))
                    {
                        if (site["site_logo"].ToString() != path)
                        {
                            DBQueryManager.Instance.bsDownloadPublisherLogoImageCompleted(path, site["site_id"].ToString());
                        }
                    }
                }
                notifyComplete(this, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("LargeThumbImageCommand :: " + e.Message);
                notifyError("");
            }
        }
    }
}
