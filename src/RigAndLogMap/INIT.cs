using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// What a program sets up before its first form: the one-instance lock, the config and the log.
/// </summary>
public static class INIT
{
    public static bool AllowSaveFormSize = false;
    public static bool USELogs = false;
    public static bool USEConfig = false;
    public static bool IsConfigEncrypted = false;
    public static bool AllowConfigNotEncrypted = true;
    public static bool autoClose = false;
    public static int autoCloseTime = 0;
    public static bool preventMultiRuns = false;
    public static bool preventMultiRunsFromOnePathOnly = false;

    static FileStream runLock;

    [DllImport("user32.dll")]
    static extern bool SetProcessDPIAware();

    public static void WIN10_BIG_FONTS_FIX()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) SetProcessDPIAware();
    }

    /// <summary>
    /// A second run ends here while the first holds the lock on its file in the temp folder.
    /// </summary>
    public static void INITIALIZE()
    {
        if (preventMultiRuns)
        {
            try
            {
                runLock = new FileStream(Path.Combine(Path.GetTempPath(), typeof(INIT).Assembly.GetName().Name + ".lock"),
                    FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                runLock.Lock(0, 1);
            }
            catch (IOException)
            {
                Exit(false);
            }
        }
        if (USEConfig) Config.LOAD();
        Log.Add("INITIALIZE " + PROCKI.exePathB);
    }

    public static void UNLOAD()
    {
        if (USEConfig) Config.SAVE();
        runLock?.Dispose();
        runLock = null;
    }

    public static void Exit(bool unload)
    {
        if (unload) UNLOAD();
        Environment.Exit(0);
    }
}
