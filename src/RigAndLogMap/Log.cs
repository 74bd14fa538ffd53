using System;
using System.IO;

/// <summary>
/// Time-stamped lines in a file a day under the exe's folder, written while INIT.USELogs is on.
/// </summary>
public static class Log
{
    public enum Event { Application_start, Application_stop }

    public static string logSubFolder = "LOGS";
    static readonly object sync = new object();

    public static void Add(string text)
    {
        if (!INIT.USELogs) return;
        lock (sync)
        {
            try
            {
                string folder = PROCKI.exePath(logSubFolder);
                DateTime now = DateTime.Now;
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, now.ToString("yyyy-MM-dd") + ".log"),
                    now.ToString("HH:mm:ss.fff") + "\t" + text + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }

    public static void AddException(Exception e)
    {
        Add(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
    }

    /// <summary>
    /// An exception that reached the system level, optionally shown to the user and ending the program.
    /// </summary>
    public static void AddSysExc(Exception e, bool showMessage, bool exit)
    {
        AddException(e);
        if (showMessage) System.Windows.Forms.MessageBox.Show(e.Message, e.GetType().Name);
        if (exit) INIT.Exit(false);
    }
}
