/*
 * Reads, writes and deletes Windows registry values and keys given as full paths that start with a
 * root hive name, and judges whether a setting currently holds its enabled data. SetRegistryTweak
 * walks a tweak's settings and, for each one, deletes a value, deletes a key, writes typed data or
 * leaves it alone, depending on marker words in the chosen data. When a path is under
 * HKEY_LOCAL_MACHINE, it also updates or removes the matching HKEY_CURRENT_USER copy. The private
 * delete helpers split each path into a hive and a relative path before opening it.
 * SettingIsEnabled reads one value and answers true, false or null.
 */
using System;
using System.Globalization;
using System.Linq;
using DoNotSpy78.model;
using Microsoft.Win32;

namespace DoNotSpy78.service
{
    internal class RegistryService
    {
        #region Private Variables

        /// <summary>
        /// Becomes true the first time SetRegistryTweak fails with an UnauthorizedAccessException,
        /// and this class never resets it.
        /// </summary>
        private bool _missingRightsErrorShown;

        #endregion Private Variables

        #region Private Functions

        /// <summary>
        /// Splits a full path into its root hive and the rest, e.g. HKEY_CURRENT_USER\Software\A
        /// gives Registry.CurrentUser and Software\A. Hives are tested in the order shown, and the
        /// first whose name occurs anywhere in the path wins. If none occurs, both ref arguments
        /// are left unchanged, so callers that pass null get null back.
        /// </summary>
        private void GetRegPathWithoutKeyRootBranch(ref RegistryKey regKeyRootBranch, ref string regPath, string totalPath)
        {
            try
            {
                if (totalPath.Contains(Registry.LocalMachine.Name))
                {
                    regKeyRootBranch = Registry.LocalMachine;
                    // Replace removes every occurrence of the hive name followed by a backslash,
                    // not only the leading one.
                    regPath = totalPath.Replace(Registry.LocalMachine.Name + "\\", "");
                }
                else if (totalPath.Contains(Registry.CurrentUser.Name))
                {
                    regKeyRootBranch = Registry.CurrentUser;
                    regPath = totalPath.Replace(Registry.CurrentUser.Name + "\\", "");
                }
                else if (totalPath.Contains(Registry.Users.Name))
                {
                    regKeyRootBranch = Registry.Users;
                    regPath = totalPath.Replace(Registry.Users.Name + "\\", "");
                }
                else if (totalPath.Contains(Registry.CurrentConfig.Name))
                {
                    regKeyRootBranch = Registry.CurrentConfig;
                    regPath = totalPath.Replace(Registry.CurrentConfig.Name + "\\", "");
                }
                else if (totalPath.Contains(Registry.ClassesRoot.Name))
                {
                    regKeyRootBranch = Registry.ClassesRoot;
                    regPath = totalPath.Replace(Registry.ClassesRoot.Name + "\\", "");
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes one value under a full key path. It asks RegistryValueExists first, so a missing
        /// key, a missing value or a value that reads as -1 is skipped without opening anything.
        /// </summary>
        private void DeleteRegistryValue(string key, string value)
        {
            try
            {
                if (RegistryValueExists(key, value))
                {
                    RegistryKey regKeyRootBranch = null;
                    string regPath = null;
                    GetRegPathWithoutKeyRootBranch(ref regKeyRootBranch, ref regPath, key);
                    // The subkey is opened writable, which deletion needs; the false argument
                    // keeps DeleteValue from throwing if the value is already gone.
                    regKeyRootBranch.OpenSubKey(regPath, true).DeleteValue(value, false);
                    regKeyRootBranch.Close();
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes a key with all its subkeys by opening the parent writable and deleting the last
        /// path segment: HKEY_LOCAL_MACHINE\Software\A\B opens Software\A and removes B. Nothing is
        /// deleted when the key itself cannot be opened.
        /// </summary>
        private void DeleteRegistryKey(string key)
        {
            try
            {
                RegistryKey regKeyRootBranch = null;
                string regPath = null;
                GetRegPathWithoutKeyRootBranch(ref regKeyRootBranch, ref regPath, key);
                // Splitting on the backslash makes the last element the key to delete, and the
                // other elements, joined again, its parent path.
                var pathArray = regPath.Split("\\".ToCharArray());

                if (regKeyRootBranch.OpenSubKey(regPath, true) != null)
                {
                    // The false argument keeps DeleteSubKeyTree from throwing if the subkey is
                    // gone by now.
                    regKeyRootBranch.OpenSubKey(string.Join("\\", pathArray.Take(pathArray.Length - 1)), true).DeleteSubKeyTree(pathArray[pathArray.Length - 1], false);
                }
                
                regKeyRootBranch.Close();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion Private Functions

        #region Public Functions

        /// <summary>
        /// Returns true when the value can be read and does not read as -1. Registry.GetValue gives
        /// null when the key is missing and the -1 default when only the value is missing, so both
        /// count as absent, as does a stored value that really reads -1. Any exception is logged
        /// and answered with false instead of being thrown.
        /// </summary>
        public bool RegistryValueExists(string key, string value)
        {
            try
            {
                //get value
                if (Registry.GetValue(key, value, -1) == null)
                {
                    return false;
                }

                return Registry.GetValue(key, value, -1).ToString() != "-1";
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Applies either the disabled data (disable true) or the enabled data of each setting in
        /// list order, then records the tweak as enabled exactly when disable was false. An
        /// exception from any setting is logged and rethrown, so settings already written stay
        /// written and TweakEnabled is left unchanged.
        /// </summary>
        public void SetRegistryTweak(ref RegistryTweak registryTweak, bool disable)
        {
            try
            {
                foreach (var registrySetting in registryTweak.RegistrySettings)
                {
                    var deleteRegistryValue = false;
                    var deleteRegistryKey = false;
                    var ignore = false; // don't change it

                    // The chosen data is either a marker word or literal data: removed deletes the
                    // value, removedKey deletes the whole key, exists and ignore leave the
                    // registry untouched, and anything else is written with the setting's value
                    // type.
                    var settingValue = disable ? registrySetting.ValueDataDisabled.ToString() : registrySetting.ValueDataEnabled.ToString();

                    if (settingValue.Trim() == "removed")
                    {
                        deleteRegistryValue = true;
                    }

                    if (settingValue.Trim() == "removedKey")
                    {
                        deleteRegistryKey = true;
                    }

                    if (settingValue.Trim() == "exists" || settingValue.Trim() == "ignore")
                    {
                        ignore = true;
                    }

                    // When the path contains HKEY_LOCAL_MACHINE, the same value under
                    // HKEY_CURRENT_USER is also deleted, but only if it exists there.
                    if (deleteRegistryValue && !ignore)
                    {
                        DeleteRegistryValue(registrySetting.RegistryKey, registrySetting.RegistryValue);

                        if (writeHKCUifHKLM && registrySetting.RegistryKey.Contains(Registry.LocalMachine.Name))
                        {
                            var regKeyHKCUModded = registrySetting.RegistryKey.Replace(Registry.LocalMachine.Name, Registry.CurrentUser.Name);

                            if (RegistryValueExists(regKeyHKCUModded, registrySetting.RegistryValue))
                            {
                                DeleteRegistryValue(regKeyHKCUModded, registrySetting.RegistryValue);
                            }
                        }
                    }
                    else
                    {
                        if (deleteRegistryKey && !ignore)
                        {
                            DeleteRegistryKey(registrySetting.RegistryKey);

                            // The key deletion is mirrored to HKEY_CURRENT_USER without an
                            // existence check, because DeleteRegistryKey itself skips a key it
                            // cannot open.
                            if (writeHKCUifHKLM && registrySetting.RegistryKey.Contains(Registry.LocalMachine.Name))
                            {
                                var regKeyHKCUModded = registrySetting.RegistryKey.Replace(Registry.LocalMachine.Name, Registry.CurrentUser.Name);

                                DeleteRegistryKey(regKeyHKCUModded);
                            }
                        }
                        else
                        {
                            if (!ignore)
                            {
                                // Registry.SetValue creates the key if it is missing; for DWord
                                // and QWord it converts the text to a number, so non-numeric data
                                // throws. A value type with no case here writes nothing, but the
                                // mirroring below still runs.
                                switch (registrySetting.ValueType)
                                {
                                    case RegistryValueType.Binary:
                                        var inputArray = settingValue.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray(); // one byte a digit, as SettingIsEnabled reads it
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, inputArray, RegistryValueKind.Binary);

                                        break;

                                    case RegistryValueType.DWord:
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, settingValue, RegistryValueKind.DWord);

                                        break;

                                    case RegistryValueType.ExpandString:
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, settingValue, RegistryValueKind.ExpandString);

                                        break;

                                    // Multi-string data is stored as a one-line array, and
                                    // SettingIsEnabled joins it back into the same text when
                                    // reading.
                                    case RegistryValueType.MultiString:
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, new[] { settingValue }, RegistryValueKind.MultiString);

                                        break;

                                    case RegistryValueType.QWord:
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, settingValue, RegistryValueKind.QWord);

                                        break;

                                    case RegistryValueType.String:
                                        Registry.SetValue(registrySetting.RegistryKey, registrySetting.RegistryValue, settingValue, RegistryValueKind.String);

                                        break;
                                }

                                // Unlike the deletions, the HKEY_CURRENT_USER copy is only
                                // overwritten when it already exists there; this method never
                                // creates it.
                                if (writeHKCUifHKLM && registrySetting.RegistryKey.Contains(Registry.LocalMachine.Name))
                                {
                                    var regKeyHKCUModded = registrySetting.RegistryKey.Replace(Registry.LocalMachine.Name, Registry.CurrentUser.Name);

                                    if (RegistryValueExists(regKeyHKCUModded, registrySetting.RegistryValue))
                                    {
                                        switch (registrySetting.ValueType)
                                        {
                                            case RegistryValueType.Binary:
                                                var inputArray = settingValue.Select(digit => Convert.ToByte(digit.ToString(), CultureInfo.InvariantCulture)).ToArray(); // one byte a digit, as SettingIsEnabled reads it
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, inputArray, RegistryValueKind.Binary);

                                                break;

                                            case RegistryValueType.DWord:
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, settingValue, RegistryValueKind.DWord);

                                                break;

                                            case RegistryValueType.ExpandString:
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, settingValue, RegistryValueKind.ExpandString);

                                                break;

                                            case RegistryValueType.MultiString:
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, new[] { settingValue }, RegistryValueKind.MultiString);

                                                break;

                                            case RegistryValueType.QWord:
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, settingValue, RegistryValueKind.QWord);

                                                break;

                                            case RegistryValueType.String:
                                                Registry.SetValue(regKeyHKCUModded, registrySetting.RegistryValue, settingValue, RegistryValueKind.String);

                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only after every setting was handled without an exception.
                registryTweak.TweakEnabled = !disable;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                // The type name is compared as text, so only that exact exception type sets the
                // flag, not types derived from it.
                if (ex.GetType().ToString() == "System.UnauthorizedAccessException" && !_missingRightsErrorShown)
                {
                    _missingRightsErrorShown = true;
                }
                throw;
            }
        }

        /// <summary>
        /// Returns true when the stored value equals the enabled data or a marker rule counts it as
        /// enabled. It returns false when the value equals the disabled data, the key is missing,
        /// or the read throws, and null when a value is present that matches neither. With enabled
        /// 1 and disabled 0, a DWORD of 1 gives true, 0 gives false and 2 gives null.
        /// </summary>
        public bool? SettingIsEnabled(string regKey, string regValue, string regValEnabled, string regValDisabled)
        {
            try
            {
                var statusRemoved = false;
                var statusIgnored = false;
                // Set only when the value is a byte array whose bytes equal the enabled data read
                // one digit per byte.
                var statusExistsBinaryRetArray = false;

                // A missing key leaves regVal null, so without a marker the result stays false. A
                // value missing from an existing key reads as the 99 default and, without a
                // marker, falls to null, because 99 matches neither data.
                bool? result = false;

                // get value
                var regVal = Registry.GetValue(regKey, regValue, 99);
                if (regVal is string[] regValLines) // a multi-string value holds the tweak's data as its one line
                    regVal = string.Join(Environment.NewLine, regValLines);

                //test if the value was removed
                if (regVal == null || regVal.ToString() == 99.ToString(CultureInfo.InvariantCulture))
                {
                    // A missing key, a missing value or a stored value that really reads 99 counts
                    // as enabled when the enabled data says the value or key should be removed.
                    if (regValEnabled == "removed" || regValEnabled == "removedKey")
                    {
                        statusRemoved = true;
                    }
                }

                if (regVal != null)
                {
                    // With exists as enabled data, any value other than the 99 default counts as
                    // enabled.
                    if (regVal.ToString() != 99.ToString(CultureInfo.InvariantCulture) && regValEnabled == "exists")
                    {
                        statusIgnored = true;
                    }
                }

                // This condition holds for every value, null included, so ignore as enabled data
                // always counts as enabled.
                if (regVal == null || regVal.ToString() == 99.ToString(CultureInfo.InvariantCulture) || regVal.ToString() != 99.ToString(CultureInfo.InvariantCulture))
                {
                    if (regValEnabled == "ignore")
                    {
                        statusIgnored = true;
                    }
                }

                //test if the value is a REG_BINARY with more than one entry
                if (regVal != null && regVal.ToString() == "System.Byte[]" && !statusRemoved && !statusIgnored)
                {
                    if (regVal.ToString() != 99.ToString(CultureInfo.InvariantCulture))
                    {
                        statusExistsBinaryRetArray = true;

                        byte[] regValAsArray = (byte[])regVal;
                        // Each character of the enabled data becomes one byte, so 101 gives {1, 0,
                        // 1}. A character that is not a decimal digit makes Convert.ToByte throw,
                        // which ends in the catch below and returns false.
                        byte[] regValEnabledAsArray = new byte[regValEnabled.Length];

                        for (int i = 0; i < regValEnabled.Length; i++)
                        {
                            regValEnabledAsArray[i] = Convert.ToByte(regValEnabled.Substring(i, 1), CultureInfo.InvariantCulture);
                        }

                        // Arrays of different length never count as a match.
                        if (regValAsArray.Length != regValEnabledAsArray.Length)
                        {
                            statusExistsBinaryRetArray = false;
                        }

                        for (int i = 0; i < regValAsArray.Length; i++)
                        {
                            if (regValAsArray[i] != regValEnabledAsArray[i])
                            {
                                statusExistsBinaryRetArray = false;
                                break;
                            }
                        }
                    }
                }

                // test if it was enabled
                if (regVal != null && regVal.ToString() == regValEnabled && !statusRemoved && !statusIgnored)
                    result = true;
                // all these statuses count as enabled (removed, ignored, binary match)
                else if (statusRemoved || statusIgnored || statusExistsBinaryRetArray)
                    result = true;
                else if (regVal != null && (regVal is byte[] regValBytes ? string.Concat(regValBytes) : regVal.ToString()) != regValDisabled)
                    result = null;

                // The chain above checks a direct text match first, then any marker or binary
                // match, then null for a present value that differs from the disabled data. For
                // that last test a byte array is compared as its bytes' decimal text, e.g. {1, 0}
                // as 10.
                return result;
            }
            catch (Exception ex)
            {
                // Read failures count as not enabled instead of being thrown.
                LogService.LogError(ex);
                return false;
            }
        }

        #endregion Public Functions

        // for now I will just write settings under HKCU always if HKLM would be set
        // that seems to be sufficient
        private readonly bool writeHKCUifHKLM = true;
    }
}
