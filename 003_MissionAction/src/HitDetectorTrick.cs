/*
 * Tracks damage and death for a helicopter. Damage points pile up in hits against hitsMax. They
 * come from blasts (MissileBlastDamage), particle bullets (OnParticleCollision), physical
 * collisions, water and the map kill bounds. A fatal result sends "Killer" and broadcasts "Dead".
 * Each weapon hit first goes through the nested HelicopterModuleSystem, which maps colliders to
 * modules and reports whether a module took damage; that answer decides how much of the amount
 * counts toward hits. Per-dealer totals drive teamkill strikes and assist credit in the combat
 * log. Landing status comes from landing modules that report in by message, and a repeating invoke
 * checks the map bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;

public class HitDetectorTrick : MonoBehaviour 
{
	/// <summary>
	/// Static and shared by every instance; each starts as an empty lambda so it can be invoked
	/// even when nothing has subscribed.
	/// </summary>
	public static System.Action OnDangerZoneEntered = () =>
	{
	};
	
	public static System.Action OnDangerZoneExited = () =>
	{
	};

	/// <summary>
	/// Receives the amount after the historic coefficient, the remaining HP clamped at zero, and
	/// hitsMax.
	/// </summary>
	public static System.Action<float, float, float> OnTakeDamage = delegate(float damage, float hp, float maxHp) {};
	/// <summary>
	/// Receives the collision damage as a fraction of hitsMax (for example 0.45), not in absolute
	/// points.
	/// </summary>
	public static System.Action<float> OnCollisionDamage = delegate(float damage) {};

	private bool _IsInWarningBounds = false;
	public bool IsInWarningBounds
	{
		get
		{
			return _IsInWarningBounds;
		}
		private set
		{
			// Events fire only on a change, so repeated bound checks with the same result raise
			// nothing.
			if (_IsInWarningBounds != value)
			{
				_IsInWarningBounds = value;
				if (value)
				{
					OnDangerZoneEntered();
				}
				else
				{
					OnDangerZoneExited();
				}
			}
		}
	}

	/// <summary>
	/// Seconds between CheckMapBounds calls, also used as the delay before the first call.
	/// </summary>
	private float BoundsCheckPeriod = 0.5f;

	/// <summary>
	/// hits counts damage taken, not health left; health is derived as hitsMax minus hits. Both
	/// values have their crypto key re-randomized from FixedUpdate.
	/// </summary>
	ObscuredFloat hits = 0;
	ObscuredFloat hitsMax = 40;

	/// <summary>
	/// Overwritten in RepairTick as hitsMax / 17 before each use.
	/// </summary>
	private float repairRate = 2.5f;

	/// <summary>
	/// Indexed directly by PlayerData.HistoricSettings.Difficulty in TakeDamage, so only
	/// difficulties 1 to 4 have an entry.
	/// </summary>
	static Dictionary<int, float> HistoricDamageCoef = new Dictionary<int, float> () {
		{ 1, 0.3f },
		{ 2, 0.7f },
		{ 3, 1f },
		{ 4, 1f }
	};

	/// <summary>
	/// Once true, damage and collision processing stops; nothing in this class sets it back to
	/// false.
	/// </summary>
	private bool dead = false;
	
	/// <summary>
	/// Last Time.time per explosion source. Hits without ExplosionData are stored under Mortar (see
	/// RecordDamage).
	/// </summary>
	private Dictionary<ExplosionData.ExplosionSource, float> lastTimeDamagedBy = new Dictionary<ExplosionData.ExplosionSource, float> ();

	private SoundWhenHit soundWhenHit;
	private Transform collisionModelHierarchy;
	private ModelBehaviour modelBeh;
	private HelicopterModuleSystem moduleSystem;
	private SmokeWhenHit swh;
	private PhotonLocalHelicopter helicopter;

	private float lastTimeDamaged = 0f;

	/// <summary>
	/// Reused buffer for particle collision events; OnParticleCollision grows it when the particle
	/// system reports a larger safe size.
	/// </summary>
	ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];

	/// <summary>
	/// Running damage total per dealer id, never cleared here; read for teamkill strikes and assist
	/// credit.
	/// </summary>
	private Dictionary<int, float> damageDealers = new Dictionary<int, float> ();

	private int collisionCount = 0;

	/// <summary>
	/// Minimum seconds between damaging contacts, tracked separately for landing-gear and other
	/// contacts.
	/// </summary>
	private float minimalDamageIgnoreInterval = 0.2f;
	/// <summary>
	/// Landing-gear contact speeds above this give landingMaximumDamage; speeds above half of it
	/// give landingMinimumDamage.
	/// </summary>
	private float landingModuleDamageVelocity = 35f;
	private float landingMaximumDamage = 0.15f;
	private float landingMinimumDamage = 0.07f;
	private float nonLandingFullDamageVelocity = 30f;
	/// <summary>
	/// Fractions of hitsMax applied by ProcessCollision; ProcessCollision multiplies the result by
	/// hitsMax.
	/// </summary>
	private float groundMinimalDamage = 0.02f;
	private float groundLandedMinimalDamage = 0.3f;
	private float groundMaximumDamage = 0.8f;
	private float objectFullDamageVelocity = 30f;
	private float objectMinimalDamage = 0.4f;
	private float objectMaximumDamage = 1.5f;

	private float nextRandomTime;

	void Awake()
	{
		// Expects a "Body" child that has SoundWhenHit and LandingCenter; if either is absent, the
		// GetComponent call or the member access that follows throws.
		soundWhenHit = transform.Find("Body").GetComponent<SoundWhenHit>();
		modelBeh = GetComponent<ModelBehaviour>();

		// moduleSystem is still null at this point, so the Prepare call inside SetMaxHealth is
		// skipped; InitializeModuleSystem calls Prepare with the new hitsMax.
		SetMaxHealth((int) modelBeh.GetFlightPerformance().health);

		touchesToLand = transform.Find("Body").GetComponent<LandingCenter>().touchesToLand;
		
		// CollisionModel is looked up directly under Body first, then under Body's first child.
		if (transform.Find("Body").Find("CollisionModel") != null)
		{
			collisionModelHierarchy = transform.Find("Body").Find("CollisionModel");
		}
		else
		{
			collisionModelHierarchy = transform.Find("Body").GetChild(0).Find("CollisionModel");
		}

		swh = collisionModelHierarchy.GetComponent<SmokeWhenHit>();

		moduleSystem = InitializeModuleSystem(collisionModelHierarchy);
		Debug.Log("New module system initialized and should be redrawed");

		// Repeats every BoundsCheckPeriod seconds until CheckMapBounds cancels itself after death.
		InvokeRepeating("CheckMapBounds", BoundsCheckPeriod, BoundsCheckPeriod);
		// The backing field already starts false, so this assignment raises no event.
		IsInWarningBounds = false;
	}

	private HelicopterModuleSystem InitializeModuleSystem(Transform moduleHierarchyRoot)
	{
		HelicopterModuleSystem heliModSys = new HelicopterModuleSystem ();

		// Only direct children of the collision model are scanned; modules nested deeper are not
		// registered.
		foreach (Transform child in moduleHierarchyRoot) {
			if (child.GetComponent<HelicopterModule>() != null)
			{
				HelicopterModule module = child.GetComponent<HelicopterModule>();
				heliModSys.AddModule(module);
			}
		}

		// The helicopter's max health picks the module destruction threshold (see Prepare).
		heliModSys.Prepare(hitsMax);

		return heliModSys;
	}

	public void SetHelicopter (PhotonLocalHelicopter plh){
		helicopter = plh;
	}
	
	void SetMaxHealth(int health)
	{
		// The Prepare call below also clears recentlyCriticalModule.
		hitsMax = health;

		if (moduleSystem != null) {
			moduleSystem.Prepare(hitsMax);
		}
	}
	
	public float GetHealthPercent ()
	{
		// Example: hitsMax 40, hits 10 gives 75. The result goes below zero when hits exceeds
		// hitsMax, for instance after a water hit.
		float health = 100f * ((float) hitsMax - (float) hits) / (float) hitsMax;
		return health;
	}

	public float GetLastTimeDamagedBy (ExplosionData.ExplosionSource type)
	{
		float timeBy = 0f;
		// Returns 0 for a source that has never been recorded.
		lastTimeDamagedBy.TryGetValue (type, out timeBy);
		return timeBy;
	}

	public float GetLastTimeDamaged ()
	{
		return lastTimeDamaged;
	}
	
	public void RepairTick()
	{
		// Each tick repairs hitsMax / 17 times the landing bay's RepairCooldown. Example: hitsMax
		// 34, cooldown 1 gives a reduction of 2. hits is clamped at 0.
		repairRate = (hitsMax / 17f);
		float reduction = (repairRate * CombatHelicopters.Behaviours.Landing.EnhancedLandingBayController.RepairCooldown);
		float newHits = hits - reduction;
		hits = (newHits < 0) ? 0 : newHits;
		
		// Roughly a 75% chance per tick to wipe the damage of one module group.
		if (UnityEngine.Random.Range(0f, 1f) > 0.25f) {
			moduleSystem.FixRandomModule();
		}
		
		IngameHUD.Ref.SetHealthPercent(GetHealthPercent());
	}

	public HelicopterModuleSystem ModuleSystem
	{
		get
		{
			return moduleSystem;
		}
	}

	/// <summary>
	/// Returns this dealer's total before the new amount is added, so the caller can tell whether
	/// this hit crossed the half-of-hitsMax line.
	/// </summary>
	private float RecordDamage(float amount, int dealerId, bool shotFromGround = false, ExplosionData explosionData = null)
	{
		float oldDamage = 0f;
		if (damageDealers.ContainsKey (dealerId)) {
			oldDamage = damageDealers [dealerId];
			damageDealers[dealerId] += amount;
		} else {

			damageDealers.Add(dealerId, amount);

		}

		// Hits without ExplosionData are timed under the Mortar source.
		ExplosionData.ExplosionSource dataExpSource = (explosionData == null ? ExplosionData.ExplosionSource.Mortar : explosionData.Source);
		
		if (lastTimeDamagedBy.ContainsKey (dataExpSource))
			lastTimeDamagedBy [dataExpSource] = Time.time;
		else
			lastTimeDamagedBy.Add (dataExpSource, Time.time);


		lastTimeDamaged = Time.time;

		return oldDamage;
	}

	/// <returns>Dealer id for assist kill or 0 if there is no</returns>
	private int FindAssistDealer(int mainDealer)
	{
		// Picks the dealer with the largest total above half of hitsMax, skipping the main dealer
		// and id 0. Example: hitsMax 40, dealers A 25 and B 22 with C as the killer: both pass the
		// 20 limit and A wins.
		int assistDealer = 0;
		float assistDamage = 0f;

		foreach (int id in damageDealers.Keys)
		{
			if (mainDealer == id)
				continue;

			if (id == 0)
				continue;

			float damage = damageDealers[id];

			if (damage > 0.5f * hitsMax
				&& damage > assistDamage)
			{
				assistDealer = id;
				assistDamage = damage;
			}
		}

		return assistDealer;
	}

	protected static bool IsBulletHit (ExplosionData explosionData) {
		// A null ExplosionData (particle bullets) or an armor penetration of 30 or less counts as
		// a bullet.
		return (explosionData == null || explosionData.ArmorPenetration <= 30f);
	}

	private void TakeDamage(float amount, int dealerId, Vector3 damageIntersection, int colliderId = 0, bool shotFromGround = false, bool isDoorGunner = false, ExplosionData explosionData = null) 
	{
		// Damage handling happens only while alive; the OnTakeDamage notification at the end runs
		// either way.
		if (!dead) {
			float damageCoef = PlayerData.IsHistoric ? HistoricDamageCoef[PlayerData.HistoricSettings.Difficulty] : 1; 
			// The historic difficulty coefficient scales only amounts above 1.
			if (amount > 1f) {
				amount *= damageCoef;
			}
				
			// Health before this hit, used for the ATGM snipe check.
			float oldPercent = GetHealthPercent ();
			// True when at least one module on the hit collider took damage.
			bool debuffed = moduleSystem.ReceiveDamage(amount, colliderId, damageIntersection, explosionData);
			
			// When a module absorbed the hit, bullets add nothing to hits, and explosives add
			// DamagePercent of hitsMax or half the amount. Without module damage, bullets add the
			// full amount and explosives add DamagePercent of hitsMax or 65%. Example: a
			// non-module explosive hit of 20 adds 13.
			if (debuffed) {
				if (!IsBulletHit(explosionData)) {
					if (explosionData != null && explosionData.DamagePercent > 0.0f) {
						float procAmount = (float)(hitsMax * explosionData.DamagePercent) / 100f;
						hits = hits + procAmount;
					} else {

						hits += amount / 2f;
					}
				}
				
			} else {
				
				if (IsBulletHit(explosionData)){
					
					hits += amount;

				} else {

					if (explosionData != null && explosionData.DamagePercent > 0.0f) {
						float procAmount = (float)(hitsMax * explosionData.DamagePercent) / 100f;
						hits = hits + procAmount;
					} else {
					
						hits += 0.65f * amount;
					}
				}
			}

			// Tells the dealer their shot landed; ground fire is not reported.
			if (PhotonStarter.Ref != null && !shotFromGround)
				PhotonStarter.Ref.SendShotInfoToActor(dealerId);

			//smoke when hit
			if(swh != null){

				int emitters = 0;

				// Smoke intensity is the raw amount as a percent of hitsMax, whatever share went
				// into hits. Example: amount 4 with hitsMax 40 gives 10.
				if(colliderId == 0){
					emitters = swh.HitWith(100f * (amount/(float)hitsMax));
				} else {
					emitters = swh.ColliderHitWith(colliderId, 100f * (amount/(float)hitsMax));
				}

				if(PhotonStarter.Ref != null)
					PhotonStarter.Ref.SendSmoking(emitters, Mathf.CeilToInt(100f * (amount/(float)hitsMax)));
			}

			// record it
			float oldDamage = RecordDamage (amount, dealerId, shotFromGround, explosionData);

			// Strikes a friendly dealer when this hit takes their running total across half of
			// hitsMax. Example: hitsMax 40, 18 before and 22 after triggers a strike.
			if (PhotonStarter.Ref != null && dealerId > 0 && PhotonStarter.Ref.IsFriendly(dealerId) && !shotFromGround)
			{
				if (oldDamage <= hitsMax / 2f 
					&& damageDealers[dealerId] > hitsMax / 2f) {
					PhotonStarter.Ref.StrikeTeamkill(dealerId);
				}
			}

			// Death comes from hits reaching hitsMax, or from a module hit that leaves a fatal
			// module state (see HasDestroyedModules).
			bool isDeadByHits = ((float) hits >= (float) hitsMax);
			bool isDeadByModuleDestruction = debuffed && moduleSystem.HasDestroyedModules ();

			if (isDeadByHits || isDeadByModuleDestruction)
			{
				Debug.Log("HitDetector.TakeDamage result is death, isDeadByHits = "+isDeadByHits+", isDeadByModuleDestruction = "+isDeadByModuleDestruction);
			
				if (GameSettings.DebugModeBool)
					Debug.Log(string.Empty + transform.name + " DEAD DEAD DEAD by damage from " + dealerId);
				dead = true;

				// strike TK if we just killed our mate
				if (PhotonStarter.Ref != null 
					&& dealerId > 0 
					&& PhotonStarter.Ref.IsFriendly(dealerId) 
					&& !shotFromGround 
					&& damageDealers[dealerId] > hitsMax / 2f
				)
				{
					// When the crossing hit is also the killing hit, this strike runs in addition
					// to the one above, so StrikeTeamkill is called twice.
					PhotonStarter.Ref.StrikeTeamkill(dealerId);
				}
				
				if (explosionData != null) {

					// Counts as an ATGM snipe only when health was above 80% before the hit and
					// forward speed is above 15.
					if (oldPercent > 80f
					    && explosionData.Source == ExplosionData.ExplosionSource.ATGM
					    && modelBeh.GetLastPosition().GetForwardSpeed() > 15f)
						CombatLog.AddEvent(new CombatLog.SnipedByATGM(explosionData.OwnerID));

					if (explosionData.Source == ExplosionData.ExplosionSource.ManpadMissile)
						CombatLog.AddEvent (new CombatLog.FraggedByManpad (explosionData.OwnerID));

					if (shotFromGround && explosionData.Source == ExplosionData.ExplosionSource.Rocket) // rpg
						CombatLog.AddEvent(new CombatLog.FraggedByRPG(explosionData.OwnerID));

					if (isDoorGunner)
						CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(explosionData.OwnerID));

				} else {

					// could not determine ammo type, assume this is AA turret
					if (shotFromGround && dealerId != 0)
						CombatLog.AddEvent(new CombatLog.FraggedByAA(dealerId));

					if (isDoorGunner)
						CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(dealerId));
				}

				// Checks run in order: ground-fired non-mortar sources are NonEssential, then
				// missiles and ATGMs, then rockets and mortars, then explosive rounds as Guns.
				// Other sources stay NonEssential, and a missing ExplosionData counts as Guns.
				CombatLog.ShotdownType shotdownType = CombatLog.ShotdownType.NonEssential;
				
				if (explosionData != null) {
					if (explosionData.ShotFromGround && explosionData.Source != ExplosionData.ExplosionSource.Mortar) {
						shotdownType = CombatLog.ShotdownType.NonEssential;
					} else

					if (explosionData.Source == ExplosionData.ExplosionSource.Missile
						|| explosionData.Source == ExplosionData.ExplosionSource.ATGM) {
						shotdownType = CombatLog.ShotdownType.MissileOrAtgm;
					} else

					if (explosionData.Source == ExplosionData.ExplosionSource.Rocket
						|| explosionData.Source == ExplosionData.ExplosionSource.Mortar) {
						shotdownType = CombatLog.ShotdownType.Rocket;

						if (explosionData.Source == ExplosionData.ExplosionSource.Mortar) {

							// Mortar supply credit goes to the supplier only when it differs from
							// the killer and is not friendly.
							if (dealerId != explosionData.SupplierID && PhotonStarter.Ref != null) // is source differs from killer
								if (!PhotonStarter.Ref.IsFriendly(explosionData.SupplierID)) // is real enemy
									CombatLog.AddEvent (new CombatLog.MortarFragSupply(explosionData.SupplierID));
						}

					} else

					if (explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRound
						|| explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit) {
						shotdownType = CombatLog.ShotdownType.Guns;
					}

				} else {
					shotdownType = CombatLog.ShotdownType.Guns;
				}

				KillerData kd = new KillerData();
				kd.KillerID = dealerId;
				kd.ShotFromGround = shotFromGround;
				kd.DoorGunner = isDoorGunner;	
				// RequireReceiver makes Unity log an error if no component on this object handles
				// "Killer".
				gameObject.SendMessage("Killer", kd, SendMessageOptions.RequireReceiver);
				BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
				CombatLog.AddEvent(new CombatLog.Shotdown(dealerId, shotdownType));

				// has the assist killer?
				int assistDealer = FindAssistDealer(dealerId);
				
				// Assist credit goes only to positive dealer ids.
				if (assistDealer > 0 && assistDealer != dealerId)
				{
					CombatLog.AddEvent(new CombatLog.ShotdownAssist(assistDealer));
				}
			}
		}
		// Runs even when already dead, so listeners still get positive amounts after death; the
		// remaining HP is clamped at 0.
		if (amount > 0f) {
			float remainingHP = ((float)hits < (float)hitsMax) ? ((float)hitsMax) - (float)hits : 0;

			OnTakeDamage (amount, remainingHP, hitsMax);
		}
	}

	private void MissileBlastDamage(ExplosionData data)
	{
		// Blasts are ignored after death and inside the team's base immunity zone.
		if (dead) {
			return;
		}

		if (BaseHelipad.IsInsideBaseImmunity (PlayerData.CurrentTeam, transform.position)) {
			return;
		}

		if (data.Source != ExplosionData.ExplosionSource.ExplosiveRoundDirectHit) {
			// Every blast except a direct explosive-round hit flashes both damage indicator sides.
			IngameHUD.Ref.ShowDamage (false);
			IngameHUD.Ref.ShowDamage (true);
		}

		if (data.Source == ExplosionData.ExplosionSource.ExplosiveRound && soundWhenHit != null) {
			soundWhenHit.HitWith (data.ArmorPenetration);
		}

		float damage = data.Damage;
		
		TakeDamage(damage, data.OwnerID, data.Position, data.ColliderInstanceID, data.ShotFromGround, data.IsDoorGunner, data);
		IngameHUD.Ref.SetHealthPercent(GetHealthPercent());

		// Radio chatter only for a single blast larger than a quarter of hitsMax. It uses the
		// unscaled data.Damage.
		if (!dead && data.Damage > 0f && data.Damage > 0.25f * hitsMax) {
			Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_HEAVY_HIT);
		}
	}

	private void OnParticleCollision(GameObject other)
	{
		if (dead) {
			return;
		}

		if (BaseHelipad.IsInsideBaseImmunity (PlayerData.CurrentTeam, transform.position)) {
			return;
		}

		// Grows the reusable buffer so GetCollisionEvents can return every event.
		int safeLength = other.GetComponent<ParticleSystem>().GetSafeCollisionEventSize();
		if (collisionEvents.Length < safeLength)
			collisionEvents = new ParticleCollisionEvent[safeLength];
		
		int numCollisionEvents = other.GetComponent<ParticleSystem>().GetCollisionEvents(gameObject, collisionEvents);
		
		if (numCollisionEvents > 0) {
			// Caliber and damage are looked up by the particle GameObject's name.
			float caliber = WeaponDamage.GetCaliber(other.name);
			
			if (soundWhenHit != null) {
				soundWhenHit.HitWith(caliber);
			}
			
			Vector3 bulletDir = (other.transform.position - Camera.main.transform.position);
			
			// True when the direction from the camera to the emitter is angularly closer to the
			// camera's left axis than to its right axis.
			bool isRight =  Vector3.Angle(Camera.main.transform.right, bulletDir) > Vector3.Angle(-Camera.main.transform.right, bulletDir);
			
			IngameHUD.Ref.ShowDamage(isRight);
			
			BattlefieldNotificationCenter.OnPlayerWasDamaged(other.transform);
			
			float damage = WeaponDamage.GetDamage(other.name);
			
			// Zero damage exits after the sound and HUD indicator have already played.
			if (damage == 0) {
				return;
			}
			
			int ownerId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
			bool shotFromGround = WeaponRegistry.IsGroundTurret(other.GetInstanceID());
			bool isDoorGunner = WeaponRegistry.IsDoorGunner(other.GetInstanceID());
			
			// Only the first collision event's intersection and collider are used, however many
			// events arrived.
			TakeDamage(damage, ownerId, collisionEvents[0].intersection, collisionEvents[0].colliderComponent.GetInstanceID(), shotFromGround, isDoorGunner);
			IngameHUD.Ref.SetHealthPercent(GetHealthPercent());

			if (!dead) {
				Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_SMALL_ARMS);
			}
		}
	}

	/// <summary>
	/// Debounce deadlines; both start at 0 so the first contact always counts.
	/// </summary>
	float nextLandingModuleCollisionTime = 0f;
	float nextNonLandingModuleCollisionTime = 0f;

	/// <summary>
	/// Record the first ground or water contact after death, which are broadcast once each.
	/// </summary>
	bool firstHitWhenDead = false;
	bool firstHitWater = false;
	//also we record any hits when helicopter is dead, to figure out how it died
	private void OnCollisionEnter(Collision collision)
	{
		//ignore helipad landing platform collisions when immunity is active
		if (collision.gameObject.layer == 16 && helicopter != null
			&& BaseHelipad.IsInsideBaseImmunity(helicopter.GetTeam(), helicopter.GetCenterPosition())) {
			return;
		}

		// Every other layer, and helipad contacts outside immunity, go through the full collision
		// processing.
		ProcessCollision(collision);
	}

	void ProcessCollision(Collision collision)
	{
		int gotLayer = collision.gameObject.layer;

		if (!dead)
		{
			if (gotLayer != LayerMask.NameToLayer("Water"))
			{
				// Local-space velocity from the model: strafe and vertical speed, plus the forward
				// movement converted into local space. The larger of this magnitude and the
				// physics relative velocity sets the collision speed.
				Vector3 relativeManualVelocity = new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0) 
					+ transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement);
				
				float collisionVelocity = Mathf.Max(collision.relativeVelocity.magnitude, relativeManualVelocity.magnitude);

				float colliDamage = 0f;

				bool broadcastCollideEvent = false;
				// On ground layers, a contact counts as landing only if every contact point
				// involves a registered landing collider; one other contact makes it non-landing.
				if (LayerMaskExtensions.Contains(Helper.GroundLayers, gotLayer)) {
					bool landingContact = false;

					foreach (ContactPoint cp in collision.contacts) {
						if (landingColliders.Contains(cp.thisCollider)) landingContact = true;
						else if (landingColliders.Contains(cp.otherCollider)) landingContact = true;
						else {
							landingContact = false;
							break;
						}
					}

					if (landingContact) {
						if (Time.time > nextLandingModuleCollisionTime) {
							broadcastCollideEvent = true;
							nextLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

							// Landing-gear damage is 0 while landing or in landing condition;
							// above 35 it is 0.15; above 17.5 it is 0.07; otherwise 0. The
							// thresholds use the model velocity, not collisionVelocity.
							if (modelBeh.GetLastPosition().landing) {
								colliDamage = 0f;
							} else if (modelBeh.InLandingCondition()) {
								colliDamage = 0f;
							} else if (relativeManualVelocity.magnitude > landingModuleDamageVelocity) {
								colliDamage = landingMaximumDamage;
							} else if (relativeManualVelocity.magnitude > (landingModuleDamageVelocity / 2)) {
								colliDamage = landingMinimumDamage;
							} else {
								colliDamage = 0f;
							}
						}
					} else {

						if (Time.time > nextNonLandingModuleCollisionTime) {
							broadcastCollideEvent = true;
							nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;
							
							if (modelBeh.GetLastPosition().landing) {
								// Landed: 0.3 plus 0.3 scaled by speed up to 30, giving 0.3 to
								// 0.6; at speed 15 this is 0.45. In flight: 0.02 plus up to 0.8,
								// giving 0.02 to 0.82.
								colliDamage = groundLandedMinimalDamage + (groundLandedMinimalDamage * Mathf.Min(collisionVelocity, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity);
							} else {
								colliDamage = groundMinimalDamage + (groundMaximumDamage * Mathf.Min(collisionVelocity, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity);
							}
						}
					
					}


				} else if (gotLayer != 14) {

					if (Time.time > nextNonLandingModuleCollisionTime) {
						broadcastCollideEvent = true;
						nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

						// Ranges from 0.4 to 1.9 of hitsMax, so an object hit at speed 20 or more
						// (about 1.4) is fatal on its own.
						colliDamage = objectMinimalDamage + (objectMaximumDamage * Mathf.Min(collisionVelocity, objectFullDamageVelocity) / objectFullDamageVelocity);
					}

				}

				if (broadcastCollideEvent) {
					OnCollisionDamage(colliDamage);

					// Converts the fraction to hit points; for example 0.45 with hitsMax 40 adds
					// 18.
					hits = hits + colliDamage * hitsMax;
				}

			}
			else if (gotLayer == LayerMask.NameToLayer("Water"))
			{
				// Water adds a full hitsMax, which guarantees the death check below passes.
				hits = hits + hitsMax; //kill
			}
			
			IngameHUD.Ref.SetHealthPercent(GetHealthPercent());

			// Collision deaths go through KillByCollision, separate from the weapon death path in
			// TakeDamage.
			if (hits >= hitsMax) // kill crash when health lower than 0%
			{
				Debug.Log("HitDetector.ProcessCollision resulted in death, last collision with = " + collision.gameObject.name);
				CombatLog.AddEvent(new CombatLog.Crash());
				KillByCollision();
			}

		} else {
			// After death, collisions only record the first water hit and the first ground hit.
			if (GameSettings.DebugModeBool)
				Debug.Log("collision with " + collision.gameObject.name + " layer " + gotLayer);
			if (gotLayer == LayerMask.NameToLayer("Water"))
			{
				if (!firstHitWater)
				{
					firstHitWater = true;
					firstHitWhenDead = true;

					// Moves the whole hierarchy to layer 13 on the first water contact.
					SetLayerRecursively(gameObject, 13);

					if (GameSettings.DebugModeBool)
						Debug.Log("First hit water!");

					BroadcastMessage("FirstHitWater", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (!firstHitWhenDead)
			{
				firstHitWhenDead = true;
				if (GameSettings.DebugModeBool)
					Debug.Log("First hit ground!");

				BroadcastMessage("FirstHitGround", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Shared by crash and map-kill deaths; it sends "Killer" with id -2 but adds no CombatLog
	/// event, and the crash caller adds its own before calling.
	/// </summary>
	void KillByCollision() 
	{
		collisionCount = 2;

		if (GameSettings.DebugModeBool)
			Debug.Log(string.Empty + transform.name + " DEAD DEAD DEAD by collision");

		dead = true;

		KillerData kd = new KillerData();
		kd.KillerID = -2;
		
		gameObject.SendMessage("Killer", kd, SendMessageOptions.RequireReceiver);
		BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// -1 means no stay timer is armed.
	/// </summary>
	float checkCollisionStayAfter = -1;
	float collisionCheckTimeout = 0.5f;

	private void OnCollisionStay(Collision collisionInfo)
	{
		// The first stay call arms a 0.5 s timer; after that, an ongoing contact is processed
		// again every 0.5 s, still subject to the damage debounce.
		if (!dead) {
			if (checkCollisionStayAfter > 0) {
				if (Time.time > checkCollisionStayAfter) {
					ProcessCollision (collisionInfo);
					checkCollisionStayAfter = Time.time + collisionCheckTimeout;
				}
			} else {
				checkCollisionStayAfter = Time.time + collisionCheckTimeout;
			}
		}
	}

	void OnCollisionExit(Collision collisionInfo) {
		// Any single exit disarms the timer, even if other contacts are still ongoing.
		checkCollisionStayAfter = -1;
	}

	/// <summary>
	/// Replaced in Awake by the LandingCenter's value.
	/// </summary>
	int touchesToLand = 2;

	//land or takeoff

	Dictionary<LandingModuleBehaviour, bool> landingModules = new Dictionary<LandingModuleBehaviour, bool> ();
	
	//in fixedUpd since events order changes frequently
	void FixedUpdate ()
	{
		if (!dead) {

			// Re-checks landing each physics step so touchdown is still caught if landing
			// condition or the relanding timeout only becomes true after the modules touched.
			if (!lastLandingStatus) {

				int touches = 0;
				foreach (bool touched in landingModules.Values) {
					if (touched) {
						touches ++;
					}
				}

				if (touches >= touchesToLand) {
					if (Time.time > relandingTimeout) {
						if (modelBeh.InLandingCondition()) {
							if (GameSettings.DebugModeBool)
								Debug.Log("ALL LANDING TOUCHDOWN on check, LandingStarted, landing touches : "+touches);
							SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
							lastLandingStatus = true;
						}
					}
				}

			}

			// Re-keys both health values at random intervals between 0.3 and 1.3 s.
			if (Time.time > nextRandomTime) {

				hits.RandomizeCryptoKey();
				hitsMax.RandomizeCryptoKey();

				nextRandomTime = Time.time + UnityEngine.Random.Range(0.3f, 1.3f);
			}
		}
	}

	bool lastLandingStatus = false;

	/// <summary>
	/// Same touchdown test as FixedUpdate, run at once when a module reports contact.
	/// </summary>
	void LandingTouched (LandingModuleBehaviour lmb)
	{
		if (!dead) {

			// The indexer also adds a module that was never registered.
			landingModules [lmb] = true;

			int touches = 0;
			foreach (bool touched in landingModules.Values) {
				if (touched) {touches ++;}
			}

			// Needs at least touchesToLand modules touching, no active landing, an expired
			// relanding timeout and the model's landing condition.
			if (touches >= touchesToLand && !lastLandingStatus) {

				if (Time.time > relandingTimeout) {

					if (modelBeh.InLandingCondition()) {
						if (GameSettings.DebugModeBool)
							Debug.Log("ALL LANDING TOUCHDOWN LandingStarted, landing touches : "+touches);
						SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
						lastLandingStatus = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Any single module leaving clears the landed status, and this runs even after death.
	/// </summary>
	void LandingLeft (LandingModuleBehaviour lmb)
	{

		landingModules [lmb] = false;

		lastLandingStatus = false;
	}

	float relandingTimeout = 0f;

	/// <summary>
	/// Blocks landing detection for notRelandIn seconds after takeoff.
	/// </summary>
	void TakeoffStarted (float notRelandIn)
	{
		relandingTimeout = Time.time + notRelandIn;

		lastLandingStatus = false;
	}

	void RegisterLandingModule (LandingModuleBehaviour lmb)
	{

		// Dictionary.Add throws if the same module registers twice.
		landingModules.Add (lmb, false);
	}

	private List<Collider> landingColliders = new List<Collider> ();

	/// <summary>
	/// Read by ProcessCollision to tell landing-gear contacts apart.
	/// </summary>
	void RegisterLandingBaseCollider (Collider col)
	{
		landingColliders.Add (col);
	}

	private void SetLayerRecursively(GameObject go, int layer) 
	{
		// Applies the layer to the object and to every descendant.
		go.layer = layer;
		foreach (Transform child in go.transform) {
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	void CheckMapBounds()
	{
		// The first call after death cancels the repeating invoke.
		if (dead)
		{
			CancelInvoke("CheckMapBounds");
			return;
		}

		Vector3 position = transform.position;

		// Leaving the kill bounds counts as a collision death; otherwise only the warning state is
		// updated.
		if (MapBound.IsOutsideKillBounds(position))
		{
			KillByCollision();
		}
		else
		{
			IsInWarningBounds = MapBound.Warning.IsOutside(position);
		}
	}

	#region Module stuff region
	/// <summary>
	/// Sorts modules into engine, fuel and rotor lists and single tail and hydraulics slots, and
	/// maps each collider to the modules on it. Damage states are fractions of
	/// moduleHealthDestroyed taken from the three tables. Modules that newly become critical are
	/// queued for GetRecentCritical.
	/// </summary>
	public class HelicopterModuleSystem
	{
		public List<HelicopterModule> engines = new List<HelicopterModule>();
		public List<HelicopterModule> fuel = new List<HelicopterModule>();
		public List<HelicopterModule> rotor = new List<HelicopterModule>();
		public HelicopterModule tail;
		public HelicopterModule hydraulics;

		/// <summary>
		/// Starts at 75 and is replaced in Prepare.
		/// </summary>
		private ObscuredFloat moduleHealthDestroyed = 75f;
		/// <summary>
		/// One collider can belong to several modules.
		/// </summary>
		public Dictionary<Collider, List<HelicopterModule>> colliderToModule = new Dictionary<Collider, List<HelicopterModule>>();
		/// <summary>
		/// First-in, first-out list of module types whose group just became critical; drained by
		/// GetRecentCritical.
		/// </summary>
		public List<HelicopterModule.HelicopterModuleType> recentlyCriticalModule = new List<HelicopterModule.HelicopterModuleType>();
		
		#region HelicopterModule static tables
		/// <summary>
		/// Thresholds as fractions of moduleHealthDestroyed. With 72, an engine enters stage 1 at
		/// 10.8, stage 2 at 20.16 and critical at 39.6.
		/// </summary>
		public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage1Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
						{ HelicopterModule.HelicopterModuleType.ENGINE, 0.15f },
			{ HelicopterModule.HelicopterModuleType.FUEL, 0.15f },
			{ HelicopterModule.HelicopterModuleType.ROTOR, 0.15f },
			{ HelicopterModule.HelicopterModuleType.TAIL, 0.20f },
			{ HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.20f }
		};
		public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage2Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
			{ HelicopterModule.HelicopterModuleType.ENGINE, 0.28f },
			{ HelicopterModule.HelicopterModuleType.FUEL, 0.28f },
			{ HelicopterModule.HelicopterModuleType.ROTOR, 0.30f },
			{ HelicopterModule.HelicopterModuleType.TAIL, 0.40f },
			{ HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.36f }
		}; 
		public static Dictionary<HelicopterModule.HelicopterModuleType, float> critStateTable = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
			{ HelicopterModule.HelicopterModuleType.ENGINE, 0.55f },
			{ HelicopterModule.HelicopterModuleType.FUEL, 0.55f },
			{ HelicopterModule.HelicopterModuleType.ROTOR, 0.60f },
			{ HelicopterModule.HelicopterModuleType.TAIL, 0.80f },
			{ HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.73f }
		};
		#endregion

		#region Add modules methods
		public void AddModule(HelicopterModule module)
		{
			// A second tail or hydraulics logs an error and replaces the first; an unknown type is
			// logged but its colliders are still mapped.
			switch (module.moduleType)
			{
				case HelicopterModule.HelicopterModuleType.ENGINE:
				{
					engines.Add(module);
				}
					break;
				case HelicopterModule.HelicopterModuleType.FUEL:
				{
					fuel.Add(module);
				}
					break;
				case HelicopterModule.HelicopterModuleType.ROTOR:
				{
					rotor.Add(module);
				}
					break;
				case HelicopterModule.HelicopterModuleType.TAIL:
				{
					if (tail != null)
						Debug.LogError("HelicopterModuleSystem: duplicate module of type " + module.moduleType + " on module " + module.name);
					tail = module;
				}
					break;
				case HelicopterModule.HelicopterModuleType.HYDRAULICS:
				{
					if (hydraulics != null)
						Debug.LogError("HelicopterModuleSystem: duplicate module of type " + module.moduleType + " on module " + module.name);
					hydraulics = module;
				}
					break;
				default:
				{
					Debug.LogError("HelicopterModuleSystem: unknown module type on " + module.name);
				}
					break;			
			}
			
			foreach (Collider col in module.colliders)
			{
				// Null collider entries are skipped.
				if (col == null)
					continue;

				if (colliderToModule.ContainsKey(col)) {
					colliderToModule[col].Add(module);
				} else {
					List<HelicopterModule> assocMods = new List<HelicopterModule>();
					assocMods.Add(module);
					colliderToModule.Add(col, assocMods);
				}
			}

			// Keeps engines ordered by the local x of their collider centers after each add.
			if (engines.Count > 1)
				engines.Sort((HelicopterModule e1, HelicopterModule e2) => e1.ColliderCenterRelative.x.CompareTo(e2.ColliderCenterRelative.x));
		}
		#endregion

		public void Prepare(float helicopterHP)
		{
			// Resets pending critical notifications.
			recentlyCriticalModule.Clear();

			// HP of 80 or more gives 72, 60 or more gives 65, anything lower gives 58; hitsMax 40
			// gives 58.
			if (helicopterHP >= 80f)
			{
				moduleHealthDestroyed = 72f;
			}
			else if (helicopterHP >= 60f)
			{
				moduleHealthDestroyed = 65f;
			}
			else
			{
				moduleHealthDestroyed = 58f;
			}
		}
		
		/// <summary>
		/// Fatal when hydraulics, the tail or any single rotor reaches moduleHealthDestroyed, or
		/// when every engine or every fuel module does. An empty engine or fuel list never counts.
		/// </summary>
		public bool HasDestroyedModules()
		{
			bool result = false;

			if (!result && hydraulics != null && (float)hydraulics.Damage >= moduleHealthDestroyed)
			{
				result = true;
			}

			if (!result && rotor.Count > 0 && rotor.Exists(em => (float) em.Damage >= moduleHealthDestroyed))
			{
				result = true;
			}
			
			if (!result && tail != null && (float)tail.Damage >= moduleHealthDestroyed)
			{
				result = true;
			}
			
			if (!result && engines.Count > 0 && engines.FindAll(em => (float) em.Damage >= moduleHealthDestroyed).Count == engines.Count)
			{
				result = true;
			}
			
			if (!result && fuel.Count > 0 && fuel.FindAll(em => (float) em.Damage >= moduleHealthDestroyed).Count == fuel.Count)
			{
				result = true;
			}

			return result;
		}
		
		/// <summary>
		/// Counts groups in critical state. An empty list counts as critical (zero matches equals
		/// zero modules), while a null tail or hydraulics does not.
		/// </summary>
		public int GetAmountOfCritedModules()
		{
			int result = 0;

			if (IsModuleCritical(hydraulics))
			{
				result++;
			}
				
			if (IsModuleCritical(rotor))
			{
				result++;
			}

			if (IsModuleCritical(tail))
			{
				result++;
			}

			if (IsModuleCritical(engines))
			{
				result++;
			}

			if (IsModuleCritical(fuel))
			{
				result++;
			}
			
			return result;
		}

		public bool IsModuleHasDamage(HelicopterModule module, float amountOfDamage = 0f)
		{
			// With the default of 0, any damage at all counts.
			return module != null && module.Damage > amountOfDamage;
		}

		public bool IsModuleHasDamage(List<HelicopterModule> moduleList, float amountOfDamage = 0f)
		{
			return moduleList != null && moduleList.Exists(m => m.Damage > amountOfDamage);
		}

		public bool IsModuleCritical(HelicopterModule module, float amountOfDamage = 0f)
		{
			return module != null && InCritState(module.moduleType, module.Damage);
		}

		public bool IsModuleCritical(List<HelicopterModule> moduleList)
		{
			// True only when every module in the list is critical, and also for an empty list.
			return moduleList != null && moduleList.FindAll(m => InCritState(m.moduleType, m.Damage)).Count == moduleList.Count;
		}
		public bool IsModuleHit(HelicopterModule module)
		{
			return module != null && InDamageGap(module.moduleType, module.Damage);
		}

		public bool IsModuleHit(List<HelicopterModule> moduleList)
		{
			// Rotors count as hit when any rotor is in the stage-1 gap. Other groups count when
			// any module is past stage 2 or all are in the stage-1 gap. The first element's type
			// picks the rule.
			if (moduleList == null || moduleList.Count == 0)
				return false;

			if (moduleList [0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR) {
				return IsAnyModuleInDamagedState (moduleList);
			} else {
				return IsAnyModuleCriticalOrAllInDamagedState (moduleList);
			}
		}

		private bool IsAnyModuleCriticalOrAllInDamagedState(List<HelicopterModule> moduleList)
		{
			return moduleList.Exists(m => IsModuleDamaged(m)) || moduleList.FindAll(m => IsModuleHit(m)).Count == moduleList.Count;
		}

		private bool IsAnyModuleInDamagedState(List<HelicopterModule> moduleList)
		{
			return moduleList.Exists(m => IsModuleHit(m));
		}

		public bool IsModuleDamaged(HelicopterModule module)
		{
			return module != null && InCriticalGap(module.moduleType, module.Damage);
		}

		public bool IsModuleDamaged(List<HelicopterModule> moduleList)
		{
			// Rotors count when any rotor is past stage 2; other groups only when all are.
			if (moduleList == null || moduleList.Count == 0) {
				return false;
			}

			if (moduleList [0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR) {
				return IsAnyModuleInCriticalState (moduleList);
			} else {
				return IsAllModulesInCriticalState (moduleList);
			}
		}

		private bool IsAllModulesInCriticalState(List<HelicopterModule> moduleList)
		{
			return moduleList.FindAll(m => IsModuleDamaged(m)).Count == moduleList.Count;
		}

		private bool IsAnyModuleInCriticalState(List<HelicopterModule> moduleList)
		{
			return moduleList.Exists(m => IsModuleDamaged(m));
		}

		private List<HelicopterModule> lastExplosionDamagedModules = new List<HelicopterModule>();

		private float GetStage1Percent(HelicopterModule.HelicopterModuleType type)
		{
			return stage1Table[type];
		}

		private float GetStage2Percent(HelicopterModule.HelicopterModuleType type)
		{
			return stage2Table[type];
		}
		
		private float GetCritPercent(HelicopterModule.HelicopterModuleType type)
		{
			return critStateTable[type];
		}
		
		private float GetDamageForCrit(HelicopterModule.HelicopterModuleType type)
		{
			return GetCritPercent(type) * moduleHealthDestroyed;
		}

		private bool InDamageGap(HelicopterModule.HelicopterModuleType type, float dam)
		{
			// Stage-1 gap: at least the stage-1 threshold and below the stage-2 threshold.
			return dam >= GetStage1Percent(type) * moduleHealthDestroyed && dam < GetStage2Percent(type) * moduleHealthDestroyed;
		}

		private bool InCriticalGap(HelicopterModule.HelicopterModuleType type, float dam)
		{
			// Includes critical damage, since there is no upper bound.
			return dam >= GetStage2Percent(type) * moduleHealthDestroyed;
		}

		private bool InCritState(HelicopterModule.HelicopterModuleType type, float dam)
		{
			return dam >= GetCritPercent(type) * moduleHealthDestroyed;
		}
		
		public bool ReceiveDamage (float damage, int colliderId, Vector3 damageIntersection, ExplosionData explosionData)
		{
			
			// Collider id 0 means no module is hit, so the result is false.
			if (colliderId != 0)
			{
				// Linear search by instance id; only the first matching collider is used.
				foreach (Collider col in colliderToModule.Keys)
				{
					if (col.GetInstanceID() == colliderId)
					{
						bool damageMade = false;
						// Every module on the collider is tried; the result is true if any took
						// damage.
						foreach (HelicopterModule module in colliderToModule[col]) {
							if (ModuleCouldBeHit (module, damageIntersection, damage))
								damageMade = true;
						}
						return damageMade;
					}
				}
			}

			return false;
		}
		
		private bool ModuleCouldBeHitExplosion(List<HelicopterModule> modules, Vector3 damageIntersection, ExplosionData explosionData)
		{
			modules.RemoveAll( m => modules.Exists( m2 => m2.moduleType == m.moduleType && Vector3.Distance(m2.ColliderCenterWorld, damageIntersection) < Vector3.Distance(m.ColliderCenterWorld, damageIntersection)));

			if (modules.Count > 0) {
				
				int damageMandatoryCrit = 0;
				
				if (explosionData.DamageMandatoryCrit > 0)
				{
					damageMandatoryCrit = explosionData.DamageMandatoryCrit;
				}
				
				bool damageMade = false;
				bool critMade = false;
				
				if (damageMandatoryCrit > 0)
				{
					foreach (HelicopterModule module in modules)
					{
						if (InCritState(module.moduleType, module.Damage))
						{
							continue;
						}
						
						AddDamageToModule(module, GetDamageForCrit(module.moduleType));
						damageMade = true;
						critMade = true;
						
						damageMandatoryCrit--;
						if (damageMandatoryCrit <= 0)
						{
							break;
						}
					}
				}
				else
				{						
					float affectChance = Math.Min(0.5f, 1f / modules.Count);

					float defDamage = (explosionData.DamagePercent > 0.0f ? moduleHealthDestroyed * explosionData.DamagePercent / 100f : explosionData.OriginalDamage);

					
					foreach (HelicopterModule module in modules)
					{
						if (InCritState(module.moduleType, module.Damage))
						{
							continue;
						}

						if (module.fullDamageFromCollider) {

							//calc min distance to proper hit zone
							float minDistance = 1000f;
							foreach (Collider moduleCollider in module.colliders) {
								float currentDistance = Vector3.Distance(moduleCollider.ClosestPointOnBounds (damageIntersection), damageIntersection);
							
								if (currentDistance < minDistance) {
									minDistance = currentDistance;
								}
							}
							
							//apply proc chance to exclude another modules or whatever
							if (UnityEngine.Random.Range (0f, 1f) < affectChance) {
								
								float damageByDistance = defDamage * (1 - minDistance / explosionData.DamageRadius);
								
								AddDamageToModule(module, damageByDistance);
								damageMade = true;
							}
							
						} else {

							float distanceToCollider = Vector3.Distance(damageIntersection, module.ModuleHeartWorld) - explosionData.DamageRadius;
							
							float damagePow = 1f;

							if (distanceToCollider > module.partialDamageRadius)
							{
								continue;
							}
							else
							{
								damagePow = 1f;
							}

							//apply proc chance to exclude another modules or whatever
							if (UnityEngine.Random.Range (0f, 1f) < affectChance) {

								float finalDistance = distanceToCollider - module.partialDamageRadius;
								float damageByDistance = defDamage * (1f - finalDistance / explosionData.DamageRadius) / 2f; //min 50% = 1 / 2
								
								float finalDamage = damagePow * damageByDistance;
								
								AddDamageToModule(module, finalDamage);
								
								damageMade = true;
							}


						}
						
					}
				}


				return damageMade;
				
			}	
			
			return false;
		}

		private bool ModuleCouldBeHit(HelicopterModule module, Vector3 damageIntersection, float damage)
		{
			// Modules already critical take no more damage.
			if (InCritState(module.moduleType, module.Damage)) // we dont need to damage critical modules
			{
				return false;
			}
			
			if (module.fullDamageFromCollider)
			{
				AddDamageToModule(module, damage);
				return true;
			}
			else
			{
				// Partial-damage modules take the full amount only when the hit lies within
				// partialDamageRadius of the module heart.
				float distanceToCollider = Vector3.Distance(damageIntersection, module.ModuleHeartWorld);
				if (distanceToCollider > module.partialDamageRadius)
				{
					return false;
				}
				else
				{
					float dmgPower = 1f;
					float finalDamage = dmgPower * damage;
					AddDamageToModule(module, finalDamage);
					return true;
				}
			}
		}
		
		/// <summary>
		/// Group-level check: rotor, engine and fuel use the all-critical list rule.
		/// </summary>
		private bool IsModuleCritical(HelicopterModule.HelicopterModuleType moduType)
		{
			switch (moduType)
			{
			case HelicopterModule.HelicopterModuleType.ROTOR:
				{
					return IsModuleCritical(rotor);
				}
				
			case HelicopterModule.HelicopterModuleType.TAIL:
				{
					return IsModuleCritical(tail);
				}
				
			case HelicopterModule.HelicopterModuleType.ENGINE:
				{
					return IsModuleCritical(engines);
				}

			case HelicopterModule.HelicopterModuleType.FUEL:
				{
					return IsModuleCritical(fuel);
				}
				
			case HelicopterModule.HelicopterModuleType.HYDRAULICS:
				{
					return IsModuleCritical(hydraulics);
				}
				
			default:
				{
					Debug.LogError("HelicopterModuleSystem.IsModuleTypeInDamagedState unknown moduleType = " + moduType);
				}
					break;
			}

			return false;
		}	

		private void AddDamageToModule(HelicopterModule module, float damage)
		{
			// Queues a type only when this damage moves the whole group into critical. Example:
			// with two engines and one already critical, the second crossing its threshold queues
			// ENGINE.
			bool wasCritical = IsModuleCritical(module.moduleType);
			module.AddDamage(damage);
			if (!wasCritical && IsModuleCritical(module.moduleType)) {
				recentlyCriticalModule.Add(module.moduleType);
			}
		}

		/// <summary>
		/// Clears the first damaged group in the order tail, hydraulics, rotor, fuel, engines; one
		/// group per call, with every module in a list group wiped.
		/// </summary>
		public void FixRandomModule()
		{
			if (tail != null && IsModuleHasDamage(tail)) {
				tail.WipeDamage();
				return;
			}

			if (hydraulics != null && IsModuleHasDamage(hydraulics)) {
				hydraulics.WipeDamage();
				return;
			}
			
			if (rotor != null && IsModuleHasDamage(rotor)) {
				rotor.ForEach(m => m.WipeDamage());
				return;
			}
			
			if (fuel != null && IsModuleHasDamage(fuel)) {
				fuel.ForEach(m => m.WipeDamage());
				return;
			}
			
			if (engines != null && IsModuleHasDamage(engines)) {
				engines.ForEach(m => m.WipeDamage());
				return;
			}
		}
	
		public bool HasRecentCriticalModules ()
		{
			return recentlyCriticalModule.Count > 0;
		}

		public HelicopterModule.HelicopterModuleType GetRecentCritical ()
		{
			// Removes and returns the oldest queued type. When the queue is empty it logs an error
			// and returns UNKNOWN, so callers should check HasRecentCriticalModules first.
			if (recentlyCriticalModule.Count > 0) {
				HelicopterModule.HelicopterModuleType toRet = recentlyCriticalModule[0];
				recentlyCriticalModule.RemoveAt(0);
				return toRet;
			}

			Debug.LogError("HelicopterModuleSystem.GetRecentCritical no recent critical!");
			return HelicopterModule.HelicopterModuleType.UNKNOWN;
		}
	}
	#endregion
}
