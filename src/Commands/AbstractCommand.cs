/*
 * Base for the app's commands: a subclass implements execute and reports its outcome through four
 * events, carrying completion, error text, progress with a book model, and state text. The notify
 * helpers raise an event only when it has subscribers, so a command can run with no listeners.
 * notifyError also turns error codes matching ErrorType into localized resource text before
 * raising ErrorEvent, and writes the raw code to the console whether or not anyone listens.
 */
using System;
using System.Windows;
using WinOfflineReader.Model;
using static WinOfflineReader.Model.OfflineModel;

namespace WinOfflineReader.Commands
{
    abstract class AbstractCommand
    {
        public event Complete CompleteEvent;
        public event Error ErrorEvent;
        public event Progress ProgressEvent;
        public event State StateEvent;
        /// <summary>
        /// Complete carries EventArgs while notifyComplete takes RoutedEventArgs, a subclass, so
        /// callers pass a RoutedEventArgs or null.
        /// </summary>
        public delegate void Complete(object sender, EventArgs e);
        public delegate void Error(string msg);
        public delegate void Progress(int prg, BSBookModel data);
        public delegate void State(String state);
        /// <summary>
        /// Subclasses start their work here and finish by calling a notify method, often from a
        /// service callback after execute has returned.
        /// </summary>
        public abstract void execute();
        public void notifyComplete(object sender, RoutedEventArgs e)
        {
            // Raising an event with no subscribers would throw NullReferenceException, so every
            // notify method checks first.
            if (this.CompleteEvent != null)
            {
                this.CompleteEvent(sender, e);
            }
        }

        /// <summary>
        /// Reports a progress value together with the book it belongs to.
        /// </summary>
        public void notifyProgress(int prg, BSBookModel model)
        {
            if (this.ProgressEvent != null)
            {
                this.ProgressEvent(prg, model);
            }
        }

        /// <summary>
        /// Passes free-form state text to StateEvent subscribers.
        /// </summary>
        public void notifyState(String state)
        {
            if (this.StateEvent != null)
            {
                this.StateEvent(state);
            }
        }

        public void notifyError(string errMessage)
        {
            // Translation happens only when someone listens; with no ErrorEvent subscriber the
            // message is only written to the console.
            if (this.ErrorEvent != null)
            {
                string errorMessage = "";
                // Checks run in order, and the first matching code picks the resource. Several
                // codes share one text: any of the three INVALID_USER_CREDENTIALS codes gives
                // Invalid_User_Credentials, and either DEVICE_LIMIT_EXCEEDED code gives
                // Device_limit_exceeded.
                if (errMessage == ErrorType.WEBCALL_FILE_NOTFOUND)
                    errorMessage = WinOfflineReader.Properties.Resources.Webcall_File_Notfound;
                else if (errMessage == ErrorType.PRODUCT_NOT_SUBSCRIBED)
                    errorMessage = WinOfflineReader.Properties.Resources.Product_Not_Subscribed;
                else if (errMessage == ErrorType.INVALID_USER_CREDENTIALS || errMessage == ErrorType.INVALID_USER_CREDENTIALS1 || errMessage == ErrorType.INVALID_USER_CREDENTIALS2)
                    errorMessage = WinOfflineReader.Properties.Resources.Invalid_User_Credentials;
                else if (errMessage == ErrorType.DEVICE_LIMIT_EXCEEDED || errMessage == ErrorType.DEVICE_LIMIT_EXCEEDED1)
                    errorMessage = WinOfflineReader.Properties.Resources.Device_limit_exceeded;
                else if (errMessage == ErrorType.EXPIRED || errMessage == ErrorType.USER_ACCOUNT_HAS_EXPIRED)
                    errorMessage = WinOfflineReader.Properties.Resources.User_account_has_expired;
                else if (errMessage == ErrorType.UNABLE_TO_LOGIN)
                    errorMessage = WinOfflineReader.Properties.Resources.Unable_to_login;
                else if (errMessage == ErrorType.SYNC_BOOK_INFO_USER_SEL)
                    errorMessage = WinOfflineReader.Properties.Resources.Sync_book_info_user_sel;
                else if (errMessage == ErrorType.RETURN_LIB_SERVICE_ERROR)
                    errorMessage = WinOfflineReader.Properties.Resources.Return_lib_service_error;
                else if (errMessage == ErrorType.DOWNLOAD_CHECKOUT_SERVICE_ERROR)
                    errorMessage = WinOfflineReader.Properties.Resources.Download_checkout_service_error;
                else if (errMessage == ErrorType.DIFFERENT_USER_ACCESSING_BOOK)
                    errorMessage = WinOfflineReader.Properties.Resources.Different_user_accessing_book;
                else if (errMessage == ErrorType.BOOK_CONCURRENCY_EXCEEDED)
                    errorMessage = WinOfflineReader.Properties.Resources.Book_concurrency_exceeded;
                else if (errMessage == ErrorType.BOOK_ALREADY_DOWNLOADED)
                    errorMessage = WinOfflineReader.Properties.Resources.book_already_downloaded;
                else if (errMessage == ErrorType.ES_1001)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1001;
                else if (errMessage == ErrorType.ES_1002)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1002;
                else if (errMessage == ErrorType.ES_1003)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1003;
                else if (errMessage == ErrorType.ES_1004)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1004;
                else if (errMessage == ErrorType.ES_1005)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1005;
                else if (errMessage == ErrorType.ES_1006)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1006;
                else if (errMessage == ErrorType.ES_1008)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_1008;
                else if (errMessage == ErrorType.ES_2002)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2002;
                else if (errMessage == ErrorType.ES_2003)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2003;
                else if (errMessage == ErrorType.ES_2004)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2004;
                else if (errMessage == ErrorType.ES_2008)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2008;
                else if (errMessage == ErrorType.ES_2009_AND_ES_2010)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2009_AND_ES_2010;
                else if (errMessage == ErrorType.ES_2011)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2011;
                else if (errMessage == ErrorType.ES_2012)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2012;
                else if (errMessage == ErrorType.ES_2013_AND_IPP_1001)
                    errorMessage = WinOfflineReader.Properties.Resources.ES_2013_AND_IPP_1001;
                else if (errMessage == ErrorType.IPP_1006)
                    errorMessage = WinOfflineReader.Properties.Resources.IPP_1006;
                else if (errMessage == ErrorType.IPP_9999)
                    errorMessage = WinOfflineReader.Properties.Resources.IPP_9999;
                else if (errMessage == ErrorType.ERR_40301)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_40301;
                else if (errMessage == ErrorType.ERR_40302)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_40302;
                else if (errMessage == ErrorType.ERR_40303)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_40303;
                else if(errMessage == ErrorType.ERR_4001)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4001;
                else if(errMessage == ErrorType.ERR_4002)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4002;
                else if(errMessage == ErrorType.ERR_4003)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4003;
                else if(errMessage == ErrorType.ERR_4004)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4004;
                else if (errMessage == ErrorType.ERR_4005)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4005;
                else if(errMessage == ErrorType.ERR_4006)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4006;
                else if(errMessage == ErrorType.ERR_4007)
                    errorMessage = WinOfflineReader.Properties.Resources.ERR_4007;
                else if (errMessage == "")
                    errorMessage = WinOfflineReader.Properties.Resources.Error_Unknown;
                else
                    errorMessage = errMessage;
                // Example: an empty message reaches subscribers as Error_Unknown, ERR_4001 arrives
                // as its localized ERR_4001 text, and text matching no ErrorType value arrives
                // unchanged.
                ErrorEvent(errorMessage);
            }
            // The untranslated input is logged here, even when ErrorEvent has no subscriber.
            Console.WriteLine(errMessage);
        }
       
    }
}
