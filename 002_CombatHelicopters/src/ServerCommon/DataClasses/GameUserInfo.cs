/*
 * Player profile and award counters, converted to and from JSON with Newtonsoft.
 */
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    public class GameUserProfile
    {
        //Startup data
        public bool IsFullProfile;
        
        //Persistent data
        public string SteamID;
        public int Rank;
        public int RankProgress;
        public int Points;
        public int GamesPlayed;
        public int GamesWon;
        public DatabaseHelmet[] Helmets;
        public int[] ProgressItems;
        
        //Gameplay data
        public GameUserAward[] Awards;
        public GameUserAward[] FavouriteAwards;

        /// <summary>
        /// The zero-games case returns 0 because the float division would otherwise give NaN; for
        /// example, 3 wins out of 4 games gives 0.75.
        /// </summary>
        public float Winrate => GamesPlayed == 0 ? 0 : (float) GamesWon / GamesPlayed;

        public static string GetJson(GameUserProfile profile)
        {
            return JsonConvert.SerializeObject(profile);
        }
        
        public static GameUserProfile FromJson(string json)
        {
            return JsonConvert.DeserializeObject<GameUserProfile>(json);
        }
        
        public override string ToString()
        {
            // Prints the SteamID in brackets followed by the number of games played.
            return string.Format("[{0}] Games: {1}", SteamID, GamesPlayed);
        }

        public bool ForceMute;
    }

    public class GameUserAward
    {
        public int Id;
        public int Num;

        /// <summary>
        /// A new award starts with a count of 1, and Increae adds one for each further grant.
        /// </summary>
        public GameUserAward(int awardId)
        {
            Id = awardId;
            Num = 1;
        }

        public void Increae()
        {
            Num++;
        }
    }
}
