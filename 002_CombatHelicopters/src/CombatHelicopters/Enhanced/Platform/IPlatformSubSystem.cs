/*
 * Lifecycle hooks for every platform sub-system: OnCreate and OnDestroy.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformSubSystem
    {
        void OnCreate();
        void OnDestroy();
    }
}
