/*
 * Spawns vehicles around this object and sends them along a path. The vehicles currently on
 * specialPath are treated as this spawn's occupants, and the occupancy queries ask the battlefield
 * for them. ProduceVehicles places the given prefabs in a ring, drops each one onto the ground by
 * raycast and hands it to the battlefield with the path.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Для порождения вражеской техники, а также если нужно чтобы порожденная техника не оставалась на месте, а выдвигалась по маршруту
/// </summary>
[Beebyte.Obfuscator.Skip]
public class VehiclePatrolSpawn : VehicleUnitSpawn {

	public override bool IsEmpty()
	{
		var patrols = Battlefield.GetVehiclesOnPath(specialPath);
		if(patrols == null || patrols.Count == 0) return true;
		return false;
	}

	public override bool IsTakenByEnemy(int toTeam)
	{
		// Teams are taken as 1 and 2, so any value other than 1 makes team 1 the enemy.
		var enemyTeam = toTeam == 1 ? 2 : 1;

		var patrols = Battlefield.GetVehiclesOnPath(specialPath);
		if(patrols == null || patrols.Count == 0) return false;
		foreach(var p in patrols) {
			if(p.GetTeam() == enemyTeam) {
				return true;
			}
		}
		return false;
	}

	public override List<int> GetVehiclesAtSpawn()
	{
		var patrols = Battlefield.GetVehiclesOnPath(specialPath);
		if(patrols != null && patrols.Count > 0) {
			return patrols.ConvertAll<int>(v => v.id);
		}
		return new List<int>();
	}

	public override void ProduceVehicles (List<string> prefabs, int team, float invulnerableTill = 0f, string path = "")
	{
		if(path == string.Empty) path = specialPath;
		// Prefabs are spread evenly by angle from a random start: with 4 prefabs the step is 90
		// degrees and the first lands between 0 and 90.
		var angleStep = 360f / prefabs.Count;
		var initAngle = Random.Range(0f, angleStep);

		Debug.DrawLine(transform.position, transform.position + 20f * Vector3.up, Color.blue, 120f);

		for (int i = 0, c = prefabs.Count; i < c; i++) {
			float angle = initAngle + i * angleStep;
			
			// The distance is random between a quarter of the radius (at least 10) and the radius.
			// The point starts 200 units up so the 300-unit ray can reach the ground.
			float distFromBase = Random.Range(Mathf.Max(10f, 0.25f * radius), radius);
			Vector3 spawnLocal = Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distFromBase + Vector3.up * 200f;

			Ray ray = new Ray(transform.TransformPoint(spawnLocal), Vector3.down);
			RaycastHit hit;
			// If the ray hits nothing, that prefab is skipped.
			if(Physics.Raycast(ray, out hit, 300f)) {
				Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);
				Quaternion rot = Quaternion.LookRotation(Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward, hit.normal);
				Vehicle v = Battlefield.LocalDefensivePositionProduceVehicle (hit.point, rot, prefabs [i], team, path);
				if(invulnerableTill > 0f) {
					v.SetInvulnerabilityTill(invulnerableTill);
				}
			}
		}
	}
}
