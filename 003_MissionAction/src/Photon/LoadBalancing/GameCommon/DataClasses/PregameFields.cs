/*
 * Four short-backed enums naming keys for pregame data: action codes, inside fields, per-player
 * profile fields and public fields. Each enum numbers separately, so the same short means a
 * different field in each. PregameProfileField starts with STEAM_ID at 0, while two of the others
 * use UNDEFINED for 0.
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
        HELICOPTER_LIST = 5
    }

    public enum PregameInsideField : short
    {
        UNDEFINED = 0,
        TEAM1_DETAILED = 1,
        TEAM2_DETAILED = 2,
        BOSS_STEAM_ID = 3
    }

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

    public enum PregamePublicField : short
    {
        UNDEFINED = 0,
        MAP = 1,
        MODE = 2,
        GENERATION = 3,
        HASH1 = 4,
        HASH2 = 5,
        TEAM1 = 6,
        TEAM2 = 7,
        MAX_SIZE = 8,
        COOP = 9,
        PVP = 10,
        REMOVED = 11,
        KICKLIST = 12
    }
}
