/*
 * Keeps one process-wide set of agent settings: the constructor registers every setting with its
 * default, then ReadValues replaces those defaults with any values found under the agent's
 * registry key. Metadata and current values sit in two dictionaries keyed by ConfigKey. GetValue
 * casts the stored object back to the caller's type. SetValue changes the value in memory and,
 * unless the item is volatile, writes it to the registry as invariant-culture text. Registry value
 * names come from a Description attribute on the ConfigKey member, or from the member name itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Microsoft.Win32;

namespace Valrolio
{
    /// <summary>
    /// The agent's settings, read from its registry key on first use.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Created once when the type is initialized, so the registry is read once per process
        /// unless ReadValues is called again.
        /// </summary>
        private static readonly Config instance = new Config();

        /// <summary>
        /// Both dictionaries are filled only through add, so every registered key always has a
        /// value; looking up any other key throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ConfigKey, IConfigItem> mItems = new Dictionary<ConfigKey, IConfigItem>();
        private readonly Dictionary<ConfigKey, object> mValues = new Dictionary<ConfigKey, object>();
        /// <summary>
        /// Left open after ReadValues until Cleanup closes it.
        /// </summary>
        private RegistryKey mRegistryKey;

        private Config()
        {
            add(new ConfigItem<bool>(ConfigKey.LockWorkstationOnSessionDisconnect, false));
            add(new ConfigItem<bool>(ConfigKey.EnableAutoUpdateCheck, false));
            add(new ConfigItem<bool>(ConfigKey.EnableAutoInstall, false));
            add(new ConfigItem<bool>(ConfigKey.EnableSilentInstall, false));
            add(new ConfigItem<int>(ConfigKey.UpdateCheckPeriodMinutes, 0));
            add(new ConfigItem<DateTime>(ConfigKey.LastUpdateTime, DateTime.MinValue));
            add(new ConfigItem<string>(ConfigKey.AgentManifest, ""));
            add(new ConfigItem<string>(ConfigKey.AgentReleaseNotes, ""));
            add(new ConfigItem<string>(ConfigKey.AgentUpdateServerLocation, Constants.DEFAULT_UPDATE_LOCATION));
            add(new ConfigItem<SoftwareUpdateWorker.UpdateServerType>(ConfigKey.AgentUpdateServerType, SoftwareUpdateWorker.UpdateServerType.AWS));
            add(new ConfigItem<string>(ConfigKey.AgentUpdateAccessKeyId, "") { IsSensitive = true });
            add(new ConfigItem<string>(ConfigKey.AgentUpdateSecretAccessKey, "") { IsSensitive = true });
            add(new ConfigItem<string>(ConfigKey.AgentUpdateS3Region, ""));
            add(new ConfigItem<SoftwareUpdateWorker.UpdateState>(ConfigKey.AgentUpdateState, SoftwareUpdateWorker.UpdateState.UpToDate));
            add(new ConfigItem<bool>(ConfigKey.AgentUpdateNotificationAcknowledged, false));
            add(new ConfigItem<string>(ConfigKey.AgentUpdateInstallerLocation, ""));
            add(new ConfigItem<string>(ConfigKey.AgentUpdateBucketName, ""));
            add(new ConfigItem<string>(ConfigKey.PCoIPServerPath, ""));
            add(new ConfigItem<string>(ConfigKey.SupportLink, Constants.SUPPORT_URL_DEFAULT));
            add(new ConfigItem<string>(ConfigKey.ProductName, Constants.PCOIP_AGENT));
            // Only the service sets the executable path, so this tool never reads it.
            add(new ConfigItem<string>(ConfigKey.ExecutablePath, "") { NotSetFromRegistry = true });
            add(new ConfigItem<string>(ConfigKey.HostPlatform, ""));

            // Must come after every add, because ReadValues only visits registered items.
            ReadValues();
        }

        public static Config Instance
        {
            get { return instance; }
        }

        public void ReadValues()
        {
            // The key is opened read-only; when it is missing, every setting keeps its default.
            mRegistryKey = Registry.LocalMachine.OpenSubKey(Constants.VALROLIO_PCOIP_AGENT_REGISTRY_KEY);
            if (mRegistryKey == null)
            {
                return;
            }

            foreach (IConfigItem item in mItems.Values)
            {
                // An item marked NotSetFromRegistry is handled as if its value were absent, and so
                // is a value name the key does not contain.
                object registryValue = item.NotSetFromRegistry ? null : mRegistryKey.GetValue(registryName(item.Key));
                if (registryValue == null)
                {
                    continue;
                }
                // Convert belongs to the typed IConfigItem<T>, so it is found through the item's Type.
                mValues[item.Key] = typeof(IConfigItem<>).MakeGenericType(item.Type).GetMethod("Convert")
                    .Invoke(item, new object[] { System.Convert.ToString(registryValue, CultureInfo.InvariantCulture) });
            }
        }

        public T GetValue<T>(ConfigKey key)
        {
            // The cast must match the registered type exactly: GetValue<int> on a bool setting
            // throws InvalidCastException.
            return (T)mValues[key];
        }

        public void SetValue<T>(ConfigKey key, T value)
        {
            // A wrong T throws here, before mValues changes, so the stored value is left as it
            // was.
            IConfigItem<T> item = (IConfigItem<T>)mItems[key];
            mValues[key] = value;

            // A volatile item changes only in memory.
            if (!item.IsVolatile)
            {
                // A separate writable handle, opened or created for this write and closed straight
                // after; the read-only mRegistryKey cannot be written.
                using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(Constants.VALROLIO_PCOIP_AGENT_REGISTRY_KEY))
                {
                    // The value is stored as a string, so true becomes "True", which Convert later
                    // reads back through Boolean.Parse because it is not a number.
                    registryKey.SetValue(registryName(key), item.ToString(value));
                }
            }
        }

        public void Cleanup()
        {
            // A second call finds null and does nothing.
            if (mRegistryKey != null)
            {
                mRegistryKey.Close();
                mRegistryKey = null;
            }
        }

        /// <summary>
        /// Every setting on a line of its own as "name: value", a sensitive value hidden.
        /// </summary>
        public override string ToString()
        {
            StringBuilder settings = new StringBuilder();
            foreach (IConfigItem item in mItems.Values)
            {
                // Values are formatted with ToString in the current culture, so a bool appears as
                // True or False.
                settings.AppendLine("    " + registryName(item.Key) + ": " + (item.IsSensitive ? "<hidden>" : mValues[item.Key]));
            }
            return settings.ToString();
        }

        private void add<T>(ConfigItem<T> item)
        {
            // A repeated key replaces the earlier item and resets its value to the new default.
            mItems[item.Key] = item;
            mValues[item.Key] = item.DefaultValue;
        }

        private static string registryName(ConfigKey key)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(
                typeof(ConfigKey).GetField(key.ToString()), typeof(DescriptionAttribute));
            // A key whose enum member has no Description attribute uses the member name, so
            // ProductName is read from a value named ProductName.
            return description != null ? description.Description : key.ToString();
        }
    }
}
