/*
 * Match outcome converted to and from a Photon Hashtable under short fixed keys. The keys written
 * by ToHashtable must match the ones read by FromHashtable.
 */
using CombatHelicopters.Common;

namespace ServerCommon.DataClasses
{
    /// <summary>
    /// Designed to safely save match information, based on Hashtable. Do not delete/rename/change values!
    /// </summary>
    public class MatchResults
    {
        public EnhancedNationTeam WinnerTeam;
        
        public float WinnerPoints;
        public float LoserPoints;

        public static ExitGames.Client.Photon.Hashtable ToHashtable(MatchResults data)
        {
            return new ExitGames.Client.Photon.Hashtable
            {
                ["win"] = data.WinnerTeam,
                ["p_w"] = data.WinnerPoints,
                ["p_l"] = data.LoserPoints,
            };
        }
        public static MatchResults FromHashtable(ExitGames.Client.Photon.Hashtable table)
        {
            // Unboxing casts need the stored values to keep their types: the points must come back
            // as float and the team as an int-compatible value, or an InvalidCastException is
            // thrown.
            return new MatchResults
            {
                WinnerTeam = (EnhancedNationTeam) (int) table["win"],
                WinnerPoints = (float) table["p_w"],
                LoserPoints = (float) table["p_l"],
            };
        }
    }
}
