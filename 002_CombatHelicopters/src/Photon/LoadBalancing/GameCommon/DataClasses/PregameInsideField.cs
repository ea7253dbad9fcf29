/*
 * Short keys, 0 to 3, for pregame inside fields; UNDEFINED is 0.
 */
namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public enum PregameInsideField : short
    {
        UNDEFINED = 0,
        TEAM1_DETAILED = 1,
        TEAM2_DETAILED = 2,
        BOSS_STEAM_ID = 3
    }
}
