using ServerCommon.Events;

public static partial class Constants
{
    /// <summary>
    /// The event codes under the names PhotonStarter raises and handles them by; each is one of
    /// the EV_ codes above or an EventCode value.
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// Each name aliases a code of the outer Constants. Changing an outer code changes the byte
        /// sent, so all peers must be built with the same values.
        /// </summary>
        internal const byte EV_HELICOPTER_INFO = EV_HELICOPTER;
        internal const byte EV_CONTROL_UPDATE = EV_SEND_CONTROL;
        internal const byte EV_CONTROL_UPDATE_ALL = EV_RECEIVE_CONTROLS;
        internal const byte EV_POSITION_UPDATE = EV_SEND_POSITION;
        internal const byte EV_DEAD = Constants.EV_DEAD;
        internal const byte EV_DISABLED = EV_BUILDING_DEAD;
        internal const byte EV_SAM_LAUNCH = Constants.EV_SAM_LAUNCH;
        internal const byte EV_IRCM_DEPLOY = EV_IRCM_DROP;
        internal const byte EV_ATGM_LAUNCH = Constants.EV_ATGM_LAUNCH;
        internal const byte EV_ATGM_CONTROL = Constants.EV_ATGM_CONTROL;
        internal const byte EV_ATGM_DEAD = Constants.EV_ATGM_DEAD;
        internal const byte EV_ATGM_HIT = Constants.EV_ATGM_HIT;
        internal const byte EV_ROOM_GO = EV_SET_DIFFICULTY;
        internal const byte EV_TURRET_TARGET = EV_GUNTURRET_TARGET;
        internal const byte EV_TEAM_POINTS_UPDATE = EV_TEAM_POINTS;
        internal const byte EV_MESSAGE_COMBAT = EV_COMBAT_MESSAGE;
        internal const byte EV_NO_REINFORCEMENTS = EV_LOST_EVERYTHING;
        internal const byte EV_BATTLE_END = EV_END_BATTLE;
        internal const byte EV_CLEAR_MAP = Constants.EV_CLEAR_MAP;
        internal const byte EV_HELICOPTER_REFILLED = Constants.EV_HELICOPTER_REFILLED;
        internal const byte EV_CACHE_UPDATE = Constants.EV_CACHE_UPDATE;
        internal const byte EV_DEATHLOG = EV_LOG_DEATH;
        /// <summary>
        /// EV_SHOT_INFO and EV_HIT_CONFIRM are the same byte, so a handler keyed on the code
        /// receives both.
        /// </summary>
        internal const byte EV_SHOT_INFO = EV_HIT_CONFIRMED;
        internal const byte EV_HIT_CONFIRM = EV_HIT_CONFIRMED;
        internal const byte EV_REQUEST_HIT = EV_HIT_REQUESTED;
        internal const byte EV_BATTLEFIELD_UPDATE = Constants.EV_BATTLEFIELD_UPDATE;
        internal const byte EV_VEHICLE_MESSAGE = Constants.EV_VEHICLE_MESSAGE;
        internal const byte EV_YOU_CAN_USE_THIS_HELIPAD = EV_HELIPAD_REQUEST;
        internal const byte YOU_CAN_START = EV_HELIPAD_RESPONSE;
        internal const byte HELIPAD_APPROVED = EV_HELIPAD_RESERVED;
        internal const byte EV_TEAMKILL_STRIKE = Constants.EV_TEAMKILL_STRIKE;
        internal const byte EV_TEAMKILL_KICK = Constants.EV_TEAMKILL_KICK;
        internal const byte EV_HELICOPTER_SMOKING = EV_HIT_SMOKE;
        internal const byte MAP_PING_POSTED = EV_MAP_PING;
        internal const byte WEAPON_SWITCH = EV_HELICOPTER_SWITCHED_WEAPON;
        internal const byte TURRET_SPAWN = EV_TURRET_SPAWN;
        internal const byte TURRET_DESPAWN = EV_TURRET_DESPAWN;
        internal const byte MORTAR_STRIKE = EV_MORTAR_STRIKE;
        internal const byte EV_TARGETS_UPDATE = EV_TARGETS_SPOTTED;
        internal const byte EV_DOOR_GUNNER_MESSAGE = EV_DOOR_GUNNERS;
        internal const byte EV_ENTITY_MESSAGE = Constants.EV_ENTITY_MESSAGE;
        internal const byte EV_LOCAL_STATS = EV_LOCAL_STATS_EVENT;
        internal const byte EV_AWARDS = EV_AWARDED;
        internal const byte EV_REWARDS = EV_REWARDED;
        internal const byte EV_STEAM_ITEM_RECEIVED = EV_STEAM_ITEMS;
        internal const byte EV_MESSAGE = EV_LOBBY_CHAT_MESSAGE;
        /// <summary>
        /// Constant casts are checked, so this compiles only while the EventCode value fits in a
        /// byte.
        /// </summary>
        internal const byte EV_DEVELOPER_RESPONSE = (byte) EventCode.GameDiscordResponse;
    }

    /// <summary>
    /// Keys of the table sent with EV_REQUEST_HIT.
    /// </summary>
    public static class RequestHit
    {
        /// <summary>
        /// These byte keys must match on sender and receiver, and each key must be distinct within
        /// the table.
        /// </summary>
        internal const byte ParamCaliber = 0;
        internal const byte ParamOrigin = 1;
        internal const byte ParamDamage = 2;
        internal const byte ParamIntersection = 3;
        internal const byte ParamColliderId = 4;
        internal const byte ParamShooterId = 5;
    }
}
