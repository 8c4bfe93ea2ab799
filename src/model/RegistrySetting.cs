/*
 * Describes one registry value that a tweak writes: its key, value name, the data for the enabled
 * and disabled states and the value's type, all set by the constructor.
 */
namespace DoNotSpy78.model
{
    internal class RegistrySetting
    {
        public string RegistryKey { get; set; }

        public string RegistryValue { get; set; }

        public object ValueDataEnabled { get; set; }

        public object ValueDataDisabled { get; set; }
        /// <summary>
        /// The constructor doesn't set this, so it starts false.
        /// </summary>
        public bool SettingEnabled { get; set; }

        public RegistryValueType ValueType { get; set; }

        public RegistrySetting(string registryKey, string registryValue, object valueDataEnabled,
            object valueDataDisabled, RegistryValueType valueType)
        {
            RegistryKey = registryKey;
            RegistryValue = registryValue;
            ValueDataEnabled = valueDataEnabled;
            ValueDataDisabled = valueDataDisabled;
            ValueType = valueType;
        }
    }
}
