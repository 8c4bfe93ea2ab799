using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DoNotSpy78.global;
using DoNotSpy78.repository;
using DoNotSpy78.service;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DoNotSpy78.Tests
{
    internal static class TestHelpers
    {
        public static readonly string[] ShippedTweakLines =
            File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tweaks.txt"));

        // the services as Form1 joins them, on a machine with the given Windows build
        public static RegistryTweakService CreateService(string[] tweakLines = null, int build = 7601)
        {
            GlobalSettings.DevFakeBuildNumber = true;
            GlobalSettings.DevFakeBuild = build;
            var repository = new RegistryTweakRepository(Sys.SysInfo.Info.Os, false, tweakLines ?? ShippedTweakLines, null);
            return new RegistryTweakService(repository, new RestorePointService());
        }

        // the listed tweaks, as Form1 lists them
        public static TreeView ListTweaks(RegistryTweakService service)
        {
            var treeView = new TreeView { CheckBoxes = true };
            foreach (var registryTweak in service.RegistryTweaks)
            {
                if (registryTweak.SupportedOnThisMachine)
                {
                    treeView.Nodes.Add(new TreeNode(registryTweak.Title) { Name = registryTweak.Id.ToString(), Checked = registryTweak.TweakEnabled });
                }
            }

            return treeView;
        }

        // removes every value that the tweaks name, in HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER
        public static void ClearTweakValues(string[] tweakLines = null)
        {
            foreach (var registryTweak in new RegistryTweakRepository(0, false, tweakLines ?? ShippedTweakLines, null).GetRegistryTweaks())
            {
                foreach (var registrySetting in registryTweak.RegistrySettings)
                {
                    DeleteValue(registrySetting.RegistryKey, registrySetting.RegistryValue);
                    DeleteValue(registrySetting.RegistryKey.Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER"), registrySetting.RegistryValue);
                }
            }
        }

        public static void DeleteValue(string fullKey, string valueName)
        {
            var root = fullKey.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
            using (var key = root.OpenSubKey(fullKey.Substring(fullKey.IndexOf('\\') + 1), true))
            {
                key?.DeleteValue(valueName, false);
            }
        }
    }

    // answers each message box that the code under test shows, and keeps their titles
    internal sealed class MessageBoxAnswerer : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        public readonly List<string> Titles = new List<string>();

        public MessageBoxAnswerer(DialogResult answer)
        {
            _timer.Tick += (sender, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm" && _answered.Add(form))
                    {
                        Titles.Add(form.Text);
                        form.DialogResult = answer;
                    }
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
