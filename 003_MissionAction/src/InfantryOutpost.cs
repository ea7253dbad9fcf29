/*
 * Holds patrol and attack routes, each a route transform plus a spawn position root; attack routes
 * add a target landing zone.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfantryOutpost : UnitSpawn {

	
	[System.Serializable]
	public class ConvoyRoute
	{
		public Transform route;
		public Transform spawnPositionsRoot;
	}
		
	
	public List<ConvoyRoute> patrolRoutes;
	
	[System.Serializable]
	public class AttackRoute: ConvoyRoute
	{
		public LandingZone targetLZ;
	}
	
	public List<AttackRoute> attackRoutes;
	
}
