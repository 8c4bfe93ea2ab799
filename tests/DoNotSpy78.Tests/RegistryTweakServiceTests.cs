using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DoNotSpy78.global;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class RegistryTweakServiceTests
    {
        [Fact]
        public void ShippedTweaksAreListedWithTheirTitlesAndRegistryState()
        {
            TestHelpers.ClearTweakValues();
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0, RegistryValueKind.DWord);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");

            var service = TestHelpers.CreateService();
            var listed = service.RegistryTweaks.Where(t => t.SupportedOnThisMachine).ToList();

            // 3 needs a build after 10240, 9 a pro licence
            Assert.Equal(new[] { 1, 2, 4, 5, 6, 7, 8 }, listed.Select(t => t.Id));
            Assert.Equal(new[] { 2 }, listed.Where(t => t.TweakEnabled).Select(t => t.Id));
            Assert.Equal("Disable telemetry", listed[0].Title);
            Assert.Equal("Disable Game DVR", service.GetRegistryTweakById(4).Title);

            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
            service.GetRegistryTweaksWithDifferentLanguage();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            Assert.Equal("Telemetrie deaktivieren", listed[0].Title);
            Assert.StartsWith("Setzt die an Microsoft", listed[0].Text);
        }

        [Fact]
        public void TheWindowsBuildRangeDecidesWhetherATweakIsListed()
        {
            var onWindows7 = TestHelpers.CreateService(build: 7601);
            Assert.False(onWindows7.GetRegistryTweakById(3).SupportedOnThisMachine); // >10240
            Assert.True(onWindows7.GetRegistryTweakById(7).SupportedOnThisMachine); // <10240

            var onWindows10 = TestHelpers.CreateService(build: 17763);
            Assert.True(onWindows10.GetRegistryTweakById(3).SupportedOnThisMachine);
            Assert.False(onWindows10.GetRegistryTweakById(7).SupportedOnThisMachine);
        }

        [Fact]
        public void ApplyWritesTheCheckedTweaksReadsThemBackAndSaysSo()
        {
            TestHelpers.ClearTweakValues();
            var service = TestHelpers.CreateService();
            var treeView = TestHelpers.ListTweaks(service);
            var listView = new ListView();
            treeView.Nodes["4"].Checked = true;
            treeView.Nodes["6"].Checked = true;

            using (var answerer = new MessageBoxAnswerer(DialogResult.No)) // no restore point
            {
                service.ApplySettings(false, ref treeView, ref listView, new AssemblyInfo());
                Assert.Equal("Settings applied", answerer.Titles.Last());
                Assert.DoesNotContain(answerer.Titles, title => title == ""); // no "error saving"
            }

            Assert.Equal(0, Registry.GetValue(@"HKEY_CURRENT_USER\System\GameConfigStore", "GameDVR_Enabled", null));
            Assert.Equal(0, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\GameDVR", "AllowGameDVR", null));
            Assert.True(service.GetRegistryTweakById(4).TweakEnabled);
            Assert.True(service.GetRegistryTweakById(6).TweakEnabled);

            treeView.Nodes["4"].Checked = false;
            using (new MessageBoxAnswerer(DialogResult.No))
            {
                service.ApplySettings(false, ref treeView, ref listView, new AssemblyInfo());
            }

            Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\System\GameConfigStore", "GameDVR_Enabled", null));
            Assert.Equal(99, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\GameDVR", "AllowGameDVR", 99));
        }
    }
}
