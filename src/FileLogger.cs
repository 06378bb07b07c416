using System;
using System.IO;

namespace ObdaRel
{
    /// <summary>
    /// The log of the run. Constructing a FileLogger makes its path the file that WriteToFile
    /// appends to; before that, and when a write fails, messages are dropped.
    /// </summary>
    public class FileLogger
    {
        private static string logFilePath = string.Empty;

        public FileLogger(string path)
        {
            logFilePath = path;
        }

        public static void WriteToFile(string msg)
        {
            if (string.IsNullOrEmpty(logFilePath))
                return;
            try
            {
                File.AppendAllText(logFilePath, msg + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
