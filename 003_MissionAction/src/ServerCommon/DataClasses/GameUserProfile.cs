/*
 * Player profile as exchanged in JSON, with stats, helmets, progress items and awards, plus a
 * derived win rate. GameUserAward is an award id with a count. AwardsManager reads that count to
 * check required earlier awards.
 */
namespace ServerCommon.DataClasses
{
    public class GameUserProfile
    {
        public bool IsFullProfile = false;
        public string SteamID;
        public int Rank;
        public int RankProgress;
        public int Points;
        public int GamesPlayed;
        public int GamesWon;
        
        public DatabaseHelmet[] Helmets;
        public int[] ProgressItems;
        public GameUserAward[] Awards;
        public GameUserAward[] FavouriteAwards;
        public bool ForceMute;

        public float Winrate
        {
            get
            {
                // Guards against dividing by zero, so zero games gives 0. With 3 wins in 4 games
                // the rate is 0.75.
                return GamesPlayed == 0 ? 0 : (float)GamesWon / GamesPlayed;
            }
        }

        public static string GetJson(GameUserProfile profile)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(profile);
        }
        public static GameUserProfile FromJson(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<GameUserProfile>(json);
        }

        public override string ToString()
        {
            return string.Format("[{0}] Games: {1}", SteamID, GamesPlayed);
        }
    }


    public class GameUserAward
    {
        public int Id;
        public int Num;

        /// <summary>
        /// A new award starts at a count of 1, and Increae adds one each time the award is earned
        /// again.
        /// </summary>
        public GameUserAward(int awardId)
        {
            Id = awardId;
            Num = 1;
        }

        public void Increae()
        {
            Num += 1;
        }
    }
}
