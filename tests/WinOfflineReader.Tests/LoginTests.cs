using System.Reflection;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// The version comparison of the update check (VersionUpdater.IsNewerVersion, private, so
    /// reached through reflection): the rest of the check reads OfflineModel and shows WPF
    /// dialogs, which cannot run here.
    /// </summary>
    public class LoginTests
    {
        private static bool IsNewerVersion(string latestVersion, string currentVersion)
        {
            MethodInfo method = typeof(VersionUpdater).GetMethod("IsNewerVersion", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)method.Invoke(null, new object[] { latestVersion, currentVersion });
        }

        [Fact]
        public void NewerVersionIsComparedByNumberNotByText()
        {
            // As text "7.10" sorts before "7.9"; as a version it is newer.
            Assert.True(IsNewerVersion("7.10.0", "7.9.0.0"));
            Assert.False(IsNewerVersion("7.9.0", "7.10.0.0"));
        }

        [Fact]
        public void ServerVersionEqualToTheRunningOneIsNotOffered()
        {
            // The update file writes three parts, the assembly version has four.
            Assert.False(IsNewerVersion("7.4.7", "7.4.7.0"));
            Assert.True(IsNewerVersion("7.4.8", "7.4.7.0"));
        }

        [Fact]
        public void UpdateFileWithoutVersionOffersNothing()
        {
            // GetVersionDetails leaves the version empty when the file has no <version>.
            Assert.False(IsNewerVersion("", "7.4.7.0"));
        }
    }
}
