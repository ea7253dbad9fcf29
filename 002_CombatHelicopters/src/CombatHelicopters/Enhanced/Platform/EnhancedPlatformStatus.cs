/*
 * Platform sign-in state: unauthorized, authorizing, authorized or offline.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public enum EnhancedPlatformStatus
    {
        UnAuthorized,
        IsAuthorizing,
        IsAuthorized,
        IsOffline
    }
}
