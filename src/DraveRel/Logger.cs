/*
 * Each call appends one line of local time and message to a log file under the common application
 * data folder. A shared lock keeps writers from overlapping, and any failure is ignored.
 */
using System;
using System.IO;

namespace DraveRel
{
    /// <summary>
    /// Appends timestamped lines to DraveRel.log, beside the preferences file.
    /// </summary>
    public static class Logger
    {
        private static readonly object logLock = new object();

        internal static readonly string LogFile = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ObleNex\DraveRel"),
            "DraveRel.log");

        public static void WriteMessage(string message)
        {
            try
            {
                lock (logLock)
                {
                    // The folder is created on every write in case the log is the first file
                    // there, and CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging never stops the program.
            }
        }
    }
}
