/*
 * Carries flight-route settings as public fields edited in the Inspector, and defines no behavior
 * of its own.
 */
using Beebyte.Obfuscator;
using System.Collections.Generic;
using UnityEngine;

[Skip]
public class AirFlightDescriptor : MonoBehaviour {
    public bool followTerrain = false;

    public float altitude = 500f;

    public Transform routeRoot;

    public List<Transform> landingPoint;
    public List<float> landingTimes;

    public Transform deathPoint;
}
