using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public abstract partial class MissionMaster : MonoBehaviour
{
#region SandboxMissionFollowers
	
	public partial class MissionEvacuateTemporaryLZ : MissionMaster.SandboxMission, MissionMaster.IMissionWithLandingZoneEvac
	{
		/*
		*  This function only gets called for the local player, locality should be checked
		*  from elsewhere.
		*/
		public override void PrepareAfterNetwork (MissionMaster master)
		{
            // The 30 m radius must match the one used in CleanUp, or smoke placed here will not be
            // found and removed there.
            foreach (var zone in location.GetRescueZonePositions()) {
                SignalSmokeEntity.EnsureSmokeIn(zone, 30.0f);
            }
		}

		public override void CleanUp (MissionMaster master)
		{
            // Only the leading side releases soldiers that are still waiting. Running it on every
            // peer would release the same soldiers more than once.
            if (Battlefield.IsLeading() && infantryToEvac.Count>0)
            {
                // explicitly mark inf as not needed anymore if not all of them were evacuated
                Battlefield.MultipleSoldiersDoNotRequireEvacAnymore(infantryToEvac);
            }

            location.GradualFullCleaning(master);

            // remove smoke in FEZ
            foreach (var zone in location.GetRescueZonePositions()) {
                 SignalSmokeEntity.RemoveSmokeAround(zone, 30.0f);
            }
        }

        public override void RegularConditionRefresh (MissionMaster master)
        {
            // update infantry left to evac
            infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
        }

		public override bool IsCompleted (MissionMaster master)
		{
			return infantryToEvac.Count == 0;
		}

        public override bool IsFailedAlready(MissionMaster master)
        {
            //nothing
            return false;
        }

		public override bool IsEqual (SandboxMission another)
		{
            KillOrRescueOperation anotherLocation = null;
            // A Establish, Reinforce or Evacuate mission on the same location counts as equal to
            // this one, so only one of them runs per landing zone. Any other type leaves
            // anotherLocation null and compares unequal, as long as this.location is set.
            if (another is MissionEstablishTemporaryLZ) {
				anotherLocation = ((MissionEstablishTemporaryLZ)another).location;
			}
            if (another is MissionReinforceTemporaryLZ) {
				anotherLocation = ((MissionReinforceTemporaryLZ)another).location;
			}
			if (another is MissionEvacuateTemporaryLZ) {
				anotherLocation = ((MissionEvacuateTemporaryLZ)another).location;
			}
			
			return anotherLocation == this.location;
		}

		public override string GetTaskString ()
		{
			// only now how much is left
			int totalInfantryCount = infantryToEvac.Count;
			// The on-board soldiers are a subset of those still left to evac, so the outside count
			// never goes below zero.
			int onBoardInfantryCount = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
			int leftOutsideCount = totalInfantryCount - onBoardInfantryCount;
			return 				
				string.Format (
					Localization.Get("Sandbox.Mission.EvacuateTemporaryLZ", null), 
                        leftOutsideCount,
						onBoardInfantryCount,
					this.alternativeEvac == null ? 
						Localization.Get("Sandbox.Mission.ToBase", null)
					:
						string.Format (Localization.Get("Sandbox.Mission.ToBaseOrLandingZone", null), this.alternativeEvac.Alias)
				);
		}

		public override List <Vector3> GetMapGridPositions ()
		{
			return new List<Vector3> {
				location.RescueZoneCenter
			};
		}

		public override bool ShouldShowGridText ()
		{
			return true;
		}
	}

	/* 
	*	MissionRescueDownedPilots
	*/
	public class MissionRescueDownedPilots : MissionMaster.SandboxMission, MissionMaster.IMissionWithLandingZoneEvac
	{
        public KillOrRescueOperation location;
        public Vector3 downedHeloPosition;


        public List<int> infantryToEvac = new List<int>();
        // if we know more safe place to evacuate, define it
        public LandingZone alternativeEvac;

		public MissionRescueDownedPilots (KillOrRescueOperation spawn)
		{
			this.MissionType = MissionTypes.RescueDownedPilots;
			CheckCompletionRegulary = true;
            location = spawn;
        }

		public MissionRescueDownedPilots (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
			this.MissionType = MissionTypes.RescueDownedPilots;
			CheckCompletionRegulary = true;
            //grab IDs from hashtable
            infantryToEvac = new List<int>((int[])hash["el"]);

			Vector3 locO = (Vector3)hash ["lo"];
            // The operation is found again from its transform position, which is the value sent
            // under "lo".
            location = master.GetKillOrRescueOperation (locO);
            downedHeloPosition = (Vector3)hash["dh"];
			if (hash.ContainsKey ("lz")) {
				LandingZone zone = Battlefield.GetLandingZone (
					(string)hash ["lz"]
				);
				this.alternativeEvac = zone;
			}
			this.minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize ();
		}

		public bool IsEvacuationLocation (LandingZone lz)
		{
			return lz == alternativeEvac;
		}

		public override void Prepare (MissionMaster master)
		{
            // The out parameter fills downedHeloPosition, which the landing zone search, the smoke
            // and the network hash all use afterwards. First() throws if no soldiers were
            // returned.
            List<WarriorController> soldiers = location.EnsurePilotRescueFilling(master, out downedHeloPosition);
            infantryToEvac.AddRange(soldiers.ConvertAll(warrior => warrior.id));

            location.EnsureOverwatchFillingArround(master, soldiers.First().GetCurrentPosition());
            alternativeEvac = Battlefield.GetLandingZoneCloseBy (downedHeloPosition, master.PlayerTeam);

            var downedHeloObject = master.GetDownedHeloPrefab();
            if (downedHeloObject != null) {
                SignalSmokeEntity.EnsureSmokeIn(downedHeloPosition, 30.0f, downedHeloObject);
            }
        }

		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			hash.Add ("el", infantryToEvac.ToArray());
			hash.Add ("lo", ((MonoBehaviour)this.location).transform.position);
            hash.Add ("dh", downedHeloPosition);
			//not always available
			if (this.alternativeEvac != null) {
				hash.Add ("lz", this.alternativeEvac.name);
			}
			return hash;
		}

		/*
		*  This function only gets called for the local player, locality should be checked
		*  from elsewhere. This means this function will never get executed on client whose mission went through network
		*/
		public override void PrepareAfterNetwork (MissionMaster master)
		{
			GameObject obj = master.GetDownedHeloPrefab();
			if (obj != null) {
				SignalSmokeEntity.EnsureSmokeIn(downedHeloPosition, 30.0f, obj);
			}
		}

		public override void CleanUp (MissionMaster master)
		{
            location.GradualFullCleaning(master);
            // remove smoke in FEZ
            SignalSmokeEntity.RemoveSmokeAround(downedHeloPosition, 30.0f);
        }

		public override void RegularConditionRefresh (MissionMaster master)
		{
            // update infantry left to evac
            infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
        }

		public override bool IsCompleted (MissionMaster master)
		{
            return infantryToEvac.Count == 0;
		}

        public override bool IsFailedAlready(MissionMaster master)
        {
            // are the infantries dead?
            var result = infantryToEvac.Exists(soldierId => {
                // A single crashed evacuee fails the whole mission. Soldiers already evacuated
                // were removed by RegularConditionRefresh, so they can no longer fail it.
                if (Battlefield.IsEvacueeCrashed(soldierId) ) {
                    Debug.LogFormat("MissionRescueDownedPilots IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });

            if( result ) {
                Debug.LogFormat("MissionRescueDownedPilots IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count );
            }

            return result;
        }

		public override bool IsEqual (SandboxMission another)
		{
			if (another is MissionRescueDownedPilots) {
				MissionRescueDownedPilots another2 = (MissionRescueDownedPilots)another;

                return another2.location == this.location;
			}
			else {
				return false;
			}
		}

		public override string GetTaskString ()
		{
			// only now how much is left
			int totalInfantryCount = infantryToEvac.Count;
			int onBoardInfantryCount = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
			int leftOutsideCount = totalInfantryCount - onBoardInfantryCount;
			// 10000 is the distance shown when there is no local helicopter. The distance is
			// measured flat on XZ, so altitude is ignored.
			int distance = 10000;
			if(PhotonLauncher.Ref.CurrentLocalHelicopter != null) {
				// find distance to the crittera beacon
				distance = (int)Vector2.Distance ( PhotonLauncher.Ref.CurrentLocalHelicopter.GetCenterPosition().GetXZ(), downedHeloPosition.GetXZ() );
			} 
			// Once nobody is left outside, or the list is empty, the all-on-board text is used,
			// and it is given no distance argument.
			return leftOutsideCount > 0 && totalInfantryCount > 0 ?
				string.Format (
					Localization.Get ("Sandbox.Mission.RescueDownedPilots", null), 
					leftOutsideCount,
					onBoardInfantryCount,
					this.alternativeEvac == null ? 
						Localization.Get ("Sandbox.Mission.ToBase", null)
					:
						string.Format (Localization.Get ("Sandbox.Mission.ToBaseOrLandingZone", null), this.alternativeEvac.Alias),
					distance
				)
			:
				string.Format (
					Localization.Get ("Sandbox.Mission.RescueDownedPilotsAllOnBoard", null),
					leftOutsideCount,
					onBoardInfantryCount,
					this.alternativeEvac == null ? 
						Localization.Get ("Sandbox.Mission.ToBase", null)
					:
						string.Format (Localization.Get ("Sandbox.Mission.ToBaseOrLandingZone", null), this.alternativeEvac.Alias)
				);
		}

		public override bool ShouldShowGridMap ()
		{
			return false;
		}
	}

	/* 
	*	MissionRescueVehicleConvoy
	*/
	public class MissionRescueVehicleConvoy : MissionMaster.SandboxMission, MissionMaster.IMissionWithLandingZoneEvac
	{
		public KillOrRescueOperation location;
        public List<int> infantryToEvac = new List<int>();
        public List<Vector3> destroyedVehiclesPositions;
        // if we know more safe place to evacuate, define it
        public LandingZone alternativeEvac;

        public MissionRescueVehicleConvoy (KillOrRescueOperation spawn, LandingZone aEvacLZ)
		{
			this.MissionType = MissionTypes.RescueVehicleConvoy;
			CheckCompletionRegulary = true;
            alternativeEvac = aEvacLZ;
            location = spawn;
        }

		public MissionRescueVehicleConvoy (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
			this.MissionType = MissionTypes.RescueVehicleConvoy;
			CheckCompletionRegulary = true;
            //grab IDs from hashtable
            infantryToEvac = new List<int>((int[])hash["el"]);

			Vector3 locO = (Vector3)hash ["lo"];
            location = master.GetKillOrRescueOperation (locO);

            // "dv" must be present. Without it the cast of the null value throws, and CleanUp and
            // the smoke calls rely on this list.
            destroyedVehiclesPositions = new List<Vector3>((Vector3[])hash["dv"]);

			if (hash.ContainsKey ("lz")) {
				LandingZone zone = Battlefield.GetLandingZone (
					(string)hash ["lz"]
				);
				this.alternativeEvac = zone;
			}
			this.minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize ();
		}

		public bool IsEvacuationLocation (LandingZone lz)
		{
			return lz == alternativeEvac;
		}

		/*
		*	PrepareForNetwork()
		* 	For both task master and client to have a working copy of this mission
		* 	we need to serialize it into an network object (in this case Hashtable),
		*   so that it can later be deserialized into a looping task whose properties
		*   are identical to the original mission.
		*/
		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			hash.Add ("el", infantryToEvac.ToArray());
			hash.Add ("lo", ((MonoBehaviour)this.location).transform.position);
            hash.Add("dv", destroyedVehiclesPositions.ToArray());
            //not always available
            if (this.alternativeEvac != null) {
				hash.Add ("lz", this.alternativeEvac.name);
			}
			return hash;
        }

		public override void Prepare (MissionMaster master)
		{
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition(false));
            location.EnsureOverwatchFilling(master);
            
            // The out parameter sets destroyedVehiclesPositions. Any existing smoke at those spots
            // is removed first, so EnsureSmokeIn puts down a fresh marker with the wreck object.
            List <WarriorController> soldiers = location.EnsurePatrolRescueFilling(master, out destroyedVehiclesPositions);
            infantryToEvac.AddRange(soldiers.ConvertAll(war => war.id));

            var destroyedVehicleObject = master.GetDestroyedPatrolVehiclePrefab();
            if (destroyedVehicleObject != null) {
                SignalSmokeEntity.RemoveSmokeAround(destroyedVehiclesPositions);
                SignalSmokeEntity.EnsureSmokeIn(destroyedVehiclesPositions, 30.0f, destroyedVehicleObject);
            }
        }

		/*
		*  This function only gets called for the local player, locality should be checked
		*  from elsewhere. This means this function will never get executed on client whose mission went through network
		*/
		public override void PrepareAfterNetwork (MissionMaster master)
		{
			var destroyedVehicleObject = master.GetDestroyedPatrolVehiclePrefab ();
			if (destroyedVehicleObject != null) {
				SignalSmokeEntity.EnsureSmokeIn(destroyedVehiclesPositions, 30.0f, destroyedVehicleObject);
			}
        }

		public override void CleanUp (MissionMaster master)
		{
            location.GradualFullCleaning (master);
            // remove smoke in FEZ
            SignalSmokeEntity.RemoveSmokeAround(destroyedVehiclesPositions);
        }

		public override void RegularConditionRefresh (MissionMaster master)
		{
            // update infantry left to evac
            infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
        }

		public override bool IsCompleted (MissionMaster master)
		{
			return infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            // are the infantries dead?
            var result = infantryToEvac.Exists(soldierId => {
                if (Battlefield.IsEvacueeCrashed(soldierId)) {
                    Debug.LogFormat("MissionRescueVehicleConvoy IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });

            if (result) {
                Debug.LogFormat("MissionRescueVehicleConvoy IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }

            return result;
        }

		public override bool IsEqual (SandboxMission another)
		{
			if (another is MissionRescueVehicleConvoy) {
				MissionRescueVehicleConvoy another2 = (MissionRescueVehicleConvoy)another;

                return another2.location == this.location;
			}
			else {
				return false;
			}
		}

		public override string GetTaskString ()
		{
			// only now how much is left
			int totalInfantryCount = infantryToEvac.Count;
			int onBoardInfantryCount = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
			int leftOutsideCount = totalInfantryCount - onBoardInfantryCount;
			return
				string.Format (
						Localization.Get("Sandbox.Mission.RescueVehicleConvoy", null), 
			            leftOutsideCount,
						onBoardInfantryCount,
					this.alternativeEvac == null ? 
						Localization.Get("Sandbox.Mission.ToBase", null)
					:
						string.Format (Localization.Get("Sandbox.Mission.ToBaseOrLandingZone", null), this.alternativeEvac.Alias)
				);
		}

		public override List <Vector3> GetMapGridPositions ()
		{
			return new List<Vector3> {
				location.RescueZoneCenter
			};
		}

		public override bool ShouldShowGridText ()
		{
			return true;
		}
	}

	/* 
	*	MissionRescuePatrol
	*/
	public class MissionRescuePatrol : MissionMaster.SandboxMission, MissionMaster.IMissionWithLandingZoneEvac
	{
        public KillOrRescueOperation location;
        public List<int> infantryToEvac = new List<int>();
        // main rescue zone
        public List<Vector3> rescueZones;
        // if we know more safe place to evacuate, define it
        public LandingZone alternativeEvac;

        public MissionRescuePatrol (KillOrRescueOperation spawn, LandingZone aEvacLZ)
		{
			this.MissionType = MissionTypes.RescuePatrol;
			CheckCompletionRegulary = true;
            alternativeEvac = aEvacLZ;
            location = spawn;
        }

		public MissionRescuePatrol (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
			this.MissionType = MissionTypes.RescuePatrol;
			CheckCompletionRegulary = true;
            //grab IDs from hashtable
            infantryToEvac = new List<int>((int[])hash["el"]);

			Vector3 locO = (Vector3)hash ["lo"];
            location = master.GetKillOrRescueOperation (locO);

            // The rescue zones come only from the hash. The smoke placed in PrepareAfterNetwork
            // and removed in CleanUp iterates over this list, so it must not be null.
            rescueZones = new List<Vector3>((Vector3[])hash["rz"]);

			if (hash.ContainsKey ("lz")) {
				LandingZone zone = Battlefield.GetLandingZone (
					(string)hash ["lz"]
				);
				this.alternativeEvac = zone;
			}
			this.minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize ();
		}

		public bool IsEvacuationLocation (LandingZone lz)
		{
			return lz == alternativeEvac;
		}

		/*
		*	PrepareForNetwork()
		* 	For both task master and client to have a working copy of this mission
		* 	we need to serialize it into an network object (in this case Hashtable),
		*   so that it can later be deserialized into a looping task whose properties
		*   are identical to the original mission.
		*/
		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			hash.Add ("el", infantryToEvac.ToArray());
			hash.Add ("lo", ((MonoBehaviour)this.location).transform.position);
            hash.Add("rz", rescueZones.ToArray());
            //not always available
            if (this.alternativeEvac != null) {
				hash.Add ("lz", this.alternativeEvac.name);
			}
			return hash;
        }

		public override void Prepare (MissionMaster master)
		{
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureOverwatchFilling(master);
            
            // The out parameter fills rescueZones, which is sent as "rz" and used to place and
            // remove the smoke.
            List<WarriorController> soldiers = location.EnsurePatrolRescueFilling(master, out rescueZones);
			infantryToEvac.AddRange(soldiers.ConvertAll(war => war.id));

            foreach (var zone in rescueZones) {
                SignalSmokeEntity.EnsureSmokeIn(zone, 30.0f);
            }
        }

		/*
		*  This function only gets called for the local player, locality should be checked
		*  from elsewhere. This means this function will never get executed on client whose mission went through network
		*/
		public override void PrepareAfterNetwork (MissionMaster master)
		{
            foreach (var zone in rescueZones) {
                SignalSmokeEntity.EnsureSmokeIn(zone, 30.0f);
            }
        }

		public override void CleanUp (MissionMaster master)
		{
            location.GradualFullCleaning(master);
            // remove smoke in FEZ
            foreach (var zone in rescueZones) {
                SignalSmokeEntity.RemoveSmokeAround(zone, 30.0f);
            }
        }

		public override void RegularConditionRefresh (MissionMaster master)
		{
            // update infantry left to evac
            infantryToEvac.RemoveAll (Battlefield.IsSoldierEvacuated);

		}

		public override bool IsCompleted (MissionMaster master)
		{
            return infantryToEvac.Count == 0;
		}

        public override bool IsFailedAlready(MissionMaster master)
        {
            // are the infantries dead?
            var result = infantryToEvac.Exists(soldierId => {
                if (Battlefield.IsEvacueeCrashed(soldierId)) {
                    Debug.LogFormat("MissionRescuePatrol IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });

            if (result) {
                Debug.LogFormat("MissionRescuePatrol IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }

            return result;
        }

        public override bool IsEqual (SandboxMission another)
		{
			if (another is MissionRescuePatrol) {
				MissionRescuePatrol another2 = (MissionRescuePatrol)another;

                return another2.location == this.location;
			}
			else {
				return false;
			}
		}

		public override string GetTaskString ()
		{
			// only now how much is left
			int totalInfantryCount = infantryToEvac.Count;
			int onBoardInfantryCount = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
			int leftOutsideCount = totalInfantryCount - onBoardInfantryCount;
			return
				string.Format (Localization.Get ("Sandbox.Mission.RescuePatrol", null), 
			               leftOutsideCount,
						onBoardInfantryCount,
					this.alternativeEvac == null ? 
						Localization.Get ("Sandbox.Mission.ToBase", null)
					:
						string.Format (Localization.Get ("Sandbox.Mission.ToBaseOrLandingZone", null), this.alternativeEvac.Alias)
				);
		}

		public override List <Vector3> GetMapGridPositions ()
		{
			return new List<Vector3> {
				location.RescueZoneCenter
			};
		}

		public override bool ShouldShowGridText ()
		{
			return true;
		}
	}

		/**
	 * MissionTransferCargo
	 */
	public class MissionTransferCargo : MissionMaster.SandboxMission
	{
		public LandingZone placeNear;



				public MissionTransferCargo (LandingZone whereTo)
		{
			this.MissionType = MissionTypes.TransferCargo;
			CheckCompletionRegulary = true;

			placeNear = whereTo;
		}

		public MissionTransferCargo (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
			this.MissionType = MissionTypes.TransferCargo;
			CheckCompletionRegulary = true;

			this.placeNear = Battlefield.GetLandingZone(
				(string)
				hash ["lz"]
			);

			this.minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize ();
		}

		public override void Prepare (MissionMaster master)
		{
		}

		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			// The zone is sent by its GameObject name, so landing zone names must be unique for
			// GetLandingZone to find the same one on the other side.
			hash.Add ("lz", ((MonoBehaviour)this.placeNear).name);
			return hash;
		}

        public override bool IsCompleted (MissionMaster master)
		{
            Vector3 position = placeNear.transform.position;
            // Any cargo deployed within 100 units of the zone completes the mission, whoever
            // delivered it.
            float distance = 100.0f;
            return CargoSystem.IsAnyCargoDeployedNear (position, distance);
		}

		public override bool IsFailedAlready (MissionMaster master)
		{
			return false;
		}

		public override bool IsEqual (SandboxMission another)
		{
			if (another is MissionTransferCargo) {
				MissionTransferCargo another2 = (MissionTransferCargo)another;

				return 
					another2.placeNear == this.placeNear;
			}
			else {
				return false;
			}
		}

		public override string GetTaskString ()
		{
			return 
				string.Format (
					Localization.Get("Sandbox.Mission.TransferCargo", null), 
					this.placeNear.Alias
				);
		}
	}

	public class MissionDestroyAttackFromOutpost : MissionMaster.SandboxMission
    {
        public List<int> targetList;
        public VehicleOutpost outpost;

        public MissionDestroyAttackFromOutpost(VehicleOutpost outp)
		{
			this.MissionType = MissionTypes.DestroyOutpostAttack;
			CheckCompletionRegulary = true;
			
			this.outpost = outp;
		}

		public MissionDestroyAttackFromOutpost (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
            // "tl" and "s" must match the keys written in PrepareForNetwork. The outpost is found
            // again from its position, so both sides need an outpost at that exact spot.
            List <int> th = new List<int>((int[])hash["tl"]);
            Vector3 pos = (Vector3)hash["s"];
            this.outpost = master.GetVehicleOutpost (pos);

            this.targetList = th;
            this.MissionType = MissionTypes.DestroyOutpostAttack;
            CheckCompletionRegulary = true;
		}

		/*
		*	PrepareForNetwork()
		* 	For both task master and client to have a working copy of this mission
		* 	we need to serialize it into an network object (in this case Hashtable),
		*   so that it can later be deserialized into a looping task whose properties
		*   are identical to the original mission.
		*/
		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			hash.Add ("tl", this.targetList.ToArray());
            hash.Add("s", this.outpost.transform.position);
			return hash;
		}

		/*
		*  This function only gets called for the local player, locality should be checked
		*  from elsewhere.
		*/
		public override void Prepare (MissionMaster master)
		{
            // A convoy is only spawned if the outpost has none moving yet. The targets are then
            // always taken from whatever convoy is moving, so a convoy that was already under way
            // becomes the target.
            if (!outpost.HasConvoyOnTheMove()) {
                master.SpawnOneConvoyFromOutpost(outpost, master.EnemyTeam);
            }
            targetList = outpost.GetOneConvoyOnTheMove();
		}

		public override bool IsCompleted (MissionMaster master)
		{
			// Vehicles that can no longer be found count as destroyed, just like dead ones. An
			// empty target list therefore completes the mission straight away.
			foreach (int vehId in targetList) {
				Vehicle v = Battlefield.GetVehicle (vehId);
                if ( v != null && !v.IsDead() ) {
					return false;
				}
			}
			return true;
		}

		public override bool IsEqual (SandboxMission another)
		{
			if (another is MissionDestroyAttackFromOutpost) {
				MissionDestroyAttackFromOutpost another2 = (MissionDestroyAttackFromOutpost)another;

                return another2.outpost == this.outpost;
			}
			else {
				return false;
			}
		}

		public override string GetTaskString ()
		{
			if (outpost.IsAttackOutpost ()) {
				//attacking outpost
				return string.Format (Localization.Get ("Sandbox.Mission.DestroyOutpostAttack"), outpost.GetConnectedLandingZoneAlias());
			} else {
				//patroll cvoys
				return string.Format (Localization.Get ("Sandbox.Mission.DestroyOutpostPatrol"));
			}
		}

		public override bool ShouldShowGridMap ()
		{
			return false;
		}

		public override List <Vector3> GetMapGridPositions ()
		{
			List <Vector3> positions = new List <Vector3>();
            targetList.ForEach(
				id => {
					Vehicle v = Battlefield.GetVehicle (id);
					if (v != null) {
						positions.Add (v.GetCenterPosition ());
					}
				}
			);
			return positions;
		}

		public override bool ShouldShowGridText ()
		{
			return true;
		}
	}

    /**
	 * MissionEscortVehicleConvoy
	 */
    public partial class MissionEscortVehicleConvoy : MissionMaster.SandboxMission
	{
		public LandingZone convoyFrom;
		public LandingZone convoyTo;
		public List<int> vehiclesToSupport = new List<int>();
        /// <summary>
        /// This is only ever set to false in the code shown here.
        /// </summary>
        private bool lostBeforeStart = false;

        public MissionEscortVehicleConvoy ( LandingZone from, LandingZone to )
		{
			this.MissionType = MissionTypes.EscortVehicleConvoy;
			this.convoyFrom = from;
			this.convoyTo = to;

            var convoyRoute = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true);
            var routeLength = PathMap.GetPathLength(convoyRoute);
			var roadblockBaseTime = 0;
			var length = routeLength;
			// The route time is the path length over 8, used as a speed of about 8 units per
			// second. A 1200-unit route gives 150 s, so minimumDeadline becomes 60 + 150 = 210 s,
			// where the extra 60 s covers the delayed start set just below. roadblockBaseTime is
			// 0, so it adds nothing.
			var timeToCompleteConvoyRoute = (length + roadblockBaseTime) / 8f;
            this.delayedStartTime = Time.time + 60.0f;
			this.minimumDeadline = 60.0f + timeToCompleteConvoyRoute;
			CheckCompletionRegulary = true;
		}

		/**
		*	Restore from network hash, that was generated locally for original mission.
		*/
		public MissionEscortVehicleConvoy (ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
			//setup element names
			LandingZone from = Battlefield.GetLandingZone(
				(string)
				hash ["fr"]
			);
			LandingZone to = Battlefield.GetLandingZone(
				(string)
				hash ["on"]
			);
         
			//setup missin fully
			this.convoyFrom = from;
			this.convoyTo = to;

            // This repeats the timing from the local constructor so the peer derives the same
            // minimumDeadline from the same two landing zones. convoyFrom must be a ConvoyZone,
            // otherwise the cast throws.
            var convoyRoute = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true);
            var routeLength = PathMap.GetPathLength(convoyRoute);
			var roadblockBaseTime = 0;
			var length = routeLength;
			var timeToCompleteConvoyRoute = (length + roadblockBaseTime) / 8f;
			this.MissionType = MissionTypes.EscortVehicleConvoy;
			this.minimumDeadline = 60.0f + timeToCompleteConvoyRoute;
            this.delayedStartTime = Time.time + 60.0f;
            CheckCompletionRegulary = true;

			// When the sender's convoy has already set off, its vehicle ids are read from the hash
			// and the start time is moved 2 s into the past, so the delayed start counts as
			// already done on this side.
			if (this.HasDelayedStart () && hash.ContainsKey ("delay")) {
				this.DelayedStartReceiveData (hash);
				this.DelayedStartPerformed = true;
                this.delayedStartTime = Time.time - 2.0f;
            }
        }

		public override void SetDeadline (float inSeconds)
		{
			// A nonzero minimumDeadline acts as a floor: any shorter request is raised to it. A
			// request at or above it is kept, so a 300 s request with a 150 s minimum stays 300 s.
			if (minimumDeadline != 0.0f && inSeconds < minimumDeadline) {
				this.deadline = Time.time + minimumDeadline;
			} else {
				this.deadline = Time.time + (Mathf.Max(minimumDeadline, inSeconds));
			}
		}

		/*
		*	PrepareForNetwork()
		* 	For both task master and client to have a working copy of this mission
		* 	we need to serialize it into an network object (in this case Hashtable),
		*   so that it can later be deserialized into a looping task whose properties
		*   are identical to the original mission.
		*/
		public override ExitGames.Client.Photon.Hashtable PrepareForNetwork ()
		{
			var hash = this.GetMissionHashtable ("new");
			hash.Add ("fr", ((MonoBehaviour)this.convoyFrom).name);
			hash.Add ("on", ((MonoBehaviour)this.convoyTo).name);
			
			if (this.HasDelayedStart () && this.DelayedStartPerformed) {
				hash.Add ("delay", true);
				this.DelayedStartSaveData (hash);
			}
			
			return hash;
		}

		public override void Prepare (MissionMaster master)
		{
			// local authority
			if (this.convoyFrom.team == master.PlayerTeam) {
				// Ambushes are only spawned when the convoy leaves from the player team's zone.
				// Their lifetime is the time left until the deadline, so SetDeadline must already
				// have run before Prepare, or the value passed here is computed from a stale
				// deadline.
				master.SpawnAmbushesAlongRoute ((ConvoyZone)convoyFrom, convoyTo, master.EnemyTeam, deadline - Time.time);
			}
		}

        public override bool HasDelayedStart()
        {
            return true;
        }
    }
#endregion
}
