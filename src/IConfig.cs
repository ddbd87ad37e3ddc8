/*
 * Contract for configuration loaded by ReadValues and accessed by ConfigKey with a typed value.
 */
namespace Valrolio
{
    public interface IConfig
    {
        void ReadValues();

        T GetValue<T>(ConfigKey key);
        void SetValue<T>(ConfigKey key, T value);
    }
}
