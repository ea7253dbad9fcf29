/*
 * Converts match results to and from a Photon hashtable under the string keys "win", "p_w" and
 * "p_l", so both methods must keep the same keys.
 */
namespace ServerCommon.DataClasses
{
using ExitGames.Client.Photon;

public class MatchResults
    {
        public int WinnerTeam;
        public float WinnerPoints;
        public float LoserPoints;

        public MatchResults()
        {
        }

        public static Hashtable ToHashtable(MatchResults data)
        {
            Hashtable result = new Hashtable();
            result["win"] = data.WinnerTeam;
            result["p_w"] = data.WinnerPoints;
            result["p_l"] = data.LoserPoints;
            return result;
        }

        public static MatchResults FromHashtable(Hashtable t)
        {
            var result = new MatchResults();
            // Unboxing needs exact types, meaning an int winner and float points, so a point value
            // stored as int or double throws InvalidCastException.
            result.WinnerTeam = (int)t["win"];
            result.WinnerPoints = (float)t["p_w"];
            result.LoserPoints = (float)t["p_l"];
            return result;
        }
    }
}
