using System;
using System.Globalization;

namespace Valrolio
{
    /// <summary>
    /// One typed setting: its key, its default and how its registry text converts to and from T.
    /// </summary>
    internal class ConfigItem<T> : IConfigItem<T>
    {
        public ConfigItem(ConfigKey key, T defaultValue)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public ConfigKey Key { get; }
        public Type Type => typeof(T);
        public bool IsSensitive { get; set; }
        public bool IsVolatile { get; set; }
        public bool NotSetFromRegistry { get; set; }
        public T DefaultValue { get; }

        /// <summary>
        /// A bool is stored as a DWORD 1/0 or as "true"/"false"; an enum as its name or its number.
        /// </summary>
        public T Convert(string registryValue)
        {
            if (typeof(T) == typeof(bool))
            {
                int number;
                return (T)(object)(Int32.TryParse(registryValue, out number) ? number != 0 : Boolean.Parse(registryValue));
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), registryValue, true);
            }
            return (T)System.Convert.ChangeType(registryValue, typeof(T), CultureInfo.InvariantCulture);
        }

        public string ToString(T value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
