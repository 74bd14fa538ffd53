/// <summary>
/// Tracks the system power mode. The constructor subscribes to the static
/// SystemEvents.PowerModeChanged event, and the handler maps each mode onto PowerModesEX, stores it
/// in the volatile PowerMode field so other threads see the latest value, then raises
/// PowerStatusChanged. Dispose unsubscribes, because the static event otherwise keeps this instance
/// referenced.
/// </summary>
public class PowerMonitor : System.IDisposable
{
    public event System.EventHandler<PowerModesEX> PowerStatusChanged;
    public volatile PowerModesEX PowerMode = PowerModesEX.Unknown;

    public PowerMonitor()
    {
        Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
    }

    private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {
            case Microsoft.Win32.PowerModes.Resume:
                PowerMode = PowerModesEX.Resume;
                break;
            case Microsoft.Win32.PowerModes.StatusChange:
                PowerMode = PowerModesEX.StatusChange;
                break;
            case Microsoft.Win32.PowerModes.Suspend:
                PowerMode = PowerModesEX.Suspend;
                break;
            default:
                PowerMode = PowerModesEX.Unknown;
                break;
        }

        PowerStatusChanged?.Invoke(this, PowerMode);
    }

    public void Dispose()
    {
        Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
    }
}
