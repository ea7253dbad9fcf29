/*
 * Drives a ground missile launcher against enemy helicopters. Start reads the MissileTurretEntity
 * layout and the named profile and, if the profile is found, schedules CheckTargets once a second.
 * Each check builds the list of enemy helicopters in range and adds up how long each has been
 * tracked. It then aims at the longest-tracked one and, on the client with the lowest actor id,
 * launches at it once tracking time and cooldown allow. Update turns the launcher toward the
 * chosen angles and shows missile models again once their reload time has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;

public class MissileTurretController : MonoBehaviour
{
	private MissileTurretEntity data;
	private MissileTurretKillzone killzone;
	private GameData.MissileTurretProfile profile;
	private float targetCheckInterval = 1f;
	private float defaultTrackingRange = 800f;
	private float NextReloadInterval = 0.2f;
	private float RotationSpeed = 120f;
	private float NextReloadCheck;
	private float RotationDefaultAngleX;
	/// <summary>
	/// Helicopters seen in consecutive checks, each with its accumulated tracking time; pruned
	/// against the range query on every check.
	/// </summary>
	private List<TrackedTarget> TrackedTargets = new List<TrackedTarget>();
	private float MissileReloadInterval = 0.7f;
	private float LaunchCooldown = 1f;
	/// <summary>
	/// Times at which hidden missile models become visible again, with one entry per launch made
	/// from a missile model.
	/// </summary>
	private List<float> ReloadList = new List<float>();
	/// <summary>
	/// Target yaw and pitch in local degrees, set by PointAt, that Update turns the turret and
	/// launcher toward.
	/// </summary>
	private float RotationLocalAngleY;
	private float RotationLocalAngleX;
	private bool Operational;
	/// <summary>
	/// Time of the last launch; together with the profile's LaunchCooldown it gates the next
	/// launch.
	/// </summary>
	private float LastLaunchMadeAt;

	private void Start()
	{
		data = base.gameObject.GetComponent<MissileTurretEntity>();
		killzone = base.gameObject.GetComponent<MissileTurretKillzone>();
		if (data.RotationalLaunch)
		{
			RotationDefaultAngleX = data.RotationalLauncher.localEulerAngles.x;
		}
		// Without a profile, tracking is never started, so the turret never aims or fires.
		profile = GameData.FindMissileTurretProfile(data.TurretProfile);
		if (profile != null)
		{
			StartTracking();
		}
		else
		{
			Debug.LogErrorFormat("MissileTurretController could find profile for {0}", new object[]
			{
				data.TurretProfile
			});
		}
	}

	private void Update()
	{
		if (data.RotationalLaunch)
		{
			// MoveTowardsAngle takes the shorter way round. At 120 degrees per second, a turn from
			// 350 to 10 takes about a sixth of a second instead of sweeping through 180.
			data.RotationalTurret.localRotation = Quaternion.Euler(0f, Mathf.MoveTowardsAngle(data.RotationalTurret.localEulerAngles.y, RotationLocalAngleY, RotationSpeed * Time.deltaTime), 0f);
			data.RotationalLauncher.localRotation = Quaternion.Euler(Mathf.MoveTowardsAngle(data.RotationalLauncher.localEulerAngles.x, RotationLocalAngleX, RotationSpeed * Time.deltaTime), 0f, 0f);
		}
		// Reloads are polled every 0.2 s rather than every frame, so a missile can reappear up to
		// that long after its reload time.
		if (Time.time > NextReloadCheck)
		{
			NextReloadCheck = Time.time + NextReloadInterval;
			if (ReloadList.Count > 0)
			{
				if (ReloadList.Exists((float tm) => Time.time > tm))
				{
					// One inactive missile model is reactivated per expired entry, in list order;
					// if none is inactive, the entry is still consumed.
					int reloadedCount = ReloadList.RemoveAll((float tm) => Time.time > tm);
					while (reloadedCount > 0)
					{
						reloadedCount--;
						GameObject missile = data.RotationalMissiles.Find((GameObject mi) => !mi.activeSelf);
						if (missile != null)
						{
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
		base.CancelInvoke("CheckTargets");
		// The random first delay, between 0.25 and 2 seconds, keeps turrets started on the same
		// frame from checking together. CancelInvoke stops a repeated call from doubling the
		// schedule.
		base.InvokeRepeating("CheckTargets", UnityEngine.Random.Range(0.25f * targetCheckInterval, 2f * targetCheckInterval), targetCheckInterval);
	}

	private void CheckTargets()
	{
		if (!Operational)
		{
			return;
		}
		// Team 1 targets team 2, and any other team value targets team 1.
		int opTeam = ((data.Team == 1) ? 2 : 1);
		List<PhotonHelicopterBase> allhelis = GetHelicoptersInRange(opTeam);
		// Helicopters below the profile's minimum radio altitude are dropped before tracking, so
		// they are untracked on the next line and their accumulated time is lost.
		allhelis.RemoveAll((PhotonHelicopterBase h) => h.GetRadioAltitude() < profile.MinimumTrackingAltitude);
		// Sorting by distance means new targets are appended nearest first. This breaks ties
		// below, because only a strictly longer tracking time replaces the current pick.
		allhelis.Sort((PhotonHelicopterBase h1, PhotonHelicopterBase h2) => Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition())));
		// A helicopter that leaves range for a single check is dropped and starts again from one
		// interval when it is seen again.
		TrackedTargets.RemoveAll((TrackedTarget tt) => !allhelis.Exists((PhotonHelicopterBase h) => h == tt.Target));
		foreach (PhotonHelicopterBase helo in allhelis)
		{
			TrackedTarget trackedTarget = TrackedTargets.Find((TrackedTarget tt) => tt.Target == helo);
			if (trackedTarget != null)
			{
				// For example, with the default 1 s interval, a helicopter seen in three
				// consecutive checks reaches 3 seconds.
				trackedTarget.TrackingPeriod += targetCheckInterval;
				continue;
			}
			trackedTarget = new TrackedTarget();
			trackedTarget.Target = helo;
			trackedTarget.TrackingPeriod = targetCheckInterval;
			TrackedTargets.Add(trackedTarget);
		}
		if (TrackedTargets.Count > 0)
		{
			TrackedTarget longestTracked = TrackedTargets[0];
			foreach (TrackedTarget candidate in TrackedTargets)
			{
				if (candidate.TrackingPeriod > longestTracked.TrackingPeriod)
				{
					longestTracked = candidate;
				}
			}
			PointAt(longestTracked);
		}
		// Launching is limited to the client for which IsLowestActorId is true, and only after the
		// profile cooldown has passed since the last launch.
		if (PhotonStarter.Ref != null && PhotonStarter.Ref.IsLowestActorId() && Time.time > LastLaunchMadeAt + profile.LaunchCooldown)
		{
			TrackedTarget launchTarget = null;
			if (TrackedTargets.Count > 0)
			{
				launchTarget = TrackedTargets[0];
				foreach (TrackedTarget candidate in TrackedTargets)
				{
					if (candidate.TrackingPeriod > launchTarget.TrackingPeriod)
					{
						launchTarget = candidate;
					}
				}
			}
			// The target must have been tracked strictly longer than LaunchTrackingPeriod. With a
			// 3 s setting and the 1 s interval, it fires on the fourth consecutive check.
			if (launchTarget != null && launchTarget.TrackingPeriod > profile.LaunchTrackingPeriod)
			{
				LaunchAt(launchTarget);
			}
		}
	}

	private List<PhotonHelicopterBase> GetHelicoptersInRange(int opTeam)
	{
		// With no killzone, or with both centre lists empty, the turret searches an 800-unit
		// sphere around itself.
		if (killzone == null || ((killzone.TransformCenter == null || killzone.TransformCenter.Count == 0) && (killzone.VectorCenter == null || killzone.VectorCenter.Count == 0)))
		{
			return Battlefield.GetPhotonHelicoptersInRange((EnhancedNationTeam)opTeam, base.transform.position, defaultTrackingRange);
		}
		List<PhotonHelicopterBase> list = new List<PhotonHelicopterBase>();
		if (killzone.TransformCenter != null && killzone.TransformCenter.Count > 0)
		{
			for (int i = 0; i < killzone.TransformCenter.Count; i++)
			{
				Vector3 position = killzone.TransformCenter[i].position;
				float radius = killzone.Radius[i];
				// A helicopter inside two overlapping zones is added twice; duplicates are dropped
				// before returning, so its tracking time counts once per check.
				list.AddRange(Battlefield.GetPhotonHelicoptersInRange((EnhancedNationTeam)opTeam, position, radius));
			}
		}
		if (killzone.VectorCenter != null && killzone.VectorCenter.Count > 0)
		{
			for (int j = 0; j < killzone.VectorCenter.Count; j++)
			{
				Vector3 position = killzone.VectorCenter[j];
				float radius = killzone.Radius[j];
				list.AddRange(Battlefield.GetPhotonHelicoptersInRange((EnhancedNationTeam)opTeam, position, radius));
			}
		}
		return list.Distinct().ToList();
	}

	private Transform GetLaunchPointTransform()
	{
		// Rotational launchers fire from the fixed launch point when one is set, otherwise from
		// the first visible missile model. When all models are hidden this returns null, and
		// LaunchAt skips the launch until a reload.
		if (data.RotationalLaunch)
		{
			if (data.RotationalLaunchPoint != null)
			{
				return data.RotationalLaunchPoint;
			}
			return GetFirstActiveMissile();
		}
		if (data.DirectionLaunch)
		{
			return data.DirectionStart;
		}
		return null;
	}

	private Transform GetFirstActiveMissile()
	{
		if (data.RotationalMissiles != null && data.RotationalMissiles.Count > 0)
		{
			foreach (GameObject rotationalMissile in data.RotationalMissiles)
			{
				if (rotationalMissile.activeSelf)
				{
					return rotationalMissile.transform;
				}
			}
		}
		return null;
	}

	private void LaunchAt(TrackedTarget target)
	{
		GameObject samPrefab = HelicopterLoader.Instance.GetSAMPrefab(profile.MissilePrefabName);
		int ownerId = 0;
		Transform launchPointTransform = GetLaunchPointTransform();
		// Without a launch point nothing is spawned and the cooldown is not restarted, so the next
		// check can try again.
		if (launchPointTransform == null)
		{
			return;
		}
		// The missile appears 7 units ahead of the launch point, along its forward axis.
		Vector3 position = launchPointTransform.position + launchPointTransform.forward * 7f;
		Quaternion rotation = Quaternion.LookRotation(launchPointTransform.forward);
		Transform rocketsRoot = Helper.RocketsRoot;
		samPrefab.Spawn(in rocketsRoot, in position, in rotation).GetComponent<SAMBehaviour>().GroundLaunch(target.Target, ownerId, 0f, 40f);
		LaunchPerformed(launchPointTransform);
	}

	private void LaunchPerformed(Transform fromWhere)
	{
		// Only a launch from one of the missile models hides that model and queues its reload; a
		// fixed launch point only restarts the cooldown.
		if (data.RotationalMissiles != null && data.RotationalMissiles.Count > 0 && data.RotationalMissiles.Exists((GameObject missile) => missile.transform == fromWhere))
		{
			data.RotationalMissiles.Find((GameObject rm) => rm.transform == fromWhere).SetActive(false);
			ReloadList.Add(Time.time + profile.MissileReloadInterval);
		}
		LastLaunchMadeAt = Time.time;
	}

	private void PointAt(TrackedTarget target)
	{
		// Direction launchers have no rotating parts, so only rotational ones store aim angles.
		if (data.RotationalLaunch)
		{
			Quaternion aim = BringToAngles(target);
			RotationLocalAngleY = aim.eulerAngles.y;
			RotationLocalAngleX = aim.eulerAngles.x;
		}
	}

	private Quaternion BringToAngles(TrackedTarget target)
	{
		return BringToAngles(target.Target.GetCenterPosition() - base.transform.position);
	}

	private Quaternion BringToAngles(Vector3 desiredWorldForward)
	{
		// The aim is computed in the turret's local space. Yaw is then clamped between the left
		// and right limit transforms, and pitch between the top and bottom ones. Without a
		// TopLimit, the upper pitch limit is -70 degrees.
		Quaternion result = Quaternion.LookRotation(base.transform.InverseTransformDirection(desiredWorldForward), base.transform.up);
		float leftLimit = CircleAngle(data.LeftLimit.localEulerAngles.y);
		float rightLimit = CircleAngle(data.RightLimit.localEulerAngles.y);
		float topLimit = ((data.TopLimit == null) ? CircleAngle(-70f) : CircleAngle(data.TopLimit.localEulerAngles.x));
		float bottomLimit = CircleAngle(data.BottomLimit.localEulerAngles.x);
		// Both sides pass through CircleAngle before comparing. For example, a yaw of 350 becomes
		// -10, which lies inside a left limit of -30.
		if (CircleAngle(result.eulerAngles.y) < leftLimit)
		{
			result.eulerAngles = new Vector3(result.eulerAngles.x, leftLimit, result.eulerAngles.z);
		}
		if (CircleAngle(result.eulerAngles.y) > rightLimit)
		{
			result.eulerAngles = new Vector3(result.eulerAngles.x, rightLimit, result.eulerAngles.z);
		}
		if (CircleAngle(result.eulerAngles.x) < topLimit)
		{
			result.eulerAngles = new Vector3(topLimit, result.eulerAngles.y, result.eulerAngles.z);
		}
		if (CircleAngle(result.eulerAngles.x) > bottomLimit)
		{
			result.eulerAngles = new Vector3(bottomLimit, result.eulerAngles.y, result.eulerAngles.z);
		}
		return result;
	}

	public static float CircleAngle(float angle)
	{
		// Maps Unity's 0 to 360 euler values into the range -180 to 180; for example, 270 becomes
		// -90. Values at or below 180, including negative ones, pass through unchanged.
		if (angle > 180f)
		{
			angle -= 360f;
		}
		return angle;
	}

	/// <summary>
	/// Pairs a target with the seconds it has stayed in range across consecutive checks.
	/// </summary>
	private class TrackedTarget
	{
		public PossibleTarget Target;

		public float TrackingPeriod;
	}
}

[SkipRename]
public class MissileTurretEntity : MonoBehaviour
{
	[Header("Закрытый запуск")]
	[SkipRename]
	public bool DirectionLaunch;

	[SkipRename]
	public Transform DirectionStart;

	[Space(12f)]
	[Header("Открытый запуск, с вращением")]
	[SkipRename]
	public bool RotationalLaunch = true;

	[SkipRename]
	public Transform RotationalTurret;

	[SkipRename]
	public Transform RotationalLauncher;

	[SkipRename]
	public List<GameObject> RotationalMissiles;

	[SkipRename]
	public Transform RotationalLaunchPoint;

	[Header("Лимиты пусковой зоны")]
	[Space(12f)]
	[SkipRename]
	public Transform RightLimit;

	[SkipRename]
	public Transform LeftLimit;

	[SkipRename]
	public Transform TopLimit;

	[SkipRename]
	public Transform BottomLimit;

	[Space(12f)]
	[SkipRename]
	public int Team = 1;

	[SkipRename]
	public string TurretProfile = "DefaultMissileTurret";

	private void Start()
	{
		CreateMissileTurret();
	}

	private void CreateMissileTurret()
	{
		// Adds the controller only when the object lacks one, so an object that already carries
		// both components does not get a second controller.
		if (base.gameObject.GetComponent<MissileTurretController>() == null)
		{
			base.gameObject.AddComponent<MissileTurretController>();
		}
	}
}

[Serializable]
[Skip]
public class MissileTurretKillzone : MonoBehaviour
{
	public List<Transform> TransformCenter;

	public List<Vector3> VectorCenter;

	public List<float> Radius;

	private void OnDrawGizmosSelected()
	{
		// Draws the transform centres when their count matches Radius, otherwise the vector
		// centres. Only one set is drawn, and nothing is drawn when neither count matches.
		if (Radius != null)
		{
			if (TransformCenter != null && TransformCenter.Count == Radius.Count)
			{
				Gizmos.color = Color.red;
				for (int i = 0; i < TransformCenter.Count; i++)
				{
					Vector3 position = TransformCenter[i].position;
					float radius = Radius[i];
					Gizmos.DrawWireSphere(position, radius);
				}
			}
			else if (VectorCenter != null && VectorCenter.Count == Radius.Count)
			{
				Gizmos.color = Color.red;
				for (int j = 0; j < VectorCenter.Count; j++)
				{
					Vector3 position = VectorCenter[j];
					float radius = Radius[j];
					Gizmos.DrawWireSphere(position, radius);
				}
			}
		}
	}
}
