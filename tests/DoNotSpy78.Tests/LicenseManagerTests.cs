using System;
using DoNotSpy78.global;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class LicenseManagerTests
    {
        private const string LicenseKey = @"HKEY_CURRENT_USER\Software\DoNotSpy78";

        [Fact]
        public void AMissingOrWrongLicenceKeyIsNotPro()
        {
            TestHelpers.DeleteValue(LicenseKey, "LicenseName");
            TestHelpers.DeleteValue(LicenseKey, "LicenseKey");
            Assert.False(new LicenseManager().LicenseIsPro);

            try
            {
                Registry.SetValue(LicenseKey, "LicenseName", "Tester");
                Registry.SetValue(LicenseKey, "LicenseKey", Convert.ToBase64String(new byte[128]));
                Assert.False(new LicenseManager().LicenseIsPro);

                Registry.SetValue(LicenseKey, "LicenseKey", "not a key");
                Assert.False(new LicenseManager().LicenseIsPro);
            }
            finally
            {
                TestHelpers.DeleteValue(LicenseKey, "LicenseName");
                TestHelpers.DeleteValue(LicenseKey, "LicenseKey");
            }
        }
    }
}
