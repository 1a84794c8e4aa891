using System;
using System.IO;

/// <summary>
/// Writes one time-stamped line a call to a log file. A failed write is ignored, so logging never
/// turns a CAD step into a failure.
/// </summary>
internal static class FileLogger
{
    /// <summary>
    /// An empty folder means the system temp folder. append false starts the file anew.
    /// </summary>
    public static void WriteLog(string msg, string logFile, bool append, string folder)
    {
        try
        {
            string path = Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, logFile);
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine;
            if (append)
            {
                File.AppendAllText(path, line);
            }
            else
            {
                File.WriteAllText(path, line);
            }
        }
        catch
        {
        }
    }

    public static void WriteFile(string msg, string logFile, bool append)
    {
        WriteLog(msg, logFile, append, "");
    }
}
