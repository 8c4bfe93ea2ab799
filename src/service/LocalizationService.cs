/*
 * Static lookups of translated strings from one resource manager.
 */
using System.Globalization;
using System.Resources;

namespace DoNotSpy78.service
{
    internal class LocalizationService
    {
        #region public methods

        // Strings.resx (English) and Strings.de.resx (German)
        private static readonly ResourceManager Strings =
            new ResourceManager("DoNotSpy78.Strings", typeof(LocalizationService).Assembly);

        public static string GetTranslation(string key)
        {
            // Follows the current UI culture, which Form1's SetLanguage changes.
            return Strings.GetString(key, CultureInfo.CurrentUICulture);
        }

        public static string GetTranslation(string key, CultureInfo culture)
        {
            return Strings.GetString(key, culture);
        }

        #endregion
    }
}
