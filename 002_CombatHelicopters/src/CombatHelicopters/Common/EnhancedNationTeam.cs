namespace CombatHelicopters.Common
{
    public enum EnhancedNationTeam
    {
        /// <summary>
        /// Unknown is 0, so an unset team reads as Unknown.
        /// </summary>
        Unknown,
        TeamA,
        TeamB
    }
}
