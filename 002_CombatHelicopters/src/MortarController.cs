/*
 * Drives one mortar mounted on a DynamicTurret: ammo, aiming, the shot timer, reload, and the
 * range and line-of-fire checks. Shoot spends a round, turns the mortar toward the target and
 * starts a delay. Update counts that delay down and, when it ends, spawns the shot effect, records
 * the shot time and starts a reload whose length depends on injury and recent shots. Ammo is
 * loaded from and written to the turret's network data through the turret's data events, and
 * reaching zero tells the turret its soldiers dropped to 0. CallStateChange keeps at most one
 * pending delayed action, which MortarState uses to update what it shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(DynamicTurret))]
public class MortarController : ModernBehaviour
{
	[SerializeField]
	private int StartingAmmo = 20;

	[SerializeField]
	private float MinHitDistance = 50f;

	[SerializeField]
	private float MaxHitDistance = 3000f;

	public ProjectileExplosion ExplosionPrefab;

	[SerializeField]
	private GameObject ShootEffectPrefab;

	[SerializeField]
	[Tooltip("Не хранит эффект на самом деле, используется для определения направления")]
	private Transform ShootEffectRoot;

	[Header("Скорость полета снаряда")]
	public float MissileVelocity = 200f;

	[Header("Время пуска снаряда после команды")]
	[SerializeField]
	private float MissileStartTimeMin = 1f;

	[SerializeField]
	private float MissileStartTimeMax = 2f;

	[SerializeField]
	private float InjuredMissileStartTimeMin = 2f;

	[SerializeField]
	private float InjuredMissileStartTimeMax = 3f;

	[Header("Максимальная серия выстрелов")]
	[SerializeField]
	private int StrikeSerie = 4;

	[SerializeField]
	private float StrikeSerieMaxPeriod = 7f;

	[SerializeField]
	private float StrikeSerieReload = 5f;

	[Header("Время перезарядки после выстрела")]
	[SerializeField]
	private float ReloadTimeMin = 1f;

	[SerializeField]
	private float ReloadTimeMax = 2f;

	[SerializeField]
	private float InjuredReloadTimeMin = 4f;

	[SerializeField]
	private float InjuredReloadTimeMax = 7f;

	/// <summary>
	/// Times of shots within the last StrikeSerieMaxPeriod seconds; WeDidShoot trims the list and
	/// CalculateReloadTime counts it.
	/// </summary>
	private List<float> LastStrikeSerie = new List<float>();

	private static float AimAngle = 60f;

	/// <summary>
	/// Tangent of the fixed 60 degree elevation, computed once, about 1.732; HasObstaclesTo uses it
	/// to tilt its ray.
	/// </summary>
	private static float AimAngleTan = Mathf.Tan(AimAngle * ((float)Math.PI / 180f));

	private int _Ammo;

	/// <summary>
	/// Seconds left before the current shot fires; a positive value means IsShooting.
	/// </summary>
	private float CurrentShootTime;

	/// <summary>
	/// Seconds of reload left; Update counts it down only after the shot timer has run out.
	/// </summary>
	private float CurrentReloadTime;

	private DynamicTurret DynamicTurret;

	/// <summary>
	/// The single pending delayed action from CallStateChange, or null when none is waiting.
	/// </summary>
	private Coroutine CurrentStateRoutine;

	/// <summary>
	/// Any value of zero or less, whether from firing or from received data, makes the setter call
	/// SoldiersDecreasedExternally(0) on the turret.
	/// </summary>
	public int Ammo
	{
		get
		{
			return _Ammo;
		}
		private set
		{
			_Ammo = value;
			if (value <= 0)
			{
				Debug.Log("MORTAR: ammo is 0, destroying : " + DynamicTurret.ID());
				DynamicTurret.SoldiersDecreasedExternally(0);
			}
		}
	}

	/// <summary>
	/// True when fewer soldiers than the maximum are inside; an injured mortar draws from the
	/// longer launch and reload ranges.
	/// </summary>
	public bool IsInjured => DynamicTurret.GetSoldiersInside() < DynamicTurret.GetSoldierMax();

	public string OwnerName { get; private set; }

	public int OwnerId { get; private set; }

	private void Awake()
	{
		DynamicTurret = GetComponent<DynamicTurret>();
		DynamicTurret.OnTurretDataRecieved += TurretDataRecieved;
		DynamicTurret.OnTurretDataSend += TurretDataSend;
	}

	/// <summary>
	/// While shooting, the delay counts down. On the frame it crosses zero, the effect spawns at
	/// ShootEffectRoot, its particles get night materials, the shot time is recorded and reload
	/// starts. Reload counts down only when no shot is pending. Neither timer is clamped, so both
	/// end slightly below zero.
	/// </summary>
	private void Update()
	{
		if (IsShooting)
		{
			CurrentShootTime -= Time.deltaTime;
			if (!IsShooting)
			{
				GameObject shootEffect = ObjectPoolExtensions.Spawn(parent: Helper.EffectsRoot, prefab: ShootEffectPrefab, position: ShootEffectRoot.position, rotation: ShootEffectRoot.rotation);
				PaintExplosionRecursively(shootEffect.transform);
				// WeDidShoot must run before CalculateReloadTime so that this shot counts toward
				// the series.
				WeDidShoot(Time.time);
				CurrentReloadTime = CalculateReloadTime();
			}
		}
		else if (IsReloading)
		{
			CurrentReloadTime -= Time.deltaTime;
		}
	}

	/// <summary>
	/// Takes one round at once; with 0 or less it only logs an error. The delay becomes the shot
	/// timer that Update counts down. If this round empties the mortar, the Ammo setter notifies
	/// the turret right away, before the shot fires.
	/// </summary>
	public void Shoot(float delay, Vector3 strikePosition)
	{
		if (Ammo <= 0)
		{
			Debug.LogError($"Can't shoot with mortar {base.transform.position}, ammo is {Ammo}");
			return;
		}
		Ammo--;
		CurrentShootTime = delay;
		// The target takes the mortar's own Y before LookAt, so the resulting turn is a pure
		// yaw.
		strikePosition.y = base.transform.position.y;
		base.transform.LookAt(strikePosition);
	}

	public bool IsShooting => CurrentShootTime > 0f;

	public bool IsReloading => CurrentReloadTime > 0f;

	/// <summary>
	/// Compares the horizontal distance to the aim point with the limits: -1 below MinHitDistance,
	/// 1 above MaxHitDistance, 0 otherwise. With the defaults, 30 gives -1, 3500 gives 1, and both
	/// 50 and 3000 give 0.
	/// </summary>
	public int CanReachTarget(Vector2 aimPoint)
	{
		float distance = Vector2.Distance(base.transform.position.GetXZ(), aimPoint);
		if (distance < MinHitDistance)
		{
			return -1;
		}
		if (distance > MaxHitDistance)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Casts from 2 units above the mortar toward the aim point along a direction raised by the 60
	/// degree tangent. It reports whether the terrain layers are hit. The ray length is the flat
	/// distance, not the length of the raised direction.
	/// </summary>
	public bool HasObstaclesTo(Vector2 currentAimPoint)
	{
		Vector3 position = base.transform.position;
		Vector2 flatOffset = currentAimPoint - position.GetXZ();
		float magnitude = flatOffset.magnitude;
		Vector3 rayDirection = flatOffset.FromXZ(magnitude * AimAngleTan);
		if (Physics.Raycast(position + 2f * Vector3.up, rayDirection, magnitude, Helper.TerrainLayers))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the ammo carried in received data, or StartingAmmo when the data holds no MortarData.
	/// </summary>
	private void TurretDataRecieved(DynamicTurretData turretData)
	{
		MortarData additionalData = turretData.GetAdditionalData<MortarData>();
		if (additionalData != null)
		{
			Ammo = additionalData.Ammo;
		}
		else
		{
			Ammo = StartingAmmo;
		}
	}

	/// <summary>
	/// Writes the current ammo into outgoing turret data so snapshots and other peers keep the
	/// count.
	/// </summary>
	private void TurretDataSend(DynamicTurretData turretData)
	{
		MortarData additionalData = new MortarData
		{
			Ammo = Ammo
		};
		turretData.SetAdditionalData(additionalData);
	}

	/// <summary>
	/// Walks the whole effect hierarchy and switches each particle renderer to the night material.
	/// A ParticleSystem's Renderer is used first, and a ParticleSystemRenderer found without a
	/// ParticleSystem is used otherwise.
	/// </summary>
	private void PaintExplosionRecursively(Transform tr)
	{
		ParticleSystem particles = tr.GetComponent<ParticleSystem>();
		if (particles != null)
		{
			PaintMaterials(particles.GetComponent<Renderer>());
		}
		else
		{
			ParticleSystemRenderer particleRenderer = tr.GetComponent<ParticleSystemRenderer>();
			if (particleRenderer != null)
			{
				PaintMaterials(particleRenderer);
			}
		}
		foreach (Transform child in tr)
		{
			PaintExplosionRecursively(child);
		}
	}

	private void PaintMaterials(Renderer render)
	{
		GunLoader.ChangeToNightMaterial(in render);
	}

	/// <summary>
	/// Random launch delay in seconds: 1 to 2 with the defaults, or 2 to 3 when injured.
	/// </summary>
	public float GetMissileStartTime()
	{
		if (IsInjured)
		{
			return Random.Range(InjuredMissileStartTimeMin, InjuredMissileStartTimeMax);
		}
		return Random.Range(MissileStartTimeMin, MissileStartTimeMax);
	}

	/// <summary>
	/// Drops shot times older than StrikeSerieMaxPeriod before atTime, then adds atTime.
	/// </summary>
	private void WeDidShoot(float atTime)
	{
		LastStrikeSerie.RemoveAll((float s) => s < atTime - StrikeSerieMaxPeriod);
		LastStrikeSerie.Add(atTime);
	}

	/// <summary>
	/// The base reload is 1 to 2 seconds, or 4 to 7 when injured. StrikeSerieReload is added once
	/// the trimmed list holds StrikeSerie or more shots. With the defaults, a fourth shot within 7
	/// seconds gives 1 to 2 plus 5, so 6 to 7 seconds.
	/// </summary>
	private float CalculateReloadTime()
	{
		float reloadTime = ((!IsInjured) ? Random.Range(ReloadTimeMin, ReloadTimeMax) : Random.Range(InjuredReloadTimeMin, InjuredReloadTimeMax));
		if (LastStrikeSerie.Count >= StrikeSerie)
		{
			return reloadTime + StrikeSerieReload;
		}
		return reloadTime;
	}

	/// <summary>
	/// Cancels any pending action first, so only the latest request runs.
	/// </summary>
	public void CallStateChange(Action action, float pause)
	{
		StopStateChange();
		CurrentStateRoutine = StartCoroutine(StateChangeRoutine(action, pause));
	}

	public void StopStateChange()
	{
		if (CurrentStateRoutine != null)
		{
			StopCoroutine(CurrentStateRoutine);
			CurrentStateRoutine = null;
		}
	}

	/// <summary>
	/// Clears CurrentStateRoutine after running, so a later StopStateChange finds nothing to stop.
	/// </summary>
	private IEnumerator StateChangeRoutine(Action action, float pause)
	{
		yield return new WaitForSeconds(pause);
		action?.Invoke();
		CurrentStateRoutine = null;
	}

	private void SoldierPositionOwnerUpdate(int ownerID)
	{
		OwnerName = CombatStatistics.GetName(ownerID);
		OwnerId = ownerID;
	}
}
