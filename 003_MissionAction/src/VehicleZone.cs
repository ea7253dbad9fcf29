/*
 * Holds editor-set settings for a vehicle zone. When selected in the editor, it draws its radius
 * as a blue wire sphere and each example placement as a green 4-unit cube.
 */
using UnityEngine;
using NetData;
using System.Collections.Generic;

public class VehicleZone : MonoBehaviour {
	public Transform desirePoint;
	public GameObject vehiclePrefab;
	
	public Transform[] vehicleExamples;
	
	private List<int> deployed = new List<int>();
	
	public string[]	pathway;
	
	public float zoneRadius = 50f;
	public int maxSoldiersPerVehicle = 3;
	public float respawnTime = 30f;
	
	void Start () {
		deployed.Clear();
	}
	
	// editor-only hint function
	void OnDrawGizmosSelected () {
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere (transform.position, zoneRadius );
		
		if(vehicleExamples != null) {
			Gizmos.color = Color.green;
			foreach(Transform example in vehicleExamples) {
				Gizmos.DrawWireCube(example.position, new Vector3(4, 4, 4));
			}
		}
	}
}
