/*
 * Reports particle hits on a remote helicopter to the player who owns it. Collisions count only
 * from particles whose shooter has a helicopter base in its parents. The event buffer grows to the
 * emitter's safe size and is reused. Caliber and damage are looked up by the particle object's
 * name, and zero damage is dropped. The first collision's point and collider go out as a shot
 * request with the local player's id.
 */
using System;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.Client
{
	public class HitRemoteDetector : MonoBehaviour
	{
		public void SetRemoteHelicopter(PhotonRemoteHelicopter heli)
		{
			this.helicopter = heli;
		}

		private void OnParticleCollision(GameObject other)
		{
			// No shot request is sent before a remote helicopter is assigned, nor in offline play.
			if (this.helicopter == null || JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay)
			{
				return;
			}
			if (other.GetComponentInParent<PhotonHelicopterBase>() == null)
			{
				Debug.Log("non helicopter damage ignored.", this);
				return;
			}
			int safeCollisionEventSize = other.GetComponent<ParticleSystem>().GetSafeCollisionEventSize();
			if (this.collisionEvents.Length < safeCollisionEventSize)
			{
				// The buffer only grows, so later hits reuse it without allocating.
				this.collisionEvents = new ParticleCollisionEvent[safeCollisionEventSize];
			}
			if (other.GetComponent<ParticleSystem>().GetCollisionEvents(base.gameObject, this.collisionEvents) <= 0)
			{
				return;
			}
			float caliber = WeaponDamage.GetCaliber(other.name);
			float damage = WeaponDamage.GetDamage(other.name);
			if (Math.Abs(damage) < float.Epsilon)
			{
				return;
			}
			// Only the first collision event is sent, even when several occurred.
			this.TakeDamageFromGun(caliber, other.transform.position, damage, this.collisionEvents[0].intersection, this.collisionEvents[0].colliderComponent.GetInstanceID(), PhotonStarter.Ref.LocalPlayerId());
		}

		private void TakeDamageFromGun(float caliber, Vector3 origin, float amount, Vector3 damageIntersection, int colliderId, int shooterObjectId)
		{
			int actorId = this.helicopter.GetActorId();
			PhotonStarter.Ref.SendShotRequestToActor(actorId, caliber, origin, amount, damageIntersection, colliderId, shooterObjectId);
		}

		private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];

		public PhotonRemoteHelicopter helicopter;
	}
}
