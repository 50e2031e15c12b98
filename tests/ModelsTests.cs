/*
 * Checks how ClientSerial is parsed, formatted and validated, which IIS string each
 * AppPoolNetClrVersion gives, and the product and module arrays and active state read from the
 * stored licence. The licence test writes UserLicenseSetting.My and clears it in a finally block.
 */
using System;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Models;
using Brisania.Licensing.Common.Models.Constants;
using Xunit;

namespace Tests
{
    [Collection("root")]
    public class ModelsTests
    {
        [Fact]
        public void ClientSerialParsesFormatsAndValidates()
        {
            // A string without "~" is read as a machine serial, with no licence code.
            ClientSerial machine = "MACHINE";
            Assert.Equal("MACHINE", machine.MachineSerial);
            Assert.Null(machine.LicenseCode);
            Assert.True(machine.IsValid);

            // The text is split at "~": licence code before it, username after it.
            ClientSerial user = "CODE~domain\\user";
            Assert.Equal("CODE", user.LicenseCode);
            Assert.Equal("domain\\user", user.Username);
            Assert.True(user.IsValid);
            // The constructor takes the username first and the code second, yet the string puts
            // the code first.
            Assert.Equal("CODE~domain\\user", (string)new ClientSerial("domain\\user", "CODE"));
            Assert.Equal("MACHINE", new ClientSerial("MACHINE").ToString());

            ClientSerial empty = "";
            Assert.False(empty.IsValid);
            // An empty string and a null username are both invalid.
            Assert.False(new ClientSerial(null, "CODE").IsValid);
        }

        [Fact]
        public void AppPoolNetClrVersionGivesItsIisValue()
        {
            Assert.Equal("v4.0", AppPoolNetClrVersion.V40.ToIisValue());
            Assert.Equal("v2.0", AppPoolNetClrVersion.V20.ToIisValue());
            // The value for no managed code is the empty string, not null.
            Assert.Equal("", AppPoolNetClrVersion.NoManagedCode.ToIisValue());
        }

        [Fact]
        public void LicenseProductsAndModulesAsArraysAndActiveLicense()
        {
            // The licence runs until today, which still counts as active.
            UserLicenseSetting.My.License = LicensingTests.UnsignedLicense("CODE~domain\\user", DateTime.Today);
            try
            {
                var product = Assert.Single(LicenseSetting.GetLicenseProducts());
                Assert.Equal("Prod", product.ProductCode);
                Assert.Equal(DateTime.Today, product.ValidUntil);
                var module = Assert.Single(LicenseSetting.GetLicenseModules());
                Assert.Equal("Mod", module.ModuleCode);
                // A module's Product holds the product code "Prod", not the product name.
                Assert.Equal("Prod", module.Product);
                Assert.True(LicenseSetting.HasActiveLicense);

                // A licence that ended yesterday is no longer active.
                UserLicenseSetting.My.License = LicensingTests.UnsignedLicense("CODE~domain\\user", DateTime.Today.AddDays(-1));
                Assert.False(LicenseSetting.HasActiveLicense);
            }
            finally
            {
                UserLicenseSetting.My.License = null;
            }
        }
    }
}
