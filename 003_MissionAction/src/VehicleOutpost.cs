using UnityEngine;
using System.Collections.Generic;
using System;

public class VehicleOutpost : UnitSpawn {
	
	public List<InfantryOutpost.ConvoyRoute> patrolRoutes;
	public List<InfantryOutpost.AttackRoute> attackRoutes;
	public bool NoAutoSpawn;

	private List <Transform> _locations;

	private List<Transform> Locations{
		get{
			if (_locations == null) {
				_locations = new List<Transform> (1 + transform.childCount);
				_locations.Add (transform);
				foreach (Transform child in transform) {
					_locations.Add (child);
				}
			}
			return _locations;
		}
	}

	public bool IsAttackOutpost(){
		return attackRoutes != null && attackRoutes.Count > 0;
	}
	public bool IsPatrolOutpost(){
		return patrolRoutes != null && patrolRoutes.Count > 0;
	}

	public LandingZone GetConnectedLandingZone(){
		if (IsAttackOutpost ()) {
			return attackRoutes [0].targetLZ;
		}

		return null;
	}

	public string GetConnectedLandingZoneAlias(){
		LandingZone lz = GetConnectedLandingZone ();
		if (lz != null) {
			return lz.Alias;
		}

		return string.Empty;
	}

	public bool HasConvoyOnTheMove(){
		if (attackRoutes != null && attackRoutes.Count > 0) {
			foreach (var attackRoute in attackRoutes) {
				if (Battlefield.GetVehicleTeamOnPath (attackRoute.route.name) != 0) {
					return true;
				}
			}
		}

		if (patrolRoutes != null && patrolRoutes.Count > 0) {
			foreach (var patrolRoute in patrolRoutes) {
				if (Battlefield.GetVehicleTeamOnPath (patrolRoute.route.name) != 0) {
					return true;
				}
			}
		}

		return false;
	}

	public bool HasConvoyBeforeHalfway(){
		if (attackRoutes != null && attackRoutes.Count > 0) {
			foreach (var attackRoute in attackRoutes) {
				var vehiclesOnPath = Battlefield.GetVehiclesOnPath (attackRoute.route.name);
				if (vehiclesOnPath != null && vehiclesOnPath.Count > 0) {
					var vehicle = vehiclesOnPath [0];
					if (vehicle.path != string.Empty
						&& vehicle.pathStep < PathMap.GetPath (vehicle.path).Count / 2) {
						return true;
					}
				}
			}
		}
		return false;
	}

	public List<int> GetOneConvoyOnTheMove(){
		if (attackRoutes != null && attackRoutes.Count > 0) {
			foreach (var attackRoute in attackRoutes) {
				var vehicles = Battlefield.GetVehiclesOnPath (attackRoute.route.name);
				if (vehicles != null && vehicles.Count > 0) {
					return vehicles.ConvertAll<int> (veh => veh.id);
				}
			}
		}

		if (patrolRoutes != null && patrolRoutes.Count > 0) {
			foreach (var patrolRoute in patrolRoutes) {
				var vehicles = Battlefield.GetVehiclesOnPath (patrolRoute.route.name);
				if (vehicles != null && vehicles.Count > 0) {
					return vehicles.ConvertAll<int> (veh => veh.id);
				}
			}
		}

		return new List<int>();
	}

	public void SpawnOneConvoyFromOutpost(List<string> convoyVehicles, int team, LandingZone towardsLZ = null){

		Debug.LogFormat ("SpawnOneConvoyFromOutpost {0}, vehicles # = {1}, team = {2}, towardsLZ y/n = {3}",
			name, convoyVehicles == null ? -1 : convoyVehicles.Count, team, towardsLZ != null);

		string chosenRoute = string.Empty;
		Transform chosenSpawnPositionRoot = null;

		if (attackRoutes != null && attackRoutes.Count > 0) {
			if (towardsLZ == null) {
				var attackRoute = attackRoutes.Random ();
				chosenRoute = attackRoute.route.name;
				chosenSpawnPositionRoot = attackRoute.spawnPositionsRoot;
			} else {
				foreach(var attackRoute in attackRoutes){
					
					if(attackRoute.targetLZ == towardsLZ){
						chosenRoute = attackRoute.route.name;
						chosenSpawnPositionRoot = attackRoute.spawnPositionsRoot;
					}
				}
			}

		} else if (patrolRoutes != null && patrolRoutes.Count > 0) {
			var patrolRoute = patrolRoutes.Random ();
			chosenRoute = patrolRoute.route.name;
			chosenSpawnPositionRoot = patrolRoute.spawnPositionsRoot;
		}

		if (chosenRoute == string.Empty || chosenSpawnPositionRoot == null) {
			return;
		}

		while (convoyVehicles.Count > chosenSpawnPositionRoot.childCount) {	// remove random vehicles if not enough spots
			convoyVehicles.Remove (convoyVehicles.Random ());
		}

		Vector3 firstPointOnPath = PathMap.GetPath (chosenRoute) [0];

		for (int i = 0, loopTo = chosenSpawnPositionRoot.childCount; i < loopTo; i++) {
			if (i >= convoyVehicles.Count) {
				break;
			}
			Vector3 pos = chosenSpawnPositionRoot.GetChild (i).position + Vector3.up * 100f;
			Ray ray = new Ray (pos, Vector3.down);

			RaycastHit hit;
			if (Physics.Raycast (ray, out hit, 300f)) {
				Debug.DrawLine (hit.point, hit.point + 20f * hit.normal, Color.red, 120f);

				Quaternion rotation = Quaternion.LookRotation (firstPointOnPath - hit.point, hit.normal);

				var vehicle = Battlefield.LocalDefensivePositionProduceVehicle (hit.point, rotation, convoyVehicles [i], team, chosenRoute);
				#if UNITY_EDITOR
				Debug.LogFormat ("unit vehicle {0} at pos {1}", vehicle.UnitName, chosenSpawnPositionRoot.GetChild (i).position);
				#endif
			} else {
				#if UNITY_EDITOR
				Debug.LogFormat ("could not find ground for {0} at pos {1}", convoyVehicles [i], chosenSpawnPositionRoot.GetChild (i).position);
				#endif
			}
		}
	}
}
