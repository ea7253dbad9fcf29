// Stand-in for the game's Photon server (stubs/PhotonServer): a pregame, the pre-match room where players choose their
// side and helicopters before the battle, kept under the keys the game's PregameRoom and PregameRoomDetails read.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.LoadBalancing.GameCommon.DataClasses;

namespace GameServer
{
    public sealed class Pregame
    {
        public Pregame(string name, Hashtable settings, string bossId)
        {
            Name = name;
            Settings = settings;
            BossId = bossId;
        }

        public string Name { get; }

        /// <summary>Map, mode, generation, password, maximum size, co-op or PvP settings, prototypes (PregamePublicField keys).</summary>
        public Hashtable Settings { get; set; }

        public string BossId { get; set; }

        public List<ServerPeer> Team1 { get; } = new List<ServerPeer>();
        public List<ServerPeer> Team2 { get; } = new List<ServerPeer>();

        /// <summary>The helicopters each member chose.</summary>
        public Dictionary<ServerPeer, string[]> Helicopters { get; } = new Dictionary<ServerPeer, string[]>();

        /// <summary>The kicked identities' endings, as the game's PregameRoom matches them.</summary>
        public List<int> KickList { get; } = new List<int>();

        public IEnumerable<ServerPeer> Members => Team1.Concat(Team2);

        public int MaxSize => (int)Settings[(short)PregamePublicField.MAX_SIZE];

        public bool IsCoop => Settings.ContainsKey((short)PregamePublicField.COOP);

        /// <summary>A side holds half the players in PvP, all of them in co-op.</summary>
        public bool HasSlot(int side, ServerPeer joining)
        {
            var team = side == 1 ? Team1 : Team2;
            return team.Count(p => p != joining) < (IsCoop ? MaxSize : MaxSize / 2);
        }

        /// <summary>The pregame as the lobby lists it: its settings, the members' names by side and the kick list.</summary>
        public Hashtable Listing()
        {
            var listing = new Hashtable();
            foreach (var entry in Settings) listing[entry.Key] = entry.Value;
            listing[(short)PregamePublicField.TEAM1] = Team1.Select(p => p.NickName).ToArray();
            listing[(short)PregamePublicField.TEAM2] = Team2.Select(p => p.NickName).ToArray();
            listing[(short)PregamePublicField.KICKLIST] = KickList.ToArray();
            return listing;
        }

        /// <summary>The members' profiles by side, keyed by identity, and the boss (short 1, 2, 3).</summary>
        public Hashtable Details()
        {
            return new Hashtable
            {
                [(short)1] = Profiles(Team1),
                [(short)2] = Profiles(Team2),
                [(short)3] = BossId
            };
        }

        private Hashtable Profiles(List<ServerPeer> team)
        {
            var profiles = new Hashtable();
            foreach (var peer in team) profiles[peer.Account.Identity] = Profile(peer);
            return profiles;
        }

        /// <summary>A member's profile: its identity, rank, games, name and chosen helicopters (ProfileFieldID keys).</summary>
        public Hashtable Profile(ServerPeer peer)
        {
            var account = peer.Account;
            var profile = new Hashtable
            {
                [(short)ProfileFieldID.SteamID] = account.Identity,
                [(short)ProfileFieldID.Rank] = account.Rank,
                [(short)ProfileFieldID.GamesPlayed] = account.GamesPlayed,
                [(short)ProfileFieldID.GamesWon] = account.GamesWon,
                [(short)ProfileFieldID.Name] = peer.NickName
            };
            if (Helicopters.TryGetValue(peer, out var models)) PregameProfile.UpdateHelicopterList(profile, models);
            return profile;
        }
    }
}
