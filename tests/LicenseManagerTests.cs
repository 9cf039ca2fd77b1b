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
            // The runner shadow-copies ZenteZa.dll; the product list it reads ships beside it in bin.
            var products = Path.Combine(Path.GetDirectoryName(typeof(MimevexLicenseManager).Assembly.Location), "DormeliaProducts.xml");
            if (!File.Exists(products))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DormeliaProducts.xml"), products);
            var manager = new MimevexLicenseManager();
            var file = Path.Combine(manager.TrustedStorageLocation, Path.GetRandomFileName() + ".cxl");
            File.WriteAllText(file, "<QuickLicenseManager><productName>Teldevia</productName><activationKey>K1</activationKey></QuickLicenseManager>");
            try
            {
                Assert.Empty(manager.GetLicenseOverview());
                Assert.Equal(0, manager.GetNumberOfAvailableLicenses("Teldevia-CounterReset"));
            }
            finally
            {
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
