/*
 * End-to-end tests that run the built tool as a child process under mono. The child works in a
 * fake environment that the fixture sets up once for all tests: a registry redirected into a
 * temporary folder, a ProgramFiles folder holding the release manifest, and a common application
 * data folder holding two logs. Each test passes some command-line arguments, captures standard
 * output and checks the exit code and the printed lines. Most also open the zip whose path is the
 * last line and check its entries or its report. All tests share the fixture, so a test that
 * changes it must restore it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Valrolio.Tests
{
    /// <summary>
    /// Sets up, once for all tests, the agent's registry settings, a release manifest and two log
    /// files, one 3 hours old; the machine's data folder is moved aside and put back afterwards.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        /// <summary>
        /// The GUID, written without hyphens, keeps the folder unique for each run.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "SupportToolTests-" + Guid.NewGuid().ToString("N"));
        public readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valrolio");
        public string AgentDataFolder => Path.Combine(DataFolder, "PCoIPAgent");
        private string Backup => DataFolder + ".before-tests";

        public AgentFixture()
        {
            // Mono reads the registry's location once a process, so it is set before any use here.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // The child process inherits this variable; the manifest below is written under the
            // same folder.
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "programfiles"));
            // EnableAutoInstall is a DWORD so the tool's numeric bool conversion is exercised; the
            // secret lets a test check that it is hidden.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Valrolio\PCoIPAgent"))
            {
                key.SetValue("ProductName", "Test Agent");
                key.SetValue("EnableAutoInstall", 1, RegistryValueKind.DWord);
                key.SetValue("AgentUpdateSecretAccessKey", "s3cr3t");
            }
            // These values make up the "10.0.26100" version the report test expects.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
            {
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                key.SetValue("CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
                key.SetValue("CurrentBuildNumber", "26100");
            }
            string installFolder = Path.Combine(Root, "programfiles", "Valrolio", "PCoIP Agent");
            Directory.CreateDirectory(installFolder);
            File.WriteAllText(Path.Combine(installFolder, "pcoip_agent_release_manifest.txt"), "BUILD_NUMBER=1234\n");

            // The real folder is moved aside, so the tool finds only the logs created here.
            if (Directory.Exists(DataFolder))
            {
                Directory.Move(DataFolder, Backup);
            }
            string logs = Path.Combine(AgentDataFolder, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "new.log"), "written now\n");
            File.WriteAllText(Path.Combine(logs, "old.log"), "written before\n");
            // Three hours old, so "-t 60" leaves it out while a plain run keeps it.
            File.SetLastWriteTimeUtc(Path.Combine(logs, "old.log"), DateTime.UtcNow.AddHours(-3));
        }

        public void Dispose()
        {
            // Deletes the test data folder with everything written into it, then restores the real
            // folder.
            Directory.Delete(DataFolder, true);
            if (Directory.Exists(Backup))
            {
                Directory.Move(Backup, DataFolder);
            }
            // Also removes the redirected registry.
            Directory.Delete(Root, true);
        }
    }

    public class SupportToolTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture mFixture;

        public SupportToolTests(AgentFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Runs the built tool under mono as users run it; the child inherits the fixture's settings.
        /// </summary>
        private static (int ExitCode, string[] Lines) run(string arguments)
        {
            // The tool is expected next to the test assembly in the build output.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCoIPAgentSupportTool.exe");
            // The path is quoted so that spaces in it reach mono as a single argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process tool = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child.
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                // Splitting on both CR and LF while dropping empty entries yields no blank lines
                // from CRLF endings.
                return (tool.ExitCode, output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        private static string[] entries(string bundlePath)
        {
            using (ZipArchive zip = ZipFile.OpenRead(bundlePath))
            {
                // Sorted, so comparisons do not depend on the order entries were written.
                return zip.Entries.Select(entry => entry.FullName).OrderBy(name => name).ToArray();
            }
        }

        [Fact]
        public void PlainRunShowsBothStepsAndBundlesEverything()
        {
            var (exitCode, lines) = run("");

            Assert.Equal(0, exitCode);
            // These progress lines correspond to the tool's two steps at completion.
            Assert.Contains(lines, line => line.Contains("1/2: [100%]"));
            Assert.Contains(lines, line => line.Contains("2/2: [100%]"));
            // The old log is included because no age limit was given.
            Assert.Equal(new[] { "logs/new.log", "logs/old.log", "pcoip_agent_release_manifest.txt", "system_info.txt" },
                entries(lines.Last()));
        }

        [Fact]
        public void AgeLimitLeavesOutOldLogs()
        {
            var (exitCode, lines) = run("-t 60");

            Assert.Equal(0, exitCode);
            string[] logs = entries(lines.Last()).Where(name => name.StartsWith("logs/")).ToArray();
            // Only the fresh log passes the 60-minute limit.
            Assert.Equal(new[] { "logs/new.log" }, logs);
        }

        [Fact]
        public void QuietRunPrintsOnlyThePath()
        {
            var (exitCode, lines) = run("-q");

            Assert.Equal(0, exitCode);
            // In quiet mode the bundle path must be the only output line.
            Assert.True(File.Exists(Assert.Single(lines)));
        }

        [Fact]
        public void VerboseRunShowsLogLines()
        {
            var (exitCode, lines) = run("-v");

            Assert.Equal(0, exitCode);
            // Log lines reach the console only in verbose mode.
            Assert.Contains(lines, line => line.Contains("<INFO >"));
            Assert.True(File.Exists(lines.Last()));
        }

        /// <summary>
        /// Covers an unknown option, -t without a value, a value that is not a number, a negative
        /// value and repeated options.
        /// </summary>
        [Theory]
        [InlineData("-x")]
        [InlineData("-t")]
        [InlineData("-t abc")]
        [InlineData("-t -5")]
        [InlineData("-q -v -t 5 -q -v")]
        public void BadCommandLinePrintsUsageAndExits2(string arguments)
        {
            var (exitCode, lines) = run(arguments);

            Assert.Equal(2, exitCode);
            // The fixture's ProductName value "Test Agent" appears in the expected usage line.
            Assert.Contains(lines, line => line.StartsWith("Usage: Test Agent [ -v | -q ]"));
        }

        [Fact]
        public void ReportListsTheAgentSettingsWithSecretsHidden()
        {
            var (_, lines) = run("-q");

            using (ZipArchive zip = ZipFile.OpenRead(lines.Last()))
            using (StreamReader reader = new StreamReader(zip.GetEntry("system_info.txt").Open()))
            {
                string report = reader.ReadToEnd();
                Assert.Contains("Windows version: 10.0.26100", report);
                Assert.Contains("ProductName: Test Agent", report);
                Assert.Contains("EnableAutoInstall: True", report);
                // The setting's name must appear in the report while its value does not.
                Assert.Contains("AgentUpdateSecretAccessKey: ", report);
                Assert.DoesNotContain("s3cr3t", report);
            }
        }

        [Fact]
        public void UnwritableBundleFailsWithExitCode1()
        {
            // The agent data folder is moved away and replaced by a file of the same name, so the
            // tool cannot write its bundle there.
            string moved = mFixture.AgentDataFolder + ".moved";
            Directory.Move(mFixture.AgentDataFolder, moved);
            File.WriteAllText(mFixture.AgentDataFolder, "a file where the bundle's folder should be");
            try
            {
                var (exitCode, lines) = run("");
                Assert.Equal(1, exitCode);
                Assert.Contains(lines, line => line.StartsWith("Error: "));

                var (quietExitCode, quietLines) = run("-q");
                Assert.Equal(1, quietExitCode);
                // A quiet failure prints neither an error nor a path.
                Assert.Empty(quietLines);
            }
            finally
            {
                // Restores the folder so the other tests sharing the fixture still find their
                // logs.
                File.Delete(mFixture.AgentDataFolder);
                Directory.Move(moved, mFixture.AgentDataFolder);
            }
        }
    }
}
