// Stand-in for Windows System Restore (srclient.dll, WMI), which this machine lacks.
// It keeps System Restore's state in the registry: whether it is on, and each restore point
// made, with its description and time, under HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore.
using System;
using Microsoft.Win32;

namespace DoNotSpy78
{
    internal static class SysRestore
    {
        private const string SystemRestoreKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";

        public static bool SystemRestoreIsEnabled()
        {
            return Registry.GetValue(SystemRestoreKey, "Enabled", 0) is int enabled && enabled == 1;
        }

        // 0 when System Restore was turned on
        public static int EnableSystemRestore()
        {
            Registry.SetValue(SystemRestoreKey, "Enabled", 1, RegistryValueKind.DWord);
            return 0;
        }

        // makes a restore point and returns its sequence number
        public static int CreateRestorePoint(string description)
        {
            var sequenceNumber = (Registry.GetValue(SystemRestoreKey, "LastSequenceNumber", 0) as int? ?? 0) + 1;
            var restorePointKey = SystemRestoreKey + @"\RestorePoints\" + sequenceNumber;
            Registry.SetValue(restorePointKey, "Description", description, RegistryValueKind.String);
            Registry.SetValue(restorePointKey, "CreationTime", DateTime.Now.ToString("u"), RegistryValueKind.String);
            Registry.SetValue(SystemRestoreKey, "LastSequenceNumber", sequenceNumber, RegistryValueKind.DWord);
            return sequenceNumber;
        }
    }
}
