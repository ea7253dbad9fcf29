/*
 * Plain data for one explosion: its damage, radius, source and owner. It is passed to damaged
 * objects through SendMessage.
 */
using CombatHelicopters.Photon;
using UnityEngine;

public class ExplosionData {
	public enum ExplosionSource {
		NotSpecified,
		Rocket,
		ATGM,
		Missile,
		ManpadMissile,
		Mortar,
		ExplosiveRound,
		BigGunRound,
		ExplosiveRoundDirectHit,
		MissileBlast
	}

	public float Damage;
	public float OriginalDamage;
	public float DamagePercent;
	public float ArmorPenetration = 100f;
	public int DamageMandatoryCrit = 0;

	public int ColliderInstanceID = 0;
	public int OwnerID = -1;
	public int SupplierID = -1;

	public Vector3 Position = Vector3.zero;
	public Vector3 SourcePosition = Vector3.zero;

	public bool ShotFromGround = false;

	/// <summary>
	/// A hit confirmation is shown only for damage the local player caused that was not fired from
	/// the ground.
	/// </summary>
	public bool ShowHitConfirmed() {
		return !ShotFromGround && OwnerID == PhotonStarter.Ref.LocalPlayerId();
	}
	public bool IsDoorGunner;

	public float DamageRadius;
	public ExplosionSource Source;
	public bool DirectHit;
}
