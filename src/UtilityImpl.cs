/*
 * Singleton adapter exposing the static Utility helpers through IUtility, letting code hold an
 * interface instead of calling Utility directly; every member forwards straight to Utility and
 * adds no state or caching. The private constructor makes Instance the only object.
 */
namespace Valrolio
{
    internal class UtilityImpl : IUtility
    {
        private static readonly IUtility instance = new UtilityImpl();

        private UtilityImpl()
        {

        }

        public static IUtility Instance
        {
            get { return instance; }
        }

        public string AgentInstallFolder => Utility.AgentInstallFolder;

        public string AgentTempFolder => Utility.AgentTempFolder;

        public string ApplicationDataFolder => Utility.ApplicationDataFolder;

        public string GetApplicationDataFolder(string subFolder)
        {
            return Utility.GetApplicationDataFolder(subFolder);
        }

        public string GetProgramFilesPath()
        {
            return Utility.GetProgramFilesPath();
        }

        public string GetValrolioDataFolder(string subFolder)
        {
            return Utility.GetValrolioDataFolder(subFolder);
        }

        /// <summary>
        /// True when either pcoip_server or pcoip_server_rwc is running in this process's own
        /// session; processes in other sessions are ignored.
        /// </summary>
        public bool IsPCoIPServerRunning()
        {
            return Utility.IsProcessRunning(Constants.PCOIP_SERVER_PROCESS_NAME) ||
                Utility.IsProcessRunning(Constants.PCOIP_SERVER_RWC_PROCESS_NAME);
        }

        public string ValrolioDataFolder => Utility.ValrolioDataFolder;

        public bool IsWindows11Version24H2OrHigher()
        {
            return Utility.IsWindows11Version24H2OrHigher();
        }
    }
}
