/*
 * Helicopter manufacturer; NotSpecified is 0, the value an unset field gets.
 */
namespace CombatHelicopters.HUD
{
    public enum EnhancedHelicopterManufacturer
    {
        NotSpecified,
        Mil,
        Kamov,
        Yakovlev,
        Bell,
        HughesMD,
        BoeingVertol,
        Sikorsky
    }
}
