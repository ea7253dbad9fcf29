/*
 * Drives a scripted armored assault: route Transforms set in the scene become cached lists of path
 * names, vehicles are spawned at the first point of those paths in timed waves, and Battlefield
 * queries on the same names report whether the attack still lives. LaunchFirstAttackWave starts
 * one wave and LaunchAdditionalWavesAt schedules more. While any launching runs, the
 * moreWavesIncoming and launchingInProcess flags keep IsEnemyGone and IsEmpty false.
 * GetAnyAttackTankPosition and GetAttackDirectionCode let callers locate the attack, and
 * GraduallyCleanUp hands the vehicles still on attack paths to a mass cleanup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TankAttackOperation : UnitSpawn {
	public UnitSpawn from;
	public List<Transform> tankRoutes;
	public List<Transform> bmpRoutes;
	public List<Transform> supportRoutes;
	public LandingZone towardsLZ;

	public List<Transform> counterAttack;	// special - not to do with flow

	public int OnlyWhenTeamIs;

	/// <summary>
	/// Name caches, each built on first property access and never rebuilt, so later edits to the
	/// route lists are not picked up; _centerAttackNames holds tankRoutes, _leftAttackNames
	/// bmpRoutes and _rightAttackNames supportRoutes.
	/// </summary>
	private List <string> _centerAttackNames;
	private List <string> _leftAttackNames;
	private List <string> _rightAttackNames;
	private List <string> _allAttackPaths;
	private List <string> _bmpAndTankPaths;
	private List <string> _counterAttackNames;

	private List <Vector3> _endPositions;

	/// <summary>
	/// Zero until GetAttackDirectionCode first runs, then one of the four constants below for good.
	/// </summary>
	private int directionCode;
	private const int DIRECTION_NORTH = 1;
	private const int DIRECTION_EAST = 2;
	private const int DIRECTION_SOUTH = 3;
	private const int DIRECTION_WEST = 4;

	/// <summary>
	/// Set for the whole additional-wave coroutine, including its waits between waves.
	/// </summary>
	private bool moreWavesIncoming = false;
	private bool launchingInProcess = false;

	/// <summary>
	/// Empty only when no counter-attack path has a nonzero vehicle team and IsEnemyGone also
	/// holds; the base class radius checks are not used here.
	/// </summary>
	public override bool IsEmpty(){
		foreach (string counter in CounterAttackNames) {
			if (Battlefield.GetVehicleTeamOnPath(counter) != 0) {
				return false;
			}
		}
		return IsEnemyGone ();
	}

	/// <summary>
	/// With no routes at all the result stays 0.
	/// </summary>
	public float GetLongestAttackRoute(){
		float longestRoute = 0f;

		TankAttackRoutes.ForEach(delegate( string pathName ) {
			float pathLength = PathMap.GetPathLength(pathName);
			if(longestRoute < pathLength){
				longestRoute = pathLength;
			}
		});

		AAAttackRoutes.ForEach(delegate( string pathName ) {
			float pathLength = PathMap.GetPathLength(pathName);
			if(longestRoute < pathLength){
				longestRoute = pathLength;
			}
		});

		BMPAttackRoutes.ForEach(delegate( string pathName ) {
			float pathLength = PathMap.GetPathLength(pathName);
			if(longestRoute < pathLength){
				longestRoute = pathLength;
			}
		});

		return longestRoute;
	}

	private List<string> RetrieveNames(List<Transform> transformList){
		List<string> names = new List<string> ();

		if (transformList != null 
			&& transformList.Count > 0) {
			foreach (Transform child in transformList) {
				names.Add (child.name);
			}
		}

		return names;
	}

	protected List<string> TankAttackRoutes {
		get {
			if (_centerAttackNames == null) {
				_centerAttackNames = RetrieveNames (tankRoutes);
			}
			return _centerAttackNames;
		}
	}
	protected List<string> BMPAttackRoutes {
		get {
			if (_leftAttackNames == null) {
				_leftAttackNames = RetrieveNames (bmpRoutes);
			}
			return _leftAttackNames;
		}
	}
	protected List<string> AAAttackRoutes {
		get {
			if (_rightAttackNames == null) {
				_rightAttackNames = RetrieveNames (supportRoutes);
			}
			return _rightAttackNames;
		}
	}
	/// <summary>
	/// Order is tank, then BMP, then support names; GetStartingPoint relies on it, and a path
	/// listed in two inspector lists appears twice.
	/// </summary>
	protected List<string> AllAttackPaths {
		get {
			if (_allAttackPaths == null) {
				_allAttackPaths = RetrieveNames (tankRoutes);
				_allAttackPaths.AddRange (RetrieveNames (bmpRoutes));
				_allAttackPaths.AddRange (RetrieveNames (supportRoutes));
			}
			return _allAttackPaths;
		}
	}
	protected List<string> BmpTankPaths {
		get {
			if (_bmpAndTankPaths == null) {
				_bmpAndTankPaths = RetrieveNames (tankRoutes);
				_bmpAndTankPaths.AddRange (RetrieveNames (bmpRoutes));
			}
			return _bmpAndTankPaths;
		}
	}
	protected List<string> CounterAttackNames{
		get{
			if (_counterAttackNames == null) {
				_counterAttackNames = RetrieveNames (counterAttack);
			}
			return _counterAttackNames;
		}
	}
	protected List <Vector3> EndPositionsForAttackRoutes {
		get {
			if(_endPositions == null){
				_endPositions = GatherEndPositions(AllAttackPaths);
			}
			return _endPositions;
		}
	}

	/// <summary>
	/// Index Count - 1 assumes every path has at least one point.
	/// </summary>
	private List<Vector3> GatherEndPositions(List<string> PathNames){
		List <Vector3> endpositions = new List<Vector3> ();

		foreach (string pathName in PathNames) {
			List<Vector3> pointList = PathMap.GetPath (pathName);
			endpositions.Add (pointList [pointList.Count - 1]);
		}

		return endpositions;
	}

	/// <summary>
	/// Falls back from the first point of the first attack path to the from spawn, then to this
	/// object's own position.
	/// </summary>
	public Vector3 GetStartingPoint(){
		if (AllAttackPaths.Count > 0) {
			return PathMap.GetPath (AllAttackPaths [0]) [0];
		} else if (from != null) {
			return from.transform.position;
		} else {
			return this.transform.position;
		}
	}



	/// <summary>
	/// Uses the start's dominant horizontal axis about the world origin: at (30, 0, -10), |x| 30
	/// beats |z| 10 and x is positive, so the code is DIRECTION_EAST (2). Ties go to the z branch.
	/// </summary>
	public int GetAttackDirectionCode() {
		Vector3 position = GetStartingPoint ();
		if (directionCode == 0) {
			if (Mathf.Abs (position.x) > Mathf.Abs (position.z)) {
				if (position.x > 0f) {
					directionCode = DIRECTION_EAST;
				} else {
					directionCode = DIRECTION_WEST;
				}
			} else {
				if (position.z > 0f) {
					directionCode = DIRECTION_NORTH;
				} else {
					directionCode = DIRECTION_SOUTH;
				}
			}
		}

		return directionCode;
	}

	/// <summary>
	/// Stays false while waves are still scheduled or spawning, so a pause between waves is not
	/// taken for a won fight.
	/// </summary>
	public bool IsEnemyGone()
	{
		if (moreWavesIncoming || launchingInProcess) {
			return false;
		}

		return IsEnemyWaveCleared ();
	}

	/// <summary>
	/// An empty path list counts as cleared.
	/// </summary>
	public bool IsEnemyWaveCleared()
	{
		foreach (string pathName in AllAttackPaths) {
			if (Battlefield.GetVehicleTeamFromPath (pathName) != 0) {
				return false;
			}
		}

		return true;
	}

	public bool AreAllAttackWavesDestroyed()
	{
		return IsEnemyGone ();
	}

	/// <summary>
	/// Stops at the first stage that finds anything: one living vehicle per tank route, then per
	/// BMP route, then one living enemy vehicle within 5 units of each route end. All stages
	/// failing gives an empty list.
	/// </summary>
	public List<Vector3> GetAnyAttackTankPosition() {

		if (IsEnemyWaveCleared ()) {
			return new List<Vector3> (){ GetStartingPoint () };
		}

		List<Vector3> tankPositions = new List<Vector3> ();

		foreach (string pathName in TankAttackRoutes) {
			List<Vehicle> vehiclesOnPath = Battlefield.GetVehiclesOnPath (pathName);
			if (vehiclesOnPath != null && vehiclesOnPath.Count > 0) {
				Vehicle attackTank = vehiclesOnPath.Find (v => v.IsDead () == false);

				if (attackTank != null) {
					tankPositions.Add (attackTank.GetCenterPosition ());
				}
			}
		}

		if (tankPositions.Count == 0) {
			foreach (string pathName in BMPAttackRoutes) {
				List<Vehicle> vehiclesOnPath = Battlefield.GetVehiclesOnPath (pathName);
				if (vehiclesOnPath != null && vehiclesOnPath.Count > 0) {
					Vehicle attackTank = vehiclesOnPath.Find (v => v.IsDead () == false);

					if (attackTank != null) {
						tankPositions.Add (attackTank.GetCenterPosition ());
					}
				}
			}
		}

		if (tankPositions.Count == 0) { // check whether around end positions there are tanks
			foreach (Vector3 endPosition in EndPositionsForAttackRoutes) {
				List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange (PlayerData.CurrentEnemyTeam, endPosition, 5f);
				if (vehiclesInRange != null && vehiclesInRange.Count > 0) {
					Vehicle attackTank = vehiclesInRange.Find (v => v.IsDead () == false);

					if (attackTank != null) {
						tankPositions.Add (attackTank.GetCenterPosition ());
					}
				}
			}
		}

		return tankPositions;
	}

	public void LaunchFirstAttackWave(MissionMaster master){
		LaunchAttackWave (master);
	}

	public void LaunchAdditionalWavesAt(MissionMaster master, List <int> additionalTimings){
		if(additionalTimings != null
			&& additionalTimings.Count > 0){
			StartCoroutine(LaunchAdditionalWaves(master, additionalTimings));
		}
	}

	/// <summary>
	/// Each delay counts from the previous launch, since LaunchAttackWave only starts a coroutine:
	/// timings 30 and 60 launch at about 30 s and 90 s.
	/// </summary>
	private IEnumerator LaunchAdditionalWaves(MissionMaster master, List <int>waveTimings){
		moreWavesIncoming = true;
		foreach (var waitTime in waveTimings) {
			yield return new WaitForSeconds (waitTime);
			LaunchAttackWave (master);
		}
		moreWavesIncoming = false;
	}

	/// <summary>
	/// All three chances are 1, so no route is skipped.
	/// </summary>
	private void LaunchAttackWave(MissionMaster master)
	{
		List<string> pathNames = TankAttackRoutes;
		float rnd = UnityEngine.Random.Range(0f, 1f);
		if (rnd < 0.3f) {
			if (BMPAttackRoutes.Count > 0) {
				pathNames = BMPAttackRoutes;
			}
		} else if (rnd > 0.7f) {
			if (AAAttackRoutes.Count > 0) {
				pathNames = AAAttackRoutes;
			}
		}

		var tankChance = 1.0f;
		var bmpChance = 1.0f;
		var aaChance = 1.0f;

		StartCoroutine(ProduceAttackWave(master, master.EnemyTeam, tankChance, bmpChance, aaChance));
	}

	/// <summary>
	/// Requires master to be a SandboxMissionMaster; a RED enemy team uses
	/// TankAttackCompositionForTeam1, any other team Team2, and the first returned entry is taken.
	/// The two getters below follow the same rules.
	/// </summary>
	private string GetPrefabTank(MissionMaster master){
		List<string> tanks = master.EnemyTeam == (int)SideCombatant.RED
			? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp (1, 1f)
			: ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp (1, 1f);
		return tanks[0];
	}

	private string GetPrefabAPC(MissionMaster master){
		List<string> apcs = master.EnemyTeam == (int)SideCombatant.RED
			? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp (1, 0f, 0f, 1f)
			: ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp (1, 0f, 0f, 1f);
		return apcs [0];
	}

	private string GetPrefabAA(MissionMaster master){
		List<string> aas = master.EnemyTeam == (int)SideCombatant.RED
			? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp (1, 0f, 1f)
			: ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp (1, 0f, 1f);
		return aas [0];
	}

	/// <summary>
	/// Three lines: one vehicle per tank route, then after 10 to 15 s one per tank-or-BMP path,
	/// then after 7 to 13 s one per support route. A vehicle is skipped when its chance is below a
	/// fresh random draw.
	/// </summary>
	private IEnumerator ProduceAttackWave(MissionMaster master, int team, float tankChance, float bmpChance, float aaChance) {
		launchingInProcess = true;

		// Both delays are drawn once per wave, so every vehicle in a wave waits the same gap.
		var waitNextLine = new WaitForSeconds (UnityEngine.Random.Range (10f, 15f));
		var waitNextVehicle = new WaitForSeconds (UnityEngine.Random.Range (.4f, .7f));

		var tankPrefab = GetPrefabTank (master);
		var bmpPrefab = GetPrefabAPC (master);
		var aaPrefab = GetPrefabAA (master);

		for(var i = 0; i < TankAttackRoutes.Count; i++){
			if (tankChance < UnityEngine.Random.Range (0f, 1f)) {
				continue;
			}

			yield return waitNextVehicle;

			string pathName = TankAttackRoutes [i];

			Vector3 spawnPosition = PathMap.GetPath (pathName) [0];
			// Facing runs from the first to the second path point, so each attack path needs at
			// least two points.
			Vector3 lookDirection = (PathMap.GetPath (pathName) [1] - spawnPosition);

			master.ProduceVehicleAt (tankPrefab, team, spawnPosition, lookDirection, pathName);
		}

		yield return waitNextLine;

		for (var i = 0; i < BmpTankPaths.Count; i++) {
			if (bmpChance < UnityEngine.Random.Range (0f, 1f)) {
				continue;
			}

			yield return waitNextVehicle;

			string pathName = BmpTankPaths [i];

			Vector3 spawnPosition = PathMap.GetPath (pathName) [0];
			Vector3 lookDirection = (PathMap.GetPath (pathName) [1] - spawnPosition);

			// About 83% of second-line vehicles get the APC prefab, the rest the support prefab.
			if (0.83f > UnityEngine.Random.Range (0f, 1f)) {
				master.ProduceVehicleAt (bmpPrefab, team, spawnPosition, lookDirection, pathName);
			} else {
				master.ProduceVehicleAt (aaPrefab, team, spawnPosition, lookDirection, pathName);
			}
		}

		yield return new WaitForSeconds (UnityEngine.Random.Range (7f, 13f));

		for(var i = 0; i < AAAttackRoutes.Count; i++){
			if (aaChance < UnityEngine.Random.Range (0f, 1f)) {
				continue;
			}

			yield return waitNextVehicle;

			string pathName = AAAttackRoutes [i];

			Vector3 spawnPosition = PathMap.GetPath (pathName) [0];
			Vector3 lookDirection = (PathMap.GetPath (pathName) [1] - spawnPosition);

			master.ProduceVehicleAt (aaPrefab, team, spawnPosition, lookDirection, pathName);
		}

		launchingInProcess = false;
	}

	/// <summary>
	/// Nothing is sent when no attack path has vehicles.
	/// </summary>
	public void GraduallyCleanUp() {

		List <int> allVehicles = new List<int> ();
		foreach (string pathName in AllAttackPaths) {
			var vehicles = Battlefield.GetVehiclesFromPath (pathName);
			if(vehicles != null
				&& vehicles.Count > 0){

				allVehicles.AddRange(vehicles.ConvertAll<int>(veh => veh.id));
			}
		}

		if (allVehicles.Count > 0) {
			Battlefield.LocalVehicleMassCleanup (allVehicles, 10f, 30f);
		}
	}
}
