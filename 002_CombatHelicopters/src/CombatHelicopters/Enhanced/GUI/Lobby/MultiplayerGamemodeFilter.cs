/*
 * Lobby mode filter; PvP is 0, which makes it the default value.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum MultiplayerGamemodeFilter
    {
        PvP,
        PvE
    }
}
