/*
 * Aerodrome load progress: NotLoaded (0), Loading, then Loaded.
 */
namespace CombatHelicopters.Enhanced.Aerodrome
{
    public enum EnhancedAerodromeState
    {
        NotLoaded,
        Loading,
        Loaded
    }
}
