using DoNotSpy78.service;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class RegistryServiceTests
    {
        private const string MachineKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DoNotSpy78Tests";
        private const string UserKey = @"HKEY_CURRENT_USER\SOFTWARE\DoNotSpy78Tests";

        // a tweak whose HKLM value is removed by Windows and 0 when the tweak is on
        private static readonly string[] MirroredTweak = { @"1-0;6;" + MachineKey + ";Mirrored;removed;0;;2;;;;0;0;0;0;0;6;0;0" };

        [Fact]
        public void AnExistsSettingIsOnWhereTheValueExists()
        {
            var registryService = new RegistryService();
            TestHelpers.DeleteValue(UserKey, "Marker");
            Assert.NotEqual(true, registryService.SettingIsEnabled(UserKey, "Marker", "exists", "removed"));

            Registry.SetValue(UserKey, "Marker", "anything");
            Assert.Equal(true, registryService.SettingIsEnabled(UserKey, "Marker", "exists", "removed"));
        }

        [Fact]
        public void AnHklmValueIsMirroredIntoHkcuOnlyWhereHkcuHasIt()
        {
            TestHelpers.ClearTweakValues(MirroredTweak);
            var service = TestHelpers.CreateService(MirroredTweak);
            var registryTweak = service.GetRegistryTweakById(1);
            var registryService = new RegistryService();

            registryService.SetRegistryTweak(ref registryTweak, false);
            Assert.Equal(0, Registry.GetValue(MachineKey, "Mirrored", null));
            Assert.Equal(-1, Registry.GetValue(UserKey, "Mirrored", -1));

            Registry.SetValue(UserKey, "Mirrored", 5, RegistryValueKind.DWord);
            registryService.SetRegistryTweak(ref registryTweak, false);
            Assert.Equal(0, Registry.GetValue(UserKey, "Mirrored", null));

            registryService.SetRegistryTweak(ref registryTweak, true);
            Assert.Equal(-1, Registry.GetValue(MachineKey, "Mirrored", -1));
            Assert.Equal(-1, Registry.GetValue(UserKey, "Mirrored", -1));
            Assert.False(registryTweak.TweakEnabled);
        }
    }
}
