/*
 * Builds a pregame room's player roster from a Photon hashtable in which keys 1 and 2 each hold a
 * per-team table of id to profile hashtable and key 3 holds an optional string.
 * CreateFromHashtable turns each profile hashtable into a PregameProfile. After that,
 * UpdatePlayerProfile, KickPlayer, GetProfileFor and GetSideFor edit or search the two team lists
 * by SteamId, always checking team 1 first. FindNameFromHastable reads a name straight from the
 * raw table without building profiles, and PregameProfile's static helpers read or write single
 * keys of a raw profile hashtable.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.LoadBalancing.GameCommon.DataClasses;

namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    public class PregameRoomDetails
    {
        public string BossId;
        public List<PregameProfile> team1;
        public List<PregameProfile> team2;

        public PregameRoomDetails() { }

        public int CurrentSize
        {
            // team1 and team2 are only created in CreateFromHashtable, so an instance made with
            // the bare constructor has no lists to count.
            get { return team1.Count + team2.Count; }
        }

        public static PregameRoomDetails CreateFromHashtable(Hashtable table)
        {
            PregameRoomDetails e = new PregameRoomDetails();
            e.team1 = new List<PregameProfile>();
            e.team2 = new List<PregameProfile>();

            // Either team key may be missing, in which case the matching list stays empty.
            // Profiles are added in the table's enumeration order, not in any stored order.
            if (table.ContainsKey((short)1))
            {
                Hashtable t1 = (Hashtable)table[(short)1];
                if (t1.Count > 0)
                {
                    foreach (var p1 in t1.Keys)
                    {
                        string pid1 = (string)p1;
                        PregameProfile profile = new PregameProfile((Hashtable)t1[p1]);
                        e.team1.Add(profile);
                    }
                }
            }
            if (table.ContainsKey((short)2))
            {
                Hashtable t2 = (Hashtable)table[(short)2];
                if (t2.Count > 0)
                {
                    foreach (var p2 in t2.Keys)
                    {
                        string pid2 = (string)p2;
                        PregameProfile profile = new PregameProfile((Hashtable)t2[p2]);
                        e.team2.Add(profile);
                    }
                }
            }

            if (table.ContainsKey((short)3))
            {
                e.BossId = (string)table[(short)3];
            }

            return e;
        }
        /// <summary>
        /// Compares the id only against the profile tables' keys, so a match needs the id that was
        /// used as the key. It returns the same key 8 value that PregameProfile reads as Name, and
        /// an unknown id gives an empty string.
        /// </summary>
        public static string FindNameFromHastable(Hashtable table, string playerSteamId)
        {
            if (table.ContainsKey((short)1))
            {
                Hashtable t1 = (Hashtable)table[(short)1];
                if (t1.Count > 0)
                {
                    foreach (var p1 in t1.Keys)
                    {
                        string pid1 = (string)p1;
                        if (playerSteamId == pid1)
                        {
                            return (string)((Hashtable)t1[p1])[(short)8];
                        }
                    }
                }
            }
            if (table.ContainsKey((short)2))
            {
                Hashtable t2 = (Hashtable)table[(short)2];
                if (t2.Count > 0)
                {
                    foreach (var p2 in t2.Keys)
                    {
                        string pid2 = (string)p2;
                        if (playerSteamId == pid2)
                        {
                            return (string)((Hashtable)t2[p2])[(short)8];
                        }
                    }
                }
            }


            return string.Empty;
        }

        public void UpdatePlayerProfile(string playerId, Hashtable newProfileData)
        {
            List<PregameProfile> profiles;
            // An id found in neither team leaves the roster unchanged.
            if (team1.Exists(p => p.SteamId == playerId))
                profiles = team1;
            else if (team2.Exists(p => p.SteamId == playerId))
                profiles = team2;
            else return;

            // The profile is replaced in place at the found index, so the player keeps their
            // position. The new SteamId comes from the new data and is not checked against
            // playerId.
            int findIndex = profiles.FindIndex(p => p.SteamId == playerId);
            PregameProfile newProfile = new PregameProfile(newProfileData);
            profiles[findIndex] = newProfile;
        }

        public void KickPlayer(string playerId)
        {
            // Removes every matching profile from both teams, and an unknown id is a no-op.
            team1.RemoveAll(p => p.SteamId == playerId);
            team2.RemoveAll(p => p.SteamId == playerId);
        }

        /// <summary>
        /// The out value is 1 or 2 alongside the found profile, or 0 alongside null when the id is
        /// in neither list. GetSideFor uses the same numbering.
        /// </summary>
        public PregameProfile GetProfileFor(string steamId, out int team)
        {
            PregameProfile profile = team1.Find(p => p.SteamId == steamId);

            if (profile != null)
            {
                team = 1;
                return profile;
            }

            profile = team2.Find(p => p.SteamId == steamId);

            if (profile != null)
            {
                team = 2;
                return profile;
            }

            team = 0;
            return null;
        }
        public int GetSideFor(string steamId)
        {
            if (team1.Exists(p => p.SteamId == steamId)) return 1;
            if (team2.Exists(p => p.SteamId == steamId)) return 2;
            return 0;
        }
    }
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
        public List<string> HeloModels = new List<string>();
        
        /// <summary>
        /// Keys 8, 0, 6 and 7 are cast to string and keys 1, 2 and 3 are unboxed to int with no
        /// presence check, so a profile hashtable must carry all of them.
        /// </summary>
        public PregameProfile(Hashtable hash)
        {
            Name = (string)hash[(short)8];
            SteamId = (string)hash[(short)0];
            Rank = (int)hash[(short)1];

            GamesPlayed = (int)hash[(short)2];
            GamesWon = (int)hash[(short)3];

            HelmetId = (string)hash[(short)6];
            PatchId = (string)hash[(short)7];

            // Only key 4 is tested before both award arrays are read. GetPartialUserProfile then
            // uses them as parallel arrays.
            if (hash.ContainsKey((short)4))
            {
                AwardId = (int[])hash[(short)4];
                AwardNum = (int[])hash[(short)5];
            }

            if (hash.ContainsKey((short)9))
            {
                HeloModels = new List<string>((string[])hash[(short)9]);
            }
        }

        /// <summary>
        /// Writes the same key 9 that the constructor reads HeloModels from. A null or empty array
        /// removes the key and returns false; otherwise the key is set and true is returned.
        /// </summary>
        public static bool UpdateHelicopterList(Hashtable playerData, string[] newHeloArray)
        {
            short key = 9;

            if (newHeloArray == null || newHeloArray.Length == 0)
            {
                playerData.Remove(key);
                return false;
            }

            // Add would throw on an existing key, so an existing entry is overwritten through the
            // indexer instead.
            if (playerData.ContainsKey(key))
            {
                playerData[key] = newHeloArray;
            }
            else
            {
                playerData.Add(key, newHeloArray);
            }

            return true;
        }

        public ServerCommon.DataClasses.GameUserProfile GetPartialUserProfile(int team)
        {
            ServerCommon.DataClasses.GameUserProfile p = new ServerCommon.DataClasses.GameUserProfile();
            p.SteamID = SteamId;
            p.Rank = Rank;
            p.GamesPlayed = GamesPlayed;
            p.GamesWon = GamesWon;

            if (AwardId != null && AwardId.Length > 0)
            {
                // AwardNum is indexed by AwardId's positions, so it must be at least as long as
                // AwardId.
                p.FavouriteAwards = new ServerCommon.DataClasses.GameUserAward[AwardId.Length];
                for (int i = 0; i < AwardId.Length; i++)
                {
                    p.FavouriteAwards[i] = new ServerCommon.DataClasses.GameUserAward(AwardId[i]);
                    p.FavouriteAwards[i].Num = AwardNum[i];
                }
            }
            else p.FavouriteAwards = null;

            p.IsFullProfile = false;
            p.Helmets = new ServerCommon.DataClasses.DatabaseHelmet[2];
            p.Helmets[0] = new ServerCommon.DataClasses.DatabaseHelmet();
            p.Helmets[1] = new ServerCommon.DataClasses.DatabaseHelmet();
            // team must be 1 or 2, because only Helmets[team - 1] is filled. For example, team 1
            // fills Helmets[0] with Team 0, and the other slot stays a default helmet.
            p.Helmets[team - 1].Team = team - 1;
            p.Helmets[team - 1].ModelID = HelmetId;
            p.Helmets[team - 1].PatchID = PatchId;
            p.Helmets[team - 1].FlagID = string.Empty;

            return p;
        }

        /// <summary>
        /// Reads key 1, as the constructor does for Rank, and returns 0 when the key is absent.
        /// </summary>
        public static int GetRank(Hashtable playerData)
        {
            short key = 1;
            if (playerData.ContainsKey(key))
            {
                return (int)playerData[key];
            }

            return 0;
        }

        /// <summary>
        /// Reads key 0, as the constructor does for SteamId, and returns an empty string when the
        /// key is absent.
        /// </summary>
        public static string GetSteamId(Hashtable playerData)
        {
            short key = 0;
            if (playerData.ContainsKey(key))
            {
                return (string)playerData[key];
            }

            return string.Empty;
        }
    }

}
