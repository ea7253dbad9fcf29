namespace CombatHelicopters.Common
{
    public enum EnhancedNationTeam
    {
        /// <summary>
        /// Unknown is 0, so an unset team reads as Unknown.
        /// </summary>
        Unknown,
        TeamA,
        TeamB,

        /// <summary>
        /// Other names the files use: no team (also observers, and the player's own marker), the
        /// Soviet and US sides of team A, and USSR for team B.
        /// </summary>
        None = Unknown,
        NONE = Unknown,
        NoTeam = Unknown,
        Neutral = Unknown,
        NEUTRAL = Unknown,
        TeamNeutral = Unknown,
        Observer = Unknown,
        Player = Unknown,
        Soviet = TeamA,
        US = TeamA,
        USSR = TeamB
    }
}
