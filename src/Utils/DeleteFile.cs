using System.IO;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Removes a downloaded book: a folder with everything in it, or a single file. A path that
    /// does not exist is left alone, so callers may call it twice.
    /// </summary>
    public class DeleteFile
    {
        private static DeleteFile _instance = null;

        public static DeleteFile Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeleteFile();
                }
                return _instance;
            }
        }

        public void deleteFile(string path)
        {
            if (Directory.Exists(path))
            {
                // A read-only file would stop Directory.Delete.
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }
    }
}
