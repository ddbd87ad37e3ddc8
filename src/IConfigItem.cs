/*
 * Describes one configuration entry, its key, value type and flags; the generic form adds a
 * default and conversion between a registry string and T.
 */
using System;

namespace Valrolio
{
    public interface IConfigItem
    {
        ConfigKey Key { get; }
        Type Type { get; }
        bool IsSensitive { get; set; }
        bool IsVolatile { get; set; }
        bool NotSetFromRegistry { get; set; }
    }

    public interface IConfigItem<T> : IConfigItem
    {
        T DefaultValue { get; }

        T Convert(string registryValue);
        string ToString(T value);
    }
}
