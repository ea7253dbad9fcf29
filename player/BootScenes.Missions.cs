using System.Linq;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using TMPro;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// A mission's own parts: the HUD's task row, and in a map scene the mission's troops, cargo, mortars, vehicles and
    /// fly-bys (blank art).
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddMissionParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            if (KeptCore) return;
            var launcher = core.photonRoot.GetComponent<PhotonLauncher>();
            // A task row holds its text, its title and its timer, which the task list looks up by name.
            var tasks = launcher.hudPrefab.GetComponentsInChildren<TaskHUD>(true).First();
            if (tasks.taskPrefab.transform.Find("Task") == null)
            {
                var row = Prefab("Task");
                row.AddComponent<RectTransform>();
                var task = Node("Task", row.transform);
                Node("Time", Node("TimePanel", task.transform).transform).AddComponent<TextMeshProUGUI>();
                var title = Node("Title", task.transform);
                title.AddComponent<TextMeshProUGUI>();
                title.AddComponent<EnhancedUILocalizedText>();
                Node("Text", row.transform).AddComponent<TextMeshProUGUI>();
                tasks.taskPrefab = row;
            }
        }

        static partial void AddMapMissionParts(GameObject map)
        {
            // The ground the units drive on and the helicopters land on, its top at height 0.
            var ground = map.transform.Find("Ground").gameObject;
            if (ground.GetComponent<Collider>() == null)
            {
                ground.layer = LayerMask.NameToLayer("Ground");
                ground.transform.position = new Vector3(0, -1, 0);
                ground.AddComponent<BoxCollider>().size = new Vector3(20000, 2, 20000);
            }
        }
    }
}
