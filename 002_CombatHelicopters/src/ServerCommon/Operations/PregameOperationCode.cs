using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.Events;

namespace ServerCommon.Operations
{
    /// <summary>
    /// Pregame codes: the PregameActionCode actions sent in a PregameAction operation under
    /// PregameMutatedSetting.OperationCode, and the pregame events received, which carry the
    /// values of EventCode.
    /// </summary>
    public enum PregameOperationCode : byte
    {
        PlayerKick = (byte)PregameActionCode.ACTION_KICK,
        StartGame = (byte)PregameActionCode.ACTION_START,
        UpdateHelicopters = (byte)PregameActionCode.ACTION_UPDATE_HELICOPTERS,
        UpdateSettings = (byte)PregameActionCode.ACTION_UPDATE_CONFIGURATION,

        LaunchGame = EventCode.PregameStart,
        KickPlayer = EventCode.PregameKick,
        PregameUpdate = EventCode.PregameDetails,
        ProfileUpdate = EventCode.PregameDetailsProfileUpdate
    }
}
