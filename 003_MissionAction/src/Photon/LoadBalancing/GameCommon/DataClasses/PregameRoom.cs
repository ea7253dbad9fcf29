/*
 * Parses Photon hashtables keyed by short codes into pregame room records. GetListFromHashtable
 * walks a table of room name to entry and builds one PregameRoom per entry, and that constructor
 * reads the fields. Helper queries then derive size, mode, kick status and mission settings from
 * the parsed fields. SharedConstants holds nothing.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public class SharedConstants
    {
        public SharedConstants() { }
    }
}

namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public class PregameRoom
    {
        //Cached Variables
        public string PregameName;
        public string Map;
        public string Mode;
        public int Generation;
        public string Hash1 = string.Empty;
        public string Hash2 = string.Empty;
        public List<string> Team1;
        public List<string> Team2;
        public int MaxSize;
        public bool WasRemoved { get; private set; }

        public int[] CoopData;
        public int[] PVPData;

        public List<int> KickList;

        public PregameRoom(string preName, Hashtable table)
        {
            PregameName = preName;
            // An entry carrying key 11 only sets WasRemoved and leaves every other field unset, so
            // Team1, Team2 and KickList stay null.
            if (table.ContainsKey((short)11))
            {
                WasRemoved = true;
                return;
            }


            // Keys 1, 2, 8 and 3 are read without a presence check, and 8 and 3 are unboxed to
            // int, so they must be present and hold ints.
            Map = (string)table[(short)1];
            Mode = (string)table[(short)2];
            MaxSize = (int)table[(short)8];
            Generation = (int)table[(short)3];

            if (table.ContainsKey((short)4))
                Hash1 = (string)table[(short)4];

            if (table.ContainsKey((short)5))
                Hash2 = (string)table[(short)5];

            // Missing team or kick keys become empty lists rather than null, so later Exists and
            // Count calls have a list to work on.
            if (table.ContainsKey((short)6))
                Team1 = new List<string>((string[])table[(short)6]);
            else
                Team1 = new List<string>();

            if (table.ContainsKey((short)7))
                Team2 = new List<string>((string[])table[(short)7]);
            else
                Team2 = new List<string>();

            // CoopData and PVPData stay null when absent. IsCoop and IsPVP test exactly that, and
            // both can be true at once.
            if (table.ContainsKey((short)9))
                CoopData = (int[])table[(short)9];

            if (table.ContainsKey((short)10))
                PVPData = (int[])table[(short)10];

            if (table.ContainsKey((short)12))
                KickList = new List<int>((int[])table[(short)12]);
            else
                KickList = new List<int>();


        }

        public int CurrentSize
        {
            get { return Team1.Count + Team2.Count; }
        }

        public static Dictionary<string, PregameRoom> GetListFromHashtable(Hashtable table)
        {
            var newList = new Dictionary<string, PregameRoom>();

            // A null or empty table yields an empty dictionary. Each key must be a string and each
            // value a Hashtable, and removed rooms are still included.
            if (table != null && table.Count > 0)
            {
                foreach (var k in table.Keys)
                {
                    string pregameName = (string)k;
                    var preGameRoom = new PregameRoom(pregameName, (Hashtable)table[k]);
                    newList.Add(pregameName, preGameRoom);
                }
            }

            return newList;
        }

        public bool IsCoop()
        {
            return CoopData != null;
        }

        public bool IsPVP()
        {
            return PVPData != null;
        }

        public bool IsSteamIdKicked(string steamId)
        {
            // Matches by suffix: a kick entry of 42 marks any id ending in "42", such as "9042".
            return KickList.Exists(ending => steamId.EndsWith(ending.ToString()));
        }

        //Create the pvp settings
        public PlayerData.PvPMissionSettings GetPVPSettings()
        {
            if (!IsPVP())
                return null;

            return new PlayerData.PvPMissionSettings(Map, Mode, PVPData);
        }
        //Create the coop settings
        public PlayerData.SandboxMissionSettings GetCoopSettings()
        {
            if (!IsCoop())
                return null;

            return new PlayerData.SandboxMissionSettings(Map, Mode, CoopData);
        }
    }
}
