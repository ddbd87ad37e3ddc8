/*
 * Static helpers shared across the tools: folder paths under the common application data and temp
 * folders, registry and terminal-session queries through P/Invoke, process lookups by name,
 * event-log writing and Windows version detection. Most path properties derive from
 * ValrolioDataFolder, so changing it moves the application and log folders too. The version
 * readers each read one value under the Windows NT CurrentVersion key and return 0 after logging
 * any failure, and IsWindows11Version24H2OrHigher combines them in major, minor, build order.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Management;

namespace Valrolio
{
    internal static class Utility
    {
        /// <summary>
        /// Path relative to HKEY_LOCAL_MACHINE, opened by each of the three version readers.
        /// </summary>
        private static String WindowsNtCurrentVersionRegPath = @"Software\Microsoft\Windows NT\CurrentVersion";
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        /// <summary>
        /// Native imports whose resources callers must release in pairs: RegOpenKeyEx with
        /// RegCloseKey, WTS buffers with WTSFreeMemory, EnterCriticalPolicySection with
        /// LeaveCriticalPolicySection.
        /// </summary>
        internal static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
            public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter,
              string lpClassName, string lpWindowName);

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            /// <summary>
            /// Returns a Win32 error code rather than throwing; 0 means success.
            /// </summary>
            [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
            public static extern int RegOpenKeyEx(IntPtr hKey,
                                          [In] string lpSubKey,
                                          int ulOptions,
                                          int samDesired,
                                         out IntPtr phkResult);

            /// <summary>
            /// lpcbData is in-out: the buffer size on entry and the data's byte count on return;
            /// ERROR_MORE_DATA means the buffer was too small.
            /// </summary>
            [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
            public static extern int RegQueryValueEx(IntPtr hKey,
                                          [In] string lpValueName,
                                          IntPtr lpReserved,
                                         out Int32 lpType,
                                        [Out] byte[] lpData,
                                         ref Int32 lpcbData);

            [DllImport("advapi32.dll")]
            public static extern int RegCloseKey(IntPtr hKey);

            [DllImport("Kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.U4)]
            public static extern Int32 WTSGetActiveConsoleSessionId();

            [DllImport("wtsapi32.dll", SetLastError = true)]
            public static extern int WTSEnumerateSessions(
                    IntPtr hServer,
                    int Reserved,
                    int Version,
                    ref IntPtr ppSessionInfo,
                    ref int pCount);

            [DllImport("wtsapi32.dll")]
            public static extern void WTSFreeMemory(IntPtr pMemory);

            [DllImport("wtsapi32.dll")]
            public static extern bool WTSQuerySessionInformation(
                IntPtr hServer,
                int sessionId,
                WTS_INFO_CLASS wtsInfoClass,
                out IntPtr ppBuffer,
                out uint pBytesReturned);

            [System.Runtime.InteropServices.DllImport("Userenv.dll", SetLastError = true)]
            public static extern IntPtr EnterCriticalPolicySection(bool bMachine);

            [System.Runtime.InteropServices.DllImport("Userenv.dll", SetLastError = true)]
            public static extern bool LeaveCriticalPolicySection(IntPtr hSection);
        }

        /// <summary>
        /// The WTS_CONNECTSTATE_CLASS enumeration type contains current connection state values.
        /// </summary>
        /// <remarks>
        /// https://msdn.microsoft.com/en-us/library/aa383861(v=vs.85).aspx
        /// </remarks>
        public enum WTS_CONNECTSTATE_CLASS
        {
            /// <summary>
            /// Order fixes the numeric values 0 to 9 that must match the native state codes, so
            /// members must not be reordered or inserted.
            /// </summary>
            WTSActive,          /* User logged on to WinStation */
            WTSConnected,       /* WinStation connected to client */
            WTSConnectQuery,    /* In the process of connecting to client */
            WTSShadow,          /* Shadowing another WinStation */
            WTSDisconnected,    /* WinStation logged on without client */
            WTSIdle,            /* Waiting for client to connect */
            WTSListen,          /* WinStation is listening for connection */
            WTSReset,           /* WinStation is being reset */
            WTSDown,            /* WinStation is down due to error */
            WTSInit,            /* WinStation in initialization */
        }

        public enum WTS_INFO_CLASS
        {
            /// <summary>
            /// Passed to WTSQuerySessionInformation as an integer, so each position equals the
            /// native info class number; ClientProtocolType is 16.
            /// </summary>
            InitialProgram,
            ApplicationName,
            WorkingDirectory,
            OEMId,
            SessionId,
            UserName,
            WinStationName,
            DomainName,
            ConnectState,
            ClientBuildNumber,
            ClientName,
            ClientDirectory,
            ClientProductId,
            ClientHardwareId,
            ClientAddress,
            ClientDisplay,
            ClientProtocolType
        }

        /// <summary>
        /// Sequential layout mirrors the native struct field for field: session id, an ANSI string
        /// pointer, then the state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// Session of this process, the same value IsProcessRunning and IsInConsoleSession compare
        /// against.
        /// </summary>
        internal static int GetSessionId()
        {
            return Process.GetCurrentProcess().SessionId;
        }

        public static string ValrolioDataFolder
        {
            // Example: with common application data at X, returns X\Valrolio; the application and
            // log folders are built from this.
            get { return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + Constants.VALROLIO; }
        }

        public static string ApplicationLogFolder
        {
            // Resolves to ValrolioDataFolder\PCoIPAgent\logs, the folder Log exposes as LogFolder.
            get { return GetApplicationDataFolder("logs"); }
        }

        public static string ApplicationDataFolder
        {
            get { return ValrolioDataFolder + Path.DirectorySeparatorChar + Constants.PCOIP_AGENT_LOGDIR; }
        }

        /// <summary>
        /// Standard read access mask for registry keys, for RegOpenKeyEx's samDesired argument.
        /// </summary>
        public const Int32 KEY_READ = 0x20019;

        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_MORE_DATA = 234;

        private const Int32 KEY_WOW64_64KEY = 0x0100;
        private const Int32 KEY_WOW64_32KEY = 0x0200;

        private const Int32 REG_SZ = 1;

        /// <summary>
        /// Reads a string value from an already opened key, returning defaultValue when the value
        /// is missing and throwing Win32Exception on any other error.
        /// </summary>
        private static string RegQueryString(IntPtr key, String value, string defaultValue)
        {
            int result = 0;
            int lptype = REG_SZ;
            int buflen = 1024;
            int lpcbData = buflen;
            byte[] buf = new byte[buflen];

            // Each ERROR_MORE_DATA doubles the buffer and retries: 1024 bytes, then 2048, then
            // 4096, until the value fits.
            while ((result = NativeMethods.RegQueryValueEx(key, value, IntPtr.Zero, out lptype, buf, ref lpcbData)) == ERROR_MORE_DATA)
            {
                buflen *= 2;
                lpcbData = buflen;
                buf = new byte[buflen];
            }

            if(result == ERROR_FILE_NOT_FOUND)
            {
                return defaultValue;
            }
            else if (result != ERROR_SUCCESS)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }

            // Decodes only lpcbData bytes as UTF-16 and drops the stored terminating null.
            return Encoding.Unicode.GetString(buf, 0, lpcbData).TrimEnd('\0');
        }

        //
        // Event Log
        //
        public static void LogEvent(string msg)
        {
            // Uses the product name as the event source and registers it under the Application log
            // if missing; creating a source needs administrator rights.
            string sSource = System.Windows.Forms.Application.ProductName;

            if (!EventLog.SourceExists(sSource))
            {
                EventLog.CreateEventSource(sSource, "Application");
            }

            using (EventLog log = new EventLog())
            {
                log.Source = sSource;
                log.WriteEntry(msg);
            }
        }

        /// <summary>
        /// Derived from the ExecutablePath setting: the file name is removed, then a last folder
        /// named exactly bin, case included, e.g. A\bin\agent.exe and A\agent.exe both give A. Any
        /// exception while reading or parsing falls back to ProgramFiles\Valrolio\PCoIP Agent.
        /// </summary>
        internal static string AgentInstallFolder
        {
            get
            {
                string agentInstallPath;

                try
                {
                    agentInstallPath = Config.Instance.GetValue<string>(ConfigKey.ExecutablePath);
                    agentInstallPath = Path.GetDirectoryName(agentInstallPath); // Strip filename
                    if (Path.GetFileName(agentInstallPath) == Constants.PCOIP_AGENT_BIN_FOLDER)
                    {
                        agentInstallPath = Path.GetDirectoryName(agentInstallPath); // Strip 'BIN' sub folder
                    }
                }
                catch
                {
                    // The above config value is not read on agent init, only service init
                    agentInstallPath = GetProgramFilesPath()  + Path.DirectorySeparatorChar + 
                        Constants.VALROLIO + Path.DirectorySeparatorChar + 
                        Constants.PCOIP_AGENT;
                }				

                return agentInstallPath;
            }
        }

        public static string AgentTempFolder
        {
            get { return Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.VALROLIO + Path.DirectorySeparatorChar + Constants.PCOIP_AGENT; }
        }

        // Used by the client to determine which data types to assume by default
        // and which strings to apply to uknown error code's returned from DLLs
        public static bool isClientSupportBundler
        {
            get
            {
                // Compares the running process name, which has no extension, ignoring case.
                return String.Equals(Process.GetCurrentProcess().ProcessName, "ClientSupportBundler", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public static string GetValrolioDataFolder(string subFolder)
        {
            return ValrolioDataFolder + Path.DirectorySeparatorChar + subFolder;
        }
        /// <summary>
        /// Appends one subfolder to ApplicationDataFolder; nothing is created on disk.
        /// </summary>
        public static string GetApplicationDataFolder(string subFolder)
        {
            return ApplicationDataFolder + Path.DirectorySeparatorChar + subFolder;
        }

        /// <summary>
        /// Reads the ProgramFiles environment variable; null if it is not set.
        /// </summary>
        internal static string GetProgramFilesPath()
        {
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        /// <summary>
        /// Scans every process and stops at the first whose name matches exactly, case included,
        /// without the .exe extension; by default only processes in this process's own session
        /// count.
        /// </summary>
        internal static bool IsProcessRunning(string processName, bool checkAllSessions = false)
        {
            bool result = false;
            int ourSessionId = Process.GetCurrentProcess().SessionId;

            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName == processName && (checkAllSessions || p.SessionId == ourSessionId))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        internal static bool IsInConsoleSession()
        {
            bool InConsole = false;
            IntPtr buffer = IntPtr.Zero;
            uint bytesReturned;
            int InstanceSessionId = Process.GetCurrentProcess().SessionId;

            // Queries this process's own session; if the call fails the method answers false.
            if (NativeMethods.WTSQuerySessionInformation(IntPtr.Zero,
                                                         InstanceSessionId,
                                                         WTS_INFO_CLASS.ClientProtocolType,
                                                         out buffer,
                                                         out bytesReturned))
            {
                // Reads the first 16 bits of the returned buffer as the protocol type; 0 is the
                // console protocol, and any other value counts as not console.
                if (Marshal.ReadInt16(buffer) == 0)
                {
                    InConsole = true;
                }

                // Freed only after a successful query, since no buffer is returned otherwise.
                NativeMethods.WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;

            }

            return InConsole;
        }

        /// <summary>
        /// Reads CurrentMajorVersionNumber; on any failure it logs and returns 0, which callers
        /// treat as an old version.
        /// </summary>
        internal static int GetWindowsMajorVersion()
        {
            try
            {

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsNtCurrentVersionRegPath))
                {

                    // Unboxes a DWORD value; a missing key or value throws, which lands in the
                    // catch and yields 0.
                    return (int)key.GetValue("CurrentMajorVersionNumber");

                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Windows major version: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as the major reader, for CurrentMinorVersionNumber.
        /// </summary>
        internal static int GetWindowsMinorVersion()
        {
            try
            {

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsNtCurrentVersionRegPath))
                {

                    return (int)key.GetValue("CurrentMinorVersionNumber");

                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Windows minor version: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 on any failure, which IsWindows11Version24H2OrHigher treats as below the
        /// minimum build.
        /// </summary>
        internal static UInt64 GetWindowsBuildNumber()
        {
            try
            {

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsNtCurrentVersionRegPath))
                {

                    // The build number is stored as a string and parsed here; non-numeric text
                    // also ends in the catch and returns 0.
                    return UInt64.Parse((string)key.GetValue("CurrentBuildNumber"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Windows build number: " + ex.Message);
                return 0;
            }
        }

        internal static bool IsWindows11Version24H2OrHigher()
        {
            // A 0 from a failed read counts as below 10 and gives false. Example: major 10, minor
            // 0, build 22631 gives false; build 26100 gives true.
            int windowsMajorVersionNumber = GetWindowsMajorVersion();

            // Windows major version < 10 -> not Windows11_24H2
            if (windowsMajorVersionNumber < 10)
            {
                return false;
            }

            // Windows major version > 10 -> Windows 11_24H2 or higher
            if (windowsMajorVersionNumber > 10)
            {
                return true;
            }

            // Check minor version
            //
            // Note:
            // Microsoft previously uses minor version to distinguish Windows releases, but this has been changed in recent
            // Windows releases which all have minor version 0. Although this is not required at this time, but let's add a
            // check in case that decision changes in the future.
            if (GetWindowsMinorVersion() > 0)
            {
                return true;
            }

            //
            // Major version is 10 and minor version is 0
            // Check the build number - a build number of 26100 means the OS is Windows 11_24H2, which will also be our minimum OS
            // version that we support for ClientSupportBundler. Therefore, if the build number also indicates a level that we support,
            // we consider it a Windows 11_24H2 or higher.
            //
            return GetWindowsBuildNumber() >= 26100;
        }
    }
}
