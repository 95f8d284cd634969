/*
 * Round-trips settings through AppconfigManager on the real Appsetting.config beside the test
 * binary, and a BackInfo through its XML.
 */
using System;
using System.IO;
using TORREBEX.WPF.UpdateManager;
using Xunit;

namespace UpdateManager.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingIsReadBackAndMissingKeyGivesDefault()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Appsetting.config");
            // The file's text is kept and written back in finally, so the keys changed or added
            // here do not reach later runs.
            string shipped = File.ReadAllText(file);
            try
            {
                // Assumes the shipped file holds backupCount 5.
                Assert.Equal(5, AppconfigManager.GetAppSetting("backupCount", 1));
                AppconfigManager.SetAppSetting("backupCount", "7");
                AppconfigManager.SetAppSetting("backupPath", @"D:\backups");

                Assert.Equal(7, AppconfigManager.GetAppSetting("backupCount", 1));
                Assert.Equal(@"D:\backups", AppconfigManager.GetAppSetting("backupPath", "updatebackup"));
                Assert.Equal("none", AppconfigManager.GetAppSetting("noSuchKey", "none"));
                // A missing key reads as an empty string, which int.TryParse rejects, so the int
                // default 3 comes back.
                Assert.Equal(3, AppconfigManager.GetAppSetting("noSuchKey", 3));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void BackInfoKeepsFileVersionPathThroughItsXml()
        {
            BackInfo info = new BackInfo { FileVersionPath = @"C:\Program Files\App\version" };

            BackInfo read = BackInfo.Deserialize(info.Serialize());

            Assert.Equal(@"C:\Program Files\App\version", read.FileVersionPath);
        }
    }
}
