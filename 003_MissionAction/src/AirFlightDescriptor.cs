/*
 * Holds flight settings set in the inspector: a default altitude of 500, a route root, landing
 * points and times, and a death point.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[Skip]
public class AirFlightDescriptor : MonoBehaviour 
{
	public float altitude = 500.0f;
    public Transform routeRoot;
	public bool followTerrain;
	public List<Transform> landingPoint;
	public List<float> landingTimes;
	public Transform deathPoint;
}
