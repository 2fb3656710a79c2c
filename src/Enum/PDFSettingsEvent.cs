/*
 * Six PDF settings actions as shared single instances: one get, one add and four updates, each
 * Value equal to its field name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Actions of PDFSettingsCommand.
    /// </summary>
    public class PDFSettingsEvent
    {
        public static readonly PDFSettingsEvent GETSETTINGS = new PDFSettingsEvent("GETSETTINGS");
        public static readonly PDFSettingsEvent ADDSETTINGS = new PDFSettingsEvent("ADDSETTINGS");
        public static readonly PDFSettingsEvent UPDATEBRIGHTNESS = new PDFSettingsEvent("UPDATEBRIGHTNESS");
        public static readonly PDFSettingsEvent UPDATEVIEW = new PDFSettingsEvent("UPDATEVIEW");
        public static readonly PDFSettingsEvent UPDATECOVER = new PDFSettingsEvent("UPDATECOVER");
        public static readonly PDFSettingsEvent UPDATEPAGEVIEW = new PDFSettingsEvent("UPDATEPAGEVIEW");

        /// <summary>
        /// Private, so these six fields are the only instances, and since Equals is not overridden,
        /// equality between them is by reference.
        /// </summary>
        private PDFSettingsEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
