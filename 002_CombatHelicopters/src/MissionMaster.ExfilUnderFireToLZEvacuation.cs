/*
 * Holds the exfil mission's evacuation fields and checks whether a landing zone is its alternative
 * evacuation point by comparing references.
 */
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public partial class MissionExfilUnderFireToLZ : SandboxMission, IMissionWithLandingZoneEvac
	{
		public int evacAmount;
		public Vector3 around;
		public float radius;
		public LandingZone alternativeEvac;

		public bool IsEvacuationLocation(LandingZone lz)
        {
			return (alternativeEvac == lz);
        }
	}
}
