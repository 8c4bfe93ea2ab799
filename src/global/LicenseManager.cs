/*
 * Decides once, at construction, whether the pro licence is present, by reading a licence name and
 * key from the current user's registry and checking the key with an RSA public key. Missing values
 * or any exception leave LicenseIsPro false, and exceptions are written to the error log.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DoNotSpy78.service;
using Microsoft.Win32;

namespace DoNotSpy78.global
{
    internal class LicenseManager
    {
        #region Public Variables

        /// <summary>
        /// Get-only and set only in the constructor, so it keeps its false default unless
        /// verification succeeds.
        /// </summary>
        public bool LicenseIsPro { get; }

        #endregion

        #region Public Functions

        // pro only when the stored licence key is an RSA signature of the licence name, made for the pro version
        public LicenseManager()
        {
            try
            {
                var registryKey = @"HKEY_CURRENT_USER\Software\" + GlobalSettings.ProductNameRegistry;
                var licenseName = Registry.GetValue(registryKey, "LicenseName", null) as string;
                var licenseKey = Registry.GetValue(registryKey, "LicenseKey", null) as string;
                if (licenseName == null || licenseKey == null)
                {
                    return;
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(GlobalSettings.RSAPublicKeyProVersion);
                    // The signed data is the product licence prefix joined to the name, as UTF-8
                    // bytes with SHA-256, and a key that is not Base64 throws and is logged.
                    LicenseIsPro = rsa.VerifyData(Encoding.UTF8.GetBytes(GlobalSettings.ProductNameLicense + licenseName),
                        "SHA256", Convert.FromBase64String(licenseKey));
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        #endregion
    }
}
