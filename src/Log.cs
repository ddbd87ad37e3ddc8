/*
 * Static console logger: each message is stamped with the UTC time in round-trip format and its
 * level, and a lock keeps concurrent lines from interleaving. Quiet mode, set through
 * SetQuietMode, suppresses all three levels, errors included.
 */
using System;

namespace Valrolio
{
    public static class Log
    {
        private static object sLogLock = new object();

        public static string LogFolder { get; private set; }
        public static bool LogFileSupported { get; private set; }

        private static bool mQuietMode = false;

        public static void SetQuietMode(bool quietMode)
        {
            mQuietMode = quietMode;
        }

        static Log()
        {
            // Computed once, when the class is first used, from Utility.ApplicationLogFolder;
            // nothing in this class writes files there.
            LogFolder = Utility.ApplicationLogFolder;
            LogFileSupported = false;
        }

        private static void PrintMessage(string level, string message)
        {
            lock (sLogLock)
            {
                try
                {
                    Console.WriteLine(DateTime.UtcNow.ToString("o") + "> <" + level + ">: " + message);
                }
                catch(Exception ex)
                {
                    // If formatting or writing fails, a second console write reports it instead of
                    // throwing to the caller.
                    Console.WriteLine("Error in PrintMessage: " + ex.Message);
                }
            }
        }
        public static void Debug(string message)
        {
            if (mQuietMode)
            {
                return;
            }
            PrintMessage("DEBUG", message);
        }

        public static void Info(string message)
        {
            if (mQuietMode)
            {
                return;
            }
            // The trailing space pads INFO to the five characters of DEBUG and ERROR so the level
            // columns line up.
            PrintMessage("INFO ", message);
        }

        public static void Error(string message)
        {
            if (mQuietMode)
            {
                return;

            }
            PrintMessage("ERROR", message);
        }
    }
}
