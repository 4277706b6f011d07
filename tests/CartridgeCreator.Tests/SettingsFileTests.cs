/*
 * Checks that UpdaterDetails gives the default when the settings file or key is missing, that a
 * second write replaces the first, and that an overlong value comes back cut short. Each test
 * points XDG_DATA_HOME at its own temporary folder in the constructor and puts the old value back
 * in Dispose.
 */
using System;
using System.IO;
using CartridgeCreator.Utilities;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// The settings file through UpdaterDetails, which reaches it through the kernel32 stand-in.
    /// Each test gets its own user data folder (XDG_DATA_HOME is LocalApplicationData under Mono).
    /// </summary>
    public class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing a folder, since xUnit builds a fresh
        /// instance for every test.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the variable, so Dispose can put back the
        /// caller's value, even when it was null.
        /// </summary>
        readonly string m_oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public SettingsFileTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldDataHome);
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void AMissingFileOrKeyGivesTheDefaultAndAWrittenValueReadsBack()
        {
            UpdaterDetails details = new UpdaterDetails();
            Assert.Equal("", details.LastUpdatePackage);

            details.LastUpdatePackage = "update 1.0.msi";
            // The second write must replace the first, not be appended to it or ignored.
            details.LastUpdatePackage = "update 1.1.msi";

            Assert.Equal("update 1.1.msi", details.LastUpdatePackage);
            Assert.Equal("http://site/", UpdaterDetails.GetSetting("Site", "http://site/"));
        }

        [Fact]
        public void AValueLongerThanTheBufferIsCut()
        {
            UpdaterDetails details = new UpdaterDetails();
            details.LastUpdatePackage = new string('x', 1500);

            // Of the 1500 characters written, only the first 1023 are read back.
            Assert.Equal(new string('x', 1023), details.LastUpdatePackage);
        }
    }
}
