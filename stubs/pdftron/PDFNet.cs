// Stand-in for PDFTron: the library entry points (PDFNet, PDFNetLoader). It keeps the settings it is
// given as plain state and starts no engine.
namespace pdftron
{
    public static class PDFNet
    {
        /// <summary>The key passed to Initialize, as given.</summary>
        private static string licenseKey;

        private static bool isInitialized;

        private static int viewerCacheSize;

        private static bool viewerCacheOnDisk;

        public static void Initialize(string key)
        {
            licenseKey = key;
            isInitialized = true;
        }

        public static void SetViewerCache(int maxCacheSize, bool onDisk)
        {
            viewerCacheSize = maxCacheSize;
            viewerCacheOnDisk = onDisk;
        }

        public static void Terminate()
        {
            isInitialized = false;
        }
    }

    public class PDFNetLoader
    {
        private static readonly PDFNetLoader instance = new PDFNetLoader();

        private PDFNetLoader()
        {
        }

        public static PDFNetLoader Instance()
        {
            return instance;
        }
    }
}
