using Microsoft.Win32;

public static class WineHelper
{
    public static bool runInWine = false;

    /// <summary>
    /// Wine keeps its own key in the registry it emulates; Windows has none.
    /// </summary>
    public static bool CheckIfRunningUnderWine()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Wine"))
            runInWine = key != null;
        return runInWine;
    }
}
