/// <summary>
/// Three options: manual start, or starting during Awake or during Start.
/// </summary>
public enum StartupMode
{
    Manually,
    Awake,
    Start
}
