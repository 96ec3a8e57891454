/*
 * Appends one CSV row per call to a log file that is named after the current year and month, in
 * the folder given to SetLogPath. Every exception, including failures to open or write the file,
 * is swallowed, so logging never interrupts the caller.
 */
using System;
using System.IO;

namespace Selmedex
{
    public class ErrorLogger
    {
        /// <summary>
        /// Left empty, Path.Combine yields just the file name, so the log lands in the current
        /// working directory.
        /// </summary>
        private static string logPath = string.Empty;

        public enum LogType
        {
            Exception,
            Information,
            Debug
        }

        public static void SetLogPath(string pathForLogs)
        {
            logPath = pathForLogs;
        }

        /// <summary>
        /// Blindly pushes information into a log
        /// </summary>
        public static void Log(string functionName, LogType type, string msg)
        {
            try
            {
                DateTime defaultTime = DateTime.Now;

                // Gives one file per calendar month, so all rows written in the same month share a
                // file.
                string fileName = string.Format("{0:yyyy_MM}.csv", defaultTime);
                string filePath = Path.Combine(logPath, fileName);

                //Appending <<true>> appends to the existing file or creates a new file
                TextWriter ErrorWriter = new StreamWriter(filePath, true);

                string timeFormat = defaultTime.ToString("dd-MM-yyyy HH:mm:ss");

                // Line breaks become spaces so that each entry stays on a single CSV row.
                msg = msg.Replace("\n", " ");
                msg = msg.Replace("\r", " ");

                // The row holds an unquoted timestamp, then the quoted function name, type and
                // message.
                ErrorWriter.WriteLine(timeFormat + "," + "\"" + functionName + "\"" + "," + "\"" + type.ToString() + "\"" + "," + "\"" + msg + "\"");

                ErrorWriter.Close();
            }
            catch
            {
            }
        }

    }
}
