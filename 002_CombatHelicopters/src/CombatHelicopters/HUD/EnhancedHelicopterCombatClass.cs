/*
 * Helicopter role; None is -1, and First is an alias for Reconnaissance (0).
 */
namespace CombatHelicopters.HUD
{
    public enum EnhancedHelicopterCombatClass
    {
        None = -1,
        Reconnaissance = 0,
        Transport = 1,
        Attack = 2,
        First = Reconnaissance
    }
}
