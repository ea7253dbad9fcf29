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
    /// A mission's own objects: a fifth landing zone of the map scene, off the front lines, for troops to take; and
    /// Nguyen's and Khost's further missions in their mode scenes, Khost's third with its An-12 fly-by and paratrooper airdrops (blank art).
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

        /// <summary>A campaign's mode scene: its first mission as every campaign's, then the second and the third (handed back).</summary>
        private static T3 BuildCampaignMode<T1, T2, T3>() where T1 : CampaignMission where T2 : CampaignMission where T3 : CampaignMission
        {
            BuildHistoricMode<T1>();
            var master = Object.FindObjectOfType<HistoricMissionMaster>();
            Mission<T2>(master, "Mission2");
            return Mission<T3>(master, "Mission3");
        }

        /// <summary>Khost's mode scene: its three missions, the third's airplanes, route and spawns.</summary>
        private static void BuildKhostMode()
        {
            var drop = BuildCampaignMode<MagistralOneScript, MagistralTwoScript, MagistralThreeScript>();
            drop.An12Prefab = Airplane("An-12");
            drop.Su25Prefab = Airplane("Su-25");
            drop.Su24Prefab = Airplane("Su-24");
            var paratrooper = Prefab("Paratrooper");
            paratrooper.AddComponent<BoxCollider>();
            drop.ParatrooperPrefab = paratrooper.AddComponent<AirdropObject>();
            // The An-12 crosses the map from west to east over the three drop points.
            drop.AN12RouteRoot = Node("AN12Route", drop.transform).transform;
            foreach (var x in new[] { -1400, -600, 0, 600, 1400 }) At(Node("Point", drop.AN12RouteRoot), new Vector3(x, 0, -200));
            drop.airdropPoint1 = drop.AN12RouteRoot.GetChild(1);
            drop.airdropPoint2 = drop.AN12RouteRoot.GetChild(2);
            drop.airdropPoint3 = drop.AN12RouteRoot.GetChild(3);
            // The targets' spawns hold no units: each wave's objectives are met at once.
            drop.infantry1 = new List<InfantryUnitSpawn>();
            drop.infantry2 = new List<InfantryUnitSpawn>();
            drop.infantry3 = new List<InfantryUnitSpawn>();
            drop.infantry4 = new List<InfantryUnitSpawn>();
            drop.vehicles5 = VehicleSpawns(drop, 5);
            drop.vehicles6 = VehicleSpawns(drop, 6);
            drop.vehicles7 = VehicleSpawns(drop, 7);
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

        private static List<VehicleUnitSpawn> VehicleSpawns(CampaignMission mission, int group)
        {
            var spawn = At(Node("Vehicles" + group, mission.transform), new Vector3(400, 0, 100 * group)).AddComponent<VehicleUnitSpawn>();
            spawn.linkedLZ = new List<LandingZone>();
            spawn.units = new List<MissionMaster.UnitChoice>();
            return new List<VehicleUnitSpawn> { spawn };
        }
    }
}
