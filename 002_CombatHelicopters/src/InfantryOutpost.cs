/*
 * Unit spawn that holds patrol and attack routes, each pairing a path with its spawn positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfantryOutpost : UnitSpawn
{
    [System.Serializable]
    public class ConvoyRoute
    {
        public Transform route;
        public Transform spawnPositionsRoot;
    }
    
    /// <summary>
    /// An attack route is a convoy route that also names the landing zone it leads to.
    /// </summary>
    [System.Serializable]
    public class AttackRoute : ConvoyRoute
    {
        public LandingZone targetLZ;
    }

    public List<ConvoyRoute> patrolRoutes;
    public List<AttackRoute> attackRoutes;
}
