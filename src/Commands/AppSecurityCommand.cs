/*
 * Makes sure a symmetric key is available to the reader. It reads an encrypted key file kept in a
 * hidden folder under the user's Documents folder. When that file is absent, it first creates the
 * folder and writes a newly generated key into it. Either way, the decrypted key goes to
 * ReaderViewModel.Instance.encryptKey and completion is signalled.
 */
using System;
using System.IO;
using System.Windows;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    class AppSecurityCommand : AbstractCommand
    {
        public RoutedEventArgs RoutedEventArgs { get; set; }
        public override void execute()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + @"\els" + @"\com.microsoft" + Path.DirectorySeparatorChar;
            string elsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + @"\els" + @"\com.microsoft" + Path.DirectorySeparatorChar + "PrivateData";
            // An existing key file is reused so the same key is loaded on every start; a new key
            // is generated only when the file is absent.
            if (File.Exists(elsPath))
            {
                getEncryptionKey(elsPath);
            }
            else
            {

                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath);
                }
                DirectoryInfo elsFile = Directory.CreateDirectory(folderPath);
                elsFile.Attributes = FileAttributes.Hidden | FileAttributes.Directory;


                string sSecretKey = NIKey.GenerateKey();
                Console.WriteLine("sSecretKey generated");

                SymetricDEncrypt.elsFileEncrypt(sSecretKey, elsPath, "<ELS_FILE_PASSWORD>");
                // Reads back the file just written, so both branches end in getEncryptionKey.
                getEncryptionKey(elsPath);
            }
        }

        /// <summary>
        /// Decrypts the key file with the fixed password, stores the key on the view model and
        /// raises completion synchronously with the RoutedEventArgs property, which stays null
        /// unless a caller sets it.
        /// </summary>
        private void getEncryptionKey(String elsPath)
        {
            String decryptKey = SymetricDEncrypt.elsFileDecrypt(elsPath, "<ELS_FILE_PASSWORD>");
            ReaderViewModel.Instance.encryptKey = decryptKey;
            Console.WriteLine("Key loaded");
            notifyComplete(this, RoutedEventArgs);
        }
    }
}
