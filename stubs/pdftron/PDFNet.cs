// Stand-in for PDFTron: the library entry points (PDFNet, PDFNetLoader). It starts no engine, so it
// keeps neither the key nor the settings it is given.
namespace pdftron
{
    public static class PDFNet
    {
        public static void Initialize(string key)
        {
        }

        public static void SetViewerCache(int maxCacheSize, bool onDisk)
        {
        }

        public static void Terminate()
        {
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
