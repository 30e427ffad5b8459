/*
 * Each test gets a fresh temporary folder as its working directory, so licence files written there
 * never carry over between tests. Dispose restores the previous directory and deletes the folder.
 * The tests cover the refusal paths of ValidLicense, ValidLicenseEx and ValidLicense2.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

// The working folder is the process's, and Encrypt scrambles in a static buffer: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VerifyLicenseCS
{
    public class VerifyLicenseTests : IDisposable
    {
        readonly string home = Directory.GetCurrentDirectory();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly VerifyLicense vl = new VerifyLicense();

        public VerifyLicenseTests()
        {
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(home);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ValidLicenseRefusesWithoutALicence()
        {
            Assert.Equal(-1, vl.ValidLicense(1, "alice"));
            // A refused check leaves no licence file behind.
            Assert.False(File.Exists("license.ini"));
        }

        [Fact]
        public void ValidLicenseRefusesJunk()
        {
            vl.SaveConfig("not a licence");
            Assert.Equal(-1, vl.ValidLicense(1, "alice"));
        }

        [Fact]
        public void ValidLicenseExRefusesWithoutARecordAndOnceExpired()
        {
            byte[] days = { 1, 0, 0, 0, 0, 0, 0, 0 };
            // No use record has been saved under LIC yet, so this check is refused.
            Assert.Equal(-1, vl.ValidLicenseEx("LIC", days, 8, "0", "0"));
            VerifyLicense.SaveUseRecord("LIC", "LIC|20000101", 0);
            Assert.Equal(-1, vl.ValidLicenseEx("LIC", days, 8, "0", "0"));
            byte[] text = Encoding.Default.GetBytes("alice|SERIAL|20000102");
            // The name and serial match, but the date in the text is long past.
            Assert.Equal(-1, vl.ValidLicenseEx("LIC", text, text.Length, "alice", "SERIAL"));
        }

        [Fact]
        public void ValidLicense2StoresTheCodeAndRefusesOneThatIsNoLicence()
        {
            Assert.Equal(-1, vl.ValidLicense2(1, "alice", "0123456789ABCDEF"));
            // The code is saved even though the check refuses it.
            Assert.Equal("0123456789ABCDEF", vl.LoadConfig());
            Assert.Equal(-1, vl.ValidLicense2(1, "alice", ""));
        }
    }
}
