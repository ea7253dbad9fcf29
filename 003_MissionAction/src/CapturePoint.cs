/*
 * Keeps a capture point's dependent objects, anti-aircraft registration and building health in
 * step with how many soldiers hold it. The overridden population handlers switch on as many
 * activateOnCapture objects as there are soldiers inside. They add or remove this transform in the
 * match SkyScanner and broadcast Operational or NotOperational to this object and its children. A
 * SwapOnCollision handed in through BuildingSwapOnCollision links building health and soldier
 * count both ways: population changes restore its health, while BuildingDamage and BuildingIsDead
 * reduce the soldiers. healthPercent is the state shared between the two directions.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Events;

[SkipRename]
public class CapturePoint : SoldierPosition
{
	[Serializable]
	[SkipRename]
	public class PointWasCaptured : UnityEvent<CapturePoint, int>
	{
	}

	[SkipRename]
	public GameObject[] activateOnCapture;

	private SwapOnCollision swapScript;

	[SkipRename]
	public PointWasCaptured OnPointWasCaptured = new CapturePoint.PointWasCaptured();

	/// <summary>
	/// Runs from 0 to 100 and tracks how full the point is. BuildingDamage reads the old value
	/// before overwriting it so it can size the suppression effect.
	/// </summary>
	private int healthPercent = 100;

	protected override void PostStart()
	{
		foreach (GameObject gameObject in this.activateOnCapture)
		{
			gameObject.SetActive(false);
		}
		if (this.soldiersInside > 0)
		{
			// A point that starts occupied runs the capture setup half a second after start
			// instead of at once.
			base.Invoke("SoldierPopulationIncreased", 0.5f);
		}
		base.BroadcastMessage("CapturePointInCharge", base.gameObject, SendMessageOptions.DontRequireReceiver);
	}

	protected override void SoldierPopulationClear()
	{
		base.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
		Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
		if (this.swapScript != null)
		{
			this.healthPercent = 100;
			this.swapScript.RestoreHealthTo(this.healthPercent);
		}
		foreach (GameObject gameObject in this.activateOnCapture)
		{
			gameObject.SetActive(false);
		}
	}

	protected override void SoldierPopulationIncreased()
	{
		// Team 0 counts as unowned, so soldiers without a team do not register the point as
		// anti-aircraft.
		if (this.soldiersInside == 0 || this.team == 0)
		{
			Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
		}
		else
		{
			Singleton<MatchLogic>.Instance.SkyScanner.AntiaircraftChanged(base.transform, this.team);
			this.OnPointWasCaptured.Invoke(this, this.team);
			if (this.activateOnCapture != null && this.activateOnCapture.Length > 0)
			{
				int i = 0;
				// Example: 3 soldiers and 5 objects light the first 3. Objects past the count are
				// not switched off here.
				int num = Mathf.Min(this.soldiersInside, this.activateOnCapture.Length);
				while (i < num)
				{
					this.activateOnCapture[i].SetActive(true);
					i++;
				}
			}
			if (this.swapScript != null)
			{
				// Integer division: 2 of 3 soldiers gives 200 / 3 = 66.
				this.healthPercent = 100 * this.soldiersInside / this.soldiersMax;
				this.swapScript.RestoreHealthTo(this.healthPercent);
			}
			base.BroadcastMessage("Operational", this.team, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected override void SoldierPopulationDecreasedExternally()
	{
		for (int i = 0; i < this.activateOnCapture.Length; i++)
		{
			// Objects with an index below the soldier count are turned on and the rest off, so the
			// array mirrors the reduced count.
			this.activateOnCapture[i].SetActive((i < this.soldiersInside) ? true : false);
		}
		if (this.soldiersInside == 0)
		{
			Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			base.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
		}
		if (this.swapScript != null)
		{
			this.healthPercent = 100 * this.soldiersInside / this.soldiersMax;
			this.swapScript.RestoreHealthTo(this.healthPercent);
		}
	}

	/// <summary>
	/// Re-sends the operational state and scanner registration without touching objects or health.
	/// </summary>
	public override void ReEvaluate()
	{
		if (this.soldiersInside == 0)
		{
			Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			base.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
		}
		else if (this.soldiersInside > 0)
		{
			Singleton<MatchLogic>.Instance.SkyScanner.AntiaircraftChanged(base.transform, this.team);
			base.BroadcastMessage("Operational", this.team, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void BuildingSwapOnCollision(SwapOnCollision soc)
	{
		this.swapScript = soc;
		if (this.swapScript != null)
		{
			// Profiles are pushed only when a real SwapOnCollision arrives.
			this.ApplyHealthProfile();
			this.ApplyGunTurretProfile();
		}
	}

	public void ProduceSuicide()
	{
		if (this.swapScript != null)
		{
			this.swapScript.ReceiveKillingBlow();
		}
	}

	private void ApplyHealthProfile()
	{
		GameData.AAHealthProfile aahealthProfile = GameData.FindAAHealthProfile();
		if (aahealthProfile == null)
		{
			return;
		}
		// The profile health is a float and is truncated to a whole number of hits.
		this.swapScript.hitsToDeath = (int)aahealthProfile.health;
	}

	private void ApplyGunTurretProfile()
	{
		GameData.GunTurretProfile gunTurretProfile = GameData.FindGunTurretProfile();
		if (gunTurretProfile == null)
		{
			return;
		}
		this.swapScript.gameObject.BroadcastMessage("ApplyGunTurretProfile", gunTurretProfile, SendMessageOptions.DontRequireReceiver);
	}

	public void BuildingDamage(int percent)
	{
		if (this.team > 0)
		{
			int num = this.healthPercent - percent;
			// The drop is capped at 30 points and scaled to 0–100. Example: healthPercent 100 and
			// percent 80 gives a drop of 20 and a suppression of 66.7, while a drop of 30 or more
			// gives 100.
			float num2 = 100f * Mathf.Min((float)num, 30f) / 30f;
			base.BroadcastMessage("SuppressionEvent", num2, SendMessageOptions.DontRequireReceiver);
			this.healthPercent = percent;
			int num3 = this.soldiersInside;
			// Soldiers the damaged building can still hold, rounded up. Example: soldiersMax 4 and
			// percent 60 gives ceil(2.4) = 3, so with 4 inside the first 3 objects stay on.
			int num4 = Mathf.CeilToInt((float)this.soldiersMax * (float)percent / 100f);
			if (num4 < num3)
			{
				if (this.activateOnCapture != null && this.activateOnCapture.Length > 0)
				{
					int i = 0;
					int num5 = this.activateOnCapture.Length;
					while (i < num5)
					{
						if (i < num4)
						{
							this.activateOnCapture[i].SetActive(true);
						}
						else
						{
							this.activateOnCapture[i].SetActive(false);
						}
						i++;
					}
				}
				if (num4 == 0)
				{
					Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
					base.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
				}
				// Runs last, after objects and the scanner already reflect the new count.
				this.SoldiersDecreasedLocally(num4);
			}
		}
	}

	public void BuildingIsDeadByNetwork()
	{
	}

	public void BuildingIsDead(DeathData deathData)
	{
		// An empty point skips the cleanup, but the game mode is still told the object was
		// destroyed.
		if (this.soldiersInside > 0)
		{
			Singleton<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			if (this.activateOnCapture != null && this.activateOnCapture.Length > 0)
			{
				int i = 0;
				int num = this.activateOnCapture.Length;
				while (i < num)
				{
					this.activateOnCapture[i].SetActive(false);
					i++;
				}
			}
			base.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
			// Combat log entries are written only when the local actor fired the killing shot.
			if (deathData.OffenderId == Battlefield.ActorId())
			{
				CombatLog.AddEvent(new CombatLog.FragAA(this.team)
				{
					wasPainted = this.IsPainted(),
					byMortar = deathData.ShotFromMortar
				});
				// A supply credit is added when a mortar shot came from another player's supply,
				// that player had not painted the point, and the point belongs to the current
				// enemy team.
				if (deathData.ShotFromMortar && deathData.SupplierId != Battlefield.ActorId() && !this.IsPaintedBy(deathData.SupplierId) && this.team == PlayerData.CurrentEnemyTeam)
				{
					CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
				}
			}
			this.SoldiersDecreasedLocally(0);
		}
		GameModeManager.OnObjectWasDestroyed(base.gameObject, deathData.OffenderId);
	}
}
