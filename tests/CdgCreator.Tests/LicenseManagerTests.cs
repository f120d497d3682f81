using System;
using System.IO;
using CdgCreator.Helpers;
using Xunit;

namespace CdgCreator.Tests
{
    public class LicenseManagerTests
    {
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MivinixCDGCreator");

        [Fact]
        public void WrongOrEmptyCodeKeepsTheFreeEdition()
        {
            Assert.False(LicenseManager.ActivatePro("WRONG-CODE"));
            Assert.False(LicenseManager.ActivatePro("   "));
            Assert.False(LicenseManager.IsPro);
            Assert.False(File.Exists(Path.Combine(Folder, "license.dat")));
        }

        [Fact]
        public void FreeSavesRunOutAtTheQuota()
        {
            int used = LicenseManager.SavesUsed;
            LicenseManager.IncrementSaveCount();
            Assert.Equal(used + 1, LicenseManager.SavesUsed);
            Assert.Equal((used + 1).ToString(), File.ReadAllText(Path.Combine(Folder, "save_quota.dat")));

            while (LicenseManager.SavesUsed < LicenseManager.MaxFreeSaves)
            {
                Assert.True(LicenseManager.CanSave);
                LicenseManager.IncrementSaveCount();
            }
            Assert.False(LicenseManager.CanSave);
            Assert.Equal(0, LicenseManager.SavesRemaining);
        }
    }
}
