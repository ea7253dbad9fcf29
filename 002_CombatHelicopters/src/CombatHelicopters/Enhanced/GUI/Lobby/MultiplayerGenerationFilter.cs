/*
 * Lobby generation filter: All at 0, then Gen1 to Gen4.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum MultiplayerGenerationFilter
    {
        All,
        Gen1,
        Gen2,
        Gen3,
        Gen4
    }
}
