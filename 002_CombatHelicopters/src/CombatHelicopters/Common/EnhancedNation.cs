namespace CombatHelicopters.Common
{
    /// <summary>
    /// USSR is 0 and USA is 1, matching SquadronNationsDrawn.
    /// </summary>
    public enum EnhancedNation
    {
        USSR,
        USA,

        /// <summary>
        /// The nations of team A and team B.
        /// </summary>
        EnhancedNationTeamA = USSR,
        EnhancedNationTeamB = USA
    }
}
