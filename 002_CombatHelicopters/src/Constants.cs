public static partial class Constants
{
    //== EVENT CODES
    internal const byte EV_HELICOPTER = 0;
    /// <summary>
    /// Event codes are bytes, so each must fit in 0 to 255 and differ from every other event code;
    /// the low run skips 12 and 14.
    /// </summary>
    internal const byte EV_POSITION = 1;
    internal const byte EV_CONTROLS = 2;
    internal const byte EV_HIT = 3;
    internal const byte EV_DEAD = 4;
    internal const byte EV_BUILDING_DEAD = 5;
    internal const byte EV_SAM_LAUNCH = 6;
    internal const byte EV_IRCM_DROP = 7;
    internal const byte EV_ATGM_LAUNCH = 8;
    internal const byte EV_ATGM_CONTROL = 9;
    internal const byte EV_GAME_IS_GO = 10;
    internal const byte EV_SET_DIFFICULTY = 11;
    internal const byte EV_CAPPOINT_STATUS = 13;
    internal const byte EV_GUNTURRET_TARGET = 15;
    internal const byte EV_TEAM_POINTS = 16;
    internal const byte EV_COMBAT_MESSAGE = 17;
    internal const byte EV_LOST_EVERYTHING = 18;
    internal const byte EV_END_BATTLE = 19;
    internal const byte EV_CLEAR_MAP = 20;
    internal const byte EV_SEND_POSITION = 21;
    internal const byte EV_RECEIVE_POSITIONS = 22;
    internal const byte EV_SEND_CONTROL = 23;
    internal const byte EV_RECEIVE_CONTROLS = 24;
    /// <summary>
    /// 149 lies outside the low run, so new codes counted up from the low run stay clear of it.
    /// </summary>
    internal const byte EV_RECEIVE_FRAME = 149;
    internal const byte EV_ATGM_DEAD = 25;
    internal const byte EV_ATGM_HIT = 26;
    internal const byte EV_HELICOPTER_REFILLED = 27;
    internal const byte EV_CACHE_UPDATE = 28;
    internal const byte EV_LOG_DEATH = 29;
    internal const byte EV_HIT_CONFIRMED = 30;
    /// <summary>
    /// Paired with EV_HIT_CONFIRMED but numbered 150, next to EV_RECEIVE_FRAME.
    /// </summary>
    internal const byte EV_HIT_REQUESTED = 150;
    internal const byte EV_BATTLEFIELD_UPDATE = 31;
    internal const byte EV_VEHICLE_MESSAGE = 32;
    internal const byte EV_HELIPAD_REQUEST = 33;
    internal const byte EV_HELIPAD_RESPONSE = 34;
    internal const byte EV_HELIPAD_RESERVED = 35;
    internal const byte EV_TEAMKILL_STRIKE = 36;
    internal const byte EV_TEAMKILL_KICK = 37;
    internal const byte EV_HIT_SMOKE = 38;
    internal const byte EV_MAP_PING = 39;
    internal const byte EV_HELICOPTER_SWITCHED_WEAPON = 40;
    internal const byte EV_TURRET_SPAWN = 41;
    internal const byte EV_TURRET_DESPAWN = 42;
    internal const byte EV_MORTAR_STRIKE = 43;
    internal const byte EV_TARGETS_SPOTTED = 44;
    internal const byte EV_DOOR_GUNNERS = 45;
    internal const byte EV_ENTITY_MESSAGE = 46;

    internal const byte EV_LOCAL_STATS_EVENT = 47;

    internal const byte EV_AWARDED = 48;
    internal const byte EV_REWARDED = 49;

    /// <summary>
    /// Same number as EventCode.SteamItemsReceived.
    /// </summary>
    internal const byte EV_STEAM_ITEMS = 50;

    /// <summary>
    /// These four match EventCode: LobbyChatMessage 200, PregameList 199, PregameListUpdate 198,
    /// PregameDetails 196.
    /// </summary>
    internal const byte EV_LOBBY_CHAT_MESSAGE = 200;
    internal const byte EV_PREGAME_LIST = 199;
    internal const byte EV_PREGAME_LIST_UPDATE = 198;
    internal const byte EV_PREGAME_DETAILS = 196;

    //== PARAMETERS
    internal const byte P_HELIMODEL = 10;
    /// <summary>
    /// Parameter keys form a separate byte space, so P_POSITION can share 1 with EV_POSITION.
    /// </summary>
    internal const byte P_POSITION = 1;

    internal const byte P_LOBBY_CHAT_MESSAGE_TEXT = 200;
    internal const byte P_LOBBY_CHAT_MESSAGE_CHANNEL = 199;

    internal const byte P_PREGAME_LIST = 198;
    /// <summary>
    /// The pregame details parameter key is 197, one more than the pregame details event code, 196,
    /// so the two values don't match.
    /// </summary>
    internal const byte P_PREGAME_DETAILS = 197;
    internal const byte P_PREGAME_NAME = 196;
    internal const byte P_PREGAME_PLAYER_ID = 195;
    internal const byte P_PREGAME_PROFILE = 194;

    //== OPERATION Parameters

    internal const byte OPR_PREGAME_ID = 1;

    //== WEAPON CODES
    internal const int WEAPON_NONE = 0;
    /// <summary>
    /// Weapon codes 0 to 7 are the weapon kinds, starting with WEAPON_NONE at 0.
    /// </summary>
    internal const int WEAPON_GUN = 1;
    internal const int WEAPON_ROCKET = 2;
    internal const int WEAPON_GUNPOD = 3;
    internal const int WEAPON_MISSILE = 4;
    internal const int WEAPON_IR_MISSILE = 5;
    internal const int WEAPON_MORTAR = 6;
    internal const int WEAPON_GUNNERS = 7;
    /// <summary>
    /// Equals the number of codes from WEAPON_NONE to WEAPON_GUNNERS, 0 through 7, so a new weapon
    /// kind would take 8 and move this.
    /// </summary>
    internal const int WEAPON_TOTAL = 8;
    /// <summary>
    /// 20 lies outside 0 to 7, so it never equals a weapon kind.
    /// </summary>
    internal const int WEAPON_EMPTY = 20;

    //== SCENES
    internal const string LEVEL_HANGAR = "Hangar";


    //== URLS
    internal const string DATA_SERVER_ROOT = @"http://media.studio.example/heliborne/enhanced_tests/";
}
