/*
 * Tracks damage on a destructible object and swaps it for its ubit replacement when accumulated
 * hits reach hitsToDeath, or swaps back on revive. Particle hits, collisions, blasts and external
 * calls all produce a new hits total that goes to ProcessHealth. ProcessHealth detects crossing
 * the threshold, reports death or remaining health upward once a capture point has enabled
 * reporting, and then calls GetRekt or UnRekt. On armored objects, damage is scaled by 0, 0.33 or
 * 1 depending on which armor face points toward the source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]
public class SwapOnCollision : MonoBehaviour
{
	[SkipRename]
	[Header("Убитый объект")]
	public GameObject ubit;
	[SkipRename]
	[Header("Обозначать как мишень")]
	public bool isTarget;

	[SkipRename]
	[Header("Команда для мишени")]
	public int targetTeam;

	[SkipRename]
	[Header("Есть ли бронь")]
	public bool hasArmor;
	[SkipRename]
	[Header("Броня лицо")]
	public ArmorValue armorFront;
	[SkipRename]
	[Header("Броня бочок")]
	public ArmorValue armorSide;
	[SkipRename]
	[Header("Броня сзади")]
	public ArmorValue armorBack;
	[SkipRename]
	[Header("Броня крыша")]
	public ArmorValue armorTop;

	[SkipRename]
	[Header("Число жизней")]
	public int hitsToDeath = 10;

	/// <summary>
	/// Set only by CapturePointInCharge. Until then ProcessHealth sends no messages, and
	/// ShouldShowHitMarker depends on armor alone.
	/// </summary>
	bool report; // should this object report about hits to building manager

	int lastOffenderId; // player id who destroyed this one

	/// <summary>
	/// Holds accumulated damage, not remaining health; the object is dead once this reaches
	/// hitsToDeath.
	/// </summary>
	float hits;

	void Start ()
	{
		if (hasArmor) ApplyArmorProfile();
	}

	void ApplyArmorProfile()
	{
		if (name == string.Empty) return;

		// Profiles are looked up by the GameObject name. A found profile replaces hitsToDeath and
		// all four inspector armor values.
		GameData.ArmorUnitProfile profile = GameData.FindArmorProfile(name);
		if (profile == null)
		{
			Debug.LogFormat("NOT FOUND armor profile for {0}", this.name);
			return;
		}

		hitsToDeath = (int) profile.health;
		armorFront = profile.armorFront;
		armorSide = profile.armorSide;
		armorBack = profile.armorBack;
		armorTop = profile.armorTop;
	}

	public void RegisterTarget ()
	{
		MatchLogic.Instance.SkyScanner.VehicleChanged(this.transform, targetTeam);
	}

	public void CapturePointInCharge (GameObject gob)
	{ // send info each time capture point wakes and ask about it
		report = true;
		gob.SendMessage("BuildingSwapOnCollision", this);
		HelicopterLoader.Ref.RegisterMapObject(gameObject);
	}

	public void RestoreHealthTo(int percent)
	{
		// Converts a health percent into a damage total. For example, hitsToDeath 10 and percent
		// 70 give 10 - 7 = 3 hits; integer division truncates. noreport keeps the restore from
		// being reported.
		int newhits = hitsToDeath - percent * hitsToDeath / 100;

		ProcessHealth(newhits, null, true, false);
	}

	void Alert()
	{
		Map.BuildingDeadInternally(gameObject.GetInstanceID());
	}

	public void RevivedExternally()
	{
		// Zero hits means full health, so ProcessHealth revives a dead object.
		ProcessHealth(0, null, false, false);
	}

	public void DeadExternally()
	{
		// Acts only on a living object. It sets hits directly and bypasses ProcessHealth, so the
		// upward message is BuildingIsDeadByNetwork instead of BuildingIsDead.
		if (hits < hitsToDeath)
		{
			hits = hitsToDeath;
			GetRekt();
			if (report) SendMessageUpwards("BuildingIsDeadByNetwork", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// A collision with a layer 11 object deals a full hitsToDeath, which kills from any
		// non-negative damage total.
		if (collision.gameObject.layer == 11)
		{
			ReceiveDamage(hitsToDeath);
		}
		else
		{
			ReceiveDamage(GetDamage(collision.gameObject.name));
		}
	}

	void OnParticleCollision(GameObject other)
	{
		if (!IsAlive()) return;
		
		float dmg = GetDamage(other.name);
		// Zero damage returns early, so neither the hit marker nor lastOffenderId changes.
		if (dmg == 0) return;

		float coef = 1;
		if (this.hasArmor)
		{
			float cal = GetCaliber(other.name);
			float topAngle = GetTopAngleTo(other.transform.position);
			float angle = GetRelativeAngleTo(other.transform.position);
			coef = GetPenetrationCoef(topAngle, angle, cal);
		}

		// A coefficient of 0 means the armor stopped the round, so no offender, hit marker or
		// damage is recorded.
		if (coef > 0)
		{
			lastOffenderId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
			bool door = WeaponRegistry.IsDoorGunner(other.GetInstanceID());
			
			if (lastOffenderId == PhotonStarter.Ref.LocalPlayerId() && ShouldShowHitMarker())
				IngameHUD.Ref.HitConfirmed(false);

			ReceiveDamage(coef * dmg, null, door);
		}
	}

	public void MissileBlastDamage (ExplosionData data)
	{
		if (!IsAlive()) return;

		float coef = 1f;		
		// A zero SourcePosition skips the armor check, and the blast deals full damage.
		if (hasArmor && data.SourcePosition != Vector3.zero)
		{
			var topAngle = GetTopAngleTo(data.SourcePosition);
			var angle = GetRelativeAngleTo(data.SourcePosition);

			var armorpen = data.ArmorPenetration;
			coef = GetPenetrationCoef(topAngle, angle, armorpen);
		}

		var dmg = data.Damage;
		var realdamage = coef * dmg;

		if (realdamage > 0)
		{
			this.lastOffenderId = data.OwnerID;

			if (lastOffenderId == PhotonStarter.Ref.LocalPlayerId() && ShouldShowHitMarker())
				IngameHUD.Ref.HitConfirmed(false);

			ReceiveDamage(realdamage, data);
		}
	}

	public void ReceiveKillingBlow()
	{
		if (!IsAlive()) return;

		// Clears the offender ID and adds hitsToDeath + 1, which kills from any non-negative
		// damage total.
		lastOffenderId = 0;
		ReceiveDamage(hitsToDeath + 1);
	}
	
	void ReceiveDamage(float damage, ExplosionData explosion = null, bool byDoorgunner = false)
	{
		float newhits = hits + damage;
		ProcessHealth(newhits, explosion, false, byDoorgunner);
	}

	float GetDamage(string namefrom)
	{
		return WeaponDamage.GetDamage(namefrom);
	}

	float GetCaliber(string namefrom)
	{
		return WeaponDamage.GetCaliber(namefrom);
	}

	float GetTopAngleTo(Vector3 position)
	{
		// The direction to the source is taken in local space, so the angle is measured from the
		// object's own up axis.
		Vector3 dir = transform.InverseTransformDirection(position - transform.position);

		float topAngle = Vector3.Angle(Vector3.up, dir);
		return topAngle;
	}

	float GetRelativeAngleTo(Vector3 position)
	{
		Vector3 dir = transform.InverseTransformDirection(position - transform.position);
		float angle = Vector3.Angle(Vector3.forward, dir);
		float dirangle = Vector3.Angle(Vector3.right, dir);
		// Vector3.Angle gives the angle to forward in the range 0 to 180, and the sign comes from
		// the right axis: the angle is negated when the source is more than 90° from right. For
		// example, a source directly to the left is 90° from forward and 180° from right, which
		// gives -90.
		angle *= (dirangle > 90 ? -1 : 1);
		return angle;
	}

	float GetPenetrationCoef(float topAngle, float relativeAngle, float ammoCaliber)
	{
		// Top armor applies when the source is within 45° of local up. Otherwise a relative angle
		// beyond ±135 uses rear armor, within ±45 uses front armor, and anything else uses side
		// armor. For example, topAngle 60 with relative angle -100 uses side armor.
		if (topAngle < 45)
		{
			return GetPenetrationCoefByCaliber(armorTop, ammoCaliber);
		}

		if (Mathf.Abs(relativeAngle) > 135)
		{
			return GetPenetrationCoefByCaliber(armorBack, ammoCaliber);
		}
		
		if (Mathf.Abs(relativeAngle) < 45)
		{
			return GetPenetrationCoefByCaliber(armorFront, ammoCaliber);
		}

		if (relativeAngle > 0)
		{
			return GetPenetrationCoefByCaliber(armorSide, ammoCaliber);
		}
		else
		{
			return GetPenetrationCoefByCaliber(armorSide, ammoCaliber);
		}
	}

	float GetPenetrationCoefByCaliber(ArmorValue armor, float caliber)
	{
		// A caliber at or below armor.full is fully stopped; at or below armor.none it deals a
		// third; above both it deals full damage. For example, full 20, none 40 and caliber 30
		// give 0.33.
		if (armor.full >= caliber)
		{
			return 0;
		}

		if (armor.none >= caliber)
		{
			return 0.33f;
		}

		return 1;
	}

	void ProcessHealth (float newhits, ExplosionData explosion = null, bool noreport = false, bool byDoorgunner = false)
	{
		bool die = false;
		bool revive = false;
		// Only crossing hitsToDeath changes state: die when a living total reaches it, and revive
		// when a dead total drops below it. Staying on the same side only updates hits.
		if (hits >= hitsToDeath)
		{
			if (newhits < hitsToDeath) revive = true;
		}
		else
		{
			if (newhits >= hitsToDeath) die = true;
		}

		hits = newhits;

		if (!noreport && report)
		{
			// Reports describe the new total. Death data carries the offender and, for mortar
			// explosions, the supplier. Otherwise BuildingDamage receives the remaining health as
			// a percent; for example, hits 3 of 10 sends 70.
			if (hits >= hitsToDeath)
			{
				var data = new DeathData
							{
								OffenderId = lastOffenderId,
								ShotByDoorgunner = byDoorgunner
							};

				if (explosion != null && explosion.Source == ExplosionData.ExplosionSource.Mortar)
				{
					data.ShotFromMortar = true;
					data.SupplierId = explosion.SupplierID;
				}
				
				SendMessageUpwards("BuildingIsDead", data, SendMessageOptions.DontRequireReceiver);
				if (PhotonStarter.Ref != null)
					PhotonStarter.Ref.SendBuildingDead(transform.position);
			}
			else
				SendMessageUpwards("BuildingDamage", 100-(int)(100f*hits/hitsToDeath), SendMessageOptions.DontRequireReceiver);
		}

		if (revive)
		{
			UnRekt();
		}

		if (die)
		{
			GetRekt();
		}
	}

	public bool IsAlive ()
	{
		return hits < hitsToDeath;
	}

	public bool ShouldShowHitMarker()
	{
		return hasArmor || report == true;
	}

	/// <summary>
	/// Reverses GetRekt: it registers the object as a target again, re-enables the parent's
	/// colliders, hides ubit and shows this object, all at once instead of a frame later.
	/// </summary>
	void UnRekt()
	{
		if (isTarget) MatchLogic.Instance.SkyScanner.VehicleChanged(this.transform, targetTeam);

		Transform par = transform.parent;
		if (par != null)
		{
			foreach (Collider c in par.GetComponents<Collider>())
				c.enabled = true;
		}

		ubit.SetActive(false);
		gameObject.SetActive(true);
	}

	void GetRekt()
	{
		if (isTarget) MatchLogic.Instance.SkyScanner.Remove(this.transform);

		Transform par = transform.parent;
		if (par != null)
		{
			foreach (Collider c in par.GetComponents<Collider>())
				c.enabled = false;
		}

		// The swap waits one frame in the coroutine, so the rest of the current frame still runs
		// with this object active.
		StartCoroutine(WaitThenSetAliveTo(false));
	}
	
	IEnumerator WaitThenSetAliveTo(bool alive)
	{
		yield return null;
		ubit.SetActive(!alive);
		gameObject.SetActive(alive);
	}
	
	/// <summary>
	/// Clears autodestruct on the legacy animator of tra and of every descendant.
	/// </summary>
	void DisableAutodestructRecursively(Transform tra)
	{
		ParticleAnimator pa = tra.GetComponent<ParticleAnimator>();
		if (pa != null) pa.autodestruct = false;
		
		foreach (Transform d in tra)
			DisableAutodestructRecursively(d);
	}
	
	/// <summary>
	/// Clears live particles from both legacy emitters and ParticleSystems throughout the subtree,
	/// without changing whether they emit.
	/// </summary>
	void RefreshEffectsRecursively(Transform tra)
	{
		ParticleEmitter pe = tra.GetComponent<ParticleEmitter>();
		if (pe != null) pe.ClearParticles();
		
		var ps = tra.GetComponent<ParticleSystem>();
		if (ps != null) ps.Clear();
		
		foreach (Transform d in tra)
			RefreshEffectsRecursively(d);
	}
}
