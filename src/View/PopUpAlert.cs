/*
 * Holds two process-wide static boolean flags, both starting true until code reassigns them.
 */
namespace WinOfflineReader.View
{
    static class PopUpAlert
    {
        public static bool IsNotification = true;
        public static bool IsFirstLogin = true;
    }
}
