/// <summary>
/// The system power states that PowerMonitor reports.
/// </summary>
public enum PowerModesEX
{
    Unknown,
    Resume,
    StatusChange,
    Suspend
}
