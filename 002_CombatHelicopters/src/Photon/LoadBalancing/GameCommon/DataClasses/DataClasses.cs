/*
 * Turns the Photon tables that describe pregame lobby rooms into typed objects and answers
 * questions about them, and picks the awards a player qualifies for from award definitions loaded
 * as JSON. PregameRoom reads a room's public fields from either a byte-keyed dictionary or a
 * short-keyed Hashtable, and GetListFromHashtable builds one room for each entry of a map keyed by
 * room name. PregameRoomDetails reads the per-team player maps into PregameProfile lists, then
 * keeps those lists current through profile updates and kicks. PregameProfile can also become a
 * partial GameUserProfile with one team's helmet filled in. AwardsManager holds one AwardData and
 * filters its active awards against a stat-event array and the player's earned awards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using CombatHelicopters.Common;
using ServerCommon.DataClasses;


namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public class SharedConstants
    {

    }

    /// <summary>
    /// Public view of one pregame room. A room flagged as removed gets only WasRemoved = true and
    /// keeps every other field at its default, so Team1, Team2 and KickList stay null and
    /// CurrentSize would throw on it.
    /// </summary>
    public class PregameRoom
    {
        public string PregameName;
        public string Map;
        public string Mode;
        public int Generation;
        public List<string> Team1;
        public List<string> Team2;
        public int MaxSize;
        /// <summary>
        /// Counts both team lists, for example 3 + 2 = 5, and can be compared with MaxSize.
        /// </summary>
        public int CurrentSize { get { return this.Team1.Count + this.Team2.Count; } }

        /// <summary>
        /// Both hashes start as empty strings, so a missing key still leaves a non-null value.
        /// </summary>
        public string Hash1 = "";
        public string Hash2 = "";

        /// <summary>
        /// These arrays stay null when their key is absent, and IsCoop and IsPVP test exactly that
        /// null, so a room can be coop, PvP, both or neither.
        /// </summary>
        public int[] CoopData;
        public int[] PVPData;

        /// <summary>
        /// Holds integers that IsSteamIdKicked matches against the end of a steam id's text.
        /// </summary>
        public List<int> KickList;

        public bool WasRemoved { get;  }

        public bool AllowPrototypes;
        /// <summary>
        /// Reads from a dictionary keyed by PregamePublicField values cast to byte. Map, Mode,
        /// MaxSize and Generation are indexed without a presence check, so the dictionary throws if
        /// any of them is missing.
        /// </summary>
        public PregameRoom(string preName, Dictionary<byte, System.Object> data)
        {
            // The removal flag is checked first so that a removed room needs none of the other
            // fields.
            if (data.ContainsKey((byte)PregamePublicField.REMOVED))
            {
                this.WasRemoved = true;
                return;
            }

            this.Map = (string)data[(byte)PregamePublicField.MAP];
            this.Mode = (string)data[(byte)PregamePublicField.MODE];
            this.MaxSize = (int)data[(byte)PregamePublicField.MAX_SIZE];
            this.Generation = (int)data[(byte)PregamePublicField.GENERATION];
            if (data.ContainsKey((byte)PregamePublicField.HASH1))
            {
                this.Hash1 = (string)data[(byte)PregamePublicField.HASH1];
            }
            if (data.ContainsKey((byte)PregamePublicField.HASH2))
            {
                this.Hash2 = (string)data[(byte)PregamePublicField.HASH2];
            }
            // The team arrays are copied into new lists. A missing team key gives an empty list,
            // so Team1 and Team2 are non-null for every room that was not removed.
            if (data.ContainsKey((byte)PregamePublicField.TEAM1))
            {
                this.Team1 = new List<string>((string[])data[(byte)PregamePublicField.TEAM1]);
            }
            else
            {
                this.Team1 = new List<string>();
            }
            if (data.ContainsKey((byte)PregamePublicField.TEAM2))
            {
                this.Team2 = new List<string>((string[])data[(byte)PregamePublicField.TEAM2]);
            }
            else
            {
                this.Team2 = new List<string>();
            }
            if (data.ContainsKey((byte)PregamePublicField.COOP))
            {
                this.CoopData = (int[])data[(byte)PregamePublicField.COOP];
            }
            if (data.ContainsKey((byte)PregamePublicField.PVP))
            {
                this.PVPData = (int[])data[(byte)PregamePublicField.PVP];
            }
            if (data.ContainsKey((byte)PregamePublicField.KICKLIST))
            {
                this.KickList = new List<int>((int[])data[(byte)PregamePublicField.KICKLIST]);
            }
            else
            {
                this.KickList = new List<int>();
            }

            if (data.ContainsKey((byte)PregamePublicField.ALLOW_PROTOTYPES))
            {
                // Only the value 1 turns prototypes on; any other int, or a missing key, leaves
                // the flag false.
                this.AllowPrototypes = ((int)data[(byte)PregamePublicField.ALLOW_PROTOTYPES]) == 1;
            }
        }

        /// <summary>
        /// Uses the same field layout as the dictionary constructor, but the keys are cast to short
        /// to match Photon Hashtables, and this overload also records the room name passed in.
        /// </summary>
        public PregameRoom(string preName, Hashtable table)
        {
            PregameName = preName;

            if (table.ContainsKey((short)PregamePublicField.REMOVED))
            {
                this.WasRemoved = true;
                return;
            }

            this.Map = (string)table[(short)PregamePublicField.MAP];
            this.Mode = (string)table[(short)PregamePublicField.MODE];
            this.MaxSize = (int)table[(short)PregamePublicField.MAX_SIZE];
            this.Generation = (int)table[(short)PregamePublicField.GENERATION];
            if (table.ContainsKey((short)PregamePublicField.HASH1))
            {
                this.Hash1 = (string)table[(short)PregamePublicField.HASH1];
            }
            if (table.ContainsKey((short)PregamePublicField.HASH2))
            {
                this.Hash2 = (string)table[(short)PregamePublicField.HASH2];
            }
            if (table.ContainsKey((short)PregamePublicField.TEAM1))
            {
                this.Team1 = new List<string>((string[])table[(short)PregamePublicField.TEAM1]);
            }
            else
            {
                this.Team1 = new List<string>();
            }
            if (table.ContainsKey((short)PregamePublicField.TEAM2))
            {
                this.Team2 = new List<string>((string[])table[(short)PregamePublicField.TEAM2]);
            }
            else
            {
                this.Team2 = new List<string>();
            }
            if (table.ContainsKey((short)PregamePublicField.COOP))
            {
                this.CoopData = (int[])table[(short)PregamePublicField.COOP];
            }
            if (table.ContainsKey((short)PregamePublicField.PVP))
            {
                this.PVPData = (int[])table[(short)PregamePublicField.PVP];
            }
            if (table.ContainsKey((short)PregamePublicField.KICKLIST))
            {
                this.KickList = new List<int>((int[])table[(short)PregamePublicField.KICKLIST]);
            }
            else
            {
                this.KickList = new List<int>();
            }

            if (table.ContainsKey((short)PregamePublicField.ALLOW_PROTOTYPES))
            {
                this.AllowPrototypes = ((int)table[(short)PregamePublicField.ALLOW_PROTOTYPES]) == 1;
            }

        }



        /// <summary>
        /// Expects each key to be a string room name and each value a nested Hashtable of that
        /// room's fields; a key of any other type makes the cast throw. A null or empty table gives
        /// an empty dictionary rather than null.
        /// </summary>
        public static Dictionary<string, PregameRoom> GetListFromHashtable(Hashtable table)
        {
            Dictionary<string, PregameRoom> toRet = new Dictionary<string, PregameRoom>();
            if ((object)table != null && table.Count > 0)
            {
                foreach (object k in table.Keys)
                {
                    string key = (string)k;
                    PregameRoom room = new PregameRoom(key, (Hashtable)table[k]);
                    toRet.Add(key, room);
                }
            }

            return toRet;
        }

        public bool IsCoop()
        {
            return this.CoopData != null;
        }

        public bool IsPVP()
        {
            return this.PVPData != null;
        }

        /// <summary>
        /// A steam id counts as kicked when it ends with the decimal text of any kick-list entry.
        /// For example, KickList {345} matches "...12345". An empty list matches nothing.
        /// </summary>
        public bool IsSteamIdKicked(string steamId)
        {
            return this.KickList.Exists(ending => steamId.EndsWith(ending.ToString()));
        }

        /// <summary>
        /// Returns null for rooms without PvP data; otherwise wraps Map, Mode and PVPData into PvP
        /// mission settings.
        /// </summary>
        public PlayerData.PvPMissionSettings GetPVPSettings()
        {
            if (!this.IsPVP())
            {
                return null;
            }
            return new PlayerData.PvPMissionSettings(this.Map, this.Mode, this.PVPData);
        }

        /// <summary>
        /// Returns null for rooms without coop data; otherwise wraps Map, Mode and CoopData into
        /// sandbox mission settings.
        /// </summary>
        public PlayerData.SandboxMissionSettings GetCoopSettings()
        {
            if (!this.IsCoop())
            {
                return null;
            }
            return new PlayerData.SandboxMissionSettings(this.Map, this.Mode, this.CoopData);
        }
    }

    /// <summary>
    /// Inside view of a room: full player profiles per team and the boss id. Build it through
    /// CreateFromHashtable, because the parameterless constructor leaves both team lists null and
    /// CurrentSize would then throw.
    /// </summary>
    public class PregameRoomDetails
    {
        public PregameRoomDetails()
        {
        }


        public string BossId;

        public List<PregameProfile> team1;
        public List<PregameProfile> team2;

        public int CurrentSize { get { return this.team1.Count + this.team2.Count; } }

        /// <summary>
        /// Each team entry maps a steam id key to a profile Hashtable; only the value is used, and
        /// the profile's own SteamID field becomes its id. List order follows Hashtable
        /// enumeration. A missing team key gives an empty list, and a missing boss key leaves
        /// BossId null.
        /// </summary>
        public static PregameRoomDetails CreateFromHashtable(Hashtable table)
        {
            PregameRoomDetails detailed = new PregameRoomDetails();

            detailed.team1 = new List<PregameProfile>();
            detailed.team2 = new List<PregameProfile>();

            if (table.ContainsKey((short)PregameInsideField.TEAM1_DETAILED))
            {
                Hashtable profiles = (Hashtable)table[(short)PregameInsideField.TEAM1_DETAILED];
                if (profiles.Count > 0)
                {
                    foreach (object k in profiles.Keys)
                    {
                        string key = (string)k;
                        PregameProfile prof = new PregameProfile((Hashtable)profiles[k]);
                        detailed.team1.Add(prof);
                    }
                }
            }

            if (table.ContainsKey((short)PregameInsideField.TEAM2_DETAILED))
            {
                Hashtable profiles = (Hashtable)table[(short)PregameInsideField.TEAM2_DETAILED];
                if (profiles.Count > 0)
                {
                    foreach (object k in profiles.Keys)
                    {
                        string key = (string)k;
                        PregameProfile prof = new PregameProfile((Hashtable)profiles[k]);
                        detailed.team2.Add(prof);
                    }
                }
            }

            if (table.ContainsKey((short)PregameInsideField.BOSS_STEAM_ID))
            {
                detailed.BossId = (string)table[(short)PregameInsideField.BOSS_STEAM_ID]; ;
            }

            return detailed;
        }

        /// <summary>
        /// Reads a player's name straight from the raw table without building profiles, searching
        /// team 1 before team 2. Returns "" when neither team holds the id.
        /// </summary>
        public static string FindNameFromHastable(Hashtable table, string playerSteamId)
        {
            if (table.ContainsKey((short)PregameInsideField.TEAM1_DETAILED))
            {
                Hashtable profiles = (Hashtable)table[(short)PregameInsideField.TEAM1_DETAILED];
                if (profiles.Count > 0)
                {
                    foreach (object k in profiles.Keys)
                    {
                        string key = (string)k;
                        if (playerSteamId == key)
                        {
                            return (string)((Hashtable)profiles[k])[(short)ProfileFieldID.Name];
                        }
                    }
                }
            }
            if (table.ContainsKey((short)PregameInsideField.TEAM2_DETAILED))
            {
                Hashtable profiles = (Hashtable)table[(short)PregameInsideField.TEAM2_DETAILED];

                if (profiles.Count > 0)
                {
                    foreach (object k in profiles.Keys)
                    {
                        string key = (string)k;
                        if (playerSteamId == key)
                        {
                            return (string)((Hashtable)profiles[k])[(short)ProfileFieldID.Name];
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Team 1 is checked first. The new profile replaces the old one at the same index in the
        /// same list, so the player keeps their side and position. An unknown id leaves both teams
        /// unchanged.
        /// </summary>
        public void UpdatePlayerProfile(string playerId, Hashtable newProfileData)
        {
            List<PregameProfile> team;
            if (this.team1.Exists(p => p.SteamId == playerId))
            {
                team = team1;
            }
            else if (this.team2.Exists(p => p.SteamId == playerId))
            {
                team = team2;
            }
            else
            {
                // Doesn't exist, returning
                return;
            }
            int index = team.FindIndex(p => p.SteamId == playerId);
            PregameProfile newProf = new PregameProfile(newProfileData);
            team[index] = newProf;
        }

        public void KickPlayer(string playerId)
        {
            // Removes every entry with this id from both teams; an id that is not present changes
            // nothing.
            this.team1.RemoveAll(p => p.SteamId == playerId);
            this.team2.RemoveAll(p => p.SteamId == playerId);
        }

        /// <summary>
        /// The out parameter is set on every path: TeamA for team1, TeamB for team2, and Unknown
        /// together with a null result when the id is in neither list.
        /// </summary>
        public PregameProfile GetProfileFor(string steamId, out EnhancedNationTeam team)
        {
            PregameProfile toRet = this.team1.Find(p => p.SteamId == steamId);

            if (toRet != null)
            {
                team = EnhancedNationTeam.TeamA;
                return toRet;
            }

            toRet = this.team2.Find(p => p.SteamId == steamId); ;
            if (toRet != null)
            {
                team = EnhancedNationTeam.TeamB;
                return toRet;
            }

            team = EnhancedNationTeam.Unknown;
            return null;
        }

        /// <summary>
        /// Uses the same team lookup as GetProfileFor but skips fetching the profile.
        /// </summary>
        public EnhancedNationTeam GetSideFor(string steamId)
        {
            if (team1.Exists(p => p.SteamId == steamId)){
                return EnhancedNationTeam.TeamA;
            }
            if (team2.Exists(p => p.SteamId == steamId))
            {
                return EnhancedNationTeam.TeamB;
            }

            return EnhancedNationTeam.Unknown;
        }
    }

    /// <summary>
    /// Lobby-level player profile read from a short-keyed profile Hashtable.
    /// </summary>
    public class PregameProfile
    {
        public string Name;
        public string SteamId;
        public int Rank;
        public int GamesPlayed;
        public int GamesWon;

        public int[] AwardId;
        public int[] AwardNum;

        public string HelmetId;
        public string PatchId;

        /// <summary>
        /// Starts as an empty list, so it is never null even when the profile carries no helicopter
        /// key.
        /// </summary>
        public List<string> HeloModels = new List<string>();

        /// <summary>
        /// Edits a raw player Hashtable, not a PregameProfile. A null or empty array removes the
        /// helicopter key and returns false. Any other array is stored under that key, replacing or
        /// adding it, and the method returns true.
        /// </summary>
        public static bool UpdateHelicopterList(Hashtable playerData, string[] newHeloArray)
        {

            short id = (short)ProfileFieldID.Helicopters;

            if (newHeloArray == null || newHeloArray.Length == 0)
            {
                playerData.Remove(id);
                return false;
            }

            if (playerData.ContainsKey((short)ProfileFieldID.Helicopters))
            {
                playerData[id] = newHeloArray;
            }
            else
            {
                playerData.Add(id, newHeloArray);
            }

            return true;
        }

        /// <summary>
        /// Name, SteamID, Rank, GamesPlayed and GamesWon are read without a presence check, and the
        /// three counters are unboxed, so they must be present as ints. AwardNum is read only when
        /// AwardId exists and must then be present as well.
        /// </summary>
        public PregameProfile(Hashtable hash)
        {
            this.Name = (string)hash[(short)ProfileFieldID.Name];
            this.SteamId = (string)hash[(short)ProfileFieldID.SteamID];
            this.Rank = (int)hash[(short)ProfileFieldID.Rank];
            this.GamesPlayed = (int)hash[(short)ProfileFieldID.GamesPlayed];
            this.GamesWon = (int)hash[(short)ProfileFieldID.GamesWon];
            if (hash.ContainsKey((short)ProfileFieldID.Helmet))
            {
                this.HelmetId = (string)hash[(short)ProfileFieldID.Helmet];
            }
            if (hash.ContainsKey((short)ProfileFieldID.Patch))
            {
                this.PatchId = (string)hash[(short)ProfileFieldID.Patch];
            }
            if (hash.ContainsKey((short)ProfileFieldID.AwardId))
            {
                this.AwardId = (int[])hash[(short)ProfileFieldID.AwardId];
                this.AwardNum = (int[])hash[(short)ProfileFieldID.AwardNum];
            }

            if (hash.ContainsKey((short)ProfileFieldID.Helicopters))
            {
                this.HeloModels = new List<string>((string[])hash[(short)ProfileFieldID.Helicopters]);
            }
        }

        /// <summary>
        /// The team argument must be 1 or 2 because it selects helmet slot team - 1. For example,
        /// team 2 fills Helmets[1] with Team = 1 and leaves Helmets[0] as a blank DatabaseHelmet.
        /// Any other value throws an index error.
        /// </summary>
        public GameUserProfile GetPartialUserProfile(int team)
        {
            GameUserProfile toRet = new GameUserProfile();
            toRet.SteamID = SteamId;
            toRet.Rank = Rank;
            toRet.GamesPlayed = GamesPlayed;
            toRet.GamesWon = GamesWon;

            // A null or empty AwardId gives null FavouriteAwards rather than an empty array.
            // AwardNum is read at the same index, so it must be at least as long as AwardId.
            if (AwardId != null && AwardId.Length > 0)
            {
                toRet.FavouriteAwards = new GameUserAward[AwardId.Length];
                for (int i = 0, l = AwardId.Length; i < l; i++)
                {
                    toRet.FavouriteAwards[i] = new GameUserAward(AwardId[i]);
                    toRet.FavouriteAwards[i].Num = AwardNum[i];
                }
            }
            else
            {
                toRet.FavouriteAwards = null;
            }

            // Marks the result as built only from lobby data, not as a full profile.
            toRet.IsFullProfile = false;

            toRet.Helmets = new DatabaseHelmet[2];
            toRet.Helmets[0] = new DatabaseHelmet();
            toRet.Helmets[1] = new DatabaseHelmet();
            toRet.Helmets[team - 1].Team = team - 1;
            toRet.Helmets[team - 1].ModelID = HelmetId;
            toRet.Helmets[team - 1].PatchID = PatchId;
            toRet.Helmets[team - 1].FlagID = "";
            return toRet;
        }

        /// <summary>
        /// Returns 0 when the profile has no rank key.
        /// </summary>
        public static int GetRank(Hashtable playerData)
        {
            if (playerData.ContainsKey((short)ProfileFieldID.Rank))
            {
                return (int)playerData[(short)ProfileFieldID.Rank];
            }
            else
            {
                return 0;

            }
        }

        /// <summary>
        /// Returns an empty string when the profile has no steam id key.
        /// </summary>
        public static string GetSteamId(Hashtable playerData)
        {
            if (playerData.ContainsKey((short)ProfileFieldID.SteamID))
            {
                return (string)playerData[(short)ProfileFieldID.SteamID];
            }
            else
            {
                return "";
            }
        }
    }

    
}

namespace ServerCommon.DataClasses
{
    // awards json object
    public class AwardData
    {
        /// <summary>
        /// Filled by Newtonsoft from the JSON. It may be null, which ParsePossibleAwards tolerates
        /// but GetAwardId and GetAward do not.
        /// </summary>
        public List<AwardCriteria> Awards;
    }

    // award json object
    public class AwardCriteria: GameDataPiece
    {
        public int AwardId;

        public string Name;

        public string Type;

        /// <summary>
        /// Holds the Name of the award that this one supersedes; ParsePossibleAwards uses it to
        /// drop that earlier stage.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Previous_Stage")]
        public string PreviousStage;

        /// <summary>
        /// Each entry asks for statEvents[Event] &gt;= Amount.
        /// </summary>
        public List<StatEventAmount> Criteria;

        public List<AwardAmount> RequiredAwards;

        public bool Active;

        public bool Promotion;

        /// <summary>
        /// The default of -1, and also 0, means every criterion must hold. A positive value means
        /// that many criteria are enough.
        /// </summary>
        public int PartialAmount = -1;
    }

    public class StatEventAmount
    {
        public int Event;

        public int Amount;
    }

    public class AwardAmount
    {
        public int AwardId;
        public int Amount;
    }

    // handles awards
    public class AwardsManager
    {

        /// <summary>
        /// Stays null until ProcessAwards runs, which the parameterless constructor never does.
        /// </summary>
        public AwardData AwardsInfo { get; private set; }

        public AwardsManager()
        {

        }

        /// <summary>
        /// Deserializes the JSON text into AwardData and hands it to the AwardData constructor.
        /// </summary>
        public AwardsManager(string jsonData) : this( Newtonsoft.Json.JsonConvert.DeserializeObject<AwardData>(jsonData))
        {
        
        }

        public AwardsManager(AwardData awards)
        {
            this.ProcessAwards(awards);
        }

        /// <summary>
        /// Returns the active awards the player now qualifies for. statEvents is indexed by event
        /// id and must cover every Event named in the criteria. existingAwards holds the counts
        /// earned before, and earnedAwardIds holds the awards earned in this evaluation.
        /// </summary>
        public List<AwardCriteria> ParsePossibleAwards(int[] statEvents, List<GameUserAward> existingAwards, List<int> earnedAwardIds)
        {
            List<AwardCriteria> posawards = new List<AwardCriteria>();

            if ((AwardsInfo != null) && (AwardsInfo.Awards != null))
            {
                foreach (AwardCriteria ac in AwardsInfo.Awards)
                {
                    if (!ac.Active)
                    {
                        // ignore, not active award
                        continue;
                    }

                    bool eligable = false;

                    // Partial mode: for example, with PartialAmount 2 and three criteria of which
                    // two are met, satisfiedCount is 2 and the award is eligible.
                    if (ac.PartialAmount > 0)
                    {
                        int satisfiedCount = 0;
                        foreach (StatEventAmount ev in ac.Criteria)
                        {
                            if (statEvents[ev.Event] >= ev.Amount)
                            {
                                satisfiedCount++;
                            }
                        }

                        if (satisfiedCount >= ac.PartialAmount)
                        {
                            eligable = true;
                        }
                    }
                    else
                    {

                        // All-criteria mode stops at the first unmet criterion. An empty Criteria
                        // list leaves eligable false, so such an award is never picked in this
                        // mode.
                        foreach (StatEventAmount ev in ac.Criteria)
                        {
                            if (statEvents[ev.Event] >= ev.Amount)
                            {
                                // Satisfied
                                eligable = true;
                                continue;
                            }
                            else
                            {
                                eligable = false;
                                break;
                            }
                        }
                    }

                    
                    // Each required award must reach its Amount. For example, award 5 needed 3
                    // times, with a stored Num of 2 and 5 in earnedAwardIds, gives 2 + 1 = 3 and
                    // counts as satisfied.
                    if (eligable && (ac.RequiredAwards != null) && (ac.RequiredAwards.Count > 0))
                    {
                        int satisfied = 0;
                        foreach (AwardAmount required in ac.RequiredAwards)
                        {
                            int earnedAmount = 0;
                            // Only the first stored entry with the id is counted, and
                            // earnedAwardIds adds at most one no matter how often the id appears
                            // in it.
                            if (existingAwards.Exists(aw => aw.Id == required.AwardId))
                            {
                                earnedAmount += existingAwards.Find(aw => aw.Id == required.AwardId).Num;
                            }

                            if (earnedAwardIds.Contains(required.AwardId))
                            {
                                earnedAmount++;
                            }

                            if (earnedAmount >= required.Amount)
                            {
                                satisfied++;
                            }
                        }

                        if (satisfied < ac.RequiredAwards.Count)
                        {
                            // not enough required awards
                            eligable = false;
                        }
                    }

                    if (eligable)
                    {
                        posawards.Add(ac);
                    }
                }

                // if we have possible awards, filter-out these which are prerequisites to more prestigious ones
                List<AwardCriteria> candidates = new List<AwardCriteria>(posawards);
                // The predicate checks the unchanged copy, so every candidate's PreviousStage is
                // seen even while entries are being removed. For example, if Silver names Bronze
                // as its previous stage and both qualify, Bronze is dropped and only Silver is
                // returned.
                posawards.RemoveAll(a => (candidates.Exists(na => na.PreviousStage == a.Name)));
            }
            return posawards;
        }

        public void ProcessAwards(AwardData awards)
        {
            this.AwardsInfo = awards;
        }

        /// <summary>
        /// Returns 0 when no award has this name. AwardsInfo and its Awards list must already be
        /// set.
        /// </summary>
        public int GetAwardId(string name)
        {
            int toRet = 0;

            AwardCriteria aw = this.AwardsInfo.Awards.Find(a => a.Name == name);
            if (aw != null)
            {
                toRet = aw.AwardId;
            }


            return toRet;
        }

        /// <summary>
        /// Returns null when no award has this id, and it needs the same loaded AwardsInfo as
        /// GetAwardId.
        /// </summary>
        public AwardCriteria GetAward(int id)
        {
            return this.AwardsInfo.Awards.Find(a => a.AwardId == id);
        }

    }

}
