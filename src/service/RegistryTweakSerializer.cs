/*
 * Turns text tweak definitions into RegistryTweak objects. Each line is split on ';' and read in
 * one of two layouts. A line with at most ColumnsOfSingleSettingTweak fields describes one
 * registry setting. A longer line starts with a setting count and repeats a five-field block per
 * setting, which shifts every later field by five for each extra setting.
 * GetStringFromTweakTextLine picks the single-layout or multi-layout index for each field, the int
 * helpers build on it, and enum numbers that aren't defined fall back to a default value instead
 * of failing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DoNotSpy78.global;
using DoNotSpy78.model;

namespace DoNotSpy78.service
{
    internal class RegistryTweakSerializer
    {
        #region public methods

        /// <summary>
        /// Each line becomes one entry, in order; a line that fails to parse is logged and added as
        /// null, but a null array or a null line aborts the whole load with a rethrown exception.
        /// </summary>
        public List<RegistryTweak> LoadArrayToRegistryTweaks(string[] dataArray, int os)
        {
            try
            {
                var result = new List<RegistryTweak>();
                foreach (var tweakString in dataArray)
                {
                    var splitTweak = tweakString.Split(";".ToCharArray());
                    result.Add(LoadRegistryTweakFromString(splitTweak));
                }
                return result;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Field map, single layout: 0 id-build, 1 category, 2 key, 3 value name, 4 disabled data,
        /// 5 enabled data, 7 value type, 11 recommendation, 12 GPO warning, 13 admin, 14 reboot, 15
        /// platform, 16 systems, 17 product, 18 license. Multi layout with n settings: 0 n, 1
        /// id-build, 2 category, setting i at 3+5i to 7+5i, then recommendation at 12+5(n-1)
        /// through license at 19+5(n-1).
        /// </summary>
        private RegistryTweak LoadRegistryTweakFromString(string[] splitTweak)
        {
            try
            {
                var tweakId = -1;
                // The id is the part of the id-build field before '-': field 1 in the multi
                // layout, field 0 otherwise. A non-numeric part gives 0, because int.TryParse
                // overwrites the -1 on failure.
                if (splitTweak.Length > GlobalSettings.ColumnsOfSingleSettingTweak)
                    int.TryParse(splitTweak[1].Split("-".ToCharArray())[0], out tweakId);
                else
                    int.TryParse(splitTweak[0].Split("-".ToCharArray())[0], out tweakId);


                // parse version number
                var tweakBuild = splitTweak.Length > GlobalSettings.ColumnsOfSingleSettingTweak
                    ? splitTweak[1].Split("-".ToCharArray())[1]
                    : splitTweak[0].Split("-".ToCharArray())[1];

                // Analyze Tweak OS versions
                var supportedBuildAfter = -1;
                // Both bounds start at -1, meaning no limit; a first field without '-' has already
                // thrown on the line above, and that tweak comes back as null.
                var supportedBuildBefore = -1;

                // separate for before, -1 = ignore this check
                GetOSBuildNumbersFromBuildString(tweakBuild, ref supportedBuildAfter, ref supportedBuildBefore);

                // additional flags
                var showGpoWarning = false;
                var requiresReboot = false;
                var rSettings = new List<RegistrySetting>();
                var requiresAdmin = false;

                // int.Parse throws on a non-numeric count, so such a line yields null. Example: n
                // = 2 needs 25 fields, since the license sits at 19 + 5 = 24.
                var settings = splitTweak.Length > GlobalSettings.ColumnsOfSingleSettingTweak
                    ? int.Parse(splitTweak[0], CultureInfo.InvariantCulture)
                    : 1;


                // Example with n = 2: the first setting reads fields 3 to 7 and the second reads
                // fields 8 to 12.
                for (var i = 0; i < settings; i++)
                {
                    var rKey = GetStringFromTweakTextLine(splitTweak, 2, 3 + 5 * i);
                    var valueName = GetStringFromTweakTextLine(splitTweak, 3, 4 + 5 * i);
                    // In the text, disabled data comes before enabled data, while the
                    // RegistrySetting constructor takes the enabled data first.
                    var valueDataDisabled = GetStringFromTweakTextLine(splitTweak, 4, 5 + 5 * i);
                    var valueDataEnabled = GetStringFromTweakTextLine(splitTweak, 5, 6 + 5 * i);

                    var rValueType = -1;
                    // In the single layout field 6 is not read and the type comes from field 7; a
                    // non-numeric type parses as 0, and any number RegistryValueType doesn't
                    // define becomes None.
                    var rValueTypeString = GetStringFromTweakTextLine(splitTweak, 7, 7 + 5 * i);
                    int.TryParse(rValueTypeString, out rValueType);
                    var regValType = RegistryValueType.None;
                    if (Enum.IsDefined(typeof(RegistryValueType), rValueType))
                        regValType = (RegistryValueType) rValueType;

                    var registrySetting = new RegistrySetting(rKey, valueName, valueDataEnabled,
                        valueDataDisabled, regValType);
                    rSettings.Add(registrySetting);
                }

                // An unparsable field arrives here as 0; any number that Recommendation doesn't
                // define leaves None.
                var recommendationInt = GetIntFromTweakTextLine(splitTweak, 11, 12 + (settings - 1) * 5);
                var recommendation = Recommendation.None;
                if (Enum.IsDefined(typeof(Recommendation), recommendationInt)) recommendation = (Recommendation) recommendationInt;

                var catInt = GetIntFromTweakTextLine(splitTweak, 1, 2);
                var category = Category.None;
                if (Enum.IsDefined(typeof(Category), catInt)) category = (Category) catInt;

                // Show policy warning
                if (GetIntFromTweakTextLine(splitTweak, 12, 13 + (settings - 1) * 5) == 1)
                    showGpoWarning = true;

                // Requires admin rights
                if (GetIntFromTweakTextLine(splitTweak, 13, 14 + (settings - 1) * 5) == 1)
                    requiresAdmin = true;

                // Show reboot required
                if (GetIntFromTweakTextLine(splitTweak, 14, 15 + (settings - 1) * 5) == 1)
                    requiresReboot = true;

                var registryPlatformInt = GetIntFromTweakTextLine(splitTweak, 15, 16 + (settings - 1) * 5);
                var registryPlatform = RegistryPlatform.Any;
                if (Enum.IsDefined(typeof(RegistryPlatform), registryPlatformInt))
                    registryPlatform = (RegistryPlatform) registryPlatformInt;

                // The systems field may hold a comma-separated list; each number SupportedSystem
                // doesn't define becomes SupportedSystem.Any, so the array length always equals
                // the list length.
                var supportedSystemInts = GetIntArrayFromTweakTextLine(splitTweak, 16, 17 + (settings - 1) * 5);
                var supportedSystems = new SupportedSystem[supportedSystemInts.Length];
                for (var j = 0; j < supportedSystemInts.Length; j++)
                {
                    var supportedSystemInt = supportedSystemInts[j];
                    var supportedSystem = SupportedSystem.Any;
                    if (Enum.IsDefined(typeof(SupportedSystem), supportedSystemInt))
                        supportedSystem = (SupportedSystem) supportedSystemInt;
                    supportedSystems[j] = supportedSystem;
                }

                var supportedProductInt = GetIntFromTweakTextLine(splitTweak, 17, 18 + (settings - 1) * 5);
                var supportedProduct = SupportedProduct.Any;
                if (Enum.IsDefined(typeof(SupportedProduct), supportedProductInt))
                    supportedProduct = (SupportedProduct) supportedProductInt;


                var supportedUserLicenseInt = GetIntFromTweakTextLine(splitTweak, 18, 19 + (settings - 1) * 5);
                var supportedUserLicense = SupportedUserLicense.Any;
                if (Enum.IsDefined(typeof(SupportedUserLicense), supportedUserLicenseInt))
                    supportedUserLicense = (SupportedUserLicense) supportedUserLicenseInt;


                // TweakEnabled, Title and Text are not set by this constructor, so they keep their
                // defaults.
                return new RegistryTweak(tweakId, category, supportedSystems, requiresReboot, showGpoWarning,
                    recommendation,
                    rSettings, requiresAdmin, supportedBuildAfter, supportedBuildBefore, registryPlatform,
                    supportedProduct, supportedUserLicense);
            }
            catch (Exception ex)
            {
                // Any failure in this method, such as a field index past the end or a bad count,
                // is logged and turns the whole line into a null entry instead of aborting the
                // load.
                LogService.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same length test as the caller to choose the index; an index past the end
        /// throws IndexOutOfRangeException, which is logged here and rethrown to
        /// LoadRegistryTweakFromString.
        /// </summary>
        private string GetStringFromTweakTextLine(string[] splitTweak, int indexSingleSetting, int indexMultiSetting)
        {
            try
            {
                return splitTweak.Length > GlobalSettings.ColumnsOfSingleSettingTweak
                    ? splitTweak[indexMultiSetting]
                    : splitTweak[indexSingleSetting];
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Splits on ','. Each part that isn't a number becomes 0, so "1,,3" gives [1, 0, 3]. A
        /// field without a comma gives a one-element array, which is [0] when the field is empty.
        /// </summary>
        private int[] GetIntArrayFromTweakTextLine(string[] splitTweak, int indexSingleSetting, int indexMultiSetting)
        {
            try
            {
                var stringFromTweakTextLine =
                    GetStringFromTweakTextLine(splitTweak, indexSingleSetting, indexMultiSetting);
                var result = new int[1];
                if (stringFromTweakTextLine.Contains(","))
                {
                    var splitNumbers = stringFromTweakTextLine.Split(",".ToCharArray());
                    result = new int[splitNumbers.Length];
                    for (var i = 0; i < splitNumbers.Length; i++)
                        int.TryParse(splitNumbers[i], out result[i]);
                }
                else
                {
                    int.TryParse(stringFromTweakTextLine, out result[0]);
                }
                return result;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// The -1 start value never survives, because int.TryParse writes 0 on failure; an empty or
        /// non-numeric field therefore yields 0.
        /// </summary>
        private int GetIntFromTweakTextLine(string[] splitTweak, int indexSingleSetting, int indexMultiSetting)
        {
            try
            {
                var stringFromTweakTextLine =
                    GetStringFromTweakTextLine(splitTweak, indexSingleSetting, indexMultiSetting);
                var result = -1;
                int.TryParse(stringFromTweakTextLine, out result);
                return result;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Examples with 100 and 200: "100&lt;&gt;200" gives after 100 and before 200, "&lt;200"
        /// gives -1 and 200, "=100" gives 99 and 101, "&gt;100" gives 100 and -1, and a bare "100"
        /// gives 99 and -1.
        /// </summary>
        private void GetOSBuildNumbersFromBuildString(string tweakBuild, ref int supportedBuildAfter,
            ref int supportedBuildBefore)
        {
            try
            {
                // "<>" is tested first because such a string also contains '<' and '>'. Splitting
                // on both characters turns "100<>200" into three parts with an empty middle; any
                // other part count leaves both bounds at the caller's -1.
                if (tweakBuild.Contains("<>"))
                {
                    var windowsBuildString = tweakBuild.Split("<>".ToCharArray());
                    if (windowsBuildString.Length == 3)
                    {
                        int.TryParse(windowsBuildString[0], out supportedBuildAfter);
                        int.TryParse(windowsBuildString[2], out supportedBuildBefore);
                    }
                }
                else if (tweakBuild.Contains("<"))
                {
                    // A failed parse gives 0 here, so "<x" yields a before-bound of 0 rather than
                    // no limit.
                    int.TryParse(tweakBuild.Replace("<", ""), out var build);
                    supportedBuildAfter = -1;
                    supportedBuildBefore = build;
                }
                else if (tweakBuild.Contains("="))
                {
                    int.TryParse(tweakBuild.Replace("=", ""), out var build);
                    supportedBuildAfter = build - 1;
                    supportedBuildBefore = build + 1;
                }
                else if (tweakBuild.Contains(">"))
                {
                    int.TryParse(tweakBuild.Replace(">", ""), out var build);
                    supportedBuildAfter = build;
                    supportedBuildBefore = -1;
                }
                else
                {
                    int.TryParse(tweakBuild, out var build);
                    supportedBuildAfter = build - 1;
                    supportedBuildBefore = -1;
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion
    }
}
