/*
 * Shared string and numeric constants: product and folder names, registry paths, update
 * configuration keys, server process names and agent message names. Registry paths carry no hive
 * prefix, so each caller chooses the root key they are opened under. ERROR_WAIT_TIMEOUT is the
 * code ProcessLauncher.RunPowershellCommand returns when its wait expires.
 */
namespace Valrolio
{
    public static class Constants
    {
        /// <summary>
        /// Also the folder name Utility uses under the common application data and Program Files
        /// folders.
        /// </summary>
        public const string VALROLIO = "Valrolio";
        public const string PCOIP_AGENT = "PCoIP Agent";
        /// <summary>
        /// A folder name, not a path; Utility.ApplicationDataFolder appends it under the Valrolio
        /// data folder, and logs go into its logs subfolder.
        /// </summary>
        public const string PCOIP_AGENT_LOGDIR = "PCoIPAgent";
        public const string PCOIP_CLIENT_LOGDIR = "PCoIPClient";
        
        public const string PCOIP_CREDENTIAL_PROVIDER_DLL_NAME = "pcoip_credential_provider.dll";

        public const string PCOIP_MANIFEST_NAME = "pcoip_agent_release_manifest.txt";
        public const string PCOIP_MANIFEST_BUILD_NUMBER = "BUILD_NUMBER";
        public const string VALROLIO_REGISTRY_KEY = @"Software\Valrolio";
        public const string VALROLIO_PCOIP_ADMIN_REGISTRY_KEY = @"Software\Policies\Valrolio\PCoIP";
        public const string VALROLIO_WOW_64_32_NODE_REGISTRY_KEY = @"Software\Wow6432Node\Valrolio";
        /// <summary>
        /// Built at compile time from VALROLIO_REGISTRY_KEY, so it reads
        /// Software\Valrolio\PCoIPAgent.
        /// </summary>
        public const string VALROLIO_PCOIP_AGENT_REGISTRY_KEY = VALROLIO_REGISTRY_KEY + @"\PCoIPAgent";
        /// <summary>
        /// Both sit under the SYSTEM tree, which exists only in the local machine hive.
        /// </summary>
        public const string SYSTEM_CURRENT_CONTROL_SET_CLASS_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Control\Class";
        public const string SYSTEM_CURRENT_CONTROL_SET_SERVICES_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Services";

        /// <summary>
        /// Relative paths under the local machine SOFTWARE tree for per-executable options,
        /// credential provider registrations and system policies.
        /// </summary>
        public const string SOFTWARE_CURRENT_VERSION_IMAGE_FILE_EXECUTION_OPTIONS =
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options";

        public const string SOFTWARE_CURRENT_VERSION_CREDENTIAL_PROVIDERS =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers";

        public const string SOFTWARE_CURRENT_VERSION_POLICIES_SYSTEM =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        /// <summary>
        /// Compared exactly, case included, with the last folder of the executable path in
        /// Utility.AgentInstallFolder, which strips it on a match.
        /// </summary>
        public const string PCOIP_AGENT_BIN_FOLDER = "bin";
        
        public const string SUPPORT_URL_DEFAULT = "https://vendor-support.example/support";

        // Software Update
        public const string NO_CONFIG_PATH_AVAILABLE = "NoConfig";
        public const string SYSTEM_CONFIG_ROOT_URL = "update-config.example/";
        public const string SYSTEM_CONFIG_FILE_NAME = "config.json";
        public const string SYSTEM_UPDATE_PATH_KEY = "updatePath";
        public const string SYSTEM_SUPPORT_LINK_PATH_KEY = "supportLink";

        // For update_url validation, https://aws.amazon.com/ec2/pricing/on-demand/
        public const uint MAX_UPDATE_BUCKET_NAME_LENGTH = 25;

        /// <summary>
        /// Process names without the .exe extension, as Process.ProcessName reports them;
        /// UtilityImpl.IsPCoIPServerRunning checks both in the current session.
        /// </summary>
        public const string PCOIP_SERVER_PROCESS_NAME = "pcoip_server";
        public const string PCOIP_SERVER_RWC_PROCESS_NAME = "pcoip_server_rwc";

        // Message types
        public const string AGENT_TYPE_STANDARD = "standard";
        public const string AGENT_TYPE_GRAPHICS = "graphics";
        public const string AGENT_TYPE_HOSTCARD = "hostcard";

        public const string AGENT_MESSAGE_EXPIRING_LICENSE = "ExpiringLicense";
        public const string AGENT_MESSAGE_VALID_LICENSE = "ValidLicense";
        public const string AGENT_MESSAGE_UNAVAILABLE_STATUS_LICENSE = "UnavailableStatusLicense";
        public const string AGENT_MESSAGE_INVALID_LICENSE = "InvalidLicense";
        public const string AGENT_MESSAGE_GRACE_LICENSE = "GraceLicense";
        public const string AGENT_MESSAGE_NO_LICENSE = "NoLicense";
        public const string AGENT_MESSAGE_LICENSE_PENDING = "LicensePending";
        public const string AGENT_MESSAGE_STALE_LICENSE = "StaleLicense";
        public const string AGENT_MESSAGE_SESSION_COUNT = "SessionCount";
        public const string AGENT_MESSAGE_SESSION_STARTED = "SessionStarted";
        public const string AGENT_MESSAGE_SESSION_ENDED = "SessionEnded";

        // Always leave empty to find the latest agent
        public const string DEFAULT_UPDATE_LOCATION = "";

        // Win API
        public const int ERROR_WAIT_TIMEOUT = 258;
    }
}
