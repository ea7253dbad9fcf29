namespace ServerCommon.Operations
{
    /// <summary>
    /// Keys of the room properties sent when a pregame is created.
    /// </summary>
    public enum PregameSettings : short
    {
        MapName = 1,
        ModeName = 2,
        Generation = 3,
        Password = 4,
        MaximumSize = 8,
        CoopSettings = 9,
        PvPSettings = 10
    }
}
