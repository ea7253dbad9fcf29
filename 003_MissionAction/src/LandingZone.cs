/*
 * Represents a capture zone on the battlefield and registers itself by object name on Start. It
 * tracks which team holds it, with 0 meaning none, whether vehicles reinforce it, and whether
 * soldiers or captured positions are inside. Whenever one of these values actually changes, it
 * raises the shared LandingZoneWasChanged notification. ChangeTeam fires the zone's own captured
 * or lost event and credits the capturing player at most once per 60-second window. The Show and
 * Is queries combine these flags into map and HUD icon states. Subclasses plug in through the
 * PostStart, PostUpdate, PostZoneLost and ProvideActionReadinessPercent hooks.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class LandingZone : MonoBehaviour {

	[SkipRename]
	[System.Serializable]
	public class ZoneWasCaptured : UnityEngine.Events.UnityEvent<LandingZone, int>{}

	[SkipRename]
	[System.Serializable]
	public class ZoneWasLost : UnityEngine.Events.UnityEvent<LandingZone, int>{}

	
    /// <summary>
    /// Dock zones label themselves with a letter instead of a number.
    /// </summary>
    public enum ViewType
    {
	    Regular = 0,
		Dock = 1
    }

    [SkipRename]
	public int zoneRadius = 50;
	[SkipRename]
    public int costPerTick = 1;
	[SkipRename]
    public int costBeingCapted = 100;

	[SkipRename]
	public bool experimental;

	[SkipRename]
	[Header("Принадлежит ли точка мирным")]
	public int team;

	[SkipRename]
	[Header("Спавны для каждого хеликоптера (0 - без спавнов)")]
	public int allowedOnlyFor;

	[SkipRename]
	[Header("Высаживаемая только техникой")]
	public bool onlyVehicleCapture;

	[SkipRename]
	[Header("Точка сила линией высадки")]
	public bool canBeReinforced;

	[SkipRename]
	[Space(10)]
    public ViewType viewType = ViewType.Regular;
	
	[SkipRename]
	public ZoneWasCaptured OnZoneWasCaptured = new ZoneWasCaptured();
	[SkipRename]
	public ZoneWasLost OnZoneWasLost = new ZoneWasLost();
	
	/// <summary>
	/// int.MinValue marks the index as not yet parsed.
	/// </summary>
	private int index = int.MinValue;

	private bool reinforced;

	/// <summary>
	/// Seconds that must pass between one player's captures for a capture to earn statistics
	/// credit.
	/// </summary>
	private float captureInterval = 60;
	
	/// <summary>
	/// Holds the last capture time for each player ID, used for that cooldown.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, float> lastTimeCapturedBy = new System.Collections.Generic.Dictionary<int, float>();

	/// <summary>
	/// Recorded when the zone goes neutral, so a later capture can be logged as a possible
	/// recapture.
	/// </summary>
	private float timeLostBefore;
	private int prevTeamOnZoneLoss;
	
	/// <summary>
	/// Regular zones show Index as text. Dock zones turn it into a letter through 65 + Index - 1,
	/// so 1 gives 'A' and 3 gives 'C'.
	/// </summary>
	public string Alias
	{
        get
        {
	        string result = "?";
            switch (viewType)
            {
                case ViewType.Regular:
                    result = Index.ToString();
                    break;
                case ViewType.Dock:
                    int i = Index;
                    result = System.Convert.ToChar(65 + i - 1).ToString();
                    break;
            }
            return result;
        }
	}

	/// <summary>
	/// Parsed from the trailing digits of the GameObject name and cached, so "Zone12" gives 12. A
	/// name without trailing digits returns -1 and is not cached, so it is parsed again on every
	/// read.
	/// </summary>
	public int Index 
	{
		get 
		{
			if(index == int.MinValue)
			{
				var str = name;

				if(str != null)
				{
					var match = System.Text.RegularExpressions.Regex.Match(str, "\\d+$");
				
					if(match.Success)
					{
						var i = 0;
						if(int.TryParse(match.Value, out i))
						{
							index = i;
							return index;
						}
					}
				}

				return -1;
			}

			return index;
		}
	}

	protected int positionsCapturedPercent100;
	protected bool positionsCaptured;
	protected bool warriorsInside;

	protected bool isContested;
	
	void Start()
	{
		// Registers under its object name, which the static helpers below later use to look the
		// zone up.
		Battlefield.RegisterLandingZone(name, this);
		Singleton<MatchLogic>.Instance.SkyScanner.LandingZoneChanged(transform, team, false);

		PostStart();
	}

	public void ChangeViewType(ViewType newViewType)
	{
		viewType = newViewType;
		Singleton<MatchLogic>.Instance.SkyScanner.LandingZoneChanged(transform, team, true);
	}

	protected virtual void PostStart(){}


	void Update()
	{
		PostUpdate();
	}

	protected virtual float ProvideActionReadinessPercent() {return 0;}

	protected virtual void PostUpdate(){}

	/// <summary>
	/// Neutralises the zone through ChangeTeam, so the lost event and notifications still fire.
	/// </summary>
	public void ClearStatus()
	{
		ChangeTeam (0);
	}

	/// <summary>
	/// Distances ignore height, because both points are projected onto the ground plane before
	/// comparing.
	/// </summary>
	public bool IsInsideLZ(Vector3 pos)
	{
		var a = new Vector3(pos.x, 0, pos.z);
		var b = new Vector3(transform.position.x, 0, transform.position.z);

		if(Vector3.Distance(a, b) < zoneRadius)
			return true;

		return false;
	}

	/// <summary>
	/// Uses a fixed horizontal radius of 300 units, independent of zoneRadius.
	/// </summary>
	public bool IsInProximity(Vector3 pos)
	{
		var a = new Vector3(pos.x, 0, pos.z);
		var b = new Vector3(transform.position.x, 0, transform.position.z);

		if(Vector3.Distance(a, b) < 300)
			return true;
		
		return false;
	}

	/// <summary>
	/// Uses three times zoneRadius, which is 150 units with the default radius of 50.
	/// </summary>
	public bool IsRoutePointClose(Vector3 pos)
	{
		var a = new Vector3(pos.x, 0, pos.z);
		var b = new Vector3(transform.position.x, 0, transform.position.z);

		if(Vector3.Distance(a, b) < 3 * zoneRadius)
			return true;

		return false;
	}

	/// <summary>
	/// An allowedOnlyFor value of 0 means no restriction; otherwise only that team may spawn
	/// vehicles here.
	/// </summary>
	public bool IsVehicleSpawnAllowed(int forTeam)
	{
		if(allowedOnlyFor != 0 && allowedOnlyFor != forTeam)
			return false;

		return true;
	}

	public bool IsVehicleSpawnLimited()
	{
		if(allowedOnlyFor != 0)
			return true;
		
		return false;
	}

	/// <summary>
	/// Zones captured only by vehicles are never offered. Other zones are open when neutral or
	/// already held by t.
	/// </summary>
	public bool IsAvailableToTeam(int t)
	{
		if(onlyVehicleCapture)
			return false;

		if(team == 0 || team == t)
			return true;

		return false;
	}

	/// <summary>
	/// When the new team is 0, the zone counts as lost: the previous team and the time are stored,
	/// and the lost event and PostZoneLost run. Any other team raises the captured event. The sky
	/// scanner is updated even when the team did not change.
	/// </summary>
	public void ChangeTeam(int t, int capturingPlayerID = -1)
	{
		var changed = t != team;
		
		if (changed) 
		{
			var lastTeam = team;
			team = t;
			BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
				
			if (team == 0) 
			{
				prevTeamOnZoneLoss = lastTeam;
				timeLostBefore = Time.time;
				OnZoneWasLost.Invoke (this, lastTeam);

				PostZoneLost ();
			}
			else 
			{
				OnZoneWasCaptured.Invoke(this, team);
			}

		} 
		Singleton<MatchLogic>.Instance.SkyScanner.LandingZoneChanged(transform, team, false);
		
		// Credit needs a real change and a known player. A player's first capture always counts.
		// Later ones count only when more than 60 s have passed since that player's previous
		// capture. The timestamp is refreshed either way, so captures at 0, 50 and 100 s credit
		// only the first.
		if (changed && capturingPlayerID != -1) 
		{
			var fromCaptureCooldown = false;
			if (lastTimeCapturedBy.ContainsKey (capturingPlayerID)) 
			{
				fromCaptureCooldown = Time.time > lastTimeCapturedBy [capturingPlayerID] + captureInterval;
				lastTimeCapturedBy [capturingPlayerID] = Time.time;
			} 
			else 
			{
				fromCaptureCooldown = true;
				lastTimeCapturedBy.Add (capturingPlayerID, Time.time);
			}

			if (fromCaptureCooldown) 
			{
				CombatStatistics.PlayerCapture (capturingPlayerID);

				if (Battlefield.ActorId () == capturingPlayerID) 
				{
					CombatLog.AddEvent (new CombatLog.Capture ());
					// Logs a possible recapture, with the loss time, only when the team that last
					// lost the zone differs from the team now taking it.
					if (prevTeamOnZoneLoss != team) 
					{
						CombatLog.PossibleRecapture (timeLostBefore);
					}
				}
			}
		}
	}

	protected virtual void PostZoneLost(){}

	public void ChangeReinforced(bool to)
	{
		if(reinforced != to) 
		{
			reinforced = to;
			BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
		}
	}
	
	/// <summary>
	/// The percent is truncated, so 2 of 3 positions gives 66. A total of 0 leaves the percent
	/// unchanged. Each changed value fires its own notification.
	/// </summary>
	public void SetPositionsStatus (bool val, int total, int captured) 
	{
		if (total > 0) 
		{
			var lastPercent = positionsCapturedPercent100;
			positionsCapturedPercent100 = (int)(100f * captured / total);
			if (lastPercent != positionsCapturedPercent100)
				BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
		}

		if(positionsCaptured != val)
		{
			positionsCaptured = val;
			BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
		}
	}

	public void SetWarriorsStatus (bool val) 
	{
		if(warriorsInside != val)
		{
			warriorsInside = val;
			BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
		}
	}

	public void SetContestedStatus(bool val)
	{
		if(isContested != val)
		{
			isContested = val;
			BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke (this);
		}
	}
	
	/// <summary>
	/// Either flag counts as soldiers being present.
	/// </summary>
	public bool AreSoldiersInside()
	{
		return warriorsInside || positionsCaptured;
	}

	public int GetTeam()
	{
		return team;
	}

	public string GetName()
	{
		return name;
	}

	public bool NeedsVehicleReinforcement()
	{
		if(canBeReinforced && !reinforced)
			return true;

		return false;
	}

	public bool IsReinforcedWithVehicles()
	{
		return reinforced;
	}

	/// <summary>
	/// Vehicle-only zones stay hidden until they are reinforced.
	/// </summary>
	public bool ShowOnMinimap()
	{
		if(onlyVehicleCapture && !IsReinforcedWithVehicles())
			return false;

		return true;
	}

	public static bool ShowOnMinimap(LandingZone lz)
	{
		return lz.ShowOnMinimap();
	}

	public static bool ShowOnMinimap(string lzname)
	{
		return ShowOnMinimap(Battlefield.GetLandingZone(lzname));
	}

	/// <summary>
	/// Neutral zones, and zones that cannot be reinforced, use the simple icon.
	/// </summary>
	public static bool ShowSimpleIcon(string lzname)
	{
		var lz = Battlefield.GetLandingZone(lzname);

		if(lz.team != 0 && lz.canBeReinforced)
			return false;

		return true;
	}

	/// <summary>
	/// True once vehicles reinforce a zone that is either reinforceable or vehicle-only.
	/// </summary>
	public static bool ShowVehicleIcon(string lzname)
	{
		var lz = Battlefield.GetLandingZone(lzname);

		if(lz.canBeReinforced && lz.IsReinforcedWithVehicles())
			return true;

		if(lz.onlyVehicleCapture && lz.IsReinforcedWithVehicles())
			return true;

		return false;
	}

	public bool ShowContestedIcon()
	{
		return isContested;
	}

	public static bool ShowHalfIcon(string lzname)
	{
		return Battlefield.GetLandingZone(lzname).ShowHalfIcon();
	}

	public bool ShowHalfIcon()
	{
		return canBeReinforced && !IsReinforcedWithVehicles();
	}

	public bool ShowOnlySoldiersIcon()
	{
		return canBeReinforced && !IsReinforcedWithVehicles() && (warriorsInside || positionsCaptured);
	}

	public bool ShowOnlyVehiclesIcon()
	{
		return canBeReinforced && IsReinforcedWithVehicles() && !warriorsInside && !positionsCaptured;
	}

	/// <summary>
	/// Reinforceable zones need both vehicles and soldiers; other zones need soldiers only.
	/// </summary>
	public bool ShowFullIcon()
	{
		if(canBeReinforced)
		{
			if(IsReinforcedWithVehicles())
			{
				if(warriorsInside || positionsCaptured)
					return true;
			}

			return false;
		}

		return warriorsInside || positionsCaptured;
	}

	public bool ShowActionReadiness()
	{
		return canBeReinforced && IsReinforcedWithVehicles() && (warriorsInside || positionsCaptured);
	}

	public float GetActionReadinessPercent()
	{
		return ProvideActionReadinessPercent();
	}

	public bool IsVehicledAndSoldiered()
	{
		return canBeReinforced && IsReinforcedWithVehicles() && (warriorsInside || positionsCaptured);
	}

	public bool IsVehicledAndPositionCaptured()
	{
		return canBeReinforced && IsReinforcedWithVehicles() && positionsCaptured;
	}

	public bool IsVehiclesOnPremises()
	{
		return canBeReinforced && IsReinforcedWithVehicles();
	}

	public bool IsSoldiersOnPremises()
	{
		return canBeReinforced && (warriorsInside || positionsCaptured);
	}

	public bool ShowSoldierAmount()
	{
		return !onlyVehicleCapture;
	}

	public int GetSoldierPercent()
	{
		return positionsCapturedPercent100;
	}

	/// <summary>
	/// These three checks are identical and stay false unless experimental is set. They require
	/// vehicles in place, positions captured and every position taken.
	/// </summary>
	public bool ShowActionReady()
	{
		return experimental ? IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100 : false;
	}

	public bool IsProvidingWeaponResupply()
	{
		return experimental ? IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100 : false;
	}

	public bool IsProvidingSoldierResupply()
	{
		return experimental ? IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100 : false;
	}

	/// <summary>
	/// Draws the capture radius in the editor when the zone is selected.
	/// </summary>
	void OnDrawGizmosSelected() 
	{ 
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, zoneRadius);
	}
}
