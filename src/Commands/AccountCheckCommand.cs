/*
 * Returns DBQueryManager's account-check number for a site id, synchronously, without command
 * events.
 */
using WinOfflineReader.Managers;

namespace WinOfflineReader.Commands
{
    class AccountCheckCommand
    {
        public long execute(string site_id)
        {
            return DBQueryManager.Instance.accAccountCheck(site_id);  
        }
    }
}
