/*
 * Three margin choice names, each a shared instance whose Value is the field name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Margin choice saved in OfflineModel.ePubMarginMode.
    /// </summary>
    public class ePubMarginModes
    {
        /// <summary>
        /// The ePubMargin fields of the same three names hold 20, 40 and 60 pixels.
        /// </summary>
        public static readonly ePubMarginModes Narrow = new ePubMarginModes("Narrow");
        public static readonly ePubMarginModes Medium = new ePubMarginModes("Medium");
        public static readonly ePubMarginModes Wide = new ePubMarginModes("Wide");

        private ePubMarginModes(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
