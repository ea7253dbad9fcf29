/*
 * Callback signature that takes a HeliSnapshot and an isFirst flag.
 */
namespace CombatHelicopters.Enhanced.Experimental.Interpolation
{
    public delegate void HeliObjectResetState(HeliSnapshot snapshot, bool isFirst);
}
