/*
 * Loads the accounts through DBQueryManager, then raises CompleteEvent with this command as sender
 * and the caller-set RoutedEventArgs.
 */
using WinOfflineReader.Managers;
using System.Windows;

namespace WinOfflineReader.Commands
{
    class AccountQueueCommand : AbstractCommand
    {
        public RoutedEventArgs RoutedEventArgs { get; set; }
        public AccountQueueCommand()
        {

        }
        public override void execute()
        {
            DBQueryManager.Instance.accGetAccounts();
            notifyComplete(this, this.RoutedEventArgs);
        }
    }
}
