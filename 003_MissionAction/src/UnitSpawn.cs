/*
 * Base spawn point for units: its own transform and each direct child are spawn locations, each
 * with a circle of the shared radius, and occupancy is answered by querying Battlefield around
 * every location. Vehicles are placed by casting a ray down onto ground near a randomly chosen
 * location. Time stamps record when the point last respawned or was marked empty, and subclasses
 * override the virtual members to judge occupancy differently.
 */
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;
using System;

// for inheritance purposes
[SkipRename]
public class UnitSpawn : MonoBehaviour {

	[SkipRename]
	public float radius = 20f;

	[SkipRename]
	public List<LandingZone> linkedLZ;

	// connected on vehicle/soldier traits as points where they can spawn at game
	[SkipRename]
	public bool groundPreferred;
	[SkipRename]
	public bool airPreferred;

	[SkipRename]
	public bool landingZoneDefense;

	[SkipRename]
	public bool postDefense;

	[SkipRename]
	public bool onlyForEnemyTeam;

	[SkipRename]
	public int postLineForTeam1 = 1;

	/// <summary>
	/// Built on first use; children added later are not included.
	/// </summary>
	private List<Transform> _locations;

	private float lastMarkedRespawn = 0;
	private float lastMarkedEmpty = 0;

	private int groundLayerMask = 1 << 8;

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

	/// <summary>
	/// Empty only when, at every location, no vehicle is within radius and the soldier check with
	/// arguments 0 and true finds none.
	/// </summary>
	public virtual bool IsEmpty(){
		foreach (Transform child in Locations) {
			
			if(Battlefield.GetVehiclesInRange (child.transform.position, radius).Count > 0
				|| Battlefield.CheckSoldiersInRange (0, child.transform.position, radius, true)){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks the team opposite toTeam: RED maps to BLUE and any other value to RED. One hit at any
	/// location is enough.
	/// </summary>
	public virtual bool IsTakenByEnemy(int toTeam){
		int targetTeam = toTeam == (int)SideCombatant.RED ? (int)SideCombatant.BLUE : (int)SideCombatant.RED;

		foreach (Transform child in Locations) {
			if (Battlefield.GetVehiclesInRange (targetTeam, child.transform.position, radius).Count > 0
			    || Battlefield.CheckSoldiersInRange (targetTeam, child.transform.position, radius, false)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A vehicle inside two overlapping location circles is collected twice, so ids can repeat.
	/// </summary>
	public virtual List<int> GetVehiclesAtSpawn(){
		List<Vehicle> vehicles = new List<Vehicle> ();

		foreach (Transform child in Locations) {

			var locationVehicles = Battlefield.GetVehiclesInRange (child.transform.position, radius);
			vehicles.AddRange (locationVehicles);
		}

		if (vehicles != null && vehicles.Count > 0) {
			return vehicles.ConvertAll<int> (v => v.id);
		}

		return new List<int>();
	}

	/// <summary>
	/// First location, in Locations order, with forTeam soldiers in range, else this transform's
	/// position.
	/// </summary>
	public virtual Vector3 GetInfantryPosition(int forTeam){
		foreach (Transform child in Locations) {
			
			if(Battlefield.CheckSoldiersInRange (forTeam, child.position, radius, false)){
				return child.position;
			}
		}

		return this.transform.position;
	}

	public virtual Vector3 GetRandomInfantryPosition(){
		var result = Locations.Random ();
		return result.position;
	}

	/// <summary>
	/// Same placement geometry as ProduceVehicles without spawning; it only draws hits for 120 s
	/// and logs angle and distance.
	/// </summary>
	public void TestPositions(int amount){
		var segmentArc = 360f / amount;

		var randomFirstAngle = UnityEngine.Random.Range(0f, segmentArc);

		Debug.DrawLine (transform.position, transform.position + 20f * Vector3.up, Color.blue, 120f);

		for (int i = 0, loopTo = amount; i < loopTo; i++) {
			float angle = randomFirstAngle + i*segmentArc;
			float offset = UnityEngine.Random.Range (Mathf.Max(10f, radius*0.25f), radius);

			Vector3 posOffset = Quaternion.Euler (0, angle, 0) * Vector3.forward * offset + Vector3.up * 200f;
			Ray ray = new Ray(this.transform.TransformPoint (posOffset), Vector3.down);

			RaycastHit raycastHit;
			if (Physics.Raycast (ray, out raycastHit, 300f)) {
				Debug.DrawLine(raycastHit.point, raycastHit.point+20f*raycastHit.normal, Color.red, 120f);

				Debug.Log("hit with angle " + angle + " radius " + offset + " x " + posOffset);

			} else {
				Debug.Log("no hit!");
			}
		}
	}

	/// <summary>
	/// Spreads vehicles evenly around one random location: with 4 prefabs the arc is 90°, the first
	/// angle is random in [0, 90) and the others follow at +90°. Distance is random between max(10,
	/// radius/4) and radius, so 10 to 20 at the default radius of 20.
	/// </summary>
	public virtual void ProduceVehicles(List<string> prefabs, int team, float invulnerableTill = 0f, string path = ""){
		var segmentArc = 360f / prefabs.Count;

		var randomFirstAngle = UnityEngine.Random.Range(0f, segmentArc);
		Transform randomLocation = Locations.Random ();

		Debug.DrawLine (randomLocation.position, randomLocation.position + 20f * Vector3.up, Color.blue, 120f);

		for (var i = 0; i < prefabs.Count; i++) {
			
			var angle = randomFirstAngle + i*segmentArc;
			var offset = UnityEngine.Random.Range (Mathf.Max(10f, radius*0.25f), radius);

			// The ray starts 200 units up in the location's local space and reaches 300 down; a
			// miss silently skips that vehicle.
			Vector3 posOffset = Quaternion.Euler (0, angle, 0) * Vector3.forward * offset + Vector3.up * 200f;
			Ray ray = new Ray(randomLocation.TransformPoint (posOffset), Vector3.down);

			RaycastHit raycastHit;
			if (Physics.Raycast (ray, out raycastHit, 300f)) {

				Debug.DrawLine(raycastHit.point, raycastHit.point+20f*raycastHit.normal, Color.red, 120f);

				// spawn new copy with different rotation to turn it away randomly 
				Quaternion rotation = Quaternion.LookRotation(Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward, raycastHit.normal);

				var comp = Battlefield.LocalDefensivePositionProduceVehicle (raycastHit.point, rotation, prefabs [i], team, path);

				// Zero or less leaves invulnerability as produced.
				if (invulnerableTill > 0f) {
					comp.SetInvulnerabilityTill (invulnerableTill);
				}
			}
		}
	}

	// cannot use coroutine so works via one-shots (so will take a while to materialize, but will be fine)
	public virtual Vehicle ProduceVehicle(string prefab, int team, float invulnerableTill = 0f, string path = ""){

		// A single vehicle at a fully random angle; returns null when the ray finds no ground.
		var angle = UnityEngine.Random.Range(0f, 360f);
		Transform randomLocation = Locations.Random ();

		Debug.DrawLine (randomLocation.position, randomLocation.position + 20f * Vector3.up, Color.blue, 120f);

		var innerAngle = angle;
		var offset = UnityEngine.Random.Range (Mathf.Max (10f, radius * 0.25f), radius);

		Vector3 posOffset = Quaternion.Euler (0, innerAngle, 0) * Vector3.forward * offset + Vector3.up * 200f;
		Ray ray = new Ray (randomLocation.TransformPoint (posOffset), Vector3.down);

		RaycastHit raycastHit;
		if (Physics.Raycast (ray, out raycastHit, 300f)) {
			
			Debug.DrawLine (raycastHit.point, raycastHit.point + 20f * raycastHit.normal, Color.red, 120f);

			// spawn new copy with different rotation to turn it away randomly 
			Quaternion rotation = Quaternion.LookRotation (Quaternion.Euler (0, UnityEngine.Random.Range (0f, 360f), 0) * Vector3.forward, raycastHit.normal);

			var comp = Battlefield.LocalDefensivePositionProduceVehicle (raycastHit.point, rotation, prefab, team, path);

			if(invulnerableTill > 0f){
				comp.SetInvulnerabilityTill(invulnerableTill);
			}

			return comp;

		} else {
			return null;
		}
	}

	/// <summary>
	/// True until MarkRespawn stores a nonzero time.
	/// </summary>
	public bool IsFirstRespawn(){
		return lastMarkedRespawn == 0;
	}

	public void MarkRespawn(){
		lastMarkedRespawn = Time.time;
	}

	public float GetLastMarkedRespawn(){
		return lastMarkedRespawn;
	}

	public void MarkEmpty(){
		lastMarkedEmpty = Time.time;
	}

	public float GetLastMarkedEmpty(){
		return lastMarkedEmpty;
	}

	/// <summary>
	/// Only drawn when selected in the editor: the radius circle and, for landing zone defense, a
	/// line to each linked zone.
	/// </summary>
	void OnDrawGizmosSelected() {
		// Draw a green sphere at the transform's position
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere (transform.position, radius);

		if (landingZoneDefense && linkedLZ != null) {
			Gizmos.color = Color.green;
			foreach (LandingZone lz in linkedLZ) {
				Gizmos.DrawLine (transform.position, lz.transform.position);
			}
		}
	}
}
