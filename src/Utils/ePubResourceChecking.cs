/*
 * Loads the reader toolbar's style dictionary for the current theme. getResource compares
 * OfflineModel.Instance.ePubMode with the Night and Sepia mode values and loads the matching XAML
 * from this assembly, or the default toolbar style for any other mode.
 */
using System;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// The reader's resource dictionary for the current theme (OfflineModel.ePubMode).
    /// </summary>
    public class ePubResourceChecking
    {
        private static ePubResourceChecking _instance = null;

        public static ePubResourceChecking Instance
        {
            get
            {
                // The instance is created on first access, and later calls return the same object.
                if (_instance == null)
                {
                    _instance = new ePubResourceChecking();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Style/EPubToolbarNightStyle.xaml, Style/EPubToolbarSepiaStyle.xaml, or for any other
        /// mode Style/EPubToolbarStyle.xaml, loaded fresh from this assembly.
        /// </summary>
        public ResourceDictionary getResource()
        {
            // The default file stays chosen unless the mode equals Night or Sepia.
            string file = "EPubToolbarStyle.xaml";
            if (OfflineModel.Instance.ePubMode == ePubModes.Night.Value)
            {
                file = "EPubToolbarNightStyle.xaml";
            }
            else if (OfflineModel.Instance.ePubMode == ePubModes.Sepia.Value)
            {
                file = "EPubToolbarSepiaStyle.xaml";
            }
            // The component path is the assembly name plus ";component/Style/" and the file name,
            // for example "…;component/Style/EPubToolbarSepiaStyle.xaml".
            return (ResourceDictionary)Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/" + file, UriKind.RelativeOrAbsolute));
        }
    }
}
