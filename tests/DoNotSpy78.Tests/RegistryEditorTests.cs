using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace DoNotSpy78.Tests
{
    public class RegistryEditorTests
    {
        private const string MachineKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DoNotSpy78Tests\Editor";
        private const string UserKey = @"HKEY_CURRENT_USER\SOFTWARE\DoNotSpy78Tests\Editor";

        [Fact]
        public void MultiStringAndBinaryValuesAreWrittenOneLineAndOneByteADigit()
        {
            var tweaks = new[] { "2;1-0;6;" + MachineKey + ";Lines;removed;abc;4;" + MachineKey + ";Bytes;0;101;1;;;;;0;0;0;0;0;6;0;0" };
            TestHelpers.DeleteValue(MachineKey, "Lines");
            Registry.SetValue(UserKey, "Lines", new[] { "old" }, RegistryValueKind.MultiString);
            Registry.SetValue(UserKey, "Bytes", new byte[] { 9 }, RegistryValueKind.Binary);

            using (var answerer = new MessageBoxAnswerer(DialogResult.OK))
            {
                new RegistryEditor(tweaks).SetRegTweak(0, false);
                Assert.Empty(answerer.Titles);
            }

            foreach (var key in new[] { MachineKey, UserKey })
            {
                Assert.Equal(new[] { "abc" }, Registry.GetValue(key, "Lines", null));
                Assert.Equal(new byte[] { 1, 0, 1 }, Registry.GetValue(key, "Bytes", null));
            }
        }
    }
}
