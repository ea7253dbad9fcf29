/*
 * Handler signature that receives the aerodrome's current loading state.
 */
namespace CombatHelicopters.Enhanced.Aerodrome
{
    public delegate void AerodromeLoaded(EnhancedAerodromeState aerodromeState);
}
