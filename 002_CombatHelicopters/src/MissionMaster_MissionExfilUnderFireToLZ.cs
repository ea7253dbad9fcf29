/*
 * Defines an exfiltration mission in which soldiers near a spawn point must be evacuated, with the
 * HUD naming another landing zone as the destination. The host builds it from a spawn and a zone,
 * and Prepare then picks or spawns the evacuees and an enemy ambush. PrepareForNetwork packs the
 * state into a Photon hashtable, which the second constructor reads back on a new host before
 * PrepareAfterNetwork runs. While the mission is active, RegularConditionRefresh drops evacuated
 * ids, so IsCompleted and IsFailedAlready only look at soldiers still waiting. CleanUp releases
 * the survivors and removes the smoke.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using UnityEngine;


// MissionMaster part
public abstract partial class MissionMaster {
    // defines mission where people need to be evacuated, but the evac should be another landing zone or alternatively back
    public partial class MissionExfilUnderFireToLZ : SandboxMission, IMissionWithLandingZoneEvac {
        /// <summary>
        /// Ids of soldiers still waiting for evacuation. Evacuated ids are removed during refresh,
        /// so the count shrinks toward zero as the mission progresses.
        /// </summary>
        public List<int> infantryToEvac = new List<int>();

        public MissionExfilUnderFireToLZ(UnitSpawn spawn, EnhancedNationTeam team, LandingZone evacZone) {
            MissionType = (int)SandboxMissionTypes.MISSION_EXFIL_UNDER_FIRE_TO_LZ;
            CheckCompletionRegulary = true;
            around = spawn.GetInfantryPosition(team);
            radius = spawn.radius;
            alternativeEvac = evacZone;

            // The deadline floor scales with map size. A kill-bound diagonal of 9000 gives 360
            // seconds, while 8000 or less gives 240.
            if (MapBound.Kill.Diagonal > 8000)
                minimumDeadline = 6 * 60;
            else
                minimumDeadline = 4 * 60;
        }

        // to keep resync data while temporary inactive
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable hash = GetMissionHashtable("new");

            // The four keys written here are exactly the ones the hashtable constructor reads
            // back. The zone is stored by name and looked up again on the receiving side.
            hash.Add("ea", evacAmount);
            hash.Add("ar", around);
            hash.Add("el", infantryToEvac.ToArray());
            hash.Add("lz", alternativeEvac.name);
            return hash;
        }

        public MissionExfilUnderFireToLZ(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = (int)SandboxMissionTypes.MISSION_EXFIL_UNDER_FIRE_TO_LZ;
            CheckCompletionRegulary = true;

            // The casts assume the hash came from PrepareForNetwork, so a missing key or a
            // different type throws here.
            evacAmount = (int)hash["ea"];
            around = (Vector3)hash["ar"];
            infantryToEvac = new List<int>((int[])hash["el"]);
            alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);

            if (MapBound.Kill.Diagonal > 8000)
                minimumDeadline = 6 * 60;
            else
                minimumDeadline = 4 * 60;
        }

        /// <summary>
        /// Prefers player infantry and snipers already inside the radius. If none are found, it
        /// spawns casualties instead, and either way it stores the resulting ids as the evacuees.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            // too complex to reconstruct from network, just save the data here
            bool resurrectAll = true;
            if (Battlefield.CheckSoldiersInRange(master.PlayerTeam, around, radius, false)) {
                List<WarriorController> signallers = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius);
                // Other roles in range are discarded, so a radius holding only non-infantry units
                // still falls through to spawning casualties.
                signallers.RemoveAll((WarriorController warrior) => warrior.type != MilitaryRoleInHelicopterGame.INFANTRY && warrior.type != MilitaryRoleInHelicopterGame.SNIPER);

                if (signallers.Count > 0) {
                    resurrectAll = false;
                    signallers.ForEach((WarriorController sld) => sld.MarkForEvac());
                    infantryToEvac = signallers.ConvertAll((WarriorController sld) => sld.id);
                }
            } 

            // Also taken when soldiers were in range but none were infantry or snipers.
            if (resurrectAll) {
                List<WarriorController> victimsResurrected = master.SpawnCasualtiesAround(around, radius, master.PlayerTeam);
                infantryToEvac = victimsResurrected.ConvertAll((WarriorController sld) => sld.id);
            }

            // Records the initial number of evacuees, which is sent over the network alongside the
            // shrinking id list.
            evacAmount = infantryToEvac.Count;
            master.SpawnInfantryAmbushAround(around, radius, master.EnemyTeam);
            Debug.LogFormat("MissionExfilUnderFire prepared, infantryToEvac count = {0}", infantryToEvac.Count);
            // Smoke marks the pickup point within a 30 unit radius. CleanUp removes it using the
            // same centre and radius.
            SignalSmokeEntity.EnsureSmokeIn(around, 30.0f);
        }

        // this function is called if the host is changed to recreate the exact same mission conditions
        public override void PrepareAfterNetwork(MissionMaster master) {
            // Evacuee ids arrive in the hash, so on a new host only the smoke needs restoring.
            SignalSmokeEntity.EnsureSmokeIn(around, 30.0f);
        }

        public override void CleanUp(MissionMaster master) {
            // Only the leading client touches soldier state. Smoke removal below runs on every
            // client.
            if (Battlefield.IsLeading()) {
                infantryToEvac.ForEach((int soldierId) => {
                    WarriorController warrior = Battlefield.GetWarrior(soldierId);
                    if (warrior != null && !warrior.IsDead())
                        warrior.EvacuationNotRequiredAnymore();
                });
            }

            SignalSmokeEntity.RemoveSmokeAround(around, 30.0f);
        }

        public override void RegularConditionRefresh(MissionMaster master) {
            // Completion and failure depend on this pruning having run, since both inspect only
            // the ids left in the list.
            infantryToEvac.RemoveAll((int soldierId) => Battlefield.IsSoldierEvacuated(soldierId));
        }

        public override bool IsCompleted(MissionMaster master) {
            // An empty list counts as done, including the case where Prepare collected nobody.
            return infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master) {
            // A single crashed evacuee among those not yet evacuated fails the whole mission.
            bool crashedFound = infantryToEvac.Exists((int soldierId) => {
                if (Battlefield.IsEvacueeCrashed(soldierId)) {
                    Debug.LogFormat("MissionExfilUnderFire IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                } return false;
            });

            if (crashedFound)
                Debug.LogFormat("MissionExfilUnderFire IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);

            return crashedFound;
        }

        public override bool IsEqual(SandboxMission another) {
            // Matches a plain or to-LZ exfil at the same point, so two exfil missions are never
            // treated as distinct at one location.
            return another is MissionExfilUnderFire && ((MissionExfilUnderFire)(another)).around == around
                || another is MissionExfilUnderFireToLZ && ((MissionExfilUnderFireToLZ)(another)).around == around;
        }

        public override string GetTaskString() {
            // Format arguments are the remaining evacuee count, how many of them are on board, and
            // the destination zone alias.
            return string.Format(
                CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.MissionExfilUnderFireToLZ"),
                infantryToEvac.Count,
                infantryToEvac.FindAll((int sld) => Battlefield.IsSoldierOnBoard(sld)).Count,
                alternativeEvac.Alias);
        }

        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> list = new List<Vector3>();
            // The grid shows only the pickup point, not the destination zone.
            list.Add(around);
            return list;
        }
        
        public override bool ShouldShowGridText() {
            return true;
        }
    }

}
