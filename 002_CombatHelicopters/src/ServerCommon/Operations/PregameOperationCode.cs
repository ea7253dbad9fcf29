using ServerCommon.Events;

namespace ServerCommon.Operations
{
    /// <summary>
    /// Pregame codes: the actions sent in a PregameAction operation under
    /// PregameMutatedSetting.OperationCode, and the pregame events received, which carry the values
    /// of EventCode.
    /// </summary>
    public enum PregameOperationCode : byte
    {
        PlayerKick = 1,
        StartGame = 2,
        UpdateHelicopters = 3,
        UpdateSettings = 4,

        LaunchGame = EventCode.PregameStart,
        KickPlayer = EventCode.PregameKick,
        PregameUpdate = EventCode.PregameDetails,
        ProfileUpdate = EventCode.PregameDetailsProfileUpdate
    }
}
