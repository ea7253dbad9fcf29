using Photon.LoadBalancing.GameCommon.DataClasses;

namespace ServerCommon.Operations
{
    /// <summary>
    /// Keys of a PregameAction operation, the PregameActionCode field keys: OperationCode holds the
    /// PregameOperationCode, the others its arguments.
    /// </summary>
    public enum PregameMutatedSetting : short
    {
        OperationCode = PregameActionCode.CODE_FIELD,
        PlayerId = PregameActionCode.KICKEE_STEAM_ID,
        HelicoptersList = PregameActionCode.HELICOPTER_LIST,
        WholeSettings = PregameActionCode.ROOM_CONFIGURATION
    }
}
