/*
 * Two shelf actions, each a single shared instance whose Value matches its field name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Actions of AddshelfCommand and BSAddshelfView.
    /// </summary>
    public class AddshelfEvent
    {
        public static readonly AddshelfEvent GETALLSHELF = new AddshelfEvent("GETALLSHELF");
        public static readonly AddshelfEvent ADDSHELFWITHBOOK = new AddshelfEvent("ADDSHELFWITHBOOK");

        /// <summary>
        /// Private, so no other instances exist.
        /// </summary>
        private AddshelfEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
