/*
 * Re-runs the account queue and then requests all books. Completion is raised with null arguments
 * once the book request completes. Errors from either step are ignored, so on failure completion
 * is never raised.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Commands;

namespace WinOfflineReader.Commands
{
    class ApplicationSyncCommand : AbstractCommand
    {
        private System.Data.SQLite.SQLiteConnection dbconn;
        private System.Data.SQLite.SQLiteCommand command;
        
        public override void execute()
        {
            // Account Queue Command
            AccountQueueCommand accAuthCmd = new AccountQueueCommand();
            accAuthCmd.CompleteEvent += accAuthCmd_CompleteEvent;
            accAuthCmd.ErrorEvent += accAuthCmd_ErrorEvent;
            accAuthCmd.execute();
        }

       
        private  void accAuthCmd_ErrorEvent(string msg)
        {

        }

        /// <summary>
        /// The book request is made only after the account queue completes, so it runs after the
        /// queue's work is done.
        /// </summary>
        private void accAuthCmd_CompleteEvent(object sender, EventArgs e)
        {
            BooksDetailsCommand booksDetailsCommand = new BooksDetailsCommand();
            booksDetailsCommand.action = ShelvesEvent.ALLBOOKS.Value;
            booksDetailsCommand.CompleteEvent += bookShelf_CompleteEvent;
            booksDetailsCommand.ErrorEvent += bookShelf_ErrorEvent;
            booksDetailsCommand.execute();

        }

        

        private  void bookShelf_ErrorEvent(string msg)
        {

        }

        private  void bookShelf_CompleteEvent(object sender, EventArgs e)
        {
            notifyComplete(this, null);
        }
        
    }
}
