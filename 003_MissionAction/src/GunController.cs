/*
 * Drives a gun built from particle systems. On wake it places a copy of the prefab at each slot,
 * collects the muzzle particle systems and bullet collision components, and derives bullet speed
 * and fire rate from their emitters. Shoot must be called again and again while firing continues:
 * each call pushes stopTime forward by delay, and Update stops the gun once that time passes.
 * Update also drains rounds, runs the reload countdown and ends bursts. Ammunition is a fractional
 * count in CurrentRoundsLeft that the shooting, reload and refill paths all share, while firing
 * audio and particle objects follow the shooting flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Beebyte.Obfuscator;
using ProtoBuf;

[Beebyte.Obfuscator.SkipRename]
public class GunController : ArmamentController {

	/// <summary>
	/// Rounds per slot. TotalRounds multiplies this by the slot count.
	/// </summary>
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt RoundsAmount = 0;
	[Space(10)]
	[SkipRenameAttribute]
	[Header("Gun parameters")]
	public GameObject prefab;
	[SkipRenameAttribute]
	public bool showAndDragSlots;
	[SkipRenameAttribute]
	public Vector3[] slots;
	[SkipRenameAttribute]
	public ParticleSystem[] shotCases;
	[SkipRenameAttribute]
	public float delay = 0.05f;
	[Header("Время без стрельбы, через которое партиклы полностью выключатся")]
	[SerializeField]
	private float DisableTime = 5f;

	[Header("Параметры перезарядки")]
	public bool IsRealoadingPossible;
	public bool CanBeReloadedInAir = true;
	/// <summary>
	/// Length of a reload in seconds, counted down in ProcessReloading.
	/// </summary>
	public float ReloadTime;

	[Header("Параметры выстрелов")]
	public GunParameters GunParams1;
	public GunParameters GunParams2;
	/// <summary>
	/// Whichever of GunParams1 or GunParams2 SelectGunParameters chose. Update reads its burst
	/// settings every frame.
	/// </summary>
	private GunParameters CurrentGun;

	[Header("Постоянные параметры пуль")]
	public BulletParameters BulletParams;

	public AnimationCurve recoilHorizontal;
	public AnimationCurve recoilVertical;

	/// <summary>
	/// Collision components found under the spawned shells. They receive the current parameters and
	/// supply the emission figures for UpdateBulletsParameters.
	/// </summary>
	private List<DeployPSOnCollision> BulletSystems = new List<DeployPSOnCollision>();

	/// <summary>
	/// Fractional because ProcessRoundsShooting subtracts deltaTime times BulletsPerSecond each
	/// frame. Amount rounds it up for display.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat CurrentRoundsLeft;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat CurrentReloadTime;

	/// <summary>
	/// Particle systems that are direct children of each shell. Stays null until PostAwake runs.
	/// </summary>
	private ParticleSystem[] gunCarrier;
	private bool shooting;
	/// <summary>
	/// Grows while firing and decays at the same rate while idle. Both the recoil curves and the
	/// burst length read it.
	/// </summary>
	private float shootingTime;
	private float nextRandomTime;

	[Serializable]
		public class BulletParameters : System.Object {
		public float YVelocity;
		public float ZVelocity;
		public float StartSpeed;
		public float DeathSpeed;
		private float actualStartSpeed;
		/// <summary>
		/// A zero is written as an empty cell, and ReadFromCSV turns an empty cell back into 0.
		/// Example: YVelocity -9.8 with the rest zero gives "-9.8,,,".
		/// </summary>
		public string ToCSV() {
			return
				(YVelocity == 0 ? string.Empty : YVelocity.ToString(CultureInfo.InvariantCulture)) + "," +
				(ZVelocity == 0 ? string.Empty : ZVelocity.ToString(CultureInfo.InvariantCulture)) + "," +
				(StartSpeed == 0 ? string.Empty : StartSpeed.ToString(CultureInfo.InvariantCulture)) + "," +
				(DeathSpeed == 0 ? string.Empty : DeathSpeed.ToString(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Reads the four cells starting at startIndex in the order ToCSV writes them. A missing
		/// cell throws.
		/// </summary>
		public void ReadFromCSV(string[] line, int startIndex, string heliErrorName) {
			int idx = startIndex;
			string YVelocityStr = line[idx];
			YVelocity = string.IsNullOrEmpty(YVelocityStr) ? 0 : float.Parse(YVelocityStr, CultureInfo.InvariantCulture);
			string ZVelocityStr = line[idx + 1];
			ZVelocity = string.IsNullOrEmpty(ZVelocityStr) ? 0 : float.Parse(ZVelocityStr, CultureInfo.InvariantCulture);
			string StartSpeedStr = line[idx + 2];
			StartSpeed = string.IsNullOrEmpty(StartSpeedStr) ? 0 : float.Parse(StartSpeedStr, CultureInfo.InvariantCulture);
			string DeathSpeedStr = line[idx + 3];
			DeathSpeed = string.IsNullOrEmpty(DeathSpeedStr) ? 0 : float.Parse(DeathSpeedStr, CultureInfo.InvariantCulture);
		}
		public static int CsvLength {
			get  { return 4; }
		}
		public static string CsvHeader() {
			return "Y Velocity,Z Velocity,Speed,Death Speed";
		}
		public void SetRealStartSpeed(float realStartSpeed) {
			actualStartSpeed = realStartSpeed;
		}
		/// <summary>
		/// Uses actualStartSpeed from SetRealStartSpeed, not StartSpeed. A negative ZVelocity is
		/// treated as a deceleration a and gives the smaller root of distance = v t - a t²/2.
		/// Example: v 100, a 10, distance 500 gives sqrt(10000 - 10000) = 0, so t = 100 / 10 = 10.
		/// Otherwise speed is constant and t = distance / v.
		/// </summary>
		public float GetTimeTo(float distance) {
			float t;
			if (ZVelocity < 0) {
				t = (actualStartSpeed - Mathf.Sqrt(actualStartSpeed * actualStartSpeed - 2 * Mathf.Abs(ZVelocity) * distance)) / Mathf.Abs(ZVelocity);
			} else {
				t = distance / actualStartSpeed;
			}
			return t;
		}
		/// <summary>
		/// Treats YVelocity as a constant vertical acceleration. Example: YVelocity 10 and a flight
		/// time of 2 give a drop of 10 * 4 / 2 = 20.
		/// </summary>
		public float GetHeightDrop(float distance) {
			float t = GetTimeTo(distance);
			return YVelocity * t * t / 2;
		}
	}

	[Serializable]public class GunParameters 
	{
		public bool HasBurst;
		public float BurstTime;
		public float BurstCooldown;
		[Header("Скорость стрельбы (выстрелов/мин)")]
		public int RateOfFire;
		[Header("Разброс пуль (угол конуса)")]
		public float BulletScattering;
		/// <summary>
		/// HasBurst is always written as 1 or 0, never empty, because ReadFromCSV parses that cell
		/// with int.Parse and no empty check.
		/// </summary>
		public string ToCSV() {
			return
				(HasBurst?1:0) + "," +
				(BurstTime == 0 ? string.Empty : BurstTime.ToString(CultureInfo.InvariantCulture)) + "," +
				(BurstCooldown == 0 ? string.Empty : BurstCooldown.ToString(CultureInfo.InvariantCulture)) + "," +
				(RateOfFire == 0 ? string.Empty : RateOfFire.ToString()) + "," +
				(BulletScattering == 0 ? string.Empty : BulletScattering.ToString(CultureInfo.InvariantCulture));
		}
		public void ReadFromCSV(string[] line, int startIndex, string heliErrorName) {
			int idx = startIndex;
			// Any value above zero turns bursts on. An empty cell here makes int.Parse throw.
			HasBurst = int.Parse(line[idx]) > 0;
			string BurstTimeStr = line[idx + 1];
			BurstTime = string.IsNullOrEmpty(BurstTimeStr) ? 0 : float.Parse(BurstTimeStr, CultureInfo.InvariantCulture);
			string BurstCooldownStr = line[idx + 2];
			BurstCooldown = string.IsNullOrEmpty(BurstCooldownStr) ? 0 : float.Parse(BurstCooldownStr, CultureInfo.InvariantCulture);
			// A burst with no duration is turned off rather than kept.
			// Example: with BurstTime 0, Update would end the burst on every frame that has any
			// shooting time.
			if (HasBurst && BurstTime <= 0) {
				Debug.LogError("Gun burstTime and burstCooldown are not set properly on " + heliErrorName + ", burst will be disabled!");
				HasBurst = false;
			}
			string RateOfFireStr = line[idx + 3];
			RateOfFire = string.IsNullOrEmpty(RateOfFireStr) ? 0 : int.Parse(RateOfFireStr);
			string BulletScatteringStr = line[idx + 4];
			BulletScattering = string.IsNullOrEmpty(BulletScatteringStr) ? 0 : float.Parse(BulletScatteringStr, CultureInfo.InvariantCulture);
		}

		public static int CsvLength { get { return 5; } }

		public static string CsvHeader(string suffix) {
			// The suffix keeps the column names of the two parameter sets apart in one header row.
			return "has burst " + suffix + ",burst time " + suffix + ",cooldown " + suffix + ",rate of fire " + suffix + ",scattering " + suffix;
		}
	}

	private float stopTime;
	private float cooldownTime;

	public HeliTurretController htc { get; private set; }
	public float BulletsSpeed { get; private set; }
	public float BulletsPerSecond { get; private set; }
	private bool onRemoteHelicopter;

	protected override void PostAwake() {
		
		List<ParticleSystem> _gunCarrier = new List<ParticleSystem>();
		
		htc = GetComponent<HeliTurretController>();
		BulletSystems.Clear();

		// Curves with no keys are set to null, so GetShootingRecoil treats them as missing.
		if (recoilHorizontal == null || recoilHorizontal.keys == null || recoilHorizontal.keys.Length == 0) {
			recoilHorizontal = null;
		}
		if (recoilVertical == null || recoilVertical.keys == null || recoilVertical.keys.Length == 0) {
			recoilVertical = null;
		}

		if (this.slots != null) {
			foreach (Vector3 v3 in this.slots) {
				// Dividing by lossyScale cancels the scaling that TransformPoint applies. On an
				// object scaled by 2, slot x = 2 ends up 2 units out along the rotated local x
				// axis, not 4.
				Vector3 v3Rescaled = new Vector3(
					v3.x / gameObject.transform.lossyScale.x,
					v3.y / gameObject.transform.lossyScale.y,
					v3.z / gameObject.transform.lossyScale.z);
				GameObject shell = (GameObject)GameObject.Instantiate(prefab,
					gameObject.transform.TransformPoint(v3Rescaled),
					gameObject.transform.rotation);
				shell.name = prefab.name;
				shell.transform.parent = transform;
				PaintExplosionRecursively(shell.transform);

				// Only direct children of the shell are scanned. Particle systems nested deeper do
				// not go into gunCarrier.
				foreach (Transform muzzleFlashTransf in shell.transform) {
					if (muzzleFlashTransf.GetComponent<ParticleSystem>() != null) {
						_gunCarrier.Add(muzzleFlashTransf.GetComponent<ParticleSystem>());
					}
				}

				DeployPSOnCollision[] dpsp = shell.GetComponentsInChildren<DeployPSOnCollision>();
				BulletSystems.AddRange(dpsp);
			}
		}

		gunCarrier = _gunCarrier.ToArray();

		if (gunCarrier.Length == 0) {
			Debug.LogWarning("NO GUNS ON " + gameObject.name + " GunController!!!");
		}

		// Runs after BulletSystems and gunCarrier are filled, because UpdateBulletsParameters
		// reads both and then sets CurrentRoundsLeft from TotalRounds.
		SelectGunParameters(0);
		// The force flag is needed because shooting starts out false. The call turns emission off
		// and schedules the particle objects to be deactivated.
		DontShoot(true);

		if (CurrentGun.HasBurst && IsRefillingInAir) {
			Debug.LogWarning("Burst and reloading on GunController were not tested together!");
		}
		CurrentRoundsLeft.RandomizeCryptoKey();
		RoundsAmount.RandomizeCryptoKey();
		AudioSource = GetComponent<AudioSource>();
		AudioSource.bypassListenerEffects = false;
		// The custom loop is looked up by prefab name. When one is found, a second AudioSource
		// plays the start and end clips while the main source plays the loop.
		customWeaponAudio = AudioData.GetWeaponAudioLoop(prefab.name);
		if (customWeaponAudio != null) {
			AuxAudioSource = gameObject.AddComponent<AudioSource>();
			AuxAudioSource.loop = false;
			AuxAudioSource.volume = 1;
			AuxAudioSource.pitch = 1;
			AuxAudioSource.priority = AudioSource.priority;
			AuxAudioSource.spatialBlend = AudioSource.spatialBlend;
			AuxAudioSource.minDistance = AudioSource.minDistance;
			AuxAudioSource.rolloffMode = AudioRolloffMode.Linear;
			AudioSource.rolloffMode = AudioRolloffMode.Linear;
			AuxAudioSource.maxDistance = 500;
			AudioSource.maxDistance = 500;
			AuxAudioSource.dopplerLevel = 0;
			AudioSource.dopplerLevel = 0;
			AuxAudioSource.SetCustomCurve(AudioSourceCurveType.Spread, AudioData.Instance.weapon2DspreadCurve);
			AudioSource.SetCustomCurve(AudioSourceCurveType.Spread, AudioData.Instance.weapon2DspreadCurve);
			AudioSource.volume = 1;
			AudioSource.pitch = 1;
			AudioSource.clip = customWeaponAudio.Loop;
		}
	}

	/// <summary>
	/// Walks the whole hierarchy depth first. It paints the Renderer of a ParticleSystem if there
	/// is one, and otherwise a legacy ParticleRenderer.
	/// </summary>
	void PaintExplosionRecursively(Transform tr) {
		var ps = tr.GetComponent<ParticleSystem>();
		if (ps != null) {
			PaintMaterials(ps.GetComponent<Renderer>());
		}
		else {
			var pr = tr.GetComponent<ParticleRenderer>();
			if (pr != null) PaintMaterials(pr);
		}

		foreach (Transform child in tr) {
			PaintExplosionRecursively(child);
		}
	}

	void PaintMaterials(Renderer render) {
		GunLoader.ChangeToNightMaterial(render);
	}

	/// <summary>
	/// Registers each muzzle system's instance ID to the owner in WeaponRegistry. On the first
	/// failure it stops the loop and schedules one retry of all of them a second later.
	/// </summary>
	protected override void PostOwnerReceived(GameObject own) {
		if (gunCarrier == null) {
			Debug.Log("PostOwnerReceived on GunController " + name + " of " + own.name + ": gunCarrier array is null, trying again in a second");
			StartCoroutine(TryAddingGunsAgain(own));
		}
		else {
			foreach (ParticleSystem ps in gunCarrier) {
				if (!WeaponRegistry.AddGun(ps.gameObject.GetInstanceID(), ownerGameObjectId)) {
					Debug.LogError("WeaponRegistry failed to add gun " + name + " of " + own.name + " ps = " + ps.gameObject.name + " actorId for owner is "
						+ PhotonStarter.Ref.ResolveHeliId(ownerGameObjectId) + " trying again in a second");
					StartCoroutine(TryAddingGunsAgain(own));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Does the same with an owner ID that is already resolved, and when isGroundAttacks is set it
	/// also marks each added gun as a ground turret. Returns without doing anything if PostAwake
	/// has not yet built gunCarrier.
	/// </summary>
	public void UpdateRealOwner(int ownerID, bool isGroundAttacks = true) {
		if (gunCarrier == null) {
			return;
		}
		foreach (ParticleSystem ps in gunCarrier) {
			int gunGameObjId = ps.gameObject.GetInstanceID();
			if (!WeaponRegistry.AddGunResolvedID(gunGameObjId, ownerID)) {
				Debug.LogError("WeaponRegistry failed to add gun " + name + " of ID " + ownerID + " ps = " + ps.gameObject.name + " actorId for owner is "
					+ PhotonStarter.Ref.ResolveHeliId(ownerGameObjectId) + " trying again in a second");
				StartCoroutine(TryAddingGunsAgain());
				break;
			}
			// Added this foundations, which will decide wheter a gun causes terrain damage
			else if (isGroundAttacks) {
				WeaponRegistry.AddGroundTurret(gunGameObjId);
			}
		}
	}

	int tries = 1;
	/// <summary>
	/// Makes a single retry after one second. When own is null, as it is when called from
	/// UpdateRealOwner, it only waits and increments tries. Guns that succeed also get their
	/// short-name index, and failures are only logged.
	/// </summary>
	IEnumerator TryAddingGunsAgain(GameObject own = null) {
		yield return new WaitForSeconds(1);
		tries++;
		if (own != null) {
			foreach (ParticleSystem ps in gunCarrier) {
				if (!WeaponRegistry.AddGun(ps.gameObject.GetInstanceID(), ownerGameObjectId)) {
					Debug.LogError("WeaponRegistry failed to add gun " + tries + " TIME " + name + " of " + (own != null ? own.name : "#null#") + " ps = " + ps.gameObject.name + " actorId for owner is "
						+ PhotonStarter.Ref.ResolveHeliId(ownerGameObjectId));
				}
				else {
					WeaponRegistry.AddGunNameIndex(ps.gameObject.GetInstanceID(), GetShortnameIndex(shortName));
				}
			}
		}
	}

	public void ModelBehaviourIsRemote() {
		onRemoteHelicopter = true;
	}

	/// <summary>
	/// Example: 2 slots with RoundsAmount 150 give 300 rounds.
	/// </summary>
	private int TotalRounds {
		get {
			return this.slots.Length * RoundsAmount;
		}
	}

	/// <summary>
	/// Guns that cannot reload report 0 for both their maximum and their current ammunition.
	/// </summary>
	public override int MaxAmount() {
		return IsRealoadingPossible ? TotalRounds : 0;
	}
	public float MaxReloadTime() {
		return IsRealoadingPossible ?ReloadTime : 0;
	}
	public override int Amount() {
		return IsRealoadingPossible ? Mathf.CeilToInt(CurrentRoundsLeft) : 0;
	}

	/// <summary>
	/// Blocked while reloading. A gun that cannot reload in the air is blocked only once its count
	/// reaches exactly zero.
	/// </summary>
	public override bool CanShootNow {
		get {
			if (IsRefillingInAir) return false;
			if (!CanBeReloadedInAir && CurrentRoundsLeft == 0) return false;
			return true;
		}
	}

	public override bool IsAirRefillable {
		get {
			return IsRealoadingPossible && CanBeReloadedInAir;
		}
	}

	void Update() {
		// Every Shoot call refreshes stopTime, so firing stops within delay seconds after the
		// calls end.
		if (Time.time > stopTime) {
			DontShoot();
		}

		ProcessReloading();

		if (shooting) {
			// Remote copies only show the effects. They neither drain rounds nor build up
			// shootingTime, so their bursts never end here.
			if (!onRemoteHelicopter) {
				ProcessRoundsShooting();
			}
		}else {
			shootingTime = Mathf.Max(0, shootingTime - Time.deltaTime);
			// While idle, the stored counts get new crypto keys at random intervals of 0.3 to 1.2
			// seconds.
			if (Time.time > nextRandomTime) {
				CurrentRoundsLeft.RandomizeCryptoKey();
				RoundsAmount.RandomizeCryptoKey();
				nextRandomTime = Time.time + UnityEngine.Random.Range(0.3f, 1.2f);
			}
		}
		// Example: with BurstTime 2 and BurstCooldown 1, once shootingTime passes 2 seconds of
		// firing, Shoot is refused for the next second and shootingTime starts again from 0.
		if (CurrentGun.HasBurst) {
			if (this.shootingTime > CurrentGun.BurstTime) {
				cooldownTime = Time.time + CurrentGun.BurstCooldown;
				shootingTime = 0;
				DontShoot();
			}
		}
	}

	public void StartAirReloadIfPossible() {
		// Starts a reload only when the gun is not full and not already reloading.
		if (IsRealoadingPossible && CanBeReloadedInAir && !IsRefillingInAir && CurrentRoundsLeft < TotalRounds) {
			StartReload();
		}
	}

	/// <summary>
	/// Stops firing at once, and Shoot will not start again while IsRefillingInAir is set.
	/// </summary>
	private void StartReload() {
		IsRefillingInAir = true;
		CurrentReloadTime = ReloadTime;
		DontShoot();
	}

	/// <summary>
	/// A partial refill behaves exactly like a full one.
	/// </summary>
	public override void RefillWeaponsPartial() {
		RefillWeapons();
	}
	/// <summary>
	/// An instant refill also cancels any reload countdown that is running.
	/// </summary>
	public override void RefillWeapons() {
		if (IsRealoadingPossible) {
			IsRefillingInAir = false;
			CurrentRoundsLeft = TotalRounds;
		}
	}

	public override float AirRefillProgress {
		get {
			if (IsRefillingInAir) {
				// Example: ReloadTime 4 with 1 second left gives (4 - 1) / 4 = 0.75.
				return (ReloadTime - CurrentReloadTime) / ReloadTime;
			}else {
				return 0;
			}
		}
	}

	private void ProcessReloading() {
		if (IsRefillingInAir) {
			CurrentReloadTime = CurrentReloadTime - Time.deltaTime;
			// Rounds come back only when the countdown reaches zero, all at once.
			if (CurrentReloadTime <= 0) {
				IsRefillingInAir = false;
				CurrentRoundsLeft = TotalRounds;
				AudioInHUD.PlayReloadFinished();
			}
		}
	}

	private void ProcessRoundsShooting() {
		shootingTime += Time.deltaTime;
		if (IsRealoadingPossible) {
			// Example: 20 bullets per second over a 0.05 s frame removes one round. The count is
			// clamped at zero.
			CurrentRoundsLeft = Mathf.Max(0, CurrentRoundsLeft - Time.deltaTime * BulletsPerSecond);
			// A gun that cannot reload in the air stays at zero instead, and CanShootNow then
			// returns false.
			if (CurrentRoundsLeft <= 0 && CanBeReloadedInAir) {
				StartReload();
			}
		}
	}

	/// <summary>
	/// Applies the same scale compensation as PostAwake to the first slot. Returns the zero vector
	/// when slots is null.
	/// </summary>
	public Vector3 GetFirstSlotWorldPosition() {
		if (slots != null) {
			Vector3 v3Rescaled = new Vector3(
				slots[0].x / gameObject.transform.lossyScale.x,
				slots[0].y / gameObject.transform.lossyScale.y,
				slots[0].z / gameObject.transform.lossyScale.z);
			return this.gameObject.transform.TransformPoint(v3Rescaled);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Any index other than 0 or 1 is logged, and the current parameters stay as they were.
	/// </summary>
	private void SelectGunParameters(int parametersIndex) {
		if (parametersIndex == 0) {
			CurrentGun = GunParams1;
		} else if (parametersIndex == 1) {
			CurrentGun = GunParams2;
		}
		else {
			Debug.LogError("Cant select gun parameters with index " + parametersIndex);
			return;
		}

		// Pushes the new parameters and caliber to every bullet system before speed and rate are
		// worked out again.
		foreach (DeployPSOnCollision dpspc in BulletSystems) {
			dpspc.UpdateGunParameters(CurrentGun, BulletParams);
			dpspc.UpdateGunCaliber(caliber);
		}

		UpdateBulletsParameters();
	}

	/// <summary>
	/// Speed is the mean over all emitters, while rate is their sum because all of them fire
	/// together. Example: emitters at 900 and 1100 speed, each emitting 10 per second, give
	/// BulletsSpeed 1000 and BulletsPerSecond 20.
	/// </summary>
	private void UpdateBulletsParameters() {
		float cumulativeStartSpeed = 0;
		float cumulativeEmissionRate = 0;
		int overallBulletEmitters = 0;
		if (BulletSystems.Count > 0) {
			foreach (DeployPSOnCollision dpspc in BulletSystems) {
				cumulativeStartSpeed += dpspc.ParticleSystem.startSpeed;
				cumulativeEmissionRate += dpspc.ParticleSystem.emissionRate;
				overallBulletEmitters++;
			}
		}else if (gunCarrier != null && gunCarrier.Length > 0) {
			foreach (ParticleSystem ps in gunCarrier) {
				// Without bullet systems, only muzzle systems with a start speed above 200 count
				// as bullet emitters.
				if (ps.main.startSpeedMultiplier > 200) {
					cumulativeStartSpeed += ps.main.startSpeedMultiplier;
					cumulativeEmissionRate += ps.emission.rateOverTimeMultiplier;
					overallBulletEmitters++;
				}
			}
		}
		else {
			Debug.LogError("GunController: no bullet systems or gun carriers for " + name);
		}
		if (overallBulletEmitters != 0) {
			BulletsSpeed = cumulativeStartSpeed / overallBulletEmitters;
			BulletsPerSecond = cumulativeEmissionRate;
		}else {
			Debug.LogWarning("Couldn't find any emitters for gun '" + name + "', setting defaults");
			BulletsSpeed = 800;
			BulletsPerSecond = 20;
		}
		// Choosing a parameter set therefore also refills the ammunition.
		CurrentRoundsLeft = TotalRounds;
	}

	public Transform GetFirstShooter() {	//returns transform of game object with first muzzle particle system
		// This returns null when there are no emitters.
		if (gunCarrier != null && gunCarrier.Length > 0) {
			// The parent is the shell instance that PostAwake spawned.
			return gunCarrier[0].transform.parent;
		}
		else {
			return null;
		}
	}

	public override Vector3 DirectionVector() {
		return transform.forward;
	}

	public override void Target() {
		if (htc != null) {
			htc.Target();
		}
	}

	public override bool HasSpecialTargetting() {
		return htc != null;
	}

	public override float GetDropForDistance(float distance) {
		return BulletParams.GetHeightDrop(distance);
	}

	/// <summary>
	/// Returns vertical then horizontal, each read from its curve at shootingTime, and 0 for a
	/// missing curve. NO_RECOIL is returned when both curves are missing or shootingTime is zero.
	/// </summary>
	public override float[] GetShootingRecoil() {
		if (recoilHorizontal == null && recoilVertical == null) {
			return NO_RECOIL;
		}
		else if (shootingTime > 0) {
			return new float[] { recoilVertical == null ? 0 : recoilVertical.Evaluate(shootingTime), recoilHorizontal == null ? 0 : recoilHorizontal.Evaluate(shootingTime) };
		}
		else {
			return NO_RECOIL;
		}
	}

	/// <summary>
	/// Returns false only during a burst cooldown. While reloading it returns true but fires
	/// nothing. Only the first call after a stop sets up the particles and audio.
	/// </summary>
	public override bool Shoot() {
		if (Time.time < cooldownTime) {
			return false;
		}
		if (!IsRefillingInAir) {
			stopTime = Time.time + delay;
			if (!shooting) {
				shooting = true;
				// Cancels a pending deactivation so that objects switched back on are not turned
				// off in the middle of firing.
				CancelInvoke("DisableParticleObjects");
				EnableParticleObjects();
				for (int i = 0, l = gunCarrier.N(); i < l; i++) {
					var emission = gunCarrier[i].emission;
					emission.enabled = true;
				}
				for (int i = 0, l = shotCases.N(); i < l; i++) {
					var emission = shotCases[i].emission;
					emission.enabled = true;
				}
				StartShootingAudio();
			}
		}
		return true;
	}

	/// <summary>
	/// Acts only when the gun goes from firing to stopped, unless forced. Emission stops at once,
	/// and the GameObjects are deactivated after DisableTime.
	/// </summary>
	public void DontShoot(bool forceStop = false) {
		if (shooting || forceStop) {
			shooting = false;
			if (gunCarrier != null && gunCarrier.Length > 0) {
				foreach (ParticleSystem ps in gunCarrier) {
					ps.enableEmission = false;
				}
			}
			if (shotCases != null && shotCases.Length > 0) {
				foreach (ParticleSystem ps in shotCases) {
					ps.enableEmission = false;
				}
			}
			StopShootingAudio();
			CancelInvoke("DisableParticleObjects");
			Invoke("DisableParticleObjects", DisableTime);
		}
	}
	
	AudioSource AudioSource, AuxAudioSource;
	AudioData.WeaponAudioLoop customWeaponAudio;
	/// <summary>
	/// Without a custom loop, the main source just loops. With a start clip, the coroutine plays
	/// the start clip and then hands over to the loop. Otherwise the auxiliary source is stopped
	/// and set to the end clip, and the loop starts straight away.
	/// </summary>
	void StartShootingAudio() {
		if (AudioSource == null) return;
		if (AudioSource.isPlaying) {
			if (AudioSource.loop) return;
			else AudioSource.Stop();
		}

		if (customWeaponAudio == null) {
			AudioSource.Play();
			AudioSource.loop = true;
		}
		else if (customWeaponAudio.Start != null) {
			StartCoroutine(StartShootingAudioCoroutine(customWeaponAudio));
		}
		else {
			if (AuxAudioSource.isPlaying) {
				AuxAudioSource.Stop();
				if (AuxAudioSource.clip != customWeaponAudio.End)
					AuxAudioSource.clip = customWeaponAudio.End;
			}
			AudioSource.loop = true;
			AudioSource.Play();
		}
	}
	/// <summary>
	/// Switches to the loop about two frames before the start clip ends, to avoid a gap. If firing
	/// stops first, it exits without starting the loop. Setting the end clip afterwards lets
	/// StopShootingAudio play the tail.
	/// </summary>
	IEnumerator StartShootingAudioCoroutine(AudioData.WeaponAudioLoop weaponAudio) {
		AuxAudioSource.Stop();
		AuxAudioSource.loop = false;
		AuxAudioSource.clip = weaponAudio.Start;
		AuxAudioSource.Play();
		float cutoffTime = Time.time + AuxAudioSource.clip.length - 2 * Time.deltaTime;
		while (cutoffTime > Time.time && AuxAudioSource.isPlaying) {
			if (!shooting) {
				break;
			}
			yield return null;
		}
		if (shooting) {
			if (AuxAudioSource.isPlaying) AuxAudioSource.Stop();
			AudioSource.loop = true;
			AudioSource.Play();
			AuxAudioSource.clip = weaponAudio.End;
		}
	}
	/// <summary>
	/// With custom audio, the end clip always plays on the auxiliary source after the loop stops.
	/// </summary>
	void StopShootingAudio() {
		if (AudioSource == null) return;
		if (customWeaponAudio == null) {
			AudioSource.Stop();
			AudioSource.loop = false;
		}
		else {
			AudioSource.Stop();
			AudioSource.loop = false;
			if (AuxAudioSource.clip != customWeaponAudio.End) AuxAudioSource.clip = customWeaponAudio.End;
			AuxAudioSource.Play();
		}
	}

	private void DisableParticleObjects() {
		SetParticleObjects(false);
	}

	private void EnableParticleObjects() {
		SetParticleObjects(true);
	}

	private bool ParticleObjectsEnabled = true;
	/// <summary>
	/// ParticleObjectsEnabled starts true, which matches the objects being active at spawn, and it
	/// lets repeated calls skip SetActive.
	/// </summary>
	private void SetParticleObjects(bool active) {
		// Check if state is alreadt as it should
		if (ParticleObjectsEnabled == active) return;

		// Set local
		ParticleObjectsEnabled = active;
		// Set the gun parts
		if (gunCarrier != null && gunCarrier.Length > 0) {
			foreach (ParticleSystem ps in gunCarrier) {
				ps.gameObject.SetActive(active);
			}
		}
		if (shotCases != null && shotCases.Length > 0) {
			foreach (ParticleSystem ps in shotCases) {
				ps.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Linear search through GameData.GunShortNames, returning -1 when the name is not found.
	/// </summary>
	protected override int GetShortnameIndex(string shortName) {
		for (int i = 0; i < GameData.GunShortNames.Length; i++) {
			if (GameData.GunShortNames[i] == shortName) {
				return i;
			}
		}
		return -1;
	}
}
