/*
 * Collects machine facts once, in the constructor of the static SysInfo instance: processor
 * architecture and release id read from the registry, the build number parsed to an int, and the
 * OS version mapped to a SupportedSystem value stored as an int. If any step throws, the exception
 * is logged and fields not yet set keep their defaults. A separate static method asks wininet.dll
 * whether the machine reports an internet connection.
 */
using System;
using System.Management;
using Microsoft.Win32;
using DoNotSpy78.service;

namespace DoNotSpy78.@global
{
    internal class Sys
    {
        public struct Inf
        {
            public string Architecture { get; set; }
            public int Os { get; set; }
            public string ReleaseId { get; set; }
            public int Build { get; set; }
        }

        /// <summary>
        /// Built during type initialization, so the registry reads run on first use of Sys.
        /// </summary>
        public static Sys SysInfo = new Sys();

        public Inf Info;
        public Sys()
        {
            Info = new Inf();
            try
            {
                // Get x64 or x86
                Info.Architecture =
                    Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment",
                        "PROCESSOR_ARCHITECTURE", "-1").ToString();

                // Get Windows 10 build
                Info.ReleaseId =
                    Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId",
                        "-1").ToString();
                int build = 0;
                // A missing value returns the default "-1", giving Build -1, while non-numeric
                // text fails TryParse and leaves 0.
                int.TryParse(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                    "CurrentBuildNumber", "-1").ToString(), out build);
                Info.Build = build;


                // Get Windows Version
                var major = Environment.OSVersion.Version.Major;
                var minor = Environment.OSVersion.Version.Minor;
                // Both 5.1 and 5.2 map to WindowsXp; any version not listed falls through to 0,
                // which equals SupportedSystem.Any.
                if (major == 5 && (minor == 1 || minor == 2)) Info.Os = (int)model.SupportedSystem.WindowsXp;
                else if (major == 6 && minor == 0) Info.Os = (int)model.SupportedSystem.WindowsVista; //WinVista
                else if (major == 6 && minor == 1) Info.Os = (int)model.SupportedSystem.Windows7;
                else if (major == 6 && minor == 2) Info.Os = (int)model.SupportedSystem.Windows8;
                else if (major == 6 && minor == 3) Info.Os = (int)model.SupportedSystem.Windows81;
                else if (major == 10 && minor == 0) Info.Os = (int)model.SupportedSystem.Windows10; //win10
                else Info.Os = 0;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        /// <summary>
        /// Checks for an Internet connection
        /// </summary>
        /// <returns>True if connected, else false</returns>
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);

        /// <summary>
        /// Checks if the system has an internet connectivity
        /// </summary>
        /// <returns>True if it has, else false</returns>
        public static bool IsInternetAvailable() => InternetGetConnectedState(out _, 0);
    }
}
