namespace CombatHelicopters.Common
{
    /// <summary>
    /// USSR is 0 and USA is 1, matching SquadronNationsDrawn.
    /// </summary>
    public enum EnhancedNation
    {
        USSR,
        USA
    }
}
