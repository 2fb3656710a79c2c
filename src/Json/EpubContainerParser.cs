namespace WinOfflineReader.Json
{
    /// <summary>
    /// A book's container JSON (the JSON form of META-INF/container.xml): where its content
    /// JSON is.
    /// </summary>
    public class EpubContainerParser
    {
        public RootFiles rootFiles { get; set; }
    }

    public class RootFiles
    {
        /// <summary>
        /// The content JSON's path, relative to the book's root folder.
        /// </summary>
        public string FullPath { get; set; }
        public string MediaType { get; set; }
    }
}
