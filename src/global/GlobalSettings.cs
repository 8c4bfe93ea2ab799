/*
 * Holds process-wide static configuration that other classes read directly: developer switches for
 * OS checks and build faking, the field count that tells single-setting from multi-setting tweak
 * lines apart, the list-versus-tree view switch, and product and activation values. All fields are
 * mutable statics, so a change made anywhere is seen everywhere.
 */
using DoNotSpy78.service;

namespace DoNotSpy78.global
{
    internal class GlobalSettings
    {
        public static bool DevAllowOtherOs = false;
        public static bool DevFakeBuildNumber = false;
        public static int DevFakeBuild = 17763; // faked OS build number for dev purpose

        //settings
        public static int ColumnsOfSingleSettingTweak = 19; // single setting splitstring size

        //protected switch
        public static bool UseListViewInsteadOfTreeView = false;

        // user activation
        public static string ProductNameRegistry = "DoNotSpy78";
        public static string ProductNameLicense = "DoNotSpy78";

        public static int RearmLimit = 10;

        /// <summary>
        /// Static initializers run once, when the class is first used, so this text keeps the
        /// culture that was active at that moment.
        /// </summary>
        public static string MessageTextGraceExpired =
            LocalizationService.GetTranslation("Msg_Text_GraceExpired");
        public static string MessageTitleGraceExpired =
            LocalizationService.GetTranslation("Msg_Title_GraceExpired");
        public static string RSAPublicKeyProVersion = "<RSAKeyValue><Modulus>vPG0Y/5ok0m3ocxwiWFytNU+d02rvefSNtwGfa1rOSVPIZRJ7T6Z+RrWI2nFr+1OPc+r6KBYU6d043gxo8qxTtpj91FiKzAikf8Hiz4heV3gWqt6DVMDxNWPE27thRQDVnnKh4zBDCATdnLq28h2iDr573oSJgytBKlI1G3uXV0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public static string RSAPublicKeyNonProVersion = "<RSAKeyValue><Modulus>zr3AN/HQ7KQmMI6IFqwy2ITJS54r2PVMdTnCpXz4CeHeNzGvT4fBwmYhp1JI2wRMDtWvKAfI8RiQhundCYYMboAb6cnw9KsxTUsP0M2jYbPd7HOwm6vCuVSl/HS6XTgKp1/InE8DpKdklgtwZ3XMQ76UZAYSzRg43PkS41srdA0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
