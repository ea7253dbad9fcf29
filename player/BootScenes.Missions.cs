using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Photon;
using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// A mission's own objects: a fifth landing zone of the map scene, off the front lines, for troops to take; and the
    /// campaigns' mode scenes, each with its five missions, and the parts a mission's scene is built of (control areas, unit
    /// spawns, routes), which BootScenes.Nguyen.cs and BootScenes.Khost.cs place.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddMissionParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            if (KeptCore) return;
            // A campaign's radio line in the HUD: a row holding its text, which fades out.
            var line = Prefab("ChatterLine");
            line.AddComponent<RectTransform>();
            line.AddComponent<CanvasGroup>();
            Node("Text", line.transform).AddComponent<UnityEngine.UI.Text>();
            core.photonRoot.GetComponent<PhotonLauncher>().hudPrefab.GetComponentsInChildren<ChatterHUD>(true).Single().chatterPrefab = line;
        }

        static partial void AddMapMissionParts(GameObject map)
        {
            // With one zone a side drawn among the neutral ones, one of three stays free for a landing party.
            var zone = At(Node("LZ_5", map.transform), new Vector3(300, 0, -300));
            zone.AddComponent<LandingZone>();
            At(Node("CapturePoint", zone.transform), zone.transform.position).AddComponent<CapturePoint>();
        }

        /// <summary>Nguyen's mode scene: its five missions, each under its own object.</summary>
        private static void BuildNguyenMode()
        {
            var master = BuildHistoricMaster();
            NguyenOne(Mission<MissionOneScript>(master, "Mission1"));
            NguyenTwo(Mission<MissionTwoScript>(master, "Mission2"));
            NguyenThree(Mission<TetThreeScript>(master, "Mission3"));
            NguyenFour(Mission<TetFourScript>(master, "Mission4"));
            NguyenFive(Mission<TetFiveScript>(master, "Mission5"));
        }

        /// <summary>Khost's mode scene: its five missions, each under its own object.</summary>
        private static void BuildKhostMode()
        {
            var master = BuildHistoricMaster();
            KhostOne(Mission<MagistralOneScript>(master, "Mission1"));
            KhostTwo(Mission<MagistralTwoScript>(master, "Mission2"));
            KhostThree(Mission<MagistralThreeScript>(master, "Mission3"));
            KhostFour(Mission<MagistralFourScript>(master, "Mission4"));
            KhostFive(Mission<MagistralFiveScript>(master, "Mission5"));
        }

        /// <summary>
        /// A control area of the mission, under its controlAreaRoot: the team (1 or 2) whose units fill its spawns, once (a trigger
        /// area's when the script says so), or again a minute after a spawn is left empty if <paramref name="repeated"/>.
        /// </summary>
        private static ControlAreaSpawn Area(CampaignMission mission, Vector3 at, int team, float radius = 150f, bool trigger = false, bool repeated = false)
        {
            var area = At(Node("Area" + (mission.controlAreaRoot.childCount + 1), mission.controlAreaRoot), at).AddComponent<ControlAreaSpawn>();
            area.team = team;
            area.controlRadius = radius;
            area.triggerOnly = trigger;
            area.repeatedSpawn = repeated;
            return area;
        }

        /// <summary>The mission's own unit spawns: a group under the master's spawn root, active with the mission alone (its additional spawns).</summary>
        private static Transform Spawns(CampaignMission mission)
        {
            var root = mission.GetComponentInParent<HistoricMissionMaster>().unitSpawnRoot;
            var group = root.Find(mission.name);
            if (group != null) return group;
            group = Node(mission.name, root).transform;
            mission.additionalSpawns.Add(group.gameObject);
            return group;
        }

        /// <summary>An infantry spawn of the mission: soldiers of the amounts given, or the master's standard infantry if none is.</summary>
        private static InfantryUnitSpawn Infantry(CampaignMission mission, Vector3 at, int regular = 0, int rpg = 0, int mg = 0)
        {
            var spawn = At(Node("Infantry", Spawns(mission)), at).AddComponent<InfantryUnitSpawn>();
            spawn.linkedLZ = new List<LandingZone>();
            spawn.useSpecialPreference = regular + rpg + mg > 0;
            spawn.regularAmount = regular;
            spawn.rpgAmount = rpg;
            spawn.mgAmount = mg;
            return spawn;
        }

        /// <summary>The map's APC, the one vehicle prefab of the project.</summary>
        private static GameObject MapApc => Object.FindObjectOfType<MapDescriptor>().vehiclePrefabs[0];

        /// <summary>A vehicle (or boat) spawn of the mission: <paramref name="count"/> of the map's APCs, or the master's standard vehicles if 0.</summary>
        private static T Vehicles<T>(CampaignMission mission, Vector3 at, int count = 0) where T : VehicleUnitSpawn
        {
            var spawn = At(Node(typeof(T).Name, Spawns(mission)), at).AddComponent<T>();
            spawn.linkedLZ = new List<LandingZone>();
            spawn.units = Enumerable.Range(0, count).Select(_ => new MissionMaster.UnitChoice { prefab = MapApc, chance = 1f }).ToList();
            spawn.useSpecialPreference = count > 0;
            return spawn;
        }

        /// <summary>
        /// A route of the mission (its name handed back), in a route map of the mission's own: the map's route map has read its
        /// routes before the mode scene loads, and this one, started after it, reads the map's routes too. A convoy's spawn stands
        /// some 60 m short of its route's first point, so that the vehicles it scatters around itself all drive on to the route
        /// and none turns back onto another.
        /// </summary>
        private static string Route(CampaignMission mission, string name, params Vector3[] points)
        {
            var routes = mission.GetComponentInChildren<PathMap>();
            if (routes == null)
            {
                routes = Node("Routes", mission.transform).AddComponent<PathMap>();
                routes.additionalPathMaps = new List<Transform> { Object.FindObjectOfType<MapDescriptor>().transform };
            }
            var route = Node(name, routes.transform);
            route.AddComponent<Pathshoulder>();
            foreach (var point in points) At(Node("Point", route.transform), point);
            return name;
        }

        private static T Mission<T>(HistoricMissionMaster master, string name) where T : CampaignMission
        {
            var mission = Node(name, master.transform).AddComponent<T>();
            mission.controlAreaRoot = Node("ControlAreas", mission.transform).transform;
            mission.additionalSpawns = new List<GameObject>();
            Fill(mission, 1, master.gameObject);
            master.missions.Add(mission);
            return mission;
        }

        private static AirplaneObject Airplane(string name)
        {
            var airplane = Prefab(name).AddComponent<AirplaneObject>();
            airplane.tiltingBody = Node("Body", airplane.transform);
            airplane.aliveRoot = Node("Alive", airplane.tiltingBody.transform);
            airplane.deadRoot = Node("Dead", airplane.tiltingBody.transform);
            airplane.deadRoot.SetActive(false);
            return airplane;
        }
    }
}
