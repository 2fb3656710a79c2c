using System.IO;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Makes a new, empty folder with a random name under the temp folder and returns its path.
    /// </summary>
    public static class RandomDirectory
    {
        public static string createRandomDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
