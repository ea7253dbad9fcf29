/*
 * Runs a vehicle spawn point whose vehicles wait at fixed slots for crew. The example transforms
 * mark the slots and are hidden at start, and timers produce a vehicle into the first free slot.
 * Vehicles report when they wait and when they deploy. Their crew needs become this position's
 * soldier maximum, and arriving soldiers fill waiting vehicles and set their path. A death frees
 * the matching slot and, when leading, schedules a new timer.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Точка воспроизводства техники
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class VehiclePoint : SoldierPosition {
	/// <summary>
	/// Only the last example's name is kept, so every slot produces that vehicle.
	/// </summary>
	private string prefabName = string.Empty;
	[Beebyte.Obfuscator.SkipRename]
	public float respawnTime = 30f;

	[Beebyte.Obfuscator.SkipRename]
	[Header("Путь по которому пойдет техника 1 команды 1")]
	public string[] pathname;

	[Beebyte.Obfuscator.SkipRename]
	[Header("Путь по которому пойдет техника 2 команды 2")]
	public string[] pathname2;

	[Beebyte.Obfuscator.SkipRename]
	[Header("Примеры техники")]
	public Transform[] vehicleExamples;

	/// <summary>
	/// Slot occupancy and facing, keyed by each example's position; true means a vehicle holds the
	/// slot.
	/// </summary>
	Dictionary<Vector3, bool> positions = new Dictionary<Vector3, bool>();
	Dictionary<Vector3, Quaternion> rotations = new Dictionary<Vector3, Quaternion>();
	
	List<float> respawnTimers = new List<float>();

	private List<Vehicle> vehiclesWaiting = new List<Vehicle>();
	float checkCooldown = 1f;
	float checkTime = 0;
	private int soldiersRequired;

	[Beebyte.Obfuscator.SkipRename]
	public VehicleWasDeployed OnVehicleWasDeployed = new VehicleWasDeployed();
	
	protected override void PostStart () {
		int i=1;
		foreach(var vehicleExample in vehicleExamples) {
			prefabName = vehicleExample.name;
			positions.Add(vehicleExample.position, false);
			rotations.Add(vehicleExample.position, vehicleExample.rotation);
			vehicleExample.gameObject.SetActive(false);
			// Staggers the first productions one second apart: with three examples, the timers
			// fall 1, 2 and 3 seconds after start.
			respawnTimers.Add(Time.time + i);
			i++;
		}
	}
	
	void Update() {
		if(Time.time > checkTime) {
			if(!PhotonLauncher.Ref.IsInRoom()) return;
			checkTime = Time.time + checkCooldown;
			
			float toRemove = 0;
			// At most one expired timer is handled per check, and it is removed even when nothing
			// was produced because this side is not leading.
			foreach(var timer in respawnTimers) {
				if(Time.time > timer) {
					if(IsLeading()) {
						ProduceVehicle();
					}
					toRemove = timer;
					break;
				}
			}
			if(toRemove != 0)
				respawnTimers.Remove(toRemove);
		}
	}
	
	void ProduceVehicle() {
		Vector3 freePosition = Vector3.zero;
		Quaternion freeRotation = Quaternion.identity;
		foreach(var p in positions) {
			if(!p.Value) {
				freePosition = p.Key;
				freeRotation = rotations[p.Key];
				break;
			}
		}
		// Vector3.zero stands for no free slot found, so nothing is produced.
		if(freePosition != Vector3.zero) {
			positions[freePosition] = true;
			ProduceVehicle(freePosition, freeRotation, prefabName);
		}
	}
	
	string ChoosePath(int teamToUse = 0) {
		var t = teamToUse != 0 ? teamToUse : team;
		var paths = pathname2;
		if(t == 1) paths = pathname;
		
		// Prefers the first path in the team's list with team value 0 on it; otherwise a random
		// path. Teams other than 1 use pathname2.
		foreach(var path in paths) {
			if(Battlefield.GetVehicleTeamOnPath(path) == 0)
				return path;
		}
		return paths[Random.Range(0, paths.Length)];
	}

	string ChoosePath(Vehicle exclude,  int teamToUse = 0) {
		var t = teamToUse != 0 ? teamToUse : team;
		var paths = pathname2;
		if(t == 1) paths = pathname;
		
		// Also skips paths already held by another waiting vehicle, spreading waiting vehicles
		// over different paths.
		foreach(var path in paths) {
			if(Battlefield.GetVehicleTeamOnPath(path) == 0) {
				bool ok = true;
				foreach(var v in vehiclesWaiting) {
					if(v == exclude) continue;
					if(v.path == path) {
						ok = false;
					}
				}
				if(ok) return path;
			}
		}
		return paths[Random.Range(0, paths.Length)];
	}


	void ProduceVehicle(Vector3 position, Quaternion rotation, string prefName) {
		Battlefield.LocalVehiclePointProduceVehicle (position, rotation, prefName, ID(), team, ChoosePath(0));
	}
	
	public void VehicleReport(Vehicle vehicle) {
		// State 0 adds the vehicle to the waiting list and marks the slot within 1.5 units as
		// taken. State 1 removes it and raises OnVehicleWasDeployed.
		if(vehicle.state == 0 && !vehiclesWaiting.Contains(vehicle)) {
			var pos = vehicle.GetPosition();
			foreach(var p in positions) {
				if(Vector3.Distance(p.Key, pos) < 1.5f) {
					positions[p.Key] = true;
					break;
				}
			}
			vehiclesWaiting.Add(vehicle);
			Reevaluate();
		} else if(vehicle.state == 1 && vehiclesWaiting.Contains(vehicle)) {
			vehiclesWaiting.Remove(vehicle);
			Reevaluate();
			OnVehicleWasDeployed.Invoke(vehicle);
			
		} else {
			if(GameSettings.DebugModeBool) Debug.Log("what to do with this vehicle? vehiclesWaiting.Conntains = " + vehiclesWaiting.Contains(vehicle));
		}
	}
	
	public void VehicleDead(Vehicle vehicle) {
		bool found = false;
		// The slot is matched by the vehicle's start position, and a timer is added only when a
		// slot matched.
		Vector3 startPos = vehicle.GetStartPosition();
		foreach(var p in positions) {
			if(Vector3.Distance(p.Key, startPos) < 1.5f) {
				positions[p.Key] = false;
				found = true;
				break;
			}
		}
		vehiclesWaiting.Remove(vehicle);
		Reevaluate();
		
		if(IsLeading() && found) {
			var whent = Time.time + respawnTime;
			if(GameSettings.DebugModeBool) Debug.Log("VehiclePoint " + ID() + " respawning new vehicle in " + whent);
			respawnTimers.Add(whent);
		}
	}
	
	protected override void SoldierPopulationClear() {
		vehiclesWaiting.Clear();
		Reevaluate();
		int i=1;
		foreach(var vehicleExample in vehicleExamples) {
			// Frees every slot and schedules the same staggered timers as at start; waiting
			// vehicles are forgotten.
			positions[vehicleExample.position] = false;
			respawnTimers.Add(Time.time + i);
			i++;
		}
	}
	
	void Reevaluate() {
		int inside = 0;
		int required = 0;
		foreach(var veh in vehiclesWaiting) {
			// With two waiting vehicles of crew 3, one holding 1, the soldier max becomes 6 and 1
			// is passed on as inside.
			required += veh.crewMax;
			inside += veh.crewInside;
		}
		soldiersRequired = required;
		if(IsLeading()) {
			SoldiersDecreasedLocally(inside);
		}
	}

	public override int GetSoldierMax() {
		return soldiersRequired;
	}

	public void DeployVehicleFor(int t) {
		Debug.Log("DeployVehicleFor " + t);
		if(vehiclesWaiting.Count > 0) {
			foreach(var v in vehiclesWaiting) {
				// Fully crews the first vehicle with room for team t and gives it a path for that
				// team.
				if(v.crewInside < v.crewMax) {
					v.SetTeam(t);
					v.ResetPath(ChoosePath(t));
					v.IncreaseCrew(v.crewMax - v.crewInside);
					Reevaluate();
					break;
				}
			}
		} else {
			Debug.Log("VehiclePoint.DeployVehicleFor but there's no waiting vehicles!");
		}
	}
	
	protected override void SoldierPopulationIncreased() {
		if(IsLeading()) {
			if(vehiclesWaiting.Count > 0) {
				foreach(var v in vehiclesWaiting) {
					// Each added soldier goes into the first vehicle with room, one crew member at
					// a time.
					if(v.crewInside < v.crewMax) {
						v.SetTeam(team);
						v.ResetPath(ChoosePath(v, 0));
						v.IncreaseCrew(1);
						Reevaluate();
						break;
					}
				}
			} else {
				Debug.Log("VehiclePoint.SoldierPopulationIncreased but there's no waiting vehicles!");
			}
		}
	}
	
	protected override void SoldierPopulationDecreasedExternally () {}
	
	Color[] colors = new Color[] {
		Color.red,
		new Color(255f / 255f, 165f/255f, 0f / 255f, 255f/255f),
		Color.yellow,
		Color.green,
		new Color(173f/255f, 216f / 255f, 230f/255f, 255f / 255f),
		Color.blue,
		Color.magenta
	};
	
	void OnDrawGizmosSelected () {
		if(vehicleExamples != null) {
			for (int i = 0, c=vehicleExamples.Length; i < c; i++) {
				Gizmos.color = colors[i % colors.Length];
				Gizmos.DrawSphere (vehicleExamples[i].position, 2);
			}
		}
	}
	
	[System.Serializable]
	[Beebyte.Obfuscator.SkipRename]
	public class VehicleWasDeployed: UnityEvent < Vehicle > {}
	
}
