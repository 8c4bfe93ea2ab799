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

        // a tweak that sets a multi-string and a binary value of several bytes, one a digit, in HKLM
        private static readonly string[] ValueKindsTweak = { @"2;1-0;6;" + MachineKey + ";Lines;removed;abc;4;" + MachineKey + ";Bytes;0;101;1;;;;;0;0;0;0;0;6;0;0" };

        // a tweak that is on where its nested key is removed
        private const string NestedKey = UserKey + @"\Nested\DoNotSpy78TestsPolicy";
        private const string RootKey = @"HKEY_CURRENT_USER\DoNotSpy78TestsPolicy";
        private static readonly string[] RemovedKeyTweak = { @"1-0;6;" + NestedKey + ";Value;1;removedKey;;2;;;;0;0;0;0;0;6;0;0" };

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

        [Fact]
        public void MultiStringAndBinaryValuesAreWrittenAsTheyAreReadBack()
        {
            TestHelpers.ClearTweakValues(ValueKindsTweak);
            Registry.SetValue(UserKey, "Lines", new[] { "old" }, RegistryValueKind.MultiString);
            Registry.SetValue(UserKey, "Bytes", new byte[] { 9 }, RegistryValueKind.Binary);
            var service = TestHelpers.CreateService(ValueKindsTweak);
            var registryTweak = service.GetRegistryTweakById(1);
            var registryService = new RegistryService();

            registryService.SetRegistryTweak(ref registryTweak, false);
            foreach (var key in new[] { MachineKey, UserKey })
            {
                Assert.Equal(new[] { "abc" }, Registry.GetValue(key, "Lines", null));
                Assert.Equal(new byte[] { 1, 0, 1 }, Registry.GetValue(key, "Bytes", null));
            }

            Assert.True(service.TweakIsEnabledAndShouldBeChecked(ref registryTweak));

            registryService.SetRegistryTweak(ref registryTweak, true);
            Assert.Equal(new byte[] { 0 }, Registry.GetValue(UserKey, "Bytes", null));
            Assert.Equal(false, registryService.SettingIsEnabled(UserKey, "Bytes", "101", "0"));
        }

        [Fact]
        public void RemovedKeyDeletesTheNestedKeyAndReadsAsOn()
        {
            Registry.SetValue(RootKey, "Keep", 1);
            var service = TestHelpers.CreateService(RemovedKeyTweak);
            var registryTweak = service.GetRegistryTweakById(1);
            var registryService = new RegistryService();

            registryService.SetRegistryTweak(ref registryTweak, true);
            Assert.False(service.TweakIsEnabledAndShouldBeChecked(ref registryTweak));

            registryService.SetRegistryTweak(ref registryTweak, false);
            Assert.Null(Registry.GetValue(NestedKey, "Value", null));
            Assert.Equal(1, Registry.GetValue(RootKey, "Keep", null));
            Assert.True(service.TweakIsEnabledAndShouldBeChecked(ref registryTweak));
            Registry.CurrentUser.DeleteSubKeyTree("DoNotSpy78TestsPolicy");
        }
    }
}
