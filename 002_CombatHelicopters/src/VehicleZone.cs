/*
 * Holds Inspector settings for a vehicle zone: a target point, prefab, example slots, path names,
 * radius, crew per vehicle and respawn time. It draws the radius and example slots as editor
 * gizmos; its own code reads none of these settings at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleZone : MonoBehaviour {

    public Transform desirePoint;
    public GameObject vehiclePrefab;
    public Transform[] vehicleExamples;
    public string[] pathway;
    
    public float zoneRadius = 50;
    // каждый респавн уносится на сколько солдат?
    public int maxSoldiersPerVehicle = 3;
    public float respawnTime = 30;
    
    // какие были респавнены
    List<int> deployed = new List<int>();

    private void Start()
    {
        deployed.Clear();
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, zoneRadius);

        if(vehicleExamples != null)
        {
            // нарисовать контуры техники
            Gizmos.color = Color.green;
            foreach (Transform example in vehicleExamples)
            {
                Gizmos.DrawWireCube(example.position, new Vector3(4, 4, 4));
            }
        }
    }
}
