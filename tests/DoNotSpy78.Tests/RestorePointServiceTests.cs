using System.Windows.Forms;
using DoNotSpy78.service;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class RestorePointServiceTests
    {
        private const string SystemRestoreKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";

        [Fact]
        public void AManualRestorePointTurnsSystemRestoreOnAndMakesOne()
        {
            Registry.SetValue(SystemRestoreKey, "Enabled", 0, RegistryValueKind.DWord);
            var before = (int)Registry.GetValue(SystemRestoreKey, "LastSequenceNumber", 0);

            using (var answerer = new MessageBoxAnswerer(DialogResult.Yes))
            {
                Assert.True(new RestorePointService().RestorePoint(true));
                Assert.Equal(new[] { "System Restore is off", "Restore point" }, answerer.Titles);
            }

            var sequenceNumber = (int)Registry.GetValue(SystemRestoreKey, "LastSequenceNumber", 0);
            Assert.Equal(before + 1, sequenceNumber);
            Assert.Equal("DoNotSpy78", Registry.GetValue(SystemRestoreKey + @"\RestorePoints\" + sequenceNumber, "Description", null));
        }
    }
}
