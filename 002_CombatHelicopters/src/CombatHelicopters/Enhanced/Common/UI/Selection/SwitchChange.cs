/*
 * Handler signature for a selection switch; isRight gives the direction.
 */
namespace CombatHelicopters.Enhanced.Common.UI.Selection
{
    public delegate void SwitchChange(bool isRight);
}
