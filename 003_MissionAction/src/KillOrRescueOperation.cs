/*
 * Manages a mission area's spawn circles and landing routes: it builds circle lists from named
 * child transforms, spawns enemies, casualties and vehicles into a share of them, checks whether
 * they are clear, and removes units from them afterwards. RebuildSpawnList should run before the
 * other calls, because every filling, query and cleanup method reads the four SpawnCircle lists it
 * keeps up to date. The Ensure* methods choose circles or routes at once, then hand the slow work
 * to coroutines that wait between spawns. Difficulty comes from PlayerData.SandboxDifficulty, with
 * any value outside 2 to 4 treated like 1. Unit lookups, spawning and cleanup all go through
 * Battlefield and the mission master.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KillOrRescueOperation : UnitSpawn {
	public int OnlyWhenPlayerTeamIs;
	[Space(10f)]
	public bool KillInfantryOp;
	public bool KillVehiclesOp;
	public bool TemporaryLZOp;
	public bool PilotRescueOp;
	public bool DriverRescueOp;
	public bool PatrolRescueOp;
	public bool ArtilleryHuntOp;
	[Space(10f)]
	public bool PreventLandingOp;
	public bool SupportLandingOp;
	public Transform landerRoutesRoot;
	public Transform amphibRoutesRoot;
	public Transform defensePosRoot;
	[HideInInspector]
	public int desiredRescueZones;
	[HideInInspector]
	public int desiredEnemyVehicles;
	[HideInInspector]
	public int desiredEnemyInfantry = 1;
	[HideInInspector]
	public int desiredEnemyOverwatch = 3;
	[HideInInspector]
	public float desiredRescueRadius = 30f;
	[HideInInspector]
	public float desiredInfantryRadius = 40f;
	[HideInInspector]
	public float desiredVehicleRadius = 30f;
	[HideInInspector]
	public float desiredOverwatchRadius = 30f;
	/// <summary>
	/// The four circle lists are serialized and then refreshed by RebuildSpawnList from child
	/// transforms; entries whose root is destroyed or inactive are removed there.
	/// </summary>
	public List<SpawnCircle> rescueZones;
	public List<SpawnCircle> enemyInfantry;
	public List<SpawnCircle> enemyVehicles;
	public List<SpawnCircle> enemyOverwatch;
	/// <summary>
	/// When false, Fillrate uses a fresh FillRateOptions with its default per-difficulty rates
	/// instead of customFillrate.
	/// </summary>
	public bool useCustomFillrate;
	public FillRateOptions customFillrate = new FillRateOptions();

	private float fillrateCalculated;
	/// <summary>
	/// Share of each circle list to fill, picked by difficulty. It is computed on first read and
	/// cached while nonzero; for example, difficulty 3 with default options gives 0.75.
	/// </summary>
	public float Fillrate {
		get {
			if (fillrateCalculated == 0) {
				if (useCustomFillrate) {
					fillrateCalculated = customFillrate.GetRateFor(PlayerData.SandboxDifficulty);
				} else {
					fillrateCalculated = new FillRateOptions().GetRateFor(PlayerData.SandboxDifficulty);
				}
			}
			return fillrateCalculated;
		}
	}

	private List<string> _landerRouteNames;
	/// <summary>
	/// Names of the direct children of landerRoutesRoot that carry a Pathshoulder component, used
	/// as path names for PathMap. The list is built once; with no root assigned it returns null
	/// without caching, so it is checked again on the next read.
	/// </summary>
	public List<string> LanderRouteNames {
		get {
			if (_landerRouteNames == null) {
				if (landerRoutesRoot == null) {
					return null;
				}
				_landerRouteNames = new List<string>();
				foreach (Transform route in landerRoutesRoot) {
					if (route.GetComponent<Pathshoulder>() != null) {
						_landerRouteNames.Add(route.name);
					}
				}
			}
			return _landerRouteNames;
		}
	}

	private List<Vector3> _landerRouteEnds;
	/// <summary>
	/// Cached last point of each lander route's PathMap path, in the same order as
	/// LanderRouteNames; null when there are no lander routes.
	/// </summary>
	public List<Vector3> LanderRouteEnds {
		get {
			if (_landerRouteEnds == null) {
				if (LanderRouteNames == null) {
					return null;
				}
				_landerRouteEnds = new List<Vector3>();
				foreach (String landerRouteName in LanderRouteNames) {
					List<Vector3> landerPath = PathMap.GetPath(landerRouteName);
					_landerRouteEnds.Add(landerPath[landerPath.Count - 1]);
				}
			}
			return _landerRouteEnds;
		}
	}

	private List<string> _amphiRouteNames;
	/// <summary>
	/// Same scheme as LanderRouteNames, applied to the children of amphibRoutesRoot.
	/// </summary>
	public List<string> AmphibiousRouteNames {
		get {
			if (_amphiRouteNames == null) {
				if (amphibRoutesRoot == null) {
					return null;
				}
				_amphiRouteNames = new List<string>();
				foreach (Transform route in amphibRoutesRoot) {
					if (route.GetComponent<Pathshoulder>() != null) {
						_amphiRouteNames.Add(route.name);
					}
				}
			}
			return _amphiRouteNames;
		}
	}

	/// <summary>
	/// Zero means no direction has been worked out yet; GetArtilleryDirectionCode fills it with one
	/// of the four constants below.
	/// </summary>
	private int artilleryCode;
	private const int DIRECTION_NORTH = 1;
	private const int DIRECTION_EAST = 2;
	private const int DIRECTION_SOUTH = 3;
	private const int DIRECTION_WEST = 4;

	/// <summary>
	/// True only when none of the four circle lists has a vehicle, or a soldier found by the team-0
	/// check, inside any circle.
	/// </summary>
	public override bool IsEmpty() {
		return	IsEveryCircleEmpty(rescueZones) &&
				IsEveryCircleEmpty(enemyInfantry) &&
				IsEveryCircleEmpty(enemyVehicles) &&
				IsEveryCircleEmpty(enemyOverwatch);
	}

	/// <summary>
	/// With neither route root set this reports false, not empty. Otherwise it returns false as
	/// soon as any lander or amphibious route gives a nonzero team from GetVehicleTeamFromPath, or
	/// any vehicle is within 5 units of a defense position. A null enemyVehicles list counts as
	/// empty.
	/// </summary>
	public bool IsLandingEmpty() {
		if (landerRoutesRoot == null && amphibRoutesRoot == null) {
			return false;
		}
		foreach (String landerRouteName in LanderRouteNames ?? new List<string>()) {
			int vehicleTeamFromPath = Battlefield.GetVehicleTeamFromPath(landerRouteName, null);
			if (vehicleTeamFromPath != 0) {
				return false;
			}
		}
		foreach (String landerRouteName2 in AmphibiousRouteNames ?? new List<string>()) {
			int vehicleTeamFromPath2 = Battlefield.GetVehicleTeamFromPath(landerRouteName2, null);
			if (vehicleTeamFromPath2 != 0) {
				return false;
			}
		}
		// defensePosRoot is iterated here without a null test, so this method expects it to be
		// assigned whenever a route root is.
		foreach (Transform tr in defensePosRoot) {
			List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(tr.position, 5f);
			if (vehiclesInRange.Count > 0) {
				return false;
			}
		}
		return enemyVehicles == null || IsEveryCircleEmpty(enemyVehicles);
	}

	/// <summary>
	/// Same route checks as IsLandingEmpty, followed by a scan of the enemy vehicle circles. An
	/// air-cushion lander whose carrier has nothing left to deploy is not counted, so spent landers
	/// left in a circle do not keep the landing alive.
	/// </summary>
	public bool IsNavalLandingDestroyed() {
		if (landerRoutesRoot == null && amphibRoutesRoot == null) {
			return false;
		}
		foreach (String landerRouteName in LanderRouteNames ?? new List<string>()) {
			int vehicleTeamFromPath = Battlefield.GetVehicleTeamFromPath(landerRouteName, null);
			if (vehicleTeamFromPath != 0) {
				return false;
			}
		}
		foreach (String landerRouteName2 in AmphibiousRouteNames ?? new List<string>()) {
			int vehicleTeamFromPath2 = Battlefield.GetVehicleTeamFromPath(landerRouteName2, null);
			if (vehicleTeamFromPath2 != 0) {
				return false;
			}
		}
		if (enemyVehicles != null) {
			foreach (SpawnCircle circle in enemyVehicles) {
				List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(circle.root.position, circle.radius);
				vehiclesInRange.RemoveAll(delegate(Vehicle veh) {
					return veh is AirCushionLander && !((AirCushionLander)veh).TryGetCarrier().HaveSomethingToDeploy();
				});
				if (vehiclesInRange.Count > 0) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks only units of master.EnemyTeam: soldiers or vehicles in the infantry or vehicle
	/// circles, or vehicles within 5 units of any defense position, make it false. Null lists and a
	/// null defense root are skipped, not treated as occupied.
	/// </summary>
	public bool IsNavalLandingSecured(MissionMaster master) {
		if (enemyInfantry != null && !IsEveryCircleEmpty(enemyInfantry, master.EnemyTeam)) {
			return false;
		}
		if (enemyVehicles != null && !IsEveryCircleEmpty(enemyVehicles, master.EnemyTeam)) {
			return false;
		}
		if (defensePosRoot != null) {
			foreach (Transform tr in defensePosRoot) {
				List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(master.EnemyTeam, tr.position, 5f);
				if (vehiclesInRange.Count > 0) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True once at least one vehicle of the player team is inside any rescue zone. It needs a
	/// route root and a non-null rescueZones list; otherwise it returns false.
	/// </summary>
	public bool IsNavalLandingPresent(MissionMaster master) {
		if (landerRoutesRoot == null && amphibRoutesRoot == null) {
			return false;
		}
		if (rescueZones != null) {
			int playerVehiclesCount = 0;
			foreach (SpawnCircle circle in rescueZones) {
				List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(master.PlayerTeam, circle.root.position, circle.radius);
				if (vehiclesInRange.Count > 0) {
					playerVehiclesCount += vehiclesInRange.Count;
				}
			}
			if (playerVehiclesCount > 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the GetVehiclesInRange overload without a team, and team 0 with a true flag for
	/// soldiers. One occupied circle is enough to return false, and an empty list returns true.
	/// </summary>
	private bool IsEveryCircleEmpty(List<SpawnCircle> circleList) {
		foreach (SpawnCircle circle in circleList) {
			if (Battlefield.GetVehiclesInRange(circle.root.position, circle.radius).Count > 0 || Battlefield.CheckSoldiersInRange(0, circle.root.position, circle.radius, true)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same test as the overload above, restricted to fromTeam for both vehicles and soldiers, with
	/// the soldier flag false.
	/// </summary>
	private bool IsEveryCircleEmpty(List<SpawnCircle> circleList, int fromTeam) {
		foreach (SpawnCircle circle in circleList) {
			if (Battlefield.GetVehiclesInRange(fromTeam, circle.root.position, circle.radius).Count > 0 || Battlefield.CheckSoldiersInRange(fromTeam, circle.root.position, circle.radius, false)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Pruning first drops circles whose roots are gone or deactivated. Re-adding then updates
	/// entries that still exist and appends new ones. Short prefixes such as "EI" are
	/// case-sensitive, while long ones such as "EnemyInfantry" ignore case. A child whose name
	/// matches several prefixes joins several lists.
	/// </summary>
	public void RebuildSpawnList() {
		rescueZones.RemoveAll((SpawnCircle el) => el.root == null || !el.root.gameObject.activeSelf);
		enemyInfantry.RemoveAll((SpawnCircle el) => el.root == null || !el.root.gameObject.activeSelf);
		enemyVehicles.RemoveAll((SpawnCircle el) => el.root == null || !el.root.gameObject.activeSelf);
		enemyOverwatch.RemoveAll((SpawnCircle el) => el.root == null || !el.root.gameObject.activeSelf);
		foreach (Transform tr in transform) {
			if (!tr.gameObject.activeSelf) continue;
			if (tr.name.StartsWith("RZ") || tr.name.StartsWith("RescueZone", StringComparison.CurrentCultureIgnoreCase)) {
				AddToSpawnList(rescueZones, tr);
			}
			if (tr.name.StartsWith("EI") || tr.name.StartsWith("EnemyInfantry", StringComparison.CurrentCultureIgnoreCase)) {
				AddToSpawnList(enemyInfantry, tr);
			}
			if (tr.name.StartsWith("EV") || tr.name.StartsWith("EnemyVehicles", StringComparison.CurrentCultureIgnoreCase)) {
				AddToSpawnList(enemyVehicles, tr);
			}
			if (tr.name.StartsWith("EO") || tr.name.StartsWith("EnemyOverwatch", StringComparison.CurrentCultureIgnoreCase)) {
				AddToSpawnList(enemyOverwatch, tr);
			}
		}
	}

	/// <summary>
	/// Reads the radius from the text after the last underscore, parsed with the current culture:
	/// "EI_45" gives 45, and "RZ_" keeps 30 because the suffix is empty. If parsing fails,
	/// float.TryParse leaves radius at 0 and an error is logged. An entry whose root is already
	/// listed has only its radius replaced, so repeated rebuilds add no duplicates.
	/// </summary>
	private void AddToSpawnList(List<SpawnCircle> list, Transform element) {
		float radius = 30f;
		if (element.name.Contains("_")) {
			string strRadius = element.name.Substring(element.name.LastIndexOf("_") + 1);
			if (strRadius != string.Empty && !float.TryParse(strRadius, out radius)) {
				Debug.LogErrorFormat("InfantryRescueOperation failed to parse '{0}'", new object[] { strRadius });
			}
		}
		if (list != null && list.Exists((SpawnCircle el) => el.root == element)) {
			SpawnCircle spawnCircle3 = list.Find((SpawnCircle el) => el.root == element);
			spawnCircle3.radius = radius;
		} else {
			if (list == null) {
				list = new List<SpawnCircle>();
			}
			list.Add(new SpawnCircle {
					root = element,
					radius = radius
			});
		}
	}

	private Vector3 _rescueZoneCenter = Vector3.zero;
	/// <summary>
	/// Mean of the rescue zone root positions; for example, zones at (0,0,0) and (10,0,20) give
	/// (5,0,10). With no zones it falls back to this object's position.
	/// </summary>
	public Vector3 RescueZoneCenter {
		get {
			if (_rescueZoneCenter == Vector3.zero) {
				if (rescueZones != null && rescueZones.Count > 0) {
					Vector3 average = Vector3.zero;
					rescueZones.ForEach(delegate(SpawnCircle rz) {
						average += rz.root.position;
					});
					average /= rescueZones.Count;
					return average;
				} else {
					return transform.position;
				}
			}
			return _rescueZoneCenter;
		}
	}

	/// <summary>
	/// Unlike LanderRouteEnds, this looks up every path again on each call and returns a new list.
	/// </summary>
	public List<Vector3> GetLanderFinalWaypoints() {
		if (LanderRouteNames == null) {
			return null;
		}
		return LanderRouteNames.ConvertAll(delegate(string routeName) {
			return PathMap.GetPath(routeName).Last();
		});
	}

	/// <summary>
	/// Sums player-team soldiers over all rescue zones. A soldier standing where two zones overlap
	/// can be counted once for each zone.
	/// </summary>
	public int GetRescueZoneCount(MissionMaster master) {
		int rescueCount = 0;
		foreach (SpawnCircle zone in rescueZones) {
			List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, zone.root.position, zone.radius);
			if (soldiersInRange != null && soldiersInRange.Count > 0) {
				rescueCount += soldiersInRange.Count;
			}
		}
		return rescueCount;
	}

	public List<Vector3> GetRescueZonePositions() {
		if (rescueZones != null) {
			return rescueZones.ConvertAll(delegate(SpawnCircle rz) {
					return rz.root.position;
			});
		}
		return new List<Vector3>();
	}

	/// <summary>
	/// Looks up a zone by Vector3 equality with its root position, so positions from
	/// GetRescueZonePositions find their zone; any other position gets a radius of 22.
	/// </summary>
	public float GetRescueZoneRadius(Vector3 zonePosition) {
		SpawnCircle rescueZone = rescueZones.Find(delegate(SpawnCircle rz) {
			return rz.root.position == zonePosition;
		});
		if (rescueZone != null) {
			return rescueZone.radius;
		} else {
			return 22f;
		}
	}

	/// <summary>
	/// Gathers the same soldiers that GetRescueZoneCount counts, so overlapping zones can list a
	/// soldier more than once.
	/// </summary>
	public List<WarriorController> GetRescueInfantryList(MissionMaster master) {
		List<WarriorController> rescueList = new List<WarriorController>();
		foreach (SpawnCircle zone in rescueZones) {
			List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, zone.root.position, zone.radius);
			if (soldiersInRange != null && soldiersInRange.Count > 0) {
				rescueList.AddRange(soldiersInRange);
			}
		}
		return rescueList;
	}

	public int GetEnemyInfantryCount(MissionMaster master) {
		int infCount = 0;
		foreach (SpawnCircle circle in enemyInfantry) {
			List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.EnemyTeam, circle.root.position, circle.radius);
			if (soldiersInRange != null && soldiersInRange.Count > 0) {
				infCount += soldiersInRange.Count;
			}
		}
		return infCount;
	}

	public int GetEnemyVehicleCount(MissionMaster master) {
		int vehCount = 0;
		foreach (SpawnCircle circle in enemyVehicles) {
			List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(master.EnemyTeam, circle.root.position, circle.radius);
			if (vehiclesInRange != null && vehiclesInRange.Count > 0) {
				vehCount += vehiclesInRange.Count;
			}
		}
		return vehCount;
	}

	private const float artillerySearchRadius = 200f;
	/// <summary>
	/// Picks the compass direction by the larger of |x| and |z|, with ties going to north or south.
	/// For example, (100, y, -300) has |z| &gt; |x| and z &lt; 0, giving SOUTH (3). Once set, the
	/// code is kept, and later calls return it whatever position they pass.
	/// </summary>
	public int GetArtilleryDirectionCode(Vector3 artilleryPosition) {
		if (artilleryCode == 0) {
			if (Mathf.Abs(artilleryPosition.x) > Mathf.Abs(artilleryPosition.z)) {
				// Depends on East or West
				if (artilleryPosition.x > 0) {
					artilleryCode = DIRECTION_EAST;
				} else {
					artilleryCode = DIRECTION_WEST;
				}
			} else {
				// Depends on North or South
				if (artilleryPosition.z > 0) {
					artilleryCode = DIRECTION_NORTH;
				} else {
					artilleryCode = DIRECTION_SOUTH;
				}
			}
		}
		return artilleryCode;
	}

	public int GetArtilleryDirectionCode() {
		return artilleryCode;
	}

	/// <summary>
	/// Each Gradual* method does nothing unless Battlefield.IsLeading() returns true. Each one then
	/// sends the listed infantry circles, vehicle circles and defense positions to the cleanup
	/// helpers below.
	/// </summary>
	public void GradualPreventLandingCleanup(MissionMaster master) {
		if (!Battlefield.IsLeading()) {
			return;
		}
		CleanUpInfantryCircles(master, enemyInfantry);
		CleanUpInfantryCircles(master, enemyOverwatch);
		CleanUpDefenseVehicles(master, defensePosRoot);
	}

	public void GradualSupportLandingCleanup(MissionMaster master) {
		if (!Battlefield.IsLeading()) {
			return;
		}
		CleanUpInfantryCircles(master, enemyInfantry);
		CleanUpInfantryCircles(master, enemyOverwatch);
		CleanUpDefenseVehicles(master, defensePosRoot);
		CleanUpLandingCircles(master, rescueZones);
	}

	public void GradualEnemyCleaning(MissionMaster master) {
		if (!Battlefield.IsLeading()) {
			return;
		}
		CleanUpInfantryCircles(master, enemyInfantry);
		CleanUpInfantryCircles(master, enemyOverwatch);
		CleanUpVehicleCircles(master, enemyVehicles);
	}

	public void GradualFullCleaning(MissionMaster master) {
		if (!Battlefield.IsLeading()) {
			return;
		}
		CleanUpInfantryCircles(master, enemyInfantry);
		CleanUpInfantryCircles(master, rescueZones);
		CleanUpInfantryCircles(master, enemyOverwatch);
		CleanUpVehicleCircles(master, enemyVehicles);
	}

	/* CleanUp section */
	private void CleanUpInCircle(MissionMaster master, SpawnCircle spawnCircle) {
		// Clears one circle of soldiers and vehicles; EnsurePatrolRescueFilling calls it for each
		// rescue zone it trims away.
		CleanUpInfantryInCircle(master, spawnCircle);
		CleanUpVehiclesInCircle(master, spawnCircle);
	}

	/// <summary>
	/// Soldiers of both the enemy and the player team are gathered with a 2-unit margin beyond the
	/// circle radius, then removed in a single mass cleanup call, which is skipped when none are
	/// found.
	/// </summary>
	private void CleanUpInfantryInCircle(MissionMaster master, SpawnCircle spawnCircle) {
		List<int> soldierIdsToClean = new List<int>();
		List<WarriorController> enemiesInSpawnRange = Battlefield.GetSoldiersInRange(master.EnemyTeam, spawnCircle.root.position, spawnCircle.radius + 2f);
		if (enemiesInSpawnRange != null && enemiesInSpawnRange.Count > 0) {
			soldierIdsToClean.AddRange(enemiesInSpawnRange.ConvertAll(warrior => warrior.id));
		}
		List<WarriorController> friendsInSpawnRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, spawnCircle.root.position, spawnCircle.radius + 2f);
		if (friendsInSpawnRange != null && friendsInSpawnRange.Count > 0) {
			soldierIdsToClean.AddRange(friendsInSpawnRange.ConvertAll(warrior => warrior.id));
		}
		if (soldierIdsToClean.Count > 0) {
			Battlefield.LocalSoldierMassCleanup(soldierIdsToClean, 5f, 20f);
		}
	}

	/// <summary>
	/// Takes vehicles of every team from the no-team query and, when any are found, makes one mass
	/// cleanup call with the vehicle parameters 10 and 30.
	/// </summary>
	private void CleanUpVehiclesInCircle(MissionMaster master, SpawnCircle spawnCircle) {
		List<int> vehicleIdsToClean = new List<int>();
		List<Vehicle> vehiclesInSpawnCircle = Battlefield.GetVehiclesInRange(spawnCircle.root.position, spawnCircle.radius);
		if (vehiclesInSpawnCircle != null && vehiclesInSpawnCircle.Count > 0) {
			vehicleIdsToClean.AddRange(vehiclesInSpawnCircle.ConvertAll(veh => veh.id));
		}
		if (vehicleIdsToClean.Count > 0) {
			Battlefield.LocalVehicleMassCleanup(vehicleIdsToClean, 10f, 30f);
		}
	}

	/// <summary>
	/// Same as CleanUpInfantryInCircle, but the ids from all circles go into one list, so there is
	/// at most one cleanup call for the whole set.
	/// </summary>
	private void CleanUpInfantryCircles(MissionMaster master, List<SpawnCircle> circles) {
		List<int> soldierIdsToClean = new List<int>();
		foreach (SpawnCircle circle in circles) {
			List<WarriorController> enemiesInSpawnRange = Battlefield.GetSoldiersInRange(master.EnemyTeam, circle.root.position, circle.radius + 2f);
			if (enemiesInSpawnRange != null && enemiesInSpawnRange.Count > 0) {
				soldierIdsToClean.AddRange(enemiesInSpawnRange.ConvertAll(warrior => warrior.id));
			}
			List<WarriorController> friendsInSpawnRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, circle.root.position, circle.radius + 2f);
			if (friendsInSpawnRange != null && friendsInSpawnRange.Count > 0) {
				soldierIdsToClean.AddRange(friendsInSpawnRange.ConvertAll(warrior => warrior.id));
			}
		}
		if (soldierIdsToClean.Count > 0) {
			Battlefield.LocalSoldierMassCleanup(soldierIdsToClean, 5f, 20f);
		}
	}

	private void CleanUpVehicleCircles(MissionMaster master, List<SpawnCircle> circles) {
		List<int> vehicleIdsToClean = new List<int>();
		foreach (SpawnCircle circle in circles) {
			List<Vehicle> vehiclesInSpawnCircle = Battlefield.GetVehiclesInRange(circle.root.position, circle.radius);
			if (vehiclesInSpawnCircle != null && vehiclesInSpawnCircle.Count > 0) {
				vehicleIdsToClean.AddRange(vehiclesInSpawnCircle.ConvertAll(veh => veh.id));
			}
		}
		if (vehicleIdsToClean.Count > 0) {
			Battlefield.LocalVehicleMassCleanup(vehicleIdsToClean, 10f, 30f);
		}
	}

	/// <summary>
	/// Each defense position is treated as a circle of radius 5. The root is iterated directly, so
	/// it must not be null.
	/// </summary>
	private void CleanUpDefenseVehicles(MissionMaster master, Transform defensePositionsRoot) {
		List<int> vehicleIdsToClean = new List<int>();
		foreach (Transform defenseTransform in defensePositionsRoot) {
			List<Vehicle> vehiclesInSpawnCircle = Battlefield.GetVehiclesInRange(defenseTransform.position, 5f);
			if (vehiclesInSpawnCircle != null && vehiclesInSpawnCircle.Count > 0) {
				vehicleIdsToClean.AddRange(vehiclesInSpawnCircle.ConvertAll(veh => veh.id));
			}
		}
		if (vehicleIdsToClean.Count > 0) {
			Battlefield.LocalVehicleMassCleanup(vehicleIdsToClean, 10f, 30f);
		}
	}

	/// <summary>
	/// Air-cushion landers are taken out of each circle's result first, so landing craft in the
	/// rescue zones survive the cleanup while other vehicles there are removed.
	/// </summary>
	private void CleanUpLandingCircles(MissionMaster master, List<SpawnCircle> circles) {
		List<int> vehicleIdsToClean = new List<int>();
		foreach (SpawnCircle circle in circles) {
			List<Vehicle> vehiclesInSpawnCircle = Battlefield.GetVehiclesInRange(circle.root.position, circle.radius);
			if (vehiclesInSpawnCircle != null && vehiclesInSpawnCircle.Count > 0) {
				vehiclesInSpawnCircle.RemoveAll((Vehicle v) => v is AirCushionLander);
				vehicleIdsToClean.AddRange(vehiclesInSpawnCircle.ConvertAll(veh => veh.id));
			}
		}
		if (vehicleIdsToClean.Count > 0) {
			Battlefield.LocalVehicleMassCleanup(vehicleIdsToClean, 10f, 30f);
		}
	}

	/* Enemy characteristics section */
	private delegate int AverageCount(MissionMaster master, float radius);
	/// <summary>
	/// Matches the AverageCount delegate, so StartSoldierSpawn can work out a size from the radius:
	/// a 30-unit radius gives (int)(30/4) = 7 overwatch soldiers on average. The master argument is
	/// not used.
	/// </summary>
	private int GetEnemyOverwatchAverage(MissionMaster master, float radius) {
		return (int)(radius / 4f);
	}

	/// <summary>
	/// Four weights for BuildSoldierChances that add up to 1.
	/// </summary>
	private List<MissionMaster.SoldierChance> GetOverwatchChances(MissionMaster master) {
		return MissionMaster.BuildSoldierChances(
			0.5f,
			0.1f,
			0.2f,
			0.2f
		);
	}

	/// <summary>
	/// A 40-unit radius gives (int)(40/4.5) = 8 infantry on average.
	/// </summary>
	private int GetEnemyInfantryAverage(MissionMaster master, float radius) {
		return (int)(radius / 4.5f);
	}

	/// <summary>
	/// Four weights that add up to 1, like the overwatch weights but with most of the weight on the
	/// first entry.
	/// </summary>
	private List<MissionMaster.SoldierChance> GetInfantryChances(MissionMaster master) {
		return MissionMaster.BuildSoldierChances(
			0.7f,
			0.2f,
			0.05f,
			0.05f
		);
	}

	/// <summary>
	/// A 30-unit radius gives 6 vehicles on average.
	/// </summary>
	private int GetEnemyVehiclesAverage(MissionMaster master, float radius) {
		return (int)(radius / 5f);
	}

	/// <summary>
	/// The three fractions add up to 1 at every difficulty, and weight moves from the third toward
	/// the first as difficulty rises; the last argument is 0 in every case.
	/// </summary>
	private List<string> GetEnemyVehiclePrefabs(MissionMaster master, COINMissionMaster.VehicleComposition vehicleComp, int amount) {
		switch (PlayerData.SandboxDifficulty) {
			case 4:
				return vehicleComp.GetVehicleComp(amount, 0.4f, 0.3f, 0.3f, 0);
			case 3:
				return vehicleComp.GetVehicleComp(amount, 0.25f, 0.3f, 0.45f, 0);
			case 2:
				return vehicleComp.GetVehicleComp(amount, 0.15f, 0.3f, 0.55f, 0);
			case 1:
			default:
				return vehicleComp.GetVehicleComp(amount, 0f, 0.25f, 0.75f, 0);
		}
	}

	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so difficulty 4 gives 20 to 39.
	/// The evacuation and landing amounts below work the same way.
	/// </summary>
	public int GetDeployInfantryRequirement() {
		switch (PlayerData.SandboxDifficulty) {
			case 4:
				return UnityEngine.Random.Range(20, 40);
			case 3:
				return UnityEngine.Random.Range(20, 33);
			case 2:
				return UnityEngine.Random.Range(15, 25);
			case 1:
			default:
				return UnityEngine.Random.Range(10, 20);
		}
	}

	public int GetEvacuateInfantryRequirement() {
		switch (PlayerData.SandboxDifficulty) {
			case 4:
				return UnityEngine.Random.Range(10, 21);
			case 3:
				return UnityEngine.Random.Range(9, 18);
			case 2:
				return UnityEngine.Random.Range(6, 15);
			case 1:
			default:
				return UnityEngine.Random.Range(5, 9);
		}
	}

	public int GetLandingSupportAmount() {
		switch (PlayerData.SandboxDifficulty) {
			case 4:
				return UnityEngine.Random.Range(6, 10);
			case 3:
				return UnityEngine.Random.Range(4, 10);
			case 2:
				return UnityEngine.Random.Range(4, 8);
			case 1:
			default:
				return UnityEngine.Random.Range(2, 6);
		}
	}

	/// <summary>
	/// The float Random.Range includes both bounds, and the floor keeps the result at or below
	/// maximumOposition. For example, difficulty 4 with a maximum of 10 gives 7 to 10.
	/// </summary>
	public int GetLandingOppositionAmount(int maximumOposition) {
		switch (PlayerData.SandboxDifficulty) {
			case 4:
				return Mathf.FloorToInt(UnityEngine.Random.Range(0.7f, 1f) * maximumOposition);
			case 3:
				return Mathf.FloorToInt(UnityEngine.Random.Range(0.4f, 0.8f) * maximumOposition);
			case 2:
				return Mathf.FloorToInt(UnityEngine.Random.Range(0.2f, 0.5f) * maximumOposition);
			case 1:
			default:
				return Mathf.FloorToInt(UnityEngine.Random.Range(0.1f, 0.4f) * maximumOposition);
		}
	}

	/* Spawning functions */
	public void EnsureLandingSupportSpawning(COINMissionMaster master, int forTeam) {
		// Prefabs for the chosen amount come from the master, and the coroutine then places them
		// one by one on the amphibious routes.
		int vehicleAmount = GetLandingSupportAmount();
		List<string> vehiclePrefabs = master.GetAmphibiousList(vehicleAmount, forTeam);
		StartCoroutine(SpawnLandingSupport(vehiclePrefabs, AmphibiousRouteNames, forTeam));
	}

	/// <summary>
	/// Runs at most five passes (tries 0 to 4). Each pass visits every route once and uses at most
	/// one prefab per route. A route is skipped for that pass if its spawn box is blocked or the
	/// downward ray hits nothing. Prefabs still left after the fifth pass are not spawned.
	/// </summary>
	private IEnumerator SpawnLandingSupport(List<string> vehiclePrefabs, List<string> routeNames, int forTeam) {
		int tries = 0;
		while (vehiclePrefabs.Count > 0 && tries <= 4) {
			for (int i = 0; i < routeNames.Count && vehiclePrefabs.Count > 0; i++) {
				string routeName = routeNames[i];
				Debug.LogFormat("SpawnLandingSupport spawning on route {0}", new object[] { routeName });
				List<Vector3> path = PathMap.GetPath(routeName);
				Vector3 firstPosition = path[0];
				Vector3 nextPosition = path[1];
				// Steps 5 units back from the route start, away from the second waypoint: with
				// path[0] = (0,0,0) and path[1] = (0,0,10), the spawn is at (0,0,-5) and the
				// vehicle faces +z.
				Vector3 spawnPosition = firstPosition - ((nextPosition - firstPosition).normalized * 5f);
				Quaternion spawnRotation = Quaternion.LookRotation(firstPosition - spawnPosition, Vector3.up);
				Vector3 checkHalfExtents = new Vector3(2f, 2f, 5f);
				// The box is raised by its half-height so that it runs from the spawn height to 4
				// units above it, and it is aligned with the route, 10 units long.
				if (Physics.CheckBox(spawnPosition + Vector3.up * checkHalfExtents.y, checkHalfExtents, spawnRotation)) {
					Debug.LogFormat("SpawnLandingSupport cant spawn on {0}, checbox found something inside checkbox", new object[] { i });
				} else {
					Vector3 innerPosition = spawnPosition + Vector3.up * 200f;
					Ray unitRay = new Ray(innerPosition, Vector3.down);
					RaycastHit hitInfo;
					// Casting from 200 units above over 400 units finds the surface below or above
					// the spawn point, and the vehicle is placed at the hit point.
					if (Physics.Raycast(unitRay, out hitInfo, 400f)) {
						Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 30f);
						string prefabName = vehiclePrefabs.First();
						vehiclePrefabs.RemoveAt(0);
						Vehicle veh = Battlefield.LocalDefensivePositionProduceVehicle(hitInfo.point, spawnRotation, prefabName, forTeam, routeName);
						yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
					}
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 7f));
			tries++;
		}
	}

	/// <summary>
	/// Route count starts at 1 for team 1 and 2 otherwise, gains 1 at difficulty 3 and 2 at
	/// difficulty 4, and is capped at the number of lander routes. For example, team 2 at
	/// difficulty 4 with 3 routes gives 3. LanderRouteNames.Count is read directly, so
	/// landerRoutesRoot must be set.
	/// </summary>
	public void EnsureLandersSpawning(COINMissionMaster master, int forTeam, float delay = 0f) {
		int routesCount = forTeam == 1 ? 1 : 2;
		int landNamesCount = LanderRouteNames.Count;
		if (PlayerData.SandboxDifficulty == 3) {
			routesCount++;
		} else if (PlayerData.SandboxDifficulty == 4) {
			routesCount += 2;
		}
		if (routesCount > landNamesCount) {
			routesCount = landNamesCount;
		}
		List<string> routesToUse = new List<string>();
		// Routes are drawn at random from those not yet chosen, so the selection holds no
		// duplicates.
		while (routesToUse.Count < routesCount && routesToUse.Count <= LanderRouteNames.Count) {
			List<string> availableLanderRoutes = LanderRouteNames.FindAll((string r) => !routesToUse.Contains(r));
			if (availableLanderRoutes == null || availableLanderRoutes.Count == 0) {
				break;
			}
			routesToUse.Add(availableLanderRoutes.Random());
		}
		StartCoroutine(SpawnLanders(master, routesToUse, forTeam, delay));
	}

	private IEnumerator SpawnLanders(COINMissionMaster master, List<string> routesToUse, int forTeam, float delay = 0f) {
		if (delay != 0f) {
			yield return new WaitForSeconds(delay);
		}
		foreach (string routeName in routesToUse) {
			List<Vector3> path = PathMap.GetPath(routeName);
			Vector3 firstPosition = path[0];
			Vector3 nextPosition = path[1];
			Vector3 spawnPosition = firstPosition - ((nextPosition - firstPosition).normalized * 5f);
			Quaternion spawnRotation = Quaternion.LookRotation(firstPosition - spawnPosition, Vector3.up);
			string prefabName = master.GetRandomLanderVehicle(forTeam);
			// Height is set to 0, so landers start at y = 0 rather than on the ground below the
			// route start.
			Vehicle veh = Battlefield.LocalDefensivePositionProduceVehicle(new Vector3(spawnPosition.x, 0f, spawnPosition.z), spawnRotation, prefabName, forTeam, routeName);
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f));
		}
	}

	/// <summary>
	/// One defense position is kept for each vehicle, with the extra positions removed at random.
	/// For example, 6 positions at difficulty 3 keep floor(0.4 to 0.8 times 6), that is 2 to 4.
	/// </summary>
	public void EnsureEnemyVehiclesAgainstLanding(COINMissionMaster master) {
		int maximumOposition = defensePosRoot.childCount;
		int vehicleAmount = GetLandingOppositionAmount(maximumOposition);
		List<Vector3> positions = new List<Vector3>(vehicleAmount);
		foreach (Transform child in defensePosRoot) {
			positions.Add(child.position);
		}
		while (positions.Count > vehicleAmount) {
			positions.Remove(positions.Random());
		}
		List<string> vehiclePrefabs = master.CreateLandingDefenseVehicles(vehicleAmount);
		StartCoroutine(SpawnEnemyLandingDefense(vehiclePrefabs, positions, master.EnemyTeam));
	}

	/// <summary>
	/// defenseVehicles is indexed by position, so it needs at least as many prefabs as there are
	/// positions. A position where the ray hits nothing is skipped, but the wait still happens.
	/// </summary>
	private IEnumerator SpawnEnemyLandingDefense(List<string> defenseVehicles, List<Vector3> defensivePositions, int forTeam) {
		for (int i = 0; i < defensivePositions.Count; i++) {
			Vector3 spawnPosition = defensivePositions[i];
			string prefab = defenseVehicles[i];
			Vector3 innerPosition = spawnPosition + Vector3.up * 200f;
			Ray unitRay = new Ray(innerPosition, Vector3.down);
			RaycastHit hitInfo;
			if (Physics.Raycast(unitRay, out hitInfo, 400f)) {
				Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 120f);
				Quaternion spawnRotation = Quaternion.LookRotation(transform.position - spawnPosition, Vector3.up);
				// Keeps the yaw that points at this object, adds up to 45 degrees of random turn
				// either way, and passes the surface normal as the up hint so the vehicle sits
				// along the slope.
				Quaternion equals = Quaternion.LookRotation(Quaternion.Euler(0f, spawnRotation.eulerAngles.y + UnityEngine.Random.Range(-45f, 45f), 0f) * Vector3.forward, hitInfo.normal);
				Vehicle spawnedVehicle = Battlefield.LocalDefensivePositionProduceVehicle(hitInfo.point, equals, prefab, forTeam, string.Empty);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
		}
	}

	/// <summary>
	/// Per-difficulty fill rates that can be edited in the inspector. GetRateFor maps 4, 3 and 2 to
	/// very hard, hard and medium, and every other value to easy.
	/// </summary>
	[Serializable]
	public class FillRateOptions {
		public float easy = 0.4f;
		public float medium = 0.58f;
		public float hard = 0.75f;
		public float veryhard = 1f;
		public FillRateOptions() {}
		public float GetRateFor(int difficulty) {
			switch (difficulty) {
				case 4: return veryhard;
				case 3: return hard;
				case 2: return medium;
				case 1: 
				default: return easy;
			}
		}
	}

	/// <summary>
	/// The int minimum picks the fixed-count overload, so at least two infantry circles are filled
	/// when the list has two or more.
	/// </summary>
	public void EnsureEnemyInfantryFilling(MissionMaster master) {
		int amountOfCirclesNeeded = GetAppropriateAmountOfCircles(enemyInfantry, Fillrate, infantryMinimumNum);
		EnsureSoldierSpawnCircles(master, enemyInfantry, GetInfantryChances(master), amountOfCirclesNeeded, new AverageCount(GetEnemyInfantryAverage));
	}

	/// <summary>
	/// The float coefficient picks the proportional overload, so at least half of the overwatch
	/// circles, rounded up, are filled.
	/// </summary>
	public void EnsureOverwatchFilling(MissionMaster master) {
		int amountOfCirclesNeeded = GetAppropriateAmountOfCircles(enemyOverwatch, Fillrate, overwatchMinimumCoef);
		EnsureSoldierSpawnCircles(master, enemyOverwatch, GetOverwatchChances(master), amountOfCirclesNeeded, new AverageCount(GetEnemyOverwatchAverage));
	}

	/// <summary>
	/// Makes up to 30 random draws, each able to drop one circle: with probability 0.3 within 1000
	/// units of position on the XZ plane, 0.7 between 1000 and 2000, and always beyond 2000.
	/// Circles near the position therefore tend to survive. Any excess left after the draws is
	/// trimmed at random without regard to distance.
	/// </summary>
	public void EnsureOverwatchFillingArround(MissionMaster master, Vector3 position) {
		int amountOfCirclesNeeded = GetAppropriateAmountOfCircles(enemyOverwatch, Fillrate, overwatchMinimumCoef);
		int attempt = 0;
		List<SpawnCircle> filtered = enemyOverwatch.FindAll(sc => true);
		while (filtered.Count > amountOfCirclesNeeded && attempt < 30) {
			attempt++;
			SpawnCircle someCircle = filtered.Random();
			float preservance = 0.3f;
			if (Vector2.Distance(someCircle.root.position.GetXZ(), position.GetXZ()) > 1000f) {
				preservance = 0.7f;
			}
			if (Vector2.Distance(someCircle.root.position.GetXZ(), position.GetXZ()) > 2000f) {
				preservance = 1f;
			}
			bool abandon = UnityEngine.Random.Range(0f, 1f) < preservance;
			if (abandon) {
				filtered.Remove(someCircle);
			}
		}
		while (filtered.Count > amountOfCirclesNeeded) {
			filtered.Remove(filtered.Random());
		}
		StartCoroutine(StartOverwatchByDistanceFilling(master, filtered));
	}

	private IEnumerator StartOverwatchByDistanceFilling(MissionMaster master, List<SpawnCircle> places) {
		// The delay is drawn once, so the same wait is used between all circles in this run.
		WaitForSeconds waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(1f, 5f));
		foreach (SpawnCircle spawnCircle in places) {
			float amountAverage = GetEnemyOverwatchAverage(master, spawnCircle.radius);
			// Each circle is filled in one call; for a 30-unit radius the average is 7, and
			// truncating a value from 6.3 to 7.7 gives 6 or 7 soldiers.
			int amountOfSoldiers = (int)UnityEngine.Random.Range(0.9f * amountAverage, 1.1f * amountAverage);
			List<MissionMaster.SoldierChance> soldierChances = GetOverwatchChances(master);
			List<int> soldierTypes = MissionMaster.BuildSoldierTypes(amountOfSoldiers, soldierChances);
			master.SpawnSoldiersAround(spawnCircle.root.position, 0f, radius, soldierTypes, master.EnemyTeam, 0f, 0f);
			yield return waitPeriod;
		}
		yield break;
	}

	public void EnsureVehicleFilling(MissionMaster master, COINMissionMaster.VehicleComposition vehicleComp) {
		// Keeps at least half of the vehicle circles, rounded up; the rest are dropped at random.
		int amountOfCirclesNeeded = GetAppropriateAmountOfCircles(enemyVehicles, Fillrate, vehicleMinimumCoef);
		List<SpawnCircle> filtered = enemyVehicles.FindAll(sc => true);
		while (filtered.Count > amountOfCirclesNeeded) {
			filtered.Remove(filtered.Random());
		}
		StartCoroutine(StartVehicleFilling(master, filtered, vehicleComp));
	}

	private IEnumerator StartVehicleFilling(MissionMaster master, List<SpawnCircle> places, COINMissionMaster.VehicleComposition vehicleComp) {
		WaitForSeconds waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(1f, 7f));
		foreach (SpawnCircle spawnCircle in places) {
			float amountAverage = GetEnemyVehiclesAverage(master, spawnCircle.radius);
			// For a 30-unit radius the average is 6, and truncating a value from 4.8 to 7.2 gives
			// 4 to 7 vehicles.
			int amountOfVehicles = (int)UnityEngine.Random.Range(0.8f * amountAverage, 1.2f * amountAverage);
			List<string> vehiclePrefabs = GetEnemyVehiclePrefabs(master, vehicleComp, amountOfVehicles);
			master.ProduceVehiclesTo(vehiclePrefabs, master.EnemyTeam, spawnCircle.root, spawnCircle.radius, 0f, string.Empty);
			yield return waitPeriod;
		}
		yield break;
	}

	/// <summary>
	/// Does nothing except zero the out position unless the master is a SandboxMissionMaster.
	/// Otherwise artillery goes to every vehicle circle within 200 units of one randomly chosen
	/// vehicle circle, including that circle itself, and overwatch is then biased toward the same
	/// point.
	/// </summary>
	public void EnsureArtilleryHuntFilling(MissionMaster master, out Vector3 artilleryLocation) {
		artilleryLocation = Vector3.zero;
		if (!(master is SandboxMissionMaster)) {
			return;
		}
		Vector3 randomArtilleryPosition = enemyVehicles.Random().root.position;
		List<SpawnCircle> filtered = enemyVehicles.FindAll(sc => Vector3.Distance(sc.root.position, randomArtilleryPosition) < artillerySearchRadius);
		StartCoroutine(StartArtilleryFilling((SandboxMissionMaster) master, filtered));
		EnsureOverwatchFillingArround(master, randomArtilleryPosition);
		artilleryLocation = randomArtilleryPosition;
	}

	private IEnumerator StartArtilleryFilling(SandboxMissionMaster master, List<SpawnCircle> places) {
		WaitForSeconds waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
		foreach (SpawnCircle spawnCircle in places) {
			string artilleryPrefab = master.PlayerTeam == 1 ? master.EnemyArtilleryWhenTeam1.Random().name : master.EnemyArtilleryWhenTeam2.Random().name;
			// Each artillery piece faces the world origin from its circle's position.
			Quaternion look = Quaternion.LookRotation(Vector3.zero - spawnCircle.root.position, Vector3.up);
			master.ProduceVehicleAt(artilleryPrefab, master.EnemyTeam, spawnCircle.root.position, look * Vector3.forward, string.Empty);
			yield return waitPeriod;
		}
		yield break;
	}

	/* Rescue companions and specialists section */
	public List<WarriorController> EnsurePatrolRescueFilling(MissionMaster master, out List<Vector3> spawnCenterList) {
		// Starts at 3, and difficulties 1 to 4 replace it with a random count; for example,
		// difficulty 2 gives 8 to 12.
		int infantryAmountNeeded = 3;
		if (PlayerData.SandboxDifficulty == 1) {
			infantryAmountNeeded = UnityEngine.Random.Range(6, 10);
		} else if (PlayerData.SandboxDifficulty == 2) {
			infantryAmountNeeded = UnityEngine.Random.Range(8, 13);
		} else if (PlayerData.SandboxDifficulty == 3) {
			infantryAmountNeeded = UnityEngine.Random.Range(10, 17);
		} else if (PlayerData.SandboxDifficulty == 4) {
			infantryAmountNeeded = UnityEngine.Random.Range(10, 21);
		}
		int amountOfCirclesNeeded = GetAppropriateAmountOfCircles(rescueZones, Fillrate, rescueMinimumNum);
		List<SpawnCircle> spawnCircles = rescueZones.FindAll(sc => true);
		// Rescue zones that are not selected are emptied right away with CleanUpInCircle, so no
		// units from an earlier fill remain there.
		while (spawnCircles.Count > amountOfCirclesNeeded) {
			SpawnCircle somethingToTrim = spawnCircles.Random();
			spawnCircles.Remove(somethingToTrim);
			CleanUpInCircle(master, somethingToTrim);
		}
		// The total is split evenly across the kept circles; for example, 12 over 4 circles gives
		// 3 each, truncated to 2 or 3, so the total can fall short. With no rescue zones the
		// division gives infinity, but the loop has nothing to go over, so the result is empty.
		float avgInSpawn = (float)infantryAmountNeeded / amountOfCirclesNeeded;
		List<WarriorController> spawnedWarriors = new List<WarriorController>();
		foreach (SpawnCircle spawnCircle in spawnCircles) {
			int amountOfSoldiers = (int)UnityEngine.Random.Range(0.9f * avgInSpawn, 1.1f * avgInSpawn);
			spawnedWarriors.AddRange(master.SpawnCasualties(spawnCircle.root.position, 7f, radius, amountOfSoldiers, master.PlayerTeam, 0f));
		}
		spawnCenterList = spawnCircles.ConvertAll(sc => sc.root.position);
		return spawnedWarriors;
	}

	/// <summary>
	/// Places 1 to 3 casualties for team 1, or 1 to 2 otherwise, in one random rescue zone, whose
	/// position is returned as heloPosition.
	/// </summary>
	public List<WarriorController> EnsurePilotRescueFilling(MissionMaster master, out Vector3 heloPosition) {
		int soldierAmount = 2;
		if (master.PlayerTeam == 1) {
			soldierAmount = UnityEngine.Random.Range(1, 4);
		} else {
			soldierAmount = UnityEngine.Random.Range(1, 3);
		}
		List<SpawnCircle> filtered = rescueZones.FindAll(sc => true);
		SpawnCircle chosenOne = filtered.Random();
		heloPosition = chosenOne.root.position;
		List<WarriorController> spawnedWarriors = new List<WarriorController>();
		spawnedWarriors.AddRange(master.SpawnCasualties(chosenOne.root.position, 7f, radius, soldierAmount, master.PlayerTeam, 0f));
		return spawnedWarriors;
	}

	/* Auxiliary and stuff */
	private int infantryMinimumNum = 2;
	/// <summary>
	/// The int minimums pick the fixed-count overload of GetAppropriateAmountOfCircles, and these
	/// float coefficients pick the proportional one.
	/// </summary>
	private float overwatchMinimumCoef = 0.5f;
	private float vehicleMinimumCoef = 0.5f;
	private int rescueMinimumNum = 2;

	/// <summary>
	/// Clamps fillrate times the list size between the minimum and the list size. For example, 10
	/// circles at 0.58 with a minimum of 2 give 5, while 1 circle gives (int)0.58 = 0, which is
	/// raised to 1. An empty list gives 0.
	/// </summary>
	private int GetAppropriateAmountOfCircles(List<SpawnCircle> circles, float fillrate, int minimumCircleAmount) {
		int sizeOfList = circles.Count;
		int clampMin = Mathf.Min(minimumCircleAmount, sizeOfList);
		int estimatedSize = (int)(fillrate * sizeOfList);
		return Mathf.Clamp(estimatedSize, clampMin, sizeOfList);
	}

	/// <summary>
	/// The minimum here is a share of the list size, rounded up: 10 circles with coefficient 0.5
	/// and fill rate 0.4 give 4, which is raised to 5.
	/// </summary>
	private int GetAppropriateAmountOfCircles(List<SpawnCircle> circles, float fillrate, float minimumCircleCoef) {
		int sizeOfList = circles.Count;
		int clampMin = Mathf.Min(Mathf.CeilToInt(minimumCircleCoef * sizeOfList), sizeOfList);
		int estimatedSize = (int)(fillrate * sizeOfList);
		return Mathf.Clamp(estimatedSize, clampMin, sizeOfList);
	}

	/// <summary>
	/// Keeps a random subset of no more than amount circles, then spawns soldiers into them over
	/// time with a coroutine.
	/// </summary>
	private void EnsureSoldierSpawnCircles(MissionMaster master, List<SpawnCircle> circles, List<MissionMaster.SoldierChance> soldierChances, float amount, AverageCount Average) {
		List<SpawnCircle> filtered = circles.FindAll(sc => true);
		while (filtered.Count > amount) {
			filtered.Remove(filtered.Random());
		}
		StartCoroutine(StartSoldierSpawn(master, filtered, soldierChances, Average));
	}

	/// <summary>
	/// Each circle's total comes from the Average delegate with about 10 percent spread either way,
	/// and it is spawned in portions of 3 to 6 soldiers. There is no wait before the first portion;
	/// for example, 9 soldiers could arrive as 5 and then 4. Both delays are drawn once for the
	/// whole run.
	/// </summary>
	private IEnumerator StartSoldierSpawn(MissionMaster master, List<SpawnCircle> spawnZones, List<MissionMaster.SoldierChance> soldierChances, AverageCount Average) {
		WaitForSeconds waitBetweenCircles = new WaitForSeconds(UnityEngine.Random.Range(1f, 6f));
		WaitForSeconds waitBetweenPortions = new WaitForSeconds(UnityEngine.Random.Range(0.1f, 1f));
		foreach (SpawnCircle spawnCircle in spawnZones) {
			float amountAverage = Average(master, spawnCircle.radius);
			int amountOfSoldiers = (int)UnityEngine.Random.Range(0.9f * amountAverage, 1.1f * amountAverage);
			int soldiersLeftToSpawn = amountOfSoldiers;
			while (soldiersLeftToSpawn > 0) {
				if (soldiersLeftToSpawn != amountOfSoldiers) {
					yield return waitBetweenPortions;
				}
				int spawnPortion = Mathf.Min(UnityEngine.Random.Range(3, 7), soldiersLeftToSpawn);
				List<int> soldierTypes = MissionMaster.BuildSoldierTypes(spawnPortion, soldierChances);
				master.SpawnSoldiersAround(spawnCircle.root.position, 5f, radius, soldierTypes, master.EnemyTeam, 0f, 0f);
				soldiersLeftToSpawn -= spawnPortion;
			}
			yield return waitBetweenCircles;
		}
		yield break;
	}

	/* Spawns circles */
	[Serializable]
	public class SpawnCircle {
		/// <summary>
		/// radius defaults to 30, the same value AddToSpawnList uses when a name has no radius
		/// suffix.
		/// </summary>
		public Transform root;
		public float radius = 30f;
	}
}
