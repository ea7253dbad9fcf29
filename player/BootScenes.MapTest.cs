using System.Reflection;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The developer's map test: a map scene opened directly, as the editor opens it. The editor's project gives the scene
    /// the systems and the assets that EnhancedPreparing otherwise loads: here the start has prepared them. No PhotonRoot
    /// is found (it is hidden), so the map's LocalLauncher takes over and offers its helicopter picker.
    /// </summary>
    public static partial class BootScenes
    {
        /// <summary>Hides the prepared core's PhotonRoot and opens the map <paramref name="map"/> with the map test's parts; false if no such map scene is built.</summary>
        public static bool OpenMapTest(string map)
        {
            if (!MapScenes.TryGetValue(map, out var night)) return false;
            SceneManager.RegisterSceneBuilder(map, () => AddMapTestParts(BuildMap(map, night)));
            EnhancedPreparing.Instance.photonRoot.SetActive(false);
            SceneManager.LoadScene(map);
            return true;
        }

        /// <summary>
        /// The map test's objects, as the editor's scene holds them: first a match logic, which the HUD and the map's parts
        /// read when they wake, and last the "LocalLauncher" object with its HelicopterLoader and the battle prefabs.
        /// </summary>
        private static void AddMapTestParts(GameObject map)
        {
            var launcher = PhotonLauncher.Instance;
            var logic = Object.Instantiate(launcher.matchLogicPrefab, map.transform);
            logic.name = launcher.matchLogicPrefab.name;
            logic.transform.SetSiblingIndex(0);

            var prepared = HelicopterLoader.Instance;
            var loader = Node("LocalLauncher", map.transform).AddComponent<HelicopterLoader>();
            loader.dustAndSplash = prepared.dustAndSplash;
            var troops = typeof(HelicopterLoader).GetField("TroopPrefabs", BindingFlags.Instance | BindingFlags.NonPublic);
            troops.SetValue(loader, troops.GetValue(prepared));
            var local = loader.gameObject.AddComponent<LocalLauncher>();
            local.aimAxisPrefab = launcher.aimAxisPrefab;
            local.weaponBuildingDamagePrefab = launcher.weaponBuildingDamagePrefab;
            // The launcher hid its own HUD prefab when it woke; the LocalLauncher's is a copy of it, as the editor's is the project's.
            local.hudPrefab = EngineLoop.MakePrefab(Object.Instantiate(launcher.hudPrefab));
            local.hudPrefab.SetActive(true);
        }
    }
}
