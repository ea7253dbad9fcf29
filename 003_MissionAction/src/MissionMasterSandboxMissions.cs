/*
 * Defines the sandbox mission kinds nested in MissionMaster, each a SandboxMission subclass with
 * two ways to be built: from scene objects such as spawns, landing zones or equipment, or from a
 * Photon Hashtable that PrepareForNetwork produced. Prepare gathers or spawns the units a mission
 * tracks, and RegularConditionRefresh prunes those lists of unit IDs. IsCompleted and
 * IsFailedAlready then judge the outcome from the lists or from live Battlefield queries. Units
 * are stored as IDs and resolved through Battlefield on every check, so an ID that no longer
 * resolves usually counts as gone. IsEqual detects duplicate missions, GetTaskString builds
 * localized task text and GetMapGridPositions supplies map marker positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ExitGames.Client.Photon;
using Beebyte.Obfuscator;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public abstract partial class MissionMaster : MonoBehaviour
{
	public partial class MissionStopConvoy : SandboxMission
	{
		/// <summary>
		/// The convoy mission fails once every surviving target vehicle reports
		/// IsFortifiedAndStoped, and never before the delayed start has run. Example: three targets
		/// with one dead and two alive and stopped gives alive 2 and stopped 2, so the mission
		/// fails.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			if (!DelayedStartPerformed) return false;
			
			int alive = 0;
			int stopped = 0;
			foreach (int vehId in targetList)
			{
				Vehicle veh = Battlefield.GetVehicle(vehId);
				if (veh != null && !veh.IsDead())
				{
					alive++;
					if (veh.IsFortifiedAndStoped())
					{
						stopped++;
					}
				}
			}
			// The alive > 0 guard means a convoy whose vehicles are all destroyed or unresolvable
			// is not a failure here.
			if (alive > 0 && alive == stopped)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Two convoy missions match by route alone, that is by the same start and end, whatever
		/// their target lists hold.
		/// </summary>
		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionStopConvoy && ((MissionStopConvoy)another).convoyFrom == convoyFrom &&
				((MissionStopConvoy)another).convoyTo == convoyTo;
		}
		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.StopConvoy"), convoyFrom.Alias, convoyTo.Alias);
		}
	}

	public class MissionDestroyVehicles : SandboxMission
	{
		public List<int> targetList;
        public UnitSpawn where;

		/// <summary>
		/// targetList stays null until Prepare fills it from the spawn. IsCompleted,
		/// GetMapGridPositions and PrepareForNetwork all iterate it, so Prepare must run first on
		/// this path.
		/// </summary>
		public MissionDestroyVehicles(UnitSpawn atSpawn)
		{
			this.MissionType = MissionTypeEnum.DestroyVehiclesAtSpawn;
			CheckCompletionRegulary = true;
			where = atSpawn;
		}

		public MissionDestroyVehicles(ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
		    // The "tl" entry must hold an int[], otherwise this cast throws.
		    List<int> veh = new List<int>((int[])hash["tl"]);
		    Vector3 spawnPos = ((Vector3) hash["s"]);
		    // The spawn is found by comparing positions with Unity's approximate Vector3 equality.
		    // If no spawn matches, where stays null.
		    UnitSpawn spawn = master.spawns.Find(s => s.transform.position == spawnPos);
		    if (spawn != null)
		    {
		        where = spawn;
		    }
		    else
		        Debug.Log("MissionDestroyVehicles cannot find spawn");
		    targetList = veh;
			MissionType = MissionTypeEnum.DestroyVehiclesAtSpawn;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			hash.Add("tl", targetList.ToArray());
			// The spawn travels as its world position, which the hashtable constructor matches
			// against master.spawns.
			hash.Add("s", where.transform.position);

			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
		    targetList = where.GetVehiclesAtSpawn();
		}

		/// <summary>
		/// Complete when no listed vehicle is both resolvable and alive. An empty list therefore
		/// completes at once.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			foreach (int vehId in targetList)
			{
				Vehicle veh = Battlefield.GetVehicle(vehId);
				if (veh != null && !veh.IsDead())
				{
					return false;
				}
			}
			return true;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (another is MissionDestroyVehicles)
			{
				MissionDestroyVehicles mdvAnother = (MissionDestroyVehicles)another;
				// The target lists are compared only when both are set. Otherwise, for example
				// before Prepare has filled them, the spawns are compared by reference. If neither
				// pair is complete, the missions count as different.
				if (this.targetList != null && mdvAnother.targetList != null)
				{
				    // Two destroy-vehicle missions count as equal when their target lists share a
				    // vehicle ID.
				    return targetList.Exists(t => ((MissionDestroyVehicles) another).targetList.Contains(t));
				}
				else if (where != null && mdvAnother.where != null)
					return where == mdvAnother.where;

			}
			return false;
		}

		public override string GetTaskString()
		{
			// An outpost spawn selects its own localized line. Neither line takes format
			// arguments.
			if (where is VehicleOutpost)
			{
				return string.Format(Localization.Get("Sandbox.Mission.DestroyVehicleOutpost"));
			}

		    return string.Format(Localization.Get("Sandbox.Mission.DestroyVehicles"));
		}

		/// <summary>
		/// Every vehicle that still resolves is marked, including dead ones, because only a null
		/// lookup is skipped.
		/// </summary>
		public override List<Vector3> GetMapGridPositions()
		{
			List<Vector3> positions = new List<Vector3>();
			targetList.ForEach(
				delegate(int id)
				{
					Vehicle veh = Battlefield.GetVehicle(id);
					if (veh != null)
					{
						positions.Add(veh.GetCenterPosition());
					}
				});

			return positions;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}

	public class MissionSearchAndDestroyInfantry : SandboxMission
	{
		public List<Vector3> around;
		public List<float> radius;

		/// <summary>
		/// Each spawn contributes its own position and the position of each direct child transform,
		/// all with the spawn's radius, so around and radius stay parallel. Example: one spawn of
		/// radius 50 with two children gives three centres, each with radius 50.
		/// </summary>
		public MissionSearchAndDestroyInfantry(List<UnitSpawn> unitSpawns)
		{
			MissionType = MissionTypeEnum.SearchAndDestroy;
			CheckCompletionRegulary = true;
			List<Vector3> aroundList = new List<Vector3>();
			List<float> radiusList = new List<float>();
			unitSpawns.ForEach(
				delegate(UnitSpawn spawn)
				{
					aroundList.Add(spawn.transform.position);
					radiusList.Add(spawn.radius);
					foreach (Transform child in spawn.transform)
					{
						aroundList.Add(child.position);
						radiusList.Add(spawn.radius);
					}
				});
			around = aroundList;
			radius = radiusList;
		}

		public MissionSearchAndDestroyInfantry(UnitSpawn atSpawn) 
		{
			MissionType = MissionTypeEnum.SearchAndDestroy;
			CheckCompletionRegulary = true;
			around = new List<Vector3>{atSpawn.transform.position};
			radius = new List<float>{atSpawn.radius};
		}

		/// <summary>
		/// Only a single centre and radius are read, so the rebuilt mission covers one area.
		/// </summary>
		public MissionSearchAndDestroyInfantry(ExitGames.Client.Photon.Hashtable hash, MissionMaster master)
		{
	        around = new List<Vector3>{((Vector3)hash["po"])};
	        radius = new List<float>{((float)hash["ra"])};
	        MissionType = MissionTypeEnum.SearchAndDestroy;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			// Only the first area is sent, which matches what the hashtable constructor reads.
			hash.Add("po", around[0]);
			hash.Add("ra", radius[0]);
			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
		}
	
		public override bool IsCompleted(MissionMaster master)
		{
			// The opposing team is derived as 2 when PlayerTeam is 1, and as 1 for any other
			// value.
			int playerTeam = master.PlayerTeam == 1 ? 2 : 1;

			bool found = false;
			// Every area is checked and the loop does not stop early. The mission completes only
			// when none of the areas holds opposing soldiers.
			for (int i=0, n=around.Count; i < n; i++)
			{
				Vector3 middle = around[i];
				float rad = radius[i];
				if (Battlefield.CheckSoldiersInRange(playerTeam, middle, rad, false))
				{
					found = true;
				}
			}
			return !found;
		}

		/// <summary>
		/// Equality uses only the first centre, so missions built from several spawns match when
		/// their first spawn is the same.
		/// </summary>
		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionSearchAndDestroyInfantry && ((MissionSearchAndDestroyInfantry)another).around[0] == around[0];
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.SearchAndDestroyInfantry"));
		}

		public override List<Vector3> GetMapGridPositions()
		{
			return around;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}

	public class MissionEvacuateInfantry : SandboxMission
	{
		public int evacAmount;
		public Vector3 from;

		/// <summary>
		/// from records the spawn position, which serves both as the map marker and as the key for
		/// IsEqual.
		/// </summary>
		public MissionEvacuateInfantry(UnitSpawn fromSpawn, int evAmount)
		{
			MissionType = MissionTypeEnum.EvacAllInfantry;
			CheckCompletionRegulary = true;
			evacAmount = evAmount;
			from = fromSpawn.transform.position;
		}

		/// <summary>
		/// Nothing is read from the hashtable, so evacAmount stays 0 and from is the zero vector on
		/// this path.
		/// </summary>
		public MissionEvacuateInfantry(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.EvacAllInfantry;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		/// <summary>
		/// Compares the master's running evacuation total with the threshold. Example: with
		/// evacAmount 5, a total of 5 or more completes the mission.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			if (master.GetEvacuatedAmount() >= evacAmount)
			{
				return true;
			}
			return false;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionEvacuateInfantry && ((MissionEvacuateInfantry)another).from == from;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.MissionEvacuateInfantry"));
		}

		public override List<Vector3> GetMapGridPositions()
		{
			return new List<Vector3> {from};
		}
	}


	public class MissionEscortHelo : SandboxMission
	{
		public int evacAmount;
		public Vector3 from;

		/// <summary>
		/// Built and judged the same way as MissionEvacuateInfantry. It differs only in mission
		/// type, localized text and the type checked by IsEqual.
		/// </summary>
		public MissionEscortHelo(UnitSpawn fromSpawn, int evAmount)
		{
			MissionType = MissionTypeEnum.InfantryEscortHelicopter;
			CheckCompletionRegulary = true;
			evacAmount = evAmount;
			from = fromSpawn.transform.position;
		}

		/// <summary>
		/// As in the evacuation mission, nothing is read here, so evacAmount is 0 and from is the
		/// zero vector.
		/// </summary>
		public MissionEscortHelo(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.InfantryEscortHelicopter;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		public override bool IsCompleted(MissionMaster master)
		{
			if (master.GetEvacuatedAmount() >= evacAmount)
			{
				return true;
			}
			return false;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionEscortHelo && ((MissionEscortHelo)another).from == from;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.MissionEscortHelo"));
		}

		public override List<Vector3> GetMapGridPositions()
		{
			return new List<Vector3> {from};
		}
	}

	public class MissionDestroyEquipment : SandboxMission
	{
		/// <summary>
		/// Targets are held as object references, not IDs, and PrepareForNetwork sends none of
		/// them.
		/// </summary>
		public List<SwapOnCollision> targetList;
		public UnitSpawn where;
		/// <summary>
		/// When non-empty, this is used as the localization key in place of the default
		/// destroy-equipment key.
		/// </summary>
		public string substituteTaskLine = string.Empty;

		public MissionDestroyEquipment(List<SwapOnCollision> targets)
		{
			MissionType = MissionTypeEnum.DestroyEquipment;
			CheckCompletionRegulary = true;
			targetList = targets;
		}

		/// <summary>
		/// This constructor sets nothing, so the rebuilt instance has a null targetList and the
		/// default MissionType.
		/// </summary>
		public MissionDestroyEquipment(Hashtable hash, MissionMaster master)
		{
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
			Debug.Log("Preparing destroy equipent mission, targetList size = "+targetList.Count);
		}
	
		/// <summary>
		/// Complete once no target reports IsAlive. An empty list completes at once.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			foreach (SwapOnCollision swap in targetList)
			{
				if (swap.IsAlive())
				{
					return false;
				}
			}
			return true;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (another is MissionDestroyEquipment)
			{
				MissionDestroyEquipment mdvAnother = (MissionDestroyEquipment)another;
				if (this.targetList != null && mdvAnother.targetList != null)
				{
				    // As with vehicles, equal means the two equipment lists share an element,
				    // compared by reference.
				    return targetList.Exists(t => ((MissionDestroyEquipment)another).targetList.Contains(t));
				}
			}
			return false;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get(string.IsNullOrEmpty(substituteTaskLine) ? "Sandbox.Mission.MissionDestroyEquipment" : substituteTaskLine));
		}

		/// <summary>
		/// Only equipment that is still alive is marked, so markers disappear as targets are
		/// destroyed.
		/// </summary>
		public override List<Vector3> GetMapGridPositions()
		{
			List<Vector3> positions = new List<Vector3>();
			targetList.ForEach(
				delegate(SwapOnCollision swap)
				{
					if (swap.IsAlive())
					{
						positions.Add(swap.transform.position);
					}
				});

			return positions;
		}
	}

	public class MissionEvacCasualties : SandboxMission
	{
		public int evacAmount;
		public LandingZone landingZone;
		public List<int> infantryToEvac = new List<int>();

		public MissionEvacCasualties(LandingZone fromSpawn)
		{
			MissionType = MissionTypeEnum.EvacCasualties;
			CheckCompletionRegulary = true;
			landingZone = fromSpawn;
            // Larger maps get a longer minimum deadline: a kill-bound diagonal above 8000 gives
            // 360, and anything else gives 240. The same rule is repeated in the hashtable
            // constructor.
            if (MapBound.Kill.Diagonal > 8000f)
                minimumDeadline = 360f;
            else
			    minimumDeadline = 240f;
		}

		public MissionEvacCasualties(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.EvacCasualties;
			CheckCompletionRegulary = true;
	        evacAmount = (int) hash["ea"];
	        // The landing zone is looked up by the name that PrepareForNetwork sends.
	        landingZone = Battlefield.GetLandingZone((string)hash["lz"]);
	        infantryToEvac = new List<int>((int[])hash["el"]);
		    if (MapBound.Kill.Diagonal > 8000f)
		        minimumDeadline = 360f;
		    else
			    minimumDeadline = 240f;
        }

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");

			hash.Add("ea", evacAmount);
			hash.Add("lz", landingZone.name);
			hash.Add("el", infantryToEvac.ToArray());

			return hash;
		}

		public override void Prepare(MissionMaster master)
		{
			// Spawns casualties for the player's team on the landing zone and tracks their IDs.
			// evacAmount records the starting count.
			List<WarriorController> inf = master.SpawnCasualtiesOnLZ(landingZone, master.PlayerTeam);
			infantryToEvac = inf.ConvertAll(sld => sld.id);
			evacAmount = infantryToEvac.Count;
			Debug.LogFormat ("MissionEvacCasualties prepared, infantryToEvac count = {0}", infantryToEvac.Count);
		}

		/// <summary>
		/// Kills every listed soldier that still resolves and is alive when the mission is cleaned
		/// up.
		/// </summary>
		public override void CleanUp(MissionMaster master)
		{
			infantryToEvac.ForEach(
				delegate(int soldierId)
				{
					WarriorController warrior = Battlefield.GetWarrior(soldierId);
					if (warrior != null && !warrior.IsDead())
					{
						warrior.ReceiveDeathDamage();
					}
				});
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			// Soldiers reported as evacuated drop off the list, and an empty list completes the
			// mission. Example: with four listed and one evacuated, three remain and the task text
			// shows 3.
			infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
		}
	
		public override bool IsCompleted(MissionMaster master)
		{
			return infantryToEvac.Count == 0;
		}

		/// <summary>
		/// Fails as soon as any still-listed soldier is reported crashed. Soldiers already removed
		/// by RegularConditionRefresh are no longer checked.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			bool evacueeCrashed = infantryToEvac.Exists(
				delegate(int soldierId)
				{
					if (Battlefield.IsEvacueeCrashed(soldierId))
					{
						Debug.LogFormat("MissionEvacCasualties IsFailedAlready check found crashed soldierId = {0}", soldierId);
						return true;
					}
					return false;
				});

			if (evacueeCrashed)
			{
				Debug.LogFormat("MissionEvacCasualties IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
			}
			return evacueeCrashed;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionEvacCasualties && ((MissionEvacCasualties)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			// The format arguments are the soldiers still awaiting evacuation, how many of them
			// are on board, and the landing zone alias.
			return string.Format(Localization.Get("Sandbox.Mission.MissionEvacCasualties"), infantryToEvac.Count, infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count, landingZone.Alias);
		}

	}

	public class MissionExfilUnderFire : SandboxMission
	{
		public int evacAmount;
		public Vector3 around;
		public float radius;
		public List<int> infantryToEvac = new List<int>();

		public MissionExfilUnderFire(UnitSpawn spawn, int team)
		{
			MissionType = MissionTypeEnum.ExfilUnderFire;
			CheckCompletionRegulary = true;
			around = spawn.GetInfantryPosition(team);
			// The search radius is 62% of the spawn radius. Example: a spawn radius of 100 gives
			// 62.
			radius = 0.62f * spawn.radius;
            if (MapBound.Kill.Diagonal > 8000f)
                minimumDeadline = 360f;
            else
                minimumDeadline = 240f;
		}

		/// <summary>
		/// radius is not carried in the hashtable and stays 0 on this path.
		/// </summary>
		public MissionExfilUnderFire(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.ExfilUnderFire;
			CheckCompletionRegulary = true;
	        evacAmount = (int) hash["ea"];
	        around = (Vector3)hash["ar"];
	        infantryToEvac = new List<int>((int[])hash["el"]);
		    if (MapBound.Kill.Diagonal > 8000f)
		        minimumDeadline = 360f;
		    else
                minimumDeadline = 240f;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");

			hash.Add("ea", evacAmount);
			hash.Add("ar", around);
			hash.Add("el", infantryToEvac.ToArray());

			return hash;
		}

		/// <summary>
		/// Existing player soldiers of the two listed types inside the area become the evacuees. If
		/// there are none, casualties are spawned instead. Either way an enemy ambush is spawned
		/// around the same point and signal smoke is ensured there.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			// existsInside stays true unless qualifying soldiers are found in the area, and while
			// it is true casualties are spawned.
			bool existsInside = true;

			if (Battlefield.CheckSoldiersInRange(master.PlayerTeam, around, radius, false))
			{
				List<WarriorController> soldiersSpawned = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius);
				// Keeps only soldiers whose type is UIF_Soldier or TES_Soldier and discards every
				// other type.
				soldiersSpawned.RemoveAll( delegate(WarriorController warrior) {return warrior.type != WarriorController.SoldierType.UIF_Soldier 
								&& warrior.type != WarriorController.SoldierType.TES_Soldier;});

				if (soldiersSpawned.Count > 0)
				{
					existsInside = false;
					// Soldiers that are found are flagged for evacuation before their IDs are
					// recorded.
					soldiersSpawned.ForEach(sld => sld.MarkForEvac(true));
					infantryToEvac = soldiersSpawned.ConvertAll(sld => sld.id);
				}
			}

			if (existsInside)
			{
				List<WarriorController> inf = master.SpawnCasualtiesAround(around, radius, master.PlayerTeam);
				infantryToEvac = inf.ConvertAll(sld => sld.id);
			}

			// evacAmount is the starting evacuee count, taken after either branch has filled
			// infantryToEvac.
			evacAmount = infantryToEvac.Count;

			master.SpawnInfantryAmbushAround(around, radius, master.EnemyTeam);

			Debug.LogFormat ("MissionExfilUnderFire prepared, infantryToEvac count = {0}", infantryToEvac.Count);
            SignalSmokeEntity.EnsureSmokeIn(around, 30, null);
		}

		public override void PrepareAfterNetwork(MissionMaster master)
		{
            // Receivers of the network copy create the same smoke, so the marker exists on both
            // paths.
            SignalSmokeEntity.EnsureSmokeIn(around, 30, null);
		}

		public override void CleanUp(MissionMaster master)
		{
		    // Only the leading side force-releases surviving evacuees. The smoke is removed
		    // everywhere.
		    if (Battlefield.IsLeading())
		    {
		        infantryToEvac.ForEach(delegate (int soldierId) {
		            WarriorController warrior = Battlefield.GetWarrior (soldierId);
		            if (warrior != null && !warrior.IsDead ()) 
		            {
		                warrior.EvacuationNotRequiredAnymore (
		                    force: true);
		            }
		        });
		    }
            SignalSmokeEntity.RemoveSmokeAround(around, 30);
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
		}
	
		public override bool IsCompleted(MissionMaster master)
		{
			return infantryToEvac.Count == 0;
		}

		/// <summary>
		/// Same failure rule as MissionEvacCasualties: any still-listed soldier reported crashed
		/// fails the mission.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			bool evacueeCrashed = infantryToEvac.Exists(
				delegate(int soldierId)
				{
					if (Battlefield.IsEvacueeCrashed(soldierId))
					{
						Debug.LogFormat("MissionExfilUnderFire IsFailedAlready check found crashed soldierId = {0}", soldierId);
						return true;
					}
					return false;
				});

			if (evacueeCrashed)
			{
				Debug.LogFormat("MissionExfilUnderFire IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
			}
			return evacueeCrashed;
		}

		public override bool IsEqual(SandboxMission another)
		{
			// Missions are equal only when their centre points are equal.
			return another is MissionExfilUnderFire && ((MissionExfilUnderFire)another).around == around;
		}

		public override string GetTaskString()
		{
            // The format arguments are the remaining evacuees and how many of them are on board.
            return string.Format(Localization.Get("Sandbox.Mission.MissionExfilUnderFire"), infantryToEvac.Count, infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count);
		}

		public override List<Vector3> GetMapGridPositions()
		{
			return new List<Vector3> {around};
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}

	public class MissionReconLZAndDefenses : SandboxMission
	{
		public LandingZone landingZone;
		public List<Vector3> around;
		public List<float> radius;
		public List<int> infantryToSpot = new List<int>();
		public List<int> vehiclesToSpot = new List<int>();

		public MissionReconLZAndDefenses(LandingZone lz, List<UnitSpawn> unitSpawns)
		{
			MissionType = MissionTypeEnum.ReconLZAndDefenses;
			CheckCompletionRegulary = true;
			landingZone = lz;
			// around and radius are built from the same spawns in the same order, so index i of
			// each describes one area.
			around = unitSpawns.ConvertAll(us => us.transform.position);
			radius = unitSpawns.ConvertAll(us => us.radius);
		}

		public MissionReconLZAndDefenses(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.ReconLZAndDefenses;
			CheckCompletionRegulary = true;
	        landingZone = Battlefield.GetLandingZone((string)hash["lz"]);
	        infantryToSpot = new List<int>((int[])hash["is"]);
	        vehiclesToSpot = new List<int>((int[])hash["vs"]);
	        // radius is not sent and stays null on this path. around still supplies the map
	        // markers.
	        around = new List<Vector3>((Vector3[])hash["ar"]);
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hash = GetMissionHashtable("new");
			
			hash.Add("lz", landingZone.name);
			hash.Add("is", infantryToSpot.ToArray());
			hash.Add("vs", vehiclesToSpot.ToArray());
			hash.Add("ar", around.ToArray());

			return hash;
		}

		/// <summary>
		/// Records every enemy soldier and vehicle inside each area. A unit inside two overlapping
		/// areas is added twice, and RemoveAll later drops both copies together.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			for (int i = 0, n = around.Count; i < n; i++)
			{
				Vector3 middle = around[i];
				float rad = radius[i];
				List<WarriorController> sldrs = Battlefield.GetSoldiersInRange(master.EnemyTeam, middle, rad);
				if (sldrs != null && sldrs.Count > 0)
				{
					infantryToSpot.AddRange(sldrs.ConvertAll(sld => sld.id));
				}

			    List<Vehicle> vehs = Battlefield.GetVehiclesInRange(master.EnemyTeam, middle, rad);
			    if (vehs != null && vehs.Count > 0)
			    {
			        vehiclesToSpot.AddRange(vehs.ConvertAll(veh => veh.id));
			    }
			}
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			// A soldier leaves the list when it no longer resolves, reports IsPainted, or is dead,
			// so killing it satisfies the mission too.
			infantryToSpot.RemoveAll (soldierId => 
			{
				WarriorController sld = Battlefield.GetWarrior(soldierId); 
				if (sld == null)
					return true;
				if (sld.IsPainted() || sld.IsDead())
				{
					return true;
				}
				return false;
			});

		    // Vehicles follow the same rule as soldiers: unresolvable, painted or dead ones are
		    // removed.
		    vehiclesToSpot.RemoveAll(vehicleId =>
		    {
		        Vehicle veh = Battlefield.GetVehicle(vehicleId);
		        if (veh == null)
		            return true;
		        if (veh.IsPainted() || veh.IsDead())
		        {
		            return true;
		        }
		        return false;
		    });
		}
	
		public override bool IsCompleted(MissionMaster master)
		{
			// Complete only when both lists are empty. If Prepare found nothing, it completes at
			// once.
			return vehiclesToSpot.Count == 0 && infantryToSpot.Count == 0;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionReconLZAndDefenses && ((MissionReconLZAndDefenses)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
            // The task text shows the combined number of units still to spot, followed by the
            // landing zone alias.
            return string.Format(Localization.Get("Sandbox.Mission.MissionReconLZAndDefenses"), vehiclesToSpot.Count + infantryToSpot.Count, landingZone.Alias);
		}

		public override List<Vector3> GetMapGridPositions()
		{
			return this.around;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}


	public partial class MissionReconVehicleOutpost : SandboxMission
	{
		public VehicleOutpost outpost;
		public List<int> vehiclesToSpot = new List<int>();

		public MissionReconVehicleOutpost(VehicleOutpost outpost)
		{
			MissionType = MissionTypeEnum.ReconVehicleOutpost;
			CheckCompletionRegulary = true;
            this.outpost = outpost;
		}

		/// <summary>
		/// The outpost is resolved from the position sent under "lo", and the vehicles to spot come
		/// as an int[] under "vs".
		/// </summary>
		public MissionReconVehicleOutpost(Hashtable hash, MissionMaster master)
		{
	        MissionType = MissionTypeEnum.ReconVehicleOutpost;
			CheckCompletionRegulary = true;
	        vehiclesToSpot = new List<int>((int[])hash["vs"]);
	        Vector3 outpostPos = (Vector3) hash["lo"];
	        outpost = master.GetVehicleOutpost(outpostPos);
		}
	}
}
