/*
 * Checks MimevexLicenseManager against its trusted storage folder. A licence file put there
 * directly yields no licence overview and no licences. A capability response whose activation key
 * starts with a parent-folder step is refused with a ZenteZaException that names the key.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZenteZa;

namespace ToolServiceInterface.Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void LicenceFileInStorageGivesNoFeatureAndNoLicence()
        {
            var manager = new MimevexLicenseManager();
            // The random name keeps the file apart from anything else in the storage folder.
            var file = Path.Combine(manager.TrustedStorageLocation, Path.GetRandomFileName() + ".cxl");
            File.WriteAllText(file, "<QuickLicenseManager><productName>Teldevia</productName><activationKey>K1</activationKey></QuickLicenseManager>");
            try
            {
                Assert.Empty(manager.GetLicenseOverview());
                Assert.Equal(0, manager.GetNumberOfAvailableLicenses("Teldevia-CounterReset"));
            }
            finally
            {
                // Deleting in finally leaves the storage folder as it was, even when an assertion
                // fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void ResponseWhoseKeyLeavesTheStorageFolderIsRejected()
        {
            var manager = new MimevexLicenseManager();
            var response = Encoding.UTF8.GetBytes("<QuickLicenseManager><activationKey>../outside</activationKey>"
                + $"<serverDate>{DateTime.UtcNow:s}</serverDate></QuickLicenseManager>");

            var ex = Assert.Throws<ZenteZaException>(() => manager.LoadCapababilityResponse(response));
            Assert.Equal("Invalid activation Key: ../outside", ex.Message);
        }
    }
}
