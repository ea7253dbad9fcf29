using UnityEngine.SceneManagement;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The PvP part of the scenes: the day map's PvP mode scene (GameData's mainPvPMode mode_1, bundle
    /// StreamingAssets/MapBundles/map_tonkin_mode_1). It holds no mission master, so the battle is a points game
    /// (the map's descriptor, gameModeSimple) that the room boss's RoundData ends as a Skirmish.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void RegisterPvpScenes()
        {
            SceneManager.RegisterSceneBuilder("map_tonkin_mode_1", () => Node("PvPMode_1"));
        }
    }
}
