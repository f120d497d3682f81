/*
 * Checks the licensing helper against the files it writes under the application-data folder.
 * Rejected activation codes must leave the free edition with no license file. Each counted save
 * must be written to the quota file, until the free quota is used up and saving is refused.
 */
using System;
using System.IO;
using System.Linq;
using CdgCreator.Helpers;
using Xunit;

namespace CdgCreator.Tests
{
    public class LicenseManagerTests
    {
        /// <summary>The program's files of that name in the fresh XDG_CONFIG_HOME of the test run.</summary>
        internal static string[] FilesNamed(string name) =>
            Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name, SearchOption.AllDirectories);

        [Fact]
        public void WrongOrEmptyCodeKeepsTheFreeEdition()
        {
            Assert.False(LicenseManager.ActivatePro("WRONG-CODE"));
            Assert.False(LicenseManager.ActivatePro("   "));
            Assert.False(LicenseManager.IsPro);
            Assert.Empty(FilesNamed("license.dat"));
        }

        [Fact]
        public void FreeSavesRunOutAtTheQuota()
        {
            // The count is read first rather than assumed to be zero, so the test holds whatever
            // count the quota file already has.
            int used = LicenseManager.SavesUsed;
            LicenseManager.IncrementSaveCount();
            Assert.Equal(used + 1, LicenseManager.SavesUsed);
            // The quota file holds the count as plain decimal text, so after one increment from 3
            // it reads "4".
            Assert.Equal((used + 1).ToString(), File.ReadAllText(FilesNamed("save_quota.dat").Single()));

            // Each save below the quota must still be allowed; once the loop ends, none is left.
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
