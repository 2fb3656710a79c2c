using System;
using System.Data;
using System.IO;
using System.Text;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Encrypts, with the device key, every downloaded PDF that the PDF view decrypts on opening
    /// (applyrule not "0", not a catalogue build) but that still lies on disk in plain form, so no
    /// such book stays readable outside the reader.
    /// </summary>
    class PDFNativeEncryptionCommand : AbstractCommand
    {
        public override void execute()
        {
            try
            {
                if (!OfflineModel.Instance.Scholar)
                {
                    DataTable books = DBManager.Instance.returnDataTable("SELECT site_id, user_id, dams_id FROM ioffline_site_user_book WHERE fileformat='8' AND applyrule!='0'");
                    foreach (DataRow book in books.Rows)
                    {
                        // The same path PdfView opens.
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + OfflineModel.Instance.ApplicationFolder + "\\" + book["site_id"] + "\\" + book["user_id"] + "\\" + book["dams_id"] + "\\pdf-" + book["dams_id"] + ".pdf";
                        if (File.Exists(path) && isPlainPdf(path))
                        {
                            string encrypted = path + ".enc";
                            SymetricDEncrypt.EncryptFile(path, encrypted, ReaderViewModel.Instance.encryptKey);
                            File.Move(encrypted, path, true);
                        }
                    }
                }
                notifyComplete(this, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("PDFNativeEncryptionCommand :: " + e.Message);
                notifyError("");
            }
        }

        private static bool isPlainPdf(string path)
        {
            byte[] head = new byte[5];
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return file.Read(head, 0, 5) == 5 && Encoding.ASCII.GetString(head) == "%PDF-";
            }
        }
    }
}
