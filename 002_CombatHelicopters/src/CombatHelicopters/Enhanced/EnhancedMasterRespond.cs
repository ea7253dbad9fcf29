/*
 * Master server reply: success, failure, invalid version, or can't reach.
 */
namespace CombatHelicopters.Enhanced
{
    public enum EnhancedMasterRespond
    {
        Success,
        Failed,
        InvalidVersion,
        CantReach
    }
}
