/*
 * Appends one line, stamped with the local time in a fixed invariant format, to a file in folder
 * named after pageName without its extension: Stock.aspx writes Stock.txt.
 */
using System;
using System.Globalization;
using System.IO;

namespace LoggingErrorMessage
{
    public class LoggingErrorMessage
    {
        public static void WriteErrorLog(string folder, string pageName, string functionName, string message)
        {
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, Path.GetFileNameWithoutExtension(pageName) + ".txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + functionName + ": " + message + Environment.NewLine);
        }
    }
}
