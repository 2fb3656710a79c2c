using System.Data;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The publishers the user can sign in to (GetBooksViewModel.PublisherList), and whether a
    /// sign-in is needed at all.
    /// </summary>
    class GetBooksCommand : AbstractCommand
    {
        public delegate void ListCompletedEventHandler();
        public event ListCompletedEventHandler ListCompletedEvent;

        public override void execute()
        {
            execute(checkReloadRequired());
        }

        /// <summary>
        /// With required, rebuilds the list from the stored publishers, or from the publisher of
        /// this setup when none is stored; then raises ListCompletedEvent.
        /// </summary>
        public void execute(bool required)
        {
            if (required)
            {
                GetBooksViewModel.Instance.PublisherList.Clear();
                DataTable publishers = DBQueryManager.Instance.BSGetGetPublisher();
                for (int i = 0; i < publishers.Rows.Count; i++)
                {
                    GetBooksViewModel.Instance.PublisherList.Add(new PublisherModel()
                    {
                        accountId = publishers.Rows[i]["accountId"].ToString(),
                        accountName = publishers.Rows[i]["accountName"].ToString(),
                        categoryId = publishers.Rows[i]["categoryId"].ToString(),
                        description = publishers.Rows[i]["description"].ToString(),
                        portalUrl = publishers.Rows[i]["portalUrl"].ToString(),
                        logoUrl = publishers.Rows[i]["logoUrl"].ToString(),
                        enable = publishers.Rows[i]["enable"].ToString()
                    });
                }
                if (GetBooksViewModel.Instance.PublisherList.Count == 0)
                {
                    GetBooksViewModel.Instance.PublisherList.Add(new PublisherModel()
                    {
                        accountId = OfflineModel.Instance.pub_SiteId,
                        accountName = OfflineModel.Instance.pub_Name,
                        portalUrl = OfflineModel.Instance.pub_SiteURL,
                        logoUrl = OfflineModel.Instance.pub_LogoURL,
                        enable = "True"
                    });
                }
            }
            if (ListCompletedEvent != null)
            {
                ListCompletedEvent();
            }
        }

        /// <summary>
        /// True while the publisher list is empty.
        /// </summary>
        public bool checkReloadRequired()
        {
            return GetBooksViewModel.Instance.PublisherList.Count == 0;
        }

        /// <summary>
        /// True when no account is signed in, so the sign-in has to be shown.
        /// </summary>
        public bool checkPublisherLogin()
        {
            DBQueryManager.Instance.accGetAccounts();
            return BookShelfViewModel.Instance.Accounts.Count == 0;
        }
    }
}
