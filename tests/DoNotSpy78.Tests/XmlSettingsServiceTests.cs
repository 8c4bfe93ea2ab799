using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DoNotSpy78.global;
using DoNotSpy78.service;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class XmlSettingsServiceTests
    {
        private static readonly string SettingsBesideProgram = Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml");

        private static string WriteSettings(string path, params string[] settings)
        {
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<DoNotSpy78-Settings Version=\"7.8.0.0\">\n"
                + string.Join("\n", settings) + "\n</DoNotSpy78-Settings>\n");
            return path;
        }

        private static TreeView LoadSettings(bool doLog, params string[] settings)
        {
            TestHelpers.ClearTweakValues();
            var service = TestHelpers.CreateService();
            var treeView = TestHelpers.ListTweaks(service);
            var listView = new ListView();
            var path = WriteSettings(Path.GetTempFileName(), settings);
            new XmlSettingsService(service).LoadAndApplySettingsFromXml(doLog, false, path, ref listView, ref treeView, new AssemblyInfo());
            File.Delete(path);
            return treeView;
        }

        private static TreeView ShowChangedSettings(params string[] settings)
        {
            TestHelpers.ClearTweakValues();
            var service = TestHelpers.CreateService();
            var treeView = TestHelpers.ListTweaks(service);
            var listView = new ListView();
            var showingSettingComparision = false;
            WriteSettings(SettingsBesideProgram, settings);
            try
            {
                using (new MessageBoxAnswerer(DialogResult.OK))
                {
                    new XmlSettingsService(service).UseXmlToShowChangedSettings(false, ref listView, ref treeView, ref showingSettingComparision);
                }
            }
            finally
            {
                File.Delete(SettingsBesideProgram);
            }

            Assert.True(showingSettingComparision);
            return treeView;
        }

        [Fact]
        public void LoadingSettingsChecksTheBoxesAndWritesNothing()
        {
            var treeView = LoadSettings(false, "<Setting ID=\"1\" Enabled=\"1\" />", "<Setting ID=\"9\" Enabled=\"1\" />", "<Setting ID=\"5\" Enabled=\"1\" />");

            Assert.True(treeView.Nodes["1"].Checked);
            Assert.True(treeView.Nodes["5"].Checked);
            Assert.False(treeView.Nodes["2"].Checked);
            Assert.Null(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", null));
        }

        [Fact]
        public void ALoggedLoadSkipsASettingThatIsNotListed()
        {
            var treeView = LoadSettings(true, "<Setting ID=\"1\" Enabled=\"1\" />", "<Setting ID=\"9\" Enabled=\"0\" />");
            File.Delete("log.txt");

            Assert.True(treeView.Nodes["1"].Checked);
        }

        [Fact]
        public void ASettingChangedSinceTheSaveIsMarked()
        {
            var treeView = ShowChangedSettings("<Setting ID=\"1\" Enabled=\"1\" />", "<Setting ID=\"2\" Enabled=\"0\" />");

            Assert.Equal(Color.Gray, treeView.Nodes["1"].ForeColor);
            Assert.NotEqual(Color.Gray, treeView.Nodes["2"].ForeColor);
        }

        [Fact]
        public void AChangedSettingWithAnIdAboveTheListedCountIsMarked()
        {
            var treeView = ShowChangedSettings("<Setting ID=\"8\" Enabled=\"1\" />");

            Assert.Equal(7, treeView.Nodes.Count);
            Assert.Equal(Color.Gray, treeView.Nodes["8"].ForeColor);
        }

        [Fact]
        public void SavedSettingsHoldEveryTweakAsTheRegistrySaysAndShowNoChange()
        {
            TestHelpers.ClearTweakValues();
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0, RegistryValueKind.DWord);
            var service = TestHelpers.CreateService();
            var xmlSettingsService = new XmlSettingsService(service);
            var treeView = TestHelpers.ListTweaks(service);
            var listView = new ListView();
            var showingSettingComparision = false;
            try
            {
                xmlSettingsService.SaveCurrentSettings(SettingsBesideProgram, new AssemblyInfo());
                var settings = XDocument.Load(SettingsBesideProgram).Root.Elements("Setting").ToList();

                // the hidden tweaks 3 and 9 too
                Assert.Equal(Enumerable.Range(1, 9).Select(i => i.ToString()), settings.Select(s => (string)s.Attribute("ID")));
                Assert.Equal(new[] { "2" }, settings.Where(s => (string)s.Attribute("Enabled") == "1").Select(s => (string)s.Attribute("ID")));
                Assert.Equal("Disable telemetry", (string)settings[0].Attribute("English"));
                Assert.Equal("Telemetrie deaktivieren", (string)settings[0].Attribute("German"));

                using (new MessageBoxAnswerer(DialogResult.OK))
                {
                    xmlSettingsService.UseXmlToShowChangedSettings(false, ref listView, ref treeView, ref showingSettingComparision);
                }
            }
            finally
            {
                File.Delete(SettingsBesideProgram);
            }

            Assert.False(showingSettingComparision);
        }

        [Fact]
        public void AGarbageSettingsFileIsDeleted()
        {
            var service = TestHelpers.CreateService();
            var treeView = TestHelpers.ListTweaks(service);
            var listView = new ListView();
            var showingSettingComparision = false;
            File.WriteAllText(SettingsBesideProgram, "<DoNotSpy78-Settings><Setting ID=");

            new XmlSettingsService(service).UseXmlToShowChangedSettings(false, ref listView, ref treeView, ref showingSettingComparision);

            Assert.False(File.Exists(SettingsBesideProgram));
        }
    }
}
