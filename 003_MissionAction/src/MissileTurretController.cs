/*
 * Aims and fires surface-to-air missiles at enemy helicopters from a turret described by the
 * MissileTurretEntity on the same object. Start reads the entity and the optional kill zone, then
 * loads the profile and, only if it is found, begins a repeating CheckTargets. Each check gathers
 * the enemy helicopters in range and grows a tracking time for each one. It then points at the
 * longest-tracked helicopter and launches once that one has been tracked long enough. Update turns
 * the rotating parts toward the angles PointAt set and shows fired rack missiles again as their
 * reload times pass. VehicleDead stops further checks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;



public class MissileTurretController : MonoBehaviour
{
	/// <summary>
	/// CheckTargets runs every targetCheckInterval seconds and adds that much to each target's
	/// TrackingPeriod. defaultTrackingRange is used only when no kill zone centers are set.
	/// </summary>
	private float targetCheckInterval = 1.0f;
	private float defaultTrackingRange = 800.0f;
	private MissileTurretEntity data;
	private MissileTurretKillzone killzone;
	private GameData.MissileTurretProfile profile;
	
	/// <summary>
	/// TrackingPeriod is the time a helicopter has stayed in range. It is dropped, and so starts
	/// again from zero, as soon as the helicopter leaves.
	/// </summary>
	private class TrackedTarget
	{
		public PossibleTarget Target;
		public float TrackingPeriod;
	}
	
	private float NextReloadCheck;
	
	private float NextReloadInterval = 0.2f;
	
	private float RotationSpeed = 120.0f;
	private float RotationDefaultAngleX;
	
	private float RotationLocalAngleY;
	private float RotationLocalAngleX;
	
	private List<TrackedTarget> TrackedTargets = new List<TrackedTarget>();
	
	private bool Operational = false;
	
	private float MissileReloadInterval = 0.7f;
	
	private float LastLaunchMadeAt = 0.0f;
	private float LaunchCooldown = 1.0f;
	
	/// <summary>
	/// Holds the time at which each fired rack missile should reappear, with one entry per launch.
	/// </summary>
	private List<float> ReloadList = new List<float>();
	
	void Start()
	{
		data = gameObject.GetComponent<MissileTurretEntity>();
		killzone = gameObject.GetComponent<MissileTurretKillzone>();
		
		if (data.RotationalLaunch) {
			RotationDefaultAngleX = data.RotationalLauncher.localEulerAngles.x;
		}
		
		profile = GameData.FindMissileTurretProfile(data.TurretProfile);
		
		if (profile != null) { 
			StartTracking();
		} else {
			Debug.LogErrorFormat("MissileTurretController could find profile for {0}", data.TurretProfile);
		}
	}
	
	void Update()
	{
		if (data.RotationalLaunch) {
			// MoveTowardsAngle takes the short way round 0/360 and turns at most RotationSpeed
			// degrees per second toward the angles set by PointAt.
			data.RotationalTurret.localRotation = Quaternion.Euler(0, Mathf.MoveTowardsAngle(data.RotationalTurret.localEulerAngles.y, RotationLocalAngleY, RotationSpeed * Time.deltaTime), 0);
			data.RotationalLauncher.localRotation = Quaternion.Euler(Mathf.MoveTowardsAngle(data.RotationalLauncher.localEulerAngles.x, RotationLocalAngleX, RotationSpeed * Time.deltaTime), 0, 0);
		}
		
		// Every 0.2 s, expired reload times are removed and one hidden rack missile is shown again
		// for each removed entry. For example, launches at t=10 and 10.5 with a 0.7 s reload queue
		// 10.7 and 11.2, so the first missile returns at the first check after 10.7.
		if (Time.time > NextReloadCheck) {
			NextReloadCheck = Time.time + NextReloadInterval;
			if (ReloadList.Count > 0) {
				if (ReloadList.Exists((float tm) => Time.time > tm)) {
					int c = ReloadList.RemoveAll((float tm) => Time.time > tm);
					while (c > 0) {
						c--;
						var missile = data.RotationalMissiles.Find((GameObject mi) => mi.activeSelf == false);
						if (missile != null) {
							missile.SetActive(true);
						}
					}
				}
			}
		}
	}
	
	public void VehicleDead()
	{
		Operational = false;
	}
	
	private void StartTracking()
	{
		Operational = true;
		CancelInvoke("CheckTargets");
		// The random first delay, 0.25 to 2 intervals, spreads the checks of several turrets
		// across different frames.
		InvokeRepeating("CheckTargets", UnityEngine.Random.Range(0.25f * targetCheckInterval, 2.0f * targetCheckInterval), targetCheckInterval);
	}
	
	private void CheckTargets()
	{
		if (!Operational) {
			return;
		}
		
		// Team 1 targets team 2; any other team value targets team 1.
		int opTeam = data.Team == 1 ? 2 : 1;
		List<PhotonHelicopterBase> allhelis = GetHelicoptersInRange(opTeam);
		
		// Helicopters below the profile's minimum altitude are ignored. The rest are sorted
		// nearest first, so new TrackedTargets entries are added in distance order.
		allhelis.RemoveAll((PhotonHelicopterBase h) => h.GetRadioAltitude() < profile.MinimumTrackingAltitude);
		allhelis.Sort((PhotonHelicopterBase h1, PhotonHelicopterBase h2) => {
			return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
		});
		
		TrackedTargets.RemoveAll((TrackedTarget tt) => {
			return !allhelis.Exists((PhotonHelicopterBase h) => h == tt.Target);
		});
		
		// A helicopter inside two overlapping kill zones is listed once, so it gains one interval
		// per check.
		foreach (var helo in allhelis) {
			var trackedTarget = TrackedTargets.Find((TrackedTarget tt) => tt.Target == helo);
			if (trackedTarget != null) {
				trackedTarget.TrackingPeriod += targetCheckInterval;
			} else {
				trackedTarget = new TrackedTarget() { Target = helo, TrackingPeriod = targetCheckInterval };
				TrackedTargets.Add(trackedTarget);
			}
		}
		
		// The target tracked longest is aimed at. Because the comparison is strict, a tie keeps
		// the earlier entry.
		if (TrackedTargets.Count > 0) {
			TrackedTarget target = TrackedTargets[0];
			
			foreach (var tt in TrackedTargets) {
				if (tt.TrackingPeriod > target.TrackingPeriod) { 
					target = tt;
				}
			}
			
			PointAt(target);
		} 
		
		// Only the client with the lowest actor id launches, and at most once per
		// profile.LaunchCooldown. For example, with a 1 s interval and a LaunchTrackingPeriod of
		// 3, a helicopter is fired at on its fourth check in a row while in range.
		if (PhotonStarter.Ref != null && PhotonStarter.Ref.IsLowestActorId() && Time.time > LastLaunchMadeAt + profile.LaunchCooldown) {
			TrackedTarget launchTarget = null;
			if (TrackedTargets.Count > 0) {
				launchTarget = TrackedTargets[0];
				
				foreach (var tt in TrackedTargets) {
					if (tt.TrackingPeriod > launchTarget.TrackingPeriod) { 
						launchTarget = tt;
					}
				}
			}
			
			if (launchTarget != null && launchTarget.TrackingPeriod > profile.LaunchTrackingPeriod) {
				LaunchAt(launchTarget);
			}
		}
	}
	
	private List<PhotonHelicopterBase> GetHelicoptersInRange(int opTeam)
	{
		// Without a kill zone, or with both of its center lists empty, a single sphere of
		// defaultTrackingRange around the turret is searched.
		if (killzone == null || ((killzone.TransformCenter == null || killzone.TransformCenter.Count == 0) && (killzone.VectorCenter == null || killzone.VectorCenter.Count == 0))) {
			return Battlefield.GetPhotonHelicoptersInRange(opTeam, this.transform.position, defaultTrackingRange);
		} else {
			var result = new List<PhotonHelicopterBase>();
			if (killzone.TransformCenter != null && killzone.TransformCenter.Count > 0) {
				for (int i = 0, l = killzone.TransformCenter.Count; i < l; i++) {
					var center = killzone.TransformCenter[i].position;
					var radius = killzone.Radius[i];
					result.AddRange(Battlefield.GetPhotonHelicoptersInRange(opTeam, center, radius));
				}
			}
			
			if (killzone.VectorCenter != null && killzone.VectorCenter.Count > 0) {
				for (int i = 0, l = killzone.VectorCenter.Count; i < l; i++) {
					var center = killzone.VectorCenter[i];
					var radius = killzone.Radius[i];
					result.AddRange(Battlefield.GetPhotonHelicoptersInRange(opTeam, center, radius));
				}
			}
			return result.Distinct().ToList();
		}
	}
	
	/// <summary>
	/// Rotating turrets fire from RotationalLaunchPoint if it is set, otherwise from the first
	/// visible rack missile. Direction launchers fire from DirectionStart. A null result means
	/// nothing can be fired.
	/// </summary>
	private Transform GetLaunchPointTransform()
	{
		if (data.RotationalLaunch) {
			if (data.RotationalLaunchPoint != null) {
				return data.RotationalLaunchPoint;
			} else {
				return GetFirstActiveMissile();
			}
		} else if (data.DirectionLaunch) {
			return data.DirectionStart;
		}
		
		return null;
	}
	
	private Transform GetFirstActiveMissile()
	{
		if (data.RotationalMissiles != null && data.RotationalMissiles.Count > 0) {
			foreach (var missile in data.RotationalMissiles) {
				if (missile.activeSelf) {
					return missile.transform;
				}
			}
		}
		return null;
	}
	
	private void LaunchAt(TrackedTarget target)
	{
		var missilePrefab = HelicopterLoader.Ref.GetSAMPrefab(profile.MissilePrefabName);
		int gunnerId = 0; // autolaunched
		
		Transform launchPoint = GetLaunchPointTransform();
		// With no launch point, LastLaunchMadeAt is not updated, so the cooldown does not block
		// the next check from trying again.
		if (launchPoint == null) {
			return;
		}
		// The missile spawns 7 units ahead of the launch point, facing along that point's forward
		// axis.
		var launchPos = launchPoint.position + launchPoint.forward * 7.0f;
		Vector3 forwardVect = launchPoint.forward;
		var missileRot = Quaternion.LookRotation(forwardVect);
		
		var missile = missilePrefab.Spawn(Helper.RocketsRoot, launchPos, missileRot);
		missile.GetComponent<SAMBehaviour>().GroundLaunch(target.Target, gunnerId, 0.0f, 40.0f);
		
		LaunchPerformed(launchPoint);
	}
	
	private void LaunchPerformed(Transform fromWhere)
	{
		// A missile is hidden and queued for reload after profile.MissileReloadInterval only when
		// the launch point is one of the rack missiles.
		if (data.RotationalMissiles != null && data.RotationalMissiles.Count > 0 && data.RotationalMissiles.Exists((GameObject missile) => missile.transform == fromWhere)) {
			var missile = data.RotationalMissiles.Find((GameObject rm) => rm.transform == fromWhere);
			missile.SetActive(false);
			ReloadList.Add(Time.time + profile.MissileReloadInterval);
		}
		
		LastLaunchMadeAt = Time.time;
	}
	
	private void PointAt(TrackedTarget target)
	{	
		if (data.RotationalLaunch) {
			Quaternion rot = BringToAngles (target);
			RotationLocalAngleY = rot.eulerAngles.y;
			RotationLocalAngleX = rot.eulerAngles.x;
		}
	}
	
	private Quaternion BringToAngles(TrackedTarget target)
	{
		return BringToAngles(target.Target.GetCenterPosition() - transform.position);
	}
	
	/// <summary>
	/// The world direction is turned into the turret's local space. Yaw is then clamped between
	/// LeftLimit and RightLimit, and pitch between TopLimit (or -70 when it is missing) and
	/// BottomLimit, all compared through CircleAngle. For example, a wanted yaw of 300 becomes -60,
	/// and with a left limit at 320 (-40) it is set to -40.
	/// </summary>
	private Quaternion BringToAngles(Vector3 desiredWorldForward)
	{	
		Vector3 localForward = transform.InverseTransformDirection (desiredWorldForward);

		Quaternion rot = Quaternion.LookRotation (localForward, transform.up);
		
		float minYAngle = CircleAngle(data.LeftLimit.localEulerAngles.y);
		float maxYAngle = CircleAngle(data.RightLimit.localEulerAngles.y);
		
		float minXAngle = data.TopLimit == null ? CircleAngle(-70f) : CircleAngle(data.TopLimit.localEulerAngles.x);
		float maxXAngle = CircleAngle(data.BottomLimit.localEulerAngles.x);
		
		if (CircleAngle(rot.eulerAngles.y) < minYAngle) {
			rot.eulerAngles = new Vector3(rot.eulerAngles.x, minYAngle, rot.eulerAngles.z);
		}
		
		if (CircleAngle(rot.eulerAngles.y) > maxYAngle) {
			rot.eulerAngles = new Vector3(rot.eulerAngles.x, maxYAngle, rot.eulerAngles.z);
		}

		if (CircleAngle(rot.eulerAngles.x) < minXAngle) {
			rot.eulerAngles = new Vector3(minXAngle, rot.eulerAngles.y, rot.eulerAngles.z);
		}
		
		if (CircleAngle(rot.eulerAngles.x) > maxXAngle) {
			rot.eulerAngles = new Vector3(maxXAngle, rot.eulerAngles.y, rot.eulerAngles.z);
		}
		
		return rot;
	}
	
	/// <summary>
	/// Maps angles in 0..360 to -180..180 so that limit comparisons work across 0. For example, 350
	/// becomes -10, while values at or below 180 pass through unchanged.
	/// </summary>
	public static float CircleAngle(float a)
	{
		if (a > 180.0f) {
			a -=360.0f;
		}
		
		return a;
	}
}
