/*
 * Links a soldier-held position to its anti-aircraft role. As the base class reports soldiers
 * arriving, leaving or being cleared, it toggles per-team soldier objects, adds the transform to
 * or removes it from SkyScanner, and broadcasts Operational or NotOperational to children. Once a
 * building is linked, health and occupancy feed each other: soldier changes set building health,
 * and BuildingDamage turns lost health into fewer soldiers.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using JEM.Unity.Common;
using CombatHelicopters.Common;

[SkipRename]
public class CapturePoint : SoldierPosition {

	/// <summary>
	/// Soldier objects used while team 1 holds the point; activateOnCaptureB serves every other
	/// team.
	/// </summary>
	[SkipRename]
    public GameObject[] activateOnCapture;
    public GameObject[] activateOnCaptureB;

	/// <summary>
	/// Set only through BuildingSwapOnCollision; while null, health syncing and ProduceSuicide do
	/// nothing.
	/// </summary>
	private SwapOnCollision swapScript;

	//0 - 100
	private int healthPercent = 100;

	[System.Serializable]
	[SkipRename]
	public class PointWasCaptured : UnityEngine.Events.UnityEvent<CapturePoint, int> {}
	
	[SkipRename]
	public PointWasCaptured OnPointWasCaptured = new PointWasCaptured();

	/// <summary>
	/// Hides every soldier object in both arrays first; if soldiers are already inside, the
	/// increase handler runs half a second later to apply the occupancy.
	/// </summary>
	protected override void PostStart()
	{
		if (this.activateOnCapture != null) {
			foreach(GameObject g in this.activateOnCapture) {
				g.SetActive(false);
			}
		}
		if (this.activateOnCaptureB != null) {
			foreach(GameObject g in this.activateOnCaptureB) {
				g.SetActive(false);
			}
		}

		if (this.soldiersInside > 0) {
			this.Invoke("SoldierPopulationIncreased", 0.5f);
		}

		this.BroadcastMessage("CapturePointInCharge", this.gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Returns the point to empty: stops operation, leaves SkyScanner, restores the linked building
	/// to full health and hides all soldier objects.
	/// </summary>
	protected override void SoldierPopulationClear()
	{
		this.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);

		MatchLogic.Instance.SkyScanner.Remove(this.transform);

		if (swapScript != null) {
			healthPercent = 100;
			swapScript.RestoreHealthTo( healthPercent );
		}
        
		if (this.activateOnCapture != null) {
			foreach(GameObject g in this.activateOnCapture) {
				g.SetActive(false);
			}
		}
		if (this.activateOnCaptureB != null) {
			foreach(GameObject g in this.activateOnCaptureB) {
				g.SetActive(false);
			}
		}
	}
	
	protected override void SoldierPopulationIncreased()
	{
		// Team 0 counts as no owner, so such a point raises no capture event and activates
		// nothing.
		if (this.soldiersInside == 0 || this.team == 0) {
			//Independent nations do not have their aircraft
			MatchLogic.Instance.SkyScanner.Remove(this.transform);
			return;
		}
		
		if (MatchLogic.Instance.SkyScanner != null) {
			MatchLogic.Instance.SkyScanner.AntiaircraftChanged(this.transform, (EnhancedNationTeam)this.team);
		}

		OnPointWasCaptured.Invoke(this, this.team);

		// Activates the first soldiersInside entries, at most as many as the array
		// holds.
		var activateArray = this.GetCurrentActivateArray();
        if (activateArray != null && activateArray.Length > 0)
        {
            int i, n = Mathf.Min(this.soldiersInside, activateArray.Length);
            for (i = 0; i < n; ++i)
            {
                activateArray[i].SetActive(true);
            }
        }

		if (swapScript != null) {
            // Health follows occupancy with integer division: 3 of 4 soldiers gives 75, 1 of 3
            // gives 33.
            this.healthPercent = 100 * this.soldiersInside / this.soldiersMax;
			swapScript.RestoreHealthTo( healthPercent );
		}
			
		this.BroadcastMessage("Operational", this.team, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Shows only the entries below the new count: with 2 inside and 4 entries, entries 0 and 1
	/// stay active and 2 and 3 are hidden.
	/// </summary>
	protected override void SoldierPopulationDecreasedExternally()
	{
        var activateArray = this.GetCurrentActivateArray();

        int i, n = activateArray.Length;
        for (i = 0; i < n; ++i)
        {
            activateArray[i].SetActive(i < this.soldiersInside);
        }
		
		if (this.soldiersInside == 0) {
			MatchLogic.Instance.SkyScanner.Remove(this.transform);
			
			this.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
		}
	
		if (swapScript != null) {
            this.healthPercent = 100 * this.soldiersInside / this.soldiersMax;
			swapScript.RestoreHealthTo( healthPercent );
		}
	}
	
	/// <summary>
	/// Re-announces state without touching soldier objects or health; unlike
	/// SoldierPopulationIncreased, it registers an occupied point even when its team is 0.
	/// </summary>
	public override void ReEvaluate()
	{
		if (this.soldiersInside == 0) {
			MatchLogic.Instance.SkyScanner.Remove(this.transform);
			
			this.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
			return;
		}
	
		if (this.soldiersInside > 0) {
			MatchLogic.Instance.SkyScanner.AntiaircraftChanged(this.transform, (EnhancedNationTeam)this.team);
			
			this.BroadcastMessage("Operational", this.team, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Links the building that drives this point, then applies the AA health and gun turret
	/// profiles from GameData to it.
	/// </summary>
	public void BuildingSwapOnCollision(SwapOnCollision soc)
	{
		swapScript = soc;
		
		if ( swapScript != null ) {
			ApplyHealthProfile();
			ApplyGunTurretProfile();
		}
	}
	
	public void ProduceSuicide()
	{
		if (swapScript != null) {
			swapScript.ReceiveKillingBlow();
		}
	}
    
    void ApplyHealthProfile()
    {
        var profile = GameData.FindAAHealthProfile();
        if (profile == null) {
            return;
        }

        swapScript.HitsToDeath = (int) profile.health;
    }
    
    void ApplyGunTurretProfile()
    {
        var profile = GameData.FindGunTurretProfile();
        if (profile == null) {
            return;
        }

		swapScript.gameObject.BroadcastMessage( "ApplyGunTurretProfile", profile, SendMessageOptions.DontRequireReceiver );
    }
	
	/// <summary>
	/// Only owned points react. Suppression grows with the health lost in one hit, capped at 30
	/// points: 100 to 85 gives 50, and a drop of 30 or more gives 100.
	/// </summary>
	public void BuildingDamage(int percent)
	{
		if (this.team > 0) {			
			int delta = this.healthPercent - percent;
			float suppressionValue = 100f * Mathf.Min(delta, 30f) / 30f;
			this.BroadcastMessage("SuppressionEvent", suppressionValue, SendMessageOptions.DontRequireReceiver);
			
			this.healthPercent = percent;
            
            int oldSoldiersInside = this.soldiersInside;

            // Rounding up keeps a soldier while any health remains: with 4 max, 30 percent gives
            // 1.2, so 2. Only a lower count is applied; damage never adds soldiers.
            int newSoldiersInside = Mathf.CeilToInt(soldiersMax * (float) percent / 100f);
            if (newSoldiersInside < oldSoldiersInside)
            {
                var activateArray = this.GetCurrentActivateArray();
                if (activateArray != null && activateArray.Length > 0)
                {
                    int i, n = activateArray.Length;
                    for (i = 0; i < n; ++i)
                    {
                        if ( i < newSoldiersInside) {
                            activateArray[i].SetActive(true); 
                        } else {
                            activateArray[i].SetActive(false);
                        }
                    }
                }
                if (newSoldiersInside == 0)
                {
                    MatchLogic.Instance.SkyScanner.Remove(this.transform);
                    this.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);
                }
                
                SoldiersDecreasedLocally(newSoldiersInside);
            }
		}
		
	}

    public void BuildingIsDeadByNetwork() { }

	/// <summary>
	/// The emptying work runs only if soldiers are inside, but the game mode manager hears of every
	/// death.
	/// </summary>
	public void BuildingIsDead(DeathData deathData)
	{
		if (this.soldiersInside > 0) {
			MatchLogic.Instance.SkyScanner.Remove(this.transform);
			
            var activateArray = this.GetCurrentActivateArray();
            if (activateArray != null && activateArray.Length > 0)
            {
                int i, n = activateArray.Length;
                for (i = 0; i < n; ++i)
                {
                    activateArray[i].SetActive(false);
                }
            }

			this.BroadcastMessage("NotOperational", SendMessageOptions.DontRequireReceiver);

            // Credit is logged only where the local actor fired the killing shot. A mortar kill
            // also credits a different supplier who had not painted the point, if the point is on
            // the current enemy team.
            if (deathData.OffenderId == Battlefield.ActorId())
            {
                CombatLog.AddEvent(new CombatLog.FragAA((EnhancedNationTeam)this.team) { wasPainted = IsPainted(), byMortar = deathData.ShotFromMortar });
                if (deathData.ShotFromMortar && (deathData.SupplierId != Battlefield.ActorId()) && !IsPaintedBy(deathData.SupplierId) && team == (int)PlayerData.CurrentEnemyTeam)
                {
                    CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
                }
            }

			this.SoldiersDecreasedLocally(0);
		}

		GameModeManager.OnObjectWasDestroyed(this.gameObject, deathData.OffenderId);
	}
    
    /// <summary>
    /// Team 1 takes activateOnCapture, others activateOnCaptureB; if that is null it warns and
    /// falls back to whichever array is set.
    /// </summary>
    GameObject[] GetCurrentActivateArray()
    {
        if (this.activateOnCapture == null && this.activateOnCaptureB == null) {
            return null;
        }

        GameObject[] activateArray = null;

        activateArray = this.team == 1 ? this.activateOnCapture : this.activateOnCaptureB;

        if (activateArray == null) {
            Debug.LogWarningFormat("{0}: Activate on capture is null for team {1}, trying to assign alternative activate on capture", name, this.team);
            activateArray = this.activateOnCapture != null ? this.activateOnCapture : this.activateOnCaptureB != null ? this.activateOnCaptureB : null;
            if (activateArray == null) {
                Debug.LogWarningFormat("{0}: Assigning alternative activate on capture failed, both arrays are null", name);
            }
        }

        return activateArray;
    }
}
