/*
 * Generation filter whose values equal generation numbers; All is -1.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum SquadronGenerationsDrawn
    {
        All = -1,
        Gen1 = 1,
        Gen2 = 2,
        Gen3 = 3,
        Gen4 = 4
    }
}
