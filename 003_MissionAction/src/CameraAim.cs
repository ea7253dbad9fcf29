/*
 * Casts rays from the camera through the on-screen aim point each frame and publishes the results
 * in static fields, so other code can read the aim without holding this component. Update takes
 * one of two paths. While a helicopter is locked, the aim point sits on the ray at the target's
 * range. Otherwise it is the first hit within CheckLayerDistance, and a periodic sphere sweep may
 * lock a new enemy helicopter. A separate far raycast runs every frame either way, and the static
 * ToggleLocking works through the Instance set in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]

public class CameraAim : MonoBehaviour
{
    public static Vector3 Aim = Vector3.zero;
    public static int AimLayer = 0;
    public static float AimAngle = 0;
    public static Vector3 ActualAim = Vector3.zero;
    public static int ActualLayer  = 0;
    public static bool FriendlyBody = false;
	public static Ray ViewerRay;
	private static CameraAim Instance;
	public static float CheckLayerDistance = 1400;
    public static float DefaultCheckLayerDistance = 1400;
    private Camera camera;
	private static PhotonHelicopterBase lockedTarget;
	/// <summary>
	/// Half-angle in degrees of the cone around the view ray. A locked target outside it counts
	/// down timeToDropTarget, and TryToggleLocking ignores targets outside it.
	/// </summary>
	static float MaximumLockingSector = 30f;
	static float DefaultTimeToDropTarget = 1.5f;
	private float nextAutoTargetCheck;
	/// <summary>
	/// Holds the sweep results, so at most 8 hits per sweep are examined.
	/// </summary>
	private RaycastHit[] helicopterTargets = new RaycastHit[8];
	private float nextAutoTargetCooldown = 0.1f;

	public static Vector3 FarAim = Vector3.zero;
	public static int FarAimLayer = 0;
	public static float FarAimDistance = 2500f;
	private static float timeToDropTarget = DefaultTimeToDropTarget;

	void Start()
	{
		camera = GetComponent<Camera>();
        Instance = this;
	}

	public static bool IsHelicopterLocked(PhotonHelicopterBase phb) {
		return (lockedTarget != null && lockedTarget == phb);
	}

    void Update()
    {
        if (IngameHUD.Ref == null)
            return;
        // The view ray passes through the horizontal centre of the screen at AimCenterHeight as a
        // fraction of screen height. AimAngle is its angle from the ray through the exact centre,
        // so 0.5 gives 0.
        ViewerRay = camera.ScreenPointToRay(new Vector2(Screen.width / 2f, IngameHUD.Ref.AimCenterHeight * Screen.height));
        Ray defayltAimRay = camera.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f));
        AimAngle = Vector3.Angle(ViewerRay.direction, defayltAimRay.direction);
		RaycastHit hit;
		int aimLayer = 0;
		Vector3 point = Vector3.zero;
		if (lockedTarget != null) {
			Vector3 delta = lockedTarget.GetCenterPosition() - transform.position;
			// The range follows the target, with a floor of 70: a target 50 units away gives 70,
			// and one 600 away gives 600.
			CheckLayerDistance = Mathf.Max(delta.magnitude, 70f);
			point = ViewerRay.GetPoint(CheckLayerDistance);
			// The ray starts 20 units out, so colliders in those first units are never hit. This
			// cast has no layer mask, unlike the one used when nothing is locked.
			if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out hit, CheckLayerDistance)) {
				aimLayer = hit.collider.gameObject.layer;
			}
			Aim = point;
			AimLayer = aimLayer;
			float angle = Vector3.Angle(ViewerRay.direction, delta.normalized);
			// The drop timer only runs while the target is outside the cone and is not restored
			// when it comes back. So 1.5 s spent outside in total drops the lock, and the timer
			// resets only when a new lock is taken.
			if (Mathf.Abs(angle) > MaximumLockingSector) {
				timeToDropTarget -= Time.deltaTime;
			}
			if (timeToDropTarget <= 0 || lockedTarget.IsDead()) {
				lockedTarget = null;
			}
		} else {
			if (CheckLayerDistance != DefaultCheckLayerDistance) {
				// After a lock ends, the range eases back at 300 units per second, e.g. from 200
				// to 1400 in 4 s. This also undoes any value set by CycleAimDistance.
				CheckLayerDistance = Mathf.MoveTowards(CheckLayerDistance, DefaultCheckLayerDistance, 300 * Time.deltaTime);
				if (Mathf.Approximately(CheckLayerDistance, DefaultCheckLayerDistance)) {
					CheckLayerDistance = DefaultCheckLayerDistance;
				}
			}
			if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out hit, CheckLayerDistance, Helper.AimLayers)) {
				aimLayer = hit.collider.gameObject.layer;
				// Any direct hit pushes the sweep back by the cooldown, so the sweep below runs
				// only after the ray has hit nothing for more than 0.1 s.
				nextAutoTargetCheck = Time.time + nextAutoTargetCooldown;
				// A direct hit on layer 12 locks the helicopter found for the hit's rigidbody if
				// it is not on the player's team.
				if (aimLayer == 12) {
					PhotonHelicopterBase phb = Battlefield.FindPhotonHelicopter(hit.collider.attachedRigidbody.transform, 0);
					if (phb != null && phb.GetTeam() != PlayerData.CurrentTeam) {
						lockedTarget = phb;
						timeToDropTarget = DefaultTimeToDropTarget;
					}
				}
				point = hit.point;
			} else {
				point = ViewerRay.GetPoint(CheckLayerDistance);
			}
			if (Time.time > nextAutoTargetCheck) {
				nextAutoTargetCheck = Time.time + nextAutoTargetCooldown;
				if (lockedTarget == null) {
					// A sphere of radius 40, starting 40 units ahead, catches helicopters near the
					// ray that the thin ray missed.
					int helicopters = Physics.SphereCastNonAlloc(ViewerRay.origin + ViewerRay.direction * 40, 40f, ViewerRay.direction, helicopterTargets, CheckLayerDistance, Helper.AirTargetLayers);
					if (helicopters > 0) {
						for (int i = 0, count = helicopters; i < count; i++) {
							RaycastHit target = helicopterTargets[i];
							if (target.collider.attachedRigidbody == null) {
								continue;
							}
							PhotonHelicopterBase phb = Battlefield.FindPhotonHelicopter(target.collider.attachedRigidbody.transform, PlayerData.CurrentEnemyTeam);
							if (phb != null && phb.GetTeam() != PlayerData.CurrentTeam && !phb.IsDead()) {
								if (lockedTarget == phb)
									continue;
								// The first valid hit is locked, and later hits replace it only
								// when their centre is nearer the camera. The nearest enemy among
								// the hits therefore ends up locked.
								if (lockedTarget == null) {
									lockedTarget = phb;
									timeToDropTarget = DefaultTimeToDropTarget;
								} else {
									if (Vector3.Distance(transform.position, lockedTarget.GetCenterPosition()) > Vector3.Distance(transform.position, phb.GetCenterPosition())) {
										lockedTarget = phb;
										timeToDropTarget = DefaultTimeToDropTarget;
									}
								}
							}
						}
					}
				}
			}
			Aim = point;
			AimLayer = aimLayer;
		}

		RaycastHit farHit;
		int farAimLayer = 0;
		Vector3 farPoint = Vector3.zero;
		// Independent of locking: an unmasked ray out to 2500 units, falling back to the ray point
		// at that range.
		if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out farHit, FarAimDistance)) {
			farPoint = farHit.point;
			farAimLayer = farHit.collider.gameObject.layer;
		} else {
			farPoint = ViewerRay.GetPoint(FarAimDistance);
		}
		FarAim = farPoint;
		FarAimLayer = farAimLayer;
	}
	/// <summary>
	/// Steps through 100, 200, 500, 900 and back to 100. Any other value, such as the default 1400,
	/// goes to 100.
	/// </summary>
	public static void CycleAimDistance() {
		if (CheckLayerDistance == 100f) {
			CheckLayerDistance = 200f;
		} else if (CheckLayerDistance == 200) {
			CheckLayerDistance = 500f;
		} else if (CheckLayerDistance == 500) {
			CheckLayerDistance = 900f;
		} else {
			CheckLayerDistance = 100f;
		}
	}
	public static bool ToggleLocking() {
		// Needs Start to have run on some instance, because it calls through Instance.
		return Instance.TryToggleLocking();
	}

	/// <summary>
	/// If a target is locked, releases it and returns true. Otherwise it locks the enemy within 800
	/// units whose centre is at the smallest angle from the view ray inside the cone, and returns
	/// false if none qualifies. Team 1's enemy is 2, and any other team's enemy is 1.
	/// </summary>
	private bool TryToggleLocking() {
		if (lockedTarget != null) {
			lockedTarget = null;
			return true;
		} else {
			int enemyTeam = PlayerData.CurrentTeam == 1 ? 2 : 1;
			List<PhotonHelicopterBase> helicopters = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, 800f);
			helicopters.RemoveAll(p => Mathf.Abs(Vector3.Angle(ViewerRay.direction, (p.GetCenterPosition() - transform.position).normalized)) > MaximumLockingSector);
			if (helicopters.Count > 0) {
				helicopters.Sort(delegate(PhotonHelicopterBase p1, PhotonHelicopterBase p2) {
					return AngleToTarget(p1).CompareTo(AngleToTarget(p2));
				});
				lockedTarget = helicopters.First();
				timeToDropTarget = DefaultTimeToDropTarget;
				return true;
			}
		}
		return false;
	}

	private float AngleToTarget(PhotonHelicopterBase phb) {
		return Mathf.Abs(Vector3.Angle(ViewerRay.direction, (phb.GetCenterPosition() - transform.position).normalized));
	}
}
