/*
 * Authorization result: success, failure, or failure to initialize the backend.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public enum EnhancedAuthorizationRespond
    {
        Success,
        Failed,
        BackendInitializationFailed
    }
}
