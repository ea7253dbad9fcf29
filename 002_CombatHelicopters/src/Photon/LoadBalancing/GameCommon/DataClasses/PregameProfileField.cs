/*
 * Short keys for the fields of a pregame player profile, numbered 0 to 9 in order.
 */
namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public enum PregameProfileField : short
    {
        STEAM_ID = 0,
        RANK = 1,
        PLAYED = 2,
        WON = 3,
        AWARD_ID_ARRAY = 4,
        AWARD_NUM_ARRAY = 5,
        HELMET_ID = 6,
        PATCH_ID = 7,
        PLAYER_NAME = 8,
        HELICOPTERS = 9
    }
}
