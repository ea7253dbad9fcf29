/*
 * Squadron editor context: none, adding a helicopter, or modifying one.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum SquadronEditContext
    {
        None,
        AddHelicopter,
        ModifyHelicopter
    }
}
