using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class ProgramTests
    {
        // runs the built program as "DoNotSpy78.exe /silent <settings.xml> [/log]", on a registry of its own under folder
        private static int RunSilently(string folder, string settings, bool doLog)
        {
            var xmlPath = Path.Combine(folder, "settings.xml");
            File.WriteAllText(xmlPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<DoNotSpy78-Settings Version=\"7.8.0.0\">\n" + settings + "\n</DoNotSpy78-Settings>\n");
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DoNotSpy78.exe");
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" /silent \"" + xmlPath + "\"" + (doLog ? " /log" : ""))
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            };
            startInfo.EnvironmentVariables["HOME"] = folder; // HKEY_CURRENT_USER
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = folder; // HKEY_LOCAL_MACHINE
            using (var process = Process.Start(startInfo))
            {
                Assert.True(process.WaitForExit(120000));
                return process.ExitCode;
            }
        }

        // a value as Mono's registry keeps it on disk
        private static string ReadValue(string store, string key, string valueName)
        {
            var values = Path.Combine(store, key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            return XDocument.Load(values).Root.Elements("value").Single(v => (string)v.Attribute("name") == valueName).Value;
        }

        [Fact]
        public void SilentStartAppliesTheSettingsFileAndLogsWhenAsked()
        {
            var folder = Path.Combine(Path.GetTempPath(), "DoNotSpy78Tests-" + Guid.NewGuid());
            var currentUser = Path.Combine(folder, ".mono", "registry", "CurrentUser");
            var localMachine = Path.Combine(folder, "LocalMachine");
            Directory.CreateDirectory(folder);
            try
            {
                Assert.Equal(0, RunSilently(folder, "<Setting ID=\"2\" Enabled=\"1\" />\n<Setting ID=\"5\" Enabled=\"1\" />", false));
                Assert.Equal("0", ReadValue(currentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled"));
                Assert.Equal("Deny", ReadValue(localMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\DeviceAccess\Global\{BFA794E4-F964-4FDB-90F6-51056BFE4B44}", "Value"));
                Assert.False(File.Exists(Path.Combine(folder, "log.txt")));

                Assert.Equal(0, RunSilently(folder, "<Setting ID=\"2\" Enabled=\"0\" />", true));
                Assert.Equal("1", ReadValue(currentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled"));
                var log = File.ReadAllText(Path.Combine(folder, "log.txt"));
                Assert.Contains("--- Setting (2) ---" + Environment.NewLine + "Was: enabled" + Environment.NewLine + "Is: disabled", log);
                Assert.Contains("************ DONE **********", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
