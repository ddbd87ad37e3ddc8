/*
 * Names every setting the configuration reads or writes through IConfig.GetValue and SetValue;
 * only HostPlatform carries a Description attribute, holding a dotted setting name.
 */
using System.ComponentModel;

namespace Valrolio
{
    public enum ConfigKey
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting one shifts the
        /// numbers of those after it.
        /// </summary>
        LockWorkstationOnSessionDisconnect,
        EnableAutoUpdateCheck,
        EnableAutoInstall,
        EnableSilentInstall,
        UpdateCheckPeriodMinutes,
        LastUpdateTime,
        AgentManifest,
        AgentReleaseNotes,
        AgentUpdateServerLocation,
        AgentUpdateServerType,
        AgentUpdateAccessKeyId,
        AgentUpdateSecretAccessKey,
        AgentUpdateS3Region,
        AgentUpdateState,
        AgentUpdateNotificationAcknowledged,
        AgentUpdateInstallerLocation,
        AgentUpdateBucketName,
        PCoIPServerPath,
        SupportLink,
        ProductName,
        ExecutablePath,
        [Description("pcoip.host_platform")]
        HostPlatform,
    }
}
