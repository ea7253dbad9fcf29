/*
 * Runs a downed pilot rescue. Prepare has the operation place the pilots and report the crash
 * position, stores the pilot ids, adds overwatch around the first pilot, picks a nearby
 * player-team landing zone as the alternative evacuation point and marks the crash with a prefab
 * under smoke. PrepareForNetwork and the Hashtable constructor carry the ids, the operation
 * position, the crash position and the optional zone name, and receivers only recreate the crash
 * marker. Refreshes drop evacuated ids; the mission completes when none remain and fails as soon
 * as any remaining evacuee is reported crashed.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using System;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using CombatHelicopters.Enums;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;

public abstract partial class MissionMaster : MonoBehaviour
{
    public class MissionRescueDownedPilots : SandboxMission, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location = default;
        public List<int> infantryToEvac = new List<int>();
        public Vector3 downedHeloPosition = default;
        public LandingZone alternativeEvac = default;

        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public MissionRescueDownedPilots(KillOrRescueOperation spawn)
        {
            MissionType = SandboxMissionType.RESCUE_DOWNED_PILOTS;
            CheckCompletionRegulary = true;

            location = spawn;
        }

        public override void Prepare(MissionMaster master)
        {
            // The crash position comes out of this filling call and feeds the landing zone search,
            // the smoke, the task distance and the network data.
            List<WarriorController> rescued = location.EnsurePilotRescueFilling(master, out downedHeloPosition);
            infantryToEvac.AddRange(rescued.ConvertAll(war => war.id));
            location.EnsureOverwatchFillingArround(master, rescued.First().GetCurrentPosition());

            // The alternative zone is searched from the crash position for the player team, rather
            // than being passed to the constructor as in the other rescue missions.
            alternativeEvac = Battlefield.GetLandingZoneCloseBy(downedHeloPosition, master.PlayerTeam);

            GameObject crashSitePrefab = master.GetDownedHeloPrefab();
            // Without a crash site prefab no marker or smoke is placed, and PrepareAfterNetwork
            // skips it in the same way.
            if(crashSitePrefab != null)
            {
                SignalSmokeEntity.EnsureSmokeIn(downedHeloPosition, 30f, crashSitePrefab);
            }
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable table = GetMissionHashtable();
            table.Add("el", infantryToEvac.ToArray());
            table.Add("lo", location.transform.position);
            // The crash position is sent because receivers place the marker there and measure the
            // task distance to it.
            table.Add("dh", downedHeloPosition);
            if (alternativeEvac != null)
            {
                table.Add("lz", alternativeEvac.name);
            }
            return table;
        }

        public MissionRescueDownedPilots(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxMissionType.RESCUE_DOWNED_PILOTS;
            CheckCompletionRegulary = true;

            infantryToEvac = new List<int>((int[])hash["el"]);

            Vector3 location = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(location);

            downedHeloPosition = (Vector3)hash["dh"];

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public override void PrepareAfterNetwork(MissionMaster master)
        {
            GameObject crashSitePrefab = master.GetDownedHeloPrefab();
            if(crashSitePrefab != null)
            {
                SignalSmokeEntity.EnsureSmokeIn(downedHeloPosition, 30f, crashSitePrefab);
            }
        }

        public override void CleanUp(MissionMaster master)
        {
            // Smoke is removed around the crash position using the same 30-unit radius that was
            // used to place it.
            location.GradualFullCleaning(master);
            SignalSmokeEntity.RemoveSmokeAround(downedHeloPosition, 30f);
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            infantryToEvac.RemoveAll(soldierId => Battlefield.IsSoldierEvacuated(soldierId));
        }

        public override bool IsCompleted(MissionMaster master)
        {
            return infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            // Exists stops at the first crashed evacuee, so only that one is logged, and evacuated
            // ids are already gone once RegularConditionRefresh has run.
            bool result = infantryToEvac.Exists(soldierId => 
            {
                if (Battlefield.IsEvacueeCrashed(soldierId))
                {
                    Debug.LogFormat("MissionRescueDownedPilots IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });
            
            if (result)
            {
                Debug.LogFormat("MissionRescueDownedPilots IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }

            return result;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // This mission is equal only to another downed pilot rescue at the same operation.
            return another is MissionRescueDownedPilots && ((MissionRescueDownedPilots)another).location == location;
        }

        public override string GetTaskString()
        {
            int toEvac = infantryToEvac.Count;
            int onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
            int insideOfLZ = toEvac - onBoard;

            // Without a local helicopter, the distance shown is 10000.
            int distanceToSmoke = 10000;
            if(PhotonLauncher.Instance.CurrentLocalHelicopter != null)
            {
                // The distance is measured horizontally only and truncated to whole units.
                distanceToSmoke = (int)Vector2.Distance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetCenterPosition().GetXZ(), downedHeloPosition.GetXZ());
            }

            // While any listed soldier is not on board, the text includes the distance to the
            // crash; once all are on board, or the list is empty, the all-on-board template
            // without the distance is used.
            if (insideOfLZ > 0 && toEvac > 0)
            {
                return string.Format(Localization.Get("Sandbox.Mission.RescueDownedPilots"), insideOfLZ, onBoard, alternativeEvac == null ? Localization.Get("Sandbox.Mission.ToBase") : string.Format(Localization.Get("Sandbox.Mission.ToBaseOrLandingZone"), alternativeEvac.Alias), distanceToSmoke);
            }
            return string.Format(Localization.Get("Sandbox.Mission.RescueDownedPilotsAllOnBoard"), insideOfLZ, onBoard, alternativeEvac == null ? Localization.Get("Sandbox.Mission.ToBase") : string.Format(Localization.Get("Sandbox.Mission.ToBaseOrLandingZone"), alternativeEvac.Alias));
        }

        /// <summary>
        /// This mission shows no grid map.
        /// </summary>
        public override bool ShouldShowGridMap()
        {
            return false;
        }
    }
}
