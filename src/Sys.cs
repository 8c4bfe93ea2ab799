/*
 * Detects the processor architecture and the Windows version once, in the constructor, and exposes
 * both through the public Info struct, with the version mapped to an OSVer value stored as an int.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DoNotSpy78
{
    class Sys
    {
        public struct Inf
        {
            public string architecture { get; set; }
            public int OS { get; set; }
        }
    
        /// <summary>
        /// Info is a field rather than a property, so the constructor can set the struct's
        /// properties in place.
        /// </summary>
        public Inf Info;
    
        public Sys()
        {	    	
            Info = new Inf();
            try
            {
                // The fallback "-1" stands for a missing value. If the key is missing, GetValue
                // returns null and ToString throws. The empty catch then leaves architecture null
                // and OS at its default 0.
                Info.architecture = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE", "-1").ToString();

                int majorVersion = Environment.OSVersion.Version.Major;
                int minorVersion = Environment.OSVersion.Version.Minor;

                // Major.minor pairs map as 5.1 or 5.2 to XP, 6.0 to Vista, 6.1 to Win7, 6.2 to
                // Win8, 6.3 to Win8_1 and 10.0 to Win10; any other pair is Unknown.
                if (majorVersion == 5 && (minorVersion == 1 || minorVersion == 2))
                    Info.OS = (int)OSVer.XP;

                else if (majorVersion == 6 && minorVersion == 0)
                    Info.OS = (int)OSVer.Vista;
                else if (majorVersion == 6 && minorVersion == 1)
                    Info.OS = (int)OSVer.Win7;
                else if (majorVersion == 6 && minorVersion == 2)
                    Info.OS = (int)OSVer.Win8;
                else if (majorVersion == 6 && minorVersion == 3)
                    Info.OS = (int)OSVer.Win8_1;
                else if (majorVersion == 10 && minorVersion == 0)
                    Info.OS = (int)OSVer.Win10;
                else
                    Info.OS = (int)OSVer.Unknown;

            }
            catch(Exception) { }
        }
    }
}
