/*
 * Master server link state: waiting, starting, connected or offline.
 */
namespace CombatHelicopters.Enhanced
{
    public enum EnhancedMasterStatus
    {
        IsWaiting,
        IsStarting,
        IsConnected,
        IsOffline
    }
}
