using Photon.LoadBalancing.GameCommon.DataClasses;

namespace ServerCommon.Operations
{
    /// <summary>
    /// Keys of the room properties sent when a pregame is created: the PregamePublicField keys
    /// under the names PhotonStarter uses (the password goes in the first hash field).
    /// </summary>
    public enum PregameSettings : short
    {
        MapName = PregamePublicField.MAP,
        ModeName = PregamePublicField.MODE,
        Generation = PregamePublicField.GENERATION,
        Password = PregamePublicField.HASH1,
        MaximumSize = PregamePublicField.MAX_SIZE,
        CoopSettings = PregamePublicField.COOP,
        PvPSettings = PregamePublicField.PVP
    }
}
