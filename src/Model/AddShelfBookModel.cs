namespace WinOfflineReader.Model
{
    /// <summary>
    /// One book on a user shelf (table addshelf_books).
    /// </summary>
    public class AddShelfBookModel
    {
        public string damsId { get; set; }
    }
}
