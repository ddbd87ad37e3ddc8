using Microsoft.Win32;

namespace Valrolio
{
    // Utility class containing functionality shared by both the Agent and Client support tools
    /// <summary>
    /// Shared path and process queries, implemented by UtilityImpl.
    /// </summary>
    public interface IUtility
    {
        string AgentInstallFolder { get; }
        string AgentTempFolder { get; }
        string ApplicationDataFolder { get; }

        string GetApplicationDataFolder(string subFolder);
        string GetProgramFilesPath();
        string GetValrolioDataFolder(string subFolder);
        bool IsPCoIPServerRunning();

        string ValrolioDataFolder { get; }
    }
}
