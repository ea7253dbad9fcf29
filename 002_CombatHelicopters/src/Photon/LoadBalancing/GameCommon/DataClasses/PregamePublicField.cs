/*
 * Short keys for a pregame's public fields, numbered 1 to 14 in order. UNDEFINED takes 0, so a key
 * left at its default matches no real field.
 */
namespace Photon.LoadBalancing.GameCommon.DataClasses
{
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
        KICKLIST = 12,
        NAME = 13,
        ALLOW_PROTOTYPES = 14
    }
}
