/*
 * Checks CheckBackupFile against one good backup name and three bad ones: no version, a four-digit
 * time, and a .rar ending.
 */
using TORREBEX.WPF.UpdateManager;
using Xunit;

namespace UpdateManager.Tests
{
    public class RollBackClassTests
    {
        [Theory]
        [InlineData("1.2.3.4_2026-01-31_134501.zip", true)]
        [InlineData("_2026-01-31_134501.zip", false)]
        [InlineData("1.2.3.4_2026-01-31_1345.zip", false)]
        [InlineData("1.2.3.4_2026-01-31_134501.rar", false)]
        public void CheckBackupFileAcceptsOnlyTheBackupNameForm(string fileName, bool accepted)
        {
            Assert.Equal(accepted, RollBackClass.CheckBackupFile(fileName));
        }
    }
}
