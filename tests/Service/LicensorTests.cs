using Xunit;
using Zenlelio.Micro;

namespace Tests.Service
{
    /// <summary>
    /// The licence check stays in force: without the licensing layer no module or edition beyond
    /// lite is licensed.
    /// </summary>
    public class LicensorTests
    {
        [Fact]
        public void WithoutTheLicensingLayerOnlyTheNoneModuleIsLicensed()
        {
            Assert.Equal(ZENProductID.lite, ZENLicensor.LicensedProduct);
            Assert.True(ZENLicensor.IsLicensed(ZENLicenseID.None));
            Assert.False(ZENLicensor.IsLicensed(ZENLicenseID.All));
            Assert.False(ZENLicensor.IsLicensed(ZENLicenseID.Tiles));
        }

        [Fact]
        public void ARefusedModuleIsNamedInTheLicenceException()
        {
            // The message comes through the string pool, whose fallback is LegacyOnlyGlobalStrings.
            var exception = new ZENLicenseException(ZENLicenseID.Tiles);
            Assert.StartsWith("You do not have a license for the ", exception.Message);
        }
    }
}
