/*
 * Callback signature that takes one HeliSnapshot to apply.
 */
namespace CombatHelicopters.Enhanced.Experimental.Interpolation
{
    public delegate void HeliObjectApplyState(HeliSnapshot snapshot);
}
