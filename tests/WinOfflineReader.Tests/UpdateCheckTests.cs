using System.Reflection;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// The version comparison of the update check (VersionUpdater.IsNewerVersion, private, so
    /// reached through reflection): the rest of the check reads OfflineModel and shows WPF
    /// dialogs, which cannot run here.
    /// </summary>
    public class UpdateCheckTests
    {
        private static bool IsNewerVersion(string latestVersion, string currentVersion)
        {
            MethodInfo method = typeof(VersionUpdater).GetMethod("IsNewerVersion", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)method.Invoke(null, new object[] { latestVersion, currentVersion });
        }

        [Theory]
        // As text "7.10" sorts before "7.9"; as a version it is newer.
        [InlineData("7.10.0", "7.9.0.0", true)]
        [InlineData("7.9.0", "7.10.0.0", false)]
        // The update file writes three parts, the assembly version has four.
        [InlineData("7.4.7", "7.4.7.0", false)]
        [InlineData("7.4.8", "7.4.7.0", true)]
        // GetVersionDetails leaves the version empty when the file has no <version>.
        [InlineData("", "7.4.7.0", false)]
        public void OnlyANewerServerVersionIsOffered(string latestVersion, string currentVersion, bool offered)
        {
            Assert.Equal(offered, IsNewerVersion(latestVersion, currentVersion));
        }
    }
}
