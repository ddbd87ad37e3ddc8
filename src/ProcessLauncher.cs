using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;

namespace Valrolio
{
    /// <summary>
    /// Runs one executable with redirected output and keeps its exit code and streams for the
    /// caller.
    /// </summary>
    class ProcessLauncher
    {
        private string ExeName, ExeArguments;

        /// <summary>
        /// Starts at 1 so a launch that fails or is aborted reports failure rather than success.
        /// </summary>
        public int ExeReturnCode = 1;
        public string ExeStdOut;
        public string ExeStdErr;
        public string ErrorMessage;

        public ProcessLauncher(string exePath, string args)
        {
            ExeName = exePath;
            ExeArguments = args;
        }

        public void InvokeExe()
        {
            Process ExeProcess = new Process();

            ExeProcess.StartInfo.FileName = ExeName;
            ExeProcess.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(ExeArguments);

            ExeProcess.StartInfo.UseShellExecute = false;
            ExeProcess.StartInfo.CreateNoWindow = true;
            ExeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            ExeProcess.StartInfo.RedirectStandardOutput = true;
            ExeProcess.StartInfo.RedirectStandardError = true;

            StringBuilder stdOutput = new StringBuilder();
            // Output is read asynchronously while stderr is read synchronously below; reading both
            // synchronously can deadlock when one pipe fills.
            ExeProcess.OutputDataReceived += (sender, args) => {
                // The final callback has null Data, which adds one extra trailing newline.
                stdOutput.Append(args.Data + Environment.NewLine);
            };

            string errorText = null;

            string processDescription = ExeName + " " + ExeArguments;
            Log.Debug("Running: " + processDescription);
            try
            {
                ExeProcess.Start();
                ExeProcess.BeginOutputReadLine();
                errorText = ExeProcess.StandardError.ReadToEnd();
                // WaitForExit after the async reader makes sure all output events have run before
                // stdOutput is read.
                ExeProcess.WaitForExit();
            }
            catch (ThreadAbortException)
            {
                // ResetAbort stops the abort from AsyncInvokeAndWait from spreading, so the worker
                // thread ends normally.
                Thread.ResetAbort();
                Log.Error("Thread terminated, likely due to a timeout running " + processDescription);
                ExeProcess.Dispose();

                // Return without setting ExeReturnCode so that the caller sees the initial error
                return;
            }
            catch (Exception)
            {
                // This was not tested but is unlikely to be a common occurrence
                ErrorMessage = "OS error while executing " + processDescription;
                ExeProcess.Dispose();
                return;
            }

            ExeReturnCode = ExeProcess.ExitCode;
            ExeStdOut = stdOutput.ToString();
            ExeStdErr = errorText;
            ExeProcess.Dispose();
        }

        /// <summary>
        /// Invokes an Executable and waits for return value while enforcing a timeout.
        /// When timed out, the caller thread is safely terminated.
        /// </summary>
        /// <param name="timeout_ms">Executable timeout time, Default is 10s</param>
        public bool AsyncInvokeAndWait(int timeout_ms = 10000)
        {
            // Default is Auto Reset state: Reset to unsignaled once WaitOne() is called or times out.
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            // Runs the process on a separate thread so the wait can be bounded; the child process
            // itself is not killed on timeout.
            Thread t = new Thread(() =>
            {
                InvokeExe();
                waitHandle.Set();   // Signaled: indicates the thread will terminate shortly
            });
            t.Start();

            bool waitTimedout = !waitHandle.WaitOne(timeout_ms);
            if (waitTimedout)
            {
                t.Abort();
                return false;
            }
            // Closed only when the worker has signalled; after a timeout it still calls Set.
            waitHandle.Dispose();
            return true;
        }

        private static string POWERSHELL_EXE = Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "powershell.exe");

        // Powershell escells commands differently than Process.Start (between the main method and the thread it creates)
        // so double quotes are needed to keep spaces in paths together

        public static int RunPowershellScript(string scriptPath, string scriptArgs, out string stdout, out string stderr, int timeout_ms)
        {
            // The path is put in single quotes with embedded quotes doubled, so spaces and
            // apostrophes survive; scriptArgs is passed unchanged.
            return RunPowershellCommand("&'" + (scriptPath ?? "").Replace("'", "''") + "' " + scriptArgs, out stdout, out stderr, timeout_ms);
        }

        public static int RunPowershellCommand(string command, out string stdout, out string stderr, int timeout_ms)
        {
            stdout = null;
            stderr = null;

            // AllSigned lets only signed scripts run; Exit $LastExitCode passes the native exit
            // code on as powershell's own code.
            string args = "-InputFormat None -ExecutionPolicy AllSigned -NonInteractive -WindowStyle Hidden -Command " +
            "\"& { " + command + "; Exit $LastExitCode; }\"";

            ProcessLauncher process = new ProcessLauncher(POWERSHELL_EXE, args);

            // A timeout of 0 runs on the calling thread and waits with no time limit.
            if (timeout_ms == 0)
            {
                process.InvokeExe();
            }
            else if (!process.AsyncInvokeAndWait(timeout_ms)) {
                // Marks a timeout with the Win32 wait timeout code so callers can tell it apart
                // from a script failure.
                process.ExeReturnCode = Constants.ERROR_WAIT_TIMEOUT;
            }

            stdout = process.ExeStdOut;
            stderr = process.ExeStdErr;
            if (process.ExeReturnCode != 0 && !String.IsNullOrEmpty(stderr))
            {
                Log.Error("Powershell command stderr: " + stderr);
            }
            if (!String.IsNullOrEmpty(stdout))
            {
                Log.Info(stdout);
            }
            return process.ExeReturnCode;
        }
    }
} // namespace Valrolio
