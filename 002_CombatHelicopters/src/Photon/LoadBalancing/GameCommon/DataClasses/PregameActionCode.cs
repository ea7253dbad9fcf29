/*
 * Short keys for pregame actions and their data fields, 0 to 7. Action codes and data keys share
 * one numbering, so every value must be different.
 */
namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public enum PregameActionCode : short
    {
        CODE_FIELD = 0,
        ACTION_KICK = 1,
        ACTION_START = 2,
        ACTION_UPDATE_HELICOPTERS = 3,
        KICKEE_STEAM_ID = 4,
        HELICOPTER_LIST = 5,
        ACTION_UPDATE_CONFIGURATION = 6,
        ROOM_CONFIGURATION = 7,
    }
}
