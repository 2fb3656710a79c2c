using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WinOfflineReader.Properties
{
    /// <summary>
    /// User-scoped settings, in the shape the settings designer generates. Values are kept per
    /// user once Save() is called.
    /// </summary>
    [CompilerGenerated]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool BookshelfSyncComplted
        {
            get
            {
                return (bool)this["BookshelfSyncComplted"];
            }
            set
            {
                this["BookshelfSyncComplted"] = value;
            }
        }

        /// <summary>
        /// A JSON object of "userId $ bookid" to the comma-separated pages already printed.
        /// </summary>
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string printUserInfo
        {
            get
            {
                return (string)this["printUserInfo"];
            }
            set
            {
                this["printUserInfo"] = value;
            }
        }
    }
}
