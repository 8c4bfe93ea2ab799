/*
 * Decides whether one registry setting is currently in its enabled state, preferring the
 * HKEY_CURRENT_USER copy of a machine-wide path when that copy exists, and stores the answer on
 * the setting as a plain yes or no.
 */
using DoNotSpy78.model;

namespace DoNotSpy78.service
{
    internal class RegistrySettingService
    {
        private readonly RegistryService _registryService;

        public RegistrySettingService()
        {
            _registryService = new RegistryService();
        }

        /// <summary>
        /// Collapses the three-way result: undecided (null) counts as not enabled, so
        /// SettingEnabled is true only when the data matches the enabled data or a marker rule.
        /// </summary>
        public void CheckIfRegistrySettingIsEnabled(ref RegistrySetting registrySetting)
        {
            try
            {
                bool? settingEnabled = RegistrySettingIsEnabled(registrySetting);

                if (settingEnabled == null)
                {
                    registrySetting.SettingEnabled = false;
                }
                else if (settingEnabled == true)
                {
                    registrySetting.SettingEnabled = true;
                }
                else if (settingEnabled == false)
                {
                    registrySetting.SettingEnabled = false;
                }
            }
            catch (System.Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// For a HKEY_LOCAL_MACHINE path whose HKEY_CURRENT_USER counterpart holds the value, the
        /// user copy decides. Only when the user copy matches neither data is the machine value
        /// read instead. Every other path is read as given.
        /// </summary>
        private bool? RegistrySettingIsEnabled(RegistrySetting registrySetting)
        {
            try
            {
                if(registrySetting.RegistryKey.Contains("HKEY_LOCAL_MACHINE")) // Microsoft.Win32.Registry.LocalMachine.Name == "HKEY_LOCAL_MACHINE" and Microsoft.Win32.Registry.CurrentUser.Name == "HKEY_CURRENT_USER"
                {
                    string regKeyHKCUModded = registrySetting.RegistryKey.Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER");

                    // RegistryValueExists treats a value that reads -1 as absent, which sends such
                    // a setting to the machine path.
                    if (_registryService.RegistryValueExists(regKeyHKCUModded, registrySetting.RegistryValue))
                    {
                        bool? status = _registryService.SettingIsEnabled(regKeyHKCUModded, registrySetting.RegistryValue, registrySetting.ValueDataEnabled.ToString(), registrySetting.ValueDataDisabled.ToString());
                            
                        if(status == null)
                        {
                            status = _registryService.SettingIsEnabled(registrySetting.RegistryKey, registrySetting.RegistryValue, registrySetting.ValueDataEnabled.ToString(), registrySetting.ValueDataDisabled.ToString());
                        }

                        return status;
                    }
                }

                // in all other cases
                return _registryService.SettingIsEnabled(registrySetting.RegistryKey, registrySetting.RegistryValue, registrySetting.ValueDataEnabled.ToString(), registrySetting.ValueDataDisabled.ToString());
            }
            catch (System.Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }
    }
}
