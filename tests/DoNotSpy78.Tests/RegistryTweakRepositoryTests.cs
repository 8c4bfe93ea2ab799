using System.Linq;
using DoNotSpy78.model;
using DoNotSpy78.repository;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class RegistryTweakRepositoryTests
    {
        [Fact]
        public void TweaksCanBeHandedInAsJson()
        {
            const string json = @"[{ ""Id"": 12, ""Category"": 6, ""OperatingSystem"": [6], ""RequiresAdminRights"": true,
                ""SupportedBuildAfter"": 10240, ""SupportedBuildBefore"": -1, ""SupportedUserLicense"": 1,
                ""RegistrySettings"": [{ ""RegistryKey"": ""HKEY_CURRENT_USER\\Software\\Test"", ""RegistryValue"": ""Value"",
                    ""ValueDataEnabled"": ""0"", ""ValueDataDisabled"": ""removed"", ""ValueType"": 2 }] }]";

            var registryTweak = new RegistryTweakRepository(0, true, null, json).GetRegistryTweaks().Single();

            Assert.Equal(12, registryTweak.Id);
            Assert.Equal(Category.Privacy, registryTweak.Category);
            Assert.Equal(10240, registryTweak.SupportedBuildAfter);
            Assert.Equal(SupportedUserLicense.Pro, registryTweak.SupportedUserLicense);
            Assert.Equal(@"HKEY_CURRENT_USER\Software\Test", registryTweak.RegistrySettings[0].RegistryKey);
            Assert.Equal("removed", registryTweak.RegistrySettings[0].ValueDataDisabled);
            Assert.Equal(RegistryValueType.DWord, registryTweak.RegistrySettings[0].ValueType);
        }

        [Fact]
        public void ALineWithSeveralSettingsReadsEachSettingAndTheShiftedFlags()
        {
            var registryTweak = new RegistryTweakRepository(0, false, TestHelpers.ShippedTweakLines, null).GetRegistryTweaks()[3];

            Assert.Equal(4, registryTweak.Id);
            Assert.Equal(Category.GameDvr, registryTweak.Category);
            Assert.Equal(2, registryTweak.RegistrySettings.Count);
            Assert.Equal("GameDVR_Enabled", registryTweak.RegistrySettings[0].RegistryValue);
            Assert.Equal("0", registryTweak.RegistrySettings[0].ValueDataEnabled);
            Assert.Equal("1", registryTweak.RegistrySettings[0].ValueDataDisabled);
            Assert.Equal("AllowGameDVR", registryTweak.RegistrySettings[1].RegistryValue);
            Assert.Equal("removed", registryTweak.RegistrySettings[1].ValueDataDisabled);
            Assert.Equal(RegistryValueType.DWord, registryTweak.RegistrySettings[1].ValueType);
            Assert.True(registryTweak.ShowsGpoWarning);
            Assert.True(registryTweak.RequiresAdminRights);
            Assert.Equal(new[] { SupportedSystem.Windows10 }, registryTweak.OperatingSystem);
        }

        [Theory]
        [InlineData("0", -1, -1)]
        [InlineData(">10240", 10240, -1)]
        [InlineData("<10240", -1, 10240)]
        [InlineData("=14393", 14392, 14394)]
        [InlineData("10240<>17763", 10240, 17763)]
        public void TheBuildFieldGivesTheBuildBounds(string build, int after, int before)
        {
            var line = "1-" + build + @";6;HKEY_CURRENT_USER\Software\Test;Value;1;0;;2;;;;0;0;0;0;0;6;0;0";

            var registryTweak = new RegistryTweakRepository(0, false, new[] { line }, null).GetRegistryTweaks().Single();

            Assert.Equal(after, registryTweak.SupportedBuildAfter);
            Assert.Equal(before, registryTweak.SupportedBuildBefore);
        }
    }
}
