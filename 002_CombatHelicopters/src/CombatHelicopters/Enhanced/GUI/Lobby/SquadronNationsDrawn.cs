/*
 * Nation filter: All is -1, and USSR 0 and USA 1 match EnhancedNation.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum SquadronNationsDrawn
    {
        All = -1,
        USSR = 0,
        USA = 1
    }
}
