/*
 * Adds nothing to the base weapon indicator; all its display behaviour is inherited.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
    public class RadioSpotterIndicator : WeaponIndicator
    {
    }
}
