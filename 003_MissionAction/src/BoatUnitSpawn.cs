/*
 * Answers spawn occupancy questions for a boat spawn by asking Battlefield about vehicles on the
 * named boat route, and produces boats spread around a circle inside the spawn radius. Each boat
 * is placed where a downward ray cast from 200 units up hits something, and is turned to face the
 * route's first point.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]
public class BoatUnitSpawn : VehicleUnitSpawn
{
	
	[SkipRename]
	public string boatRoute;

	
	public override bool IsEmpty(){
		return Battlefield.GetVehicleTeamOnPath(boatRoute, null) == 0;
	}
	
	public override bool IsTakenByEnemy(int toTeam){
		// Any toTeam other than 1, including 0, is given enemy team 1.
		int enemyTeam = toTeam == 1 ? 2: 1;
		return enemyTeam == Battlefield.GetVehicleTeamOnPath(boatRoute, null);
		
	}
	
	public override List<int> GetVehiclesAtSpawn(){
        List<Vehicle> vehicles = Battlefield.GetVehiclesOnPath(boatRoute, null);
		if(vehicles != null && vehicles.Count>0)
            return vehicles.ConvertAll(v => v.id);
		return new List<int>();
    }
	
	public override void ProduceVehicles(List<string> prefabs, int team, float invulnerableTill = 0.0f, string path = ""){
		
		if(prefabs.Count == 0)
			return;
		// заполняем внутренности сферы
		float step =360.0f / prefabs.Count;
		// Example: 4 prefabs give a step of 90, so the angles are a random offset in [0, 90) plus
		// 0, 90, 180 and 270.
		float startAngle = UnityEngine.Random.Range(0.0f, step);
		
		// из первой точки начинается маршрут
		var start = PathMap.GetPath(boatRoute)[0];
		
		
		Debug.DrawLine(transform.position, transform.position + 20.0f * Vector3.up, Color.blue, 120.0f);
		
		for(int i = 0, n = prefabs.Count; i < n; i++){
			float angle = startAngle + i * step;
			float rad = (UnityEngine.Random.Range(Mathf.Max(10.0f, 0.25f * this.radius), this.radius));
			var position = Quaternion.Euler(0, angle, 0) * Vector3.forward * rad + Vector3.up * 200.0f;
			
			var ray = new Ray(transform.TransformPoint(position), Vector3.down);
			RaycastHit hit;
			// A miss within 300 units skips that prefab, so fewer vehicles than prefabs may be
			// produced.
			if(Physics.Raycast(ray, out hit, 300.0f)){
				Debug.DrawLine(hit.point, hit.point + 20.0f * hit.normal, Color.red, 120.0f);
				
				var rot  = Quaternion.LookRotation(start - hit.point);
				var v = Battlefield.LocalDefensivePositionProduceVehicle(hit.point, rot, prefabs[i], team, boatRoute);
				if(invulnerableTill > 0.0f)
					v.SetInvulnerabilityTill(invulnerableTill);
			}
			else
				Debug.Log("no hit!");
		}		
	
				
	}
	
	
}
