/*
 * Builds a support bundle in two progress-reported steps. The first is a text report of machine
 * and agent details. The second is a zip holding that report, the agent's log files filtered by
 * age, and the release manifest when one exists. On success the bundle's full path is printed as
 * the last line of standard output. On failure the error is logged and, when HasGui is set,
 * printed; any partial zip is removed and the process exit code is set to 1. The progress dialog
 * is configured, advanced, completed and reset once for each step, in that order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Valrolio
{
    /// <summary>
    /// Writes the support bundle: a system report, the agent's log files and its release manifest
    /// in one zip in the application data folder, and prints the bundle's path.
    /// </summary>
    internal class GenerateSupportLog
    {
        /// <summary>
        /// Matches the step numbers 1 and 2 passed to Configure; progress shows them as "1/2" and
        /// "2/2".
        /// </summary>
        private const int NUM_STEPS = 2; // system report, zip
        /// <summary>
        /// Must equal the number of addSystemInfo calls in gatherSystemInfo (six) so that step 1
        /// reaches 100%.
        /// </summary>
        private const int NUM_SYSTEM_INFO_ENTRIES = 6;
        private const string SYSTEM_INFO_FILE_NAME = "system_info.txt";
        /// <summary>
        /// Prefix of every log entry name; the trailing slash puts the logs in a folder inside the
        /// zip.
        /// </summary>
        private const string LOGS_ZIP_FOLDER = "logs/";

        private readonly IProgressDialog mProgress;
        private readonly IUtility mUtility = UtilityImpl.Instance;

        /// <summary>
        /// Minutes within which a log file must have been written to be collected; -1 takes all.
        /// </summary>
        public int acceptableLogfileAge = -1;

        /// <summary>
        /// False in quiet mode: errors are then not shown on the console.
        /// </summary>
        public bool HasGui { get; set; }

        public GenerateSupportLog(IProgressDialog progress)
        {
            mProgress = progress;
        }

        /// <summary>
        /// Static, so a caller can size its progress display before any instance exists.
        /// </summary>
        public static int GetNumSteps()
        {
            return NUM_STEPS;
        }

        public void CreateSupportFile()
        {
            // Runs outside the try below, so an exception while gathering is not handled by this
            // method.
            string systemInfo = gatherSystemInfo();

            // The name joins the machine name and a UTC time stamp to the millisecond, for example
            // MACHINE_yyyyMMddTHHmmss.fffZ.zip.
            string bundlePath = Path.Combine(mUtility.ApplicationDataFolder,
                Environment.MachineName + "_" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss.fff'Z'") + ".zip");
            try
            {
                // If a file already sits at the folder's path, this throws, and the catch below
                // reports the failure.
                Directory.CreateDirectory(mUtility.ApplicationDataFolder);
                zipFiles(bundlePath, systemInfo);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to write the support bundle " + bundlePath + ": " + ex.Message);
                // Returns the dialog from a step left half done to its idle state.
                mProgress.Reset();
                if (HasGui)
                {
                    Console.WriteLine("Error: could not write the support bundle: " + ex.Message);
                }
                // The zip may already have been created before the failure, so it is removed
                // rather than left incomplete.
                if (File.Exists(bundlePath))
                {
                    File.Delete(bundlePath);
                }
                // The method returns normally; only the exit code marks the failure.
                Environment.ExitCode = 1;
                return;
            }

            // Printed only on success; callers read the last line of output as the bundle path.
            Console.WriteLine(bundlePath);
        }

        private string gatherSystemInfo()
        {
            Log.Info("Gathering system information");
            mProgress.Configure(1, NUM_SYSTEM_INFO_ENTRIES);

            StringBuilder report = new StringBuilder();
            addSystemInfo(report, "Machine name", Environment.MachineName);
            addSystemInfo(report, "OS version", Environment.OSVersion);
            addSystemInfo(report, "Windows version", Utility.GetWindowsMajorVersion() + "." +
                Utility.GetWindowsMinorVersion() + "." + Utility.GetWindowsBuildNumber());
            addSystemInfo(report, "Agent install folder", mUtility.AgentInstallFolder);
            addSystemInfo(report, "PCoIP server running", mUtility.IsPCoIPServerRunning());
            // The leading newline places Config's indented "name: value" lines below the heading.
            addSystemInfo(report, "Agent settings", Environment.NewLine + Config.Instance);

            // Step 1 is completed and reset before zipFiles configures step 2.
            mProgress.Complete();
            mProgress.Reset();
            return report.ToString();
        }

        private void addSystemInfo(StringBuilder report, string name, object value)
        {
            report.AppendLine(name + ": " + value);
            mProgress.UpdateSystemInfoGatheringStatus();
        }

        private void zipFiles(string bundlePath, string systemInfo)
        {
            // Each file to add with its name in the zip: the logs under logs/, the manifest at the top.
            var files = (Directory.Exists(Log.LogFolder)
                    ? Directory.GetFiles(Log.LogFolder, "*", SearchOption.AllDirectories).Where(isRecentEnough)
                    : Enumerable.Empty<string>())
                .Select(logFile => (FilePath: logFile, EntryName: LOGS_ZIP_FOLDER +
                    logFile.Substring(Log.LogFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/')))
                .ToList();
            string manifestPath = Path.Combine(mUtility.AgentInstallFolder, Constants.PCOIP_MANIFEST_NAME);
            if (File.Exists(manifestPath))
            {
                files.Add((manifestPath, Constants.PCOIP_MANIFEST_NAME));
            }

            // The extra 1 is system_info.txt; with two logs and a manifest the total is 4.
            long totalFileCount = 1 + files.Count;
            long successCount = 0;

            Log.Info("Writing " + totalFileCount + " files to " + bundlePath);
            mProgress.Configure(2, totalFileCount);

            using (ZipArchive archive = ZipFile.Open(bundlePath, ZipArchiveMode.Create))
            {
                // Disposing the writer closes the entry's stream; in Create mode only one entry
                // can be open at a time, so this must happen before the next entry is added.
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(SYSTEM_INFO_FILE_NAME).Open()))
                {
                    writer.Write(systemInfo);
                }
                mProgress.UpdateFileZippingStatus(++successCount, totalFileCount);

                foreach (var file in files)
                {
                    // A file that cannot be read still moves the progress display forward but does
                    // not add to successCount, so the summary can read 3 of 4.
                    if (addFile(archive, file.FilePath, file.EntryName))
                    {
                        successCount++;
                    }
                    mProgress.UpdateFileZippingStatus(successCount, totalFileCount);
                }
            }

            mProgress.Complete();
            mProgress.Reset();
            Log.Info("Wrote " + successCount + " of " + totalFileCount + " files");
        }

        private bool isRecentEnough(string logFile)
        {
            // With an age of 60, a file written 3 hours ago falls before now minus 60 minutes and
            // is left out; an age of 0 keeps only files with a write time at or after now.
            if (acceptableLogfileAge < 0 ||
                File.GetLastWriteTimeUtc(logFile) >= DateTime.UtcNow.AddMinutes(-acceptableLogfileAge))
            {
                return true;
            }
            Log.Debug("Leaving out " + logFile + ", not written in the last " + acceptableLogfileAge + " minutes");
            return false;
        }

        /// <summary>
        /// Shares the file for writing too, since the running agent keeps its current log open; a
        /// file that cannot be opened is logged and left out.
        /// </summary>
        private bool addFile(ZipArchive archive, string path, string entryName)
        {
            FileStream input;
            try
            {
                input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error("Could not read " + path + ": " + ex.Message);
                return false;
            }

            Log.Debug("Adding " + path + " as " + entryName);
            // The input is disposed even if CopyTo throws, but a failure while copying is not
            // caught here.
            using (input)
            using (Stream output = archive.CreateEntry(entryName).Open())
            {
                input.CopyTo(output);
            }
            return true;
        }
    }
}
