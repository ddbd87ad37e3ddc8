/*
 * Command-line entry point that builds a support bundle: it hooks assembly resolution to embedded
 * resources, parses up to four arguments, runs GenerateSupportLog with a console progress display
 * and finally calls Config.Instance.Cleanup. Any bad argument prints usage and exits with code 2.
 * Without -v, Log's quiet mode is switched on so log lines stay out of the progress output; -q
 * turns the progress display off.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Reflection;

namespace Valrolio
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Registered first so that any later reference to an assembly not found on disk can be
            // loaded from embedded resources.
            loadAssemblies();

            bool showProgress = true;
            bool guiMode = true;
            int acceptableLogFileAgeMinutes = -1;	// Default: include all log files

            // Four arguments is the most a valid command line can hold, for example -v -q -t 30.
            if (args.Length > 4)
            {
                Usage();
            }

            for(int index = 0; index < args.Length; index++)
            {
                if (args[index] == "-v") // verbose
                {
                    showProgress = false;
                }
                else if (args[index] == "-q") // quiet mode
                {
                    guiMode = false;
                }
                else if(args[index] ==  "-t") // log file age
                {
                    if(index + 1 < args.Length)
                    {
                        index++;
                        // -t consumes the next argument: -t 30 sets the age to 30, while -t abc,
                        // -t -5 or a -t with nothing after it all print usage.
                        if (!Int32.TryParse(args[index], out acceptableLogFileAgeMinutes))
                        {
                            Console.WriteLine("Error: {0} was not a valid integer", args[index]);
                            Usage();
                        }
                        if(acceptableLogFileAgeMinutes < 0)
                        {
                            Console.WriteLine("Error: specified minutes ({0}) must be positive", acceptableLogFileAgeMinutes);
                            Usage();
                        }
                    }
                    else
                    {
                        Usage();
                    }
                }
                else 
                {
                    Usage();
                }
            }

            // showProgress is false only after -v, so every other run suppresses log output.
            if( showProgress )
            {
                Log.SetQuietMode(true);
            }

            CommandLineProgressDialog progress = new CommandLineProgressDialog( guiMode, GenerateSupportLog.GetNumSteps() );


            ( new GenerateSupportLog( progress ) { acceptableLogfileAge = acceptableLogFileAgeMinutes, HasGui = guiMode } )
                                    .CreateSupportFile();

            Config.Instance.Cleanup();
        }

        private static void loadAssemblies() {
            // Resolve referenced assemblies from the embedded resources
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // Example: a request for Foo, Version=1.0 looks up the resource
                // PCoIPAgentSupportTool.Foo.dll; returning null lets the load fail as it would
                // without the handler.
                string resourceName = "PCoIPAgentSupportTool" + "." +
                        new AssemblyName(args.Name).Name + ".dll";

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
        }

        static void Usage()
        {
            Console.WriteLine("Usage: {0} [ -v | -q ] [ -t <minutes> ]"
                , Config.Instance.GetValue<string>(ConfigKey.ProductName)
                );
            Console.WriteLine("     -v             : verbose mode, additional information printed.");
            Console.WriteLine("     -q             : quiet mode, neither progress nor error messages shown; only the output filename is printed.");
            Console.WriteLine("     -t <noMinutes> : collect only logs which have been updated in the last <noMinutes> minutes.");
            Console.WriteLine("                      If not specified, all logs will be collected.");

            // Exits the process directly, so Main never continues past a usage error.
            Environment.Exit(2);
        }
    }
}
