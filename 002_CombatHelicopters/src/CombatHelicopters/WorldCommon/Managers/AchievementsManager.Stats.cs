namespace CombatHelicopters.WorldCommon.Managers
{
    public sealed partial class AchievementsManager
    {
        /// <summary>
        /// Float stats, kept beside StatI; the game defines none yet.
        /// </summary>
        public enum StatF : int
        {
        };

        /// <summary>
        /// Average-rate stats (a value over a duration); the game defines none yet.
        /// </summary>
        public enum StatA : int
        {
        };
    }
}
