/*
 * Lobby mode setting: None (0), PvE or PvP.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum GameSettingsPVPType
    {
        None,
        PvE,
        PvP
    }
}
