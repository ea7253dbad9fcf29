// Stand-in for the game's Photon server (stubs/PhotonServer): what the server keeps of a signed-in identity, the
// profile it answers with.
using System.Collections.Generic;
using System.Linq;
using ServerCommon.DataClasses;

namespace GameServer
{
    public sealed class Account
    {
        public Account(string identity)
        {
            Identity = identity;
            NickName = identity;
        }

        public string Identity { get; }

        public string NickName;
        public int Rank = 1;
        public int RankProgress;
        public int Points;
        public int GamesPlayed;
        public int GamesWon;

        /// <summary>Bought tech tree items (the free ones are everyone's without buying).</summary>
        public List<int> ProgressItems = new List<int>();

        public List<GameUserAward> Awards = new List<GameUserAward>();
        public List<int> FavouriteAwards = new List<int>();

        /// <summary>The helmet equipped in each slot.</summary>
        public List<DatabaseHelmet> Helmets = new List<DatabaseHelmet>();

        /// <summary>The rank rose since the owner last asked for the profile.</summary>
        public bool RankRaised;

        public GameUserProfile ToProfile()
        {
            return new GameUserProfile
            {
                IsFullProfile = true,
                SteamID = Identity,
                Rank = Rank,
                RankProgress = RankProgress,
                Points = Points,
                GamesPlayed = GamesPlayed,
                GamesWon = GamesWon,
                Helmets = Helmets.ToArray(),
                ProgressItems = ProgressItems.ToArray(),
                Awards = Awards.ToArray(),
                FavouriteAwards = Awards.Where(a => FavouriteAwards.Contains(a.Id)).ToArray()
            };
        }

        public string ProfileJson()
        {
            return GameUserProfile.GetJson(ToProfile());
        }
    }
}
