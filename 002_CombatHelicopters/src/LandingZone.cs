/*
 * A capturable map zone that stores its owning team and presence flags, and turns them into
 * ownership, availability and icon answers. Each state setter compares the new value with the
 * stored one and only on a real change calls
 * BattlefieldNotificationCenter.OnLandingZoneWasChanged. ChangeTeam also fires the captured or
 * lost UnityEvents, refreshes the sky scanner, and credits capture statistics to a player no more
 * than once per cooldown window. Start registers the zone with Battlefield under its name, and the
 * static icon helpers look zones up by name through Battlefield.GetLandingZone. Subclasses extend
 * it through PostStart, PostUpdate, PostZoneLost and ProvideActionReadinessPercent.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Maps;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SkipRenameAttribute]
public class LandingZone : MonoBehaviour
{
    /// <summary>
    /// Invoked by ChangeTeam with the zone and the new owning team number whenever the zone passes
    /// to a non-zero team.
    /// </summary>
    [Serializable, SkipRenameAttribute]
    public class ZoneWasCaptured : UnityEvent<LandingZone, int> { }

    /// <summary>
    /// Invoked by ChangeTeam with the zone and the team that held it just before it dropped to team
    /// 0.
    /// </summary>
    [Serializable, SkipRenameAttribute]
    public class ZoneWasLost : UnityEvent<LandingZone, int> { }

    [SkipRenameAttribute]
    public bool experimental;

    /// <summary>
    /// Neutral shares value 0 with Regular, so a zone set to Neutral takes the Regular branch in
    /// Alias and shows its number.
    /// </summary>
    public enum ViewType
    {
        Regular,
        Dock,
        Neutral = Regular
    }

    /// <summary>
    /// Radius in world units, measured on the horizontal plane by IsInsideLZ, tripled by
    /// IsRoutePointClose, and drawn by the selection gizmo.
    /// </summary>
    [SkipRenameAttribute]
    public int zoneRadius = 50;

    [SkipRenameAttribute]
    public int costPerTick = 1;

    [SkipRenameAttribute]
    public int costBeingCapted = 100;

    /// <summary>
    /// Team 0 means neutral: ChangeTeam treats a move to 0 as a loss, and IsAvailableToTeam lets
    /// any team use it.
    /// </summary>
    [SkipRenameAttribute]
    [Header("Назначается во время игры")]
    public int team;

    /// <summary>
    /// IsVehicleSpawnAllowed and IsVehicleSpawnLimited read this value, comparing it with the
    /// requesting team number.
    /// </summary>
    [SkipRenameAttribute]
    [Header("Только для захвата командой (0 - для обеих)")]
    public int allowedOnlyFor;

    /// <summary>
    /// When set, IsAvailableToTeam always returns false, ShowSoldierAmount returns false, and the
    /// zone stays off the minimap until it is reinforced.
    /// </summary>
    [SkipRenameAttribute]
    [Header("Захватывается только техникой")]
    public bool onlyVehicleCapture;

    /// <summary>
    /// Most icon and presence queries below return false for zones without this flag, whatever
    /// their vehicle or soldier state.
    /// </summary>
    [SkipRenameAttribute]
    [Header("Может быть укреплено техникой")]
    public bool canBeReinforced;

    [SkipRenameAttribute]
    [Space(10)]
    public ViewType viewType;

    [SkipRenameAttribute]
    public ZoneWasCaptured OnZoneWasCaptured = new ZoneWasCaptured();

    [SkipRenameAttribute]
    public ZoneWasLost OnZoneWasLost = new ZoneWasLost();

    /// <summary>
    /// Changed only through ChangeReinforced, which notifies listeners on each real change.
    /// </summary>
    private bool reinforced; //Есть ли на зоне техника

    /// <summary>
    /// Both values are recorded when the zone drops to team 0, and are read later when a local
    /// capture is logged as a possible recapture.
    /// </summary>
    private float _timeLostBefore;
    private int _prevTeamOnZoneLoss = 0;

    /// <summary>
    /// int.MinValue marks that the trailing number of the name has not been parsed yet.
    /// </summary>
    int index = int.MinValue;

    /// <summary>
    /// For Regular the alias is the number, for Dock a letter counted from 'A': Index 1 gives 65 +
    /// 1 - 1 = 65, 'A', and Index 2 gives 'B'.
    /// </summary>
    public string Alias
    {
        get
        {
            const string noIndex = "?";

            string alias = noIndex;

            switch (viewType) {

                case ViewType.Regular:
                {
                    alias = $"{Index}";
                    break;
                }

                case ViewType.Dock:
                {
                    var index = Index;
                    alias =  Convert.ToChar(65 + index - 1) + "";
                    break;
                }
            }

            return alias;
        }
    }

    /// <summary>
    /// Parses the run of digits at the end of the GameObject name, for example "Zone12" gives 12.
    /// The result is cached only on success, so a name without trailing digits returns -1 and is
    /// parsed again on every call. A rename after caching is not picked up.
    /// </summary>
    public int Index
    {
        get
        {
            if (int.MinValue == index)
            {
                var name = this.name;
                if (null != name)
                {
                    var match = System.Text.RegularExpressions.Regex.Match(name, @"\d+$");
                    if (match.Success)
                    {
                        int value = 0;
                        // Digit runs too long for int fail TryParse, and the getter then returns
                        // -1.
                        if (int.TryParse(match.Value, out value))
                        {
                            index = value;
                            return index;
                        }
                    }
                }

                return -1;
            }
            else
                return index;
        }
    }



    /// <summary>
    /// The sky scanner is told the current team with false as the last argument, as ChangeTeam also
    /// does; the subclass hook runs last.
    /// </summary>
    void Start()
    {
        Battlefield.RegisterLandingZone(name, this);
        if (MatchLogic.Instance == null)
            Debug.LogWarning("MatchLogic.Instance == null");
        else if (MatchLogic.Instance.SkyScanner == null)
            Debug.LogWarning("MatchLogic.Instance.SkyScanner == null");
        else
            MatchLogic.Instance.SkyScanner.LandingZoneChanged(transform, (EnhancedNationTeam) team, false);

        PostStart();
    }

    /// <summary>
    /// Unlike Start, this reads MatchLogic.Instance without a null check, and passes true as the
    /// last argument to the sky scanner.
    /// </summary>
    public void ChangeViewType(ViewType newViewType)
    {
        viewType = newViewType;
        if (MatchLogic.Instance.SkyScanner == null)
        {
            Debug.LogWarning(" MatchLogic.Instance.SkyScanner == null");
        }
        else
        {
            MatchLogic.Instance.SkyScanner.LandingZoneChanged(transform, (EnhancedNationTeam) team, true);
        }
    }

    protected virtual void PostStart()
    {

    }

    /// <summary>
    /// The base zone reports 0; GetActionReadinessPercent returns whatever an override supplies.
    /// </summary>
    protected virtual float ProvideActionReadinessPercent()
    {
        return 0f;
    }

    /// <summary>
    /// Update only forwards to the hook, so subclasses do per-frame work in PostUpdate.
    /// </summary>
    void Update()
    {
        PostUpdate();
    }

    protected virtual void PostUpdate()
    {
        
    }

    /// <summary>
    /// Passes no player ID, so even when ownership changes no capture statistics are recorded.
    /// </summary>
    public void ClearStatus()
    {
        ChangeTeam(EnhancedNationTeam.Unknown);
    }
    /// <summary>
    /// Проверяет, находится ли точка в зоне
    /// </summary>
    public bool IsInsideLZ(Vector3 pos)
    {
        // Height is dropped, so a helicopter at any altitude above the zone counts. The test is
        // strict, so a point exactly zoneRadius away is outside.
        Vector3 flat_pos = new Vector3(pos.x, 0f, pos.z);
        Vector3 lz_position = new Vector3(transform.position.x, 0f, transform.position.z);

        if (Vector3.Distance(flat_pos, lz_position) < zoneRadius)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Проверяет, находится ли точка поблизости от зоны
    /// </summary>
    public bool IsInProximity(Vector3 pos)
    {
        Vector3 flat_pos = new Vector3(pos.x, 0f, pos.z);
        Vector3 lz_position = new Vector3(transform.position.x, 0f, transform.position.z);

        // A fixed 300 units, independent of zoneRadius.
        if (Vector3.Distance(flat_pos, lz_position) < 300.0f)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Проверяет, находится ли точка маршрута вблизи зоны
    /// </summary>
    public bool IsRoutePointClose(Vector3 pos)
    {
        Vector3 flat_pos = new Vector3(pos.x, 0f, pos.z);
        Vector3 lz_position = new Vector3(transform.position.x, 0f, transform.position.z);

        // With the default radius of 50, route points count as close within 150 units
        // horizontally.
        if (Vector3.Distance(flat_pos, lz_position) < 3 * zoneRadius)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// для проверки, можно ли спавнить технику для команды
    /// </summary>
    public bool IsVehicleSpawnAllowed(int forTeam)
    {
        // 0 allows every team; otherwise only the matching team passes, so with allowedOnlyFor 2
        // team 2 gets true and team 1 gets false.
        if (allowedOnlyFor == 0)
        {
            return true;
        }

        if (allowedOnlyFor != forTeam)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// ограничен ли спавн техники одной командой
    /// </summary>
    public bool IsVehicleSpawnLimited()
    {
        return allowedOnlyFor != 0;
    }

    /// <summary>
    /// Доступна ли зона для указанной команды
    /// </summary>
    public bool IsAvailableToTeam(EnhancedNationTeam forTeam)
    {
        // Vehicle-only zones are refused even to their current owner.
        if (onlyVehicleCapture)
        {
            return false;
        }

        if (team == 0)
            return true;    // Нейтральная

        if (team == (int)forTeam)
            return true;    // В руках команды?

        return false;
    }

    /// <summary>
    /// Меняет команду, владеющую этой зоной.
    /// </summary>
    public void ChangeTeam(EnhancedNationTeam newTeam, int capturingPlayerID = -1)
    {
        // The change is decided before any side effect, so a call with the current team skips
        // events and statistics but still refreshes the sky scanner below.
        var isTeamChanged = (int)newTeam != team;

        // Меняем команду
        if (isTeamChanged)
        {
            var oldteam = team;
            team = (int)newTeam;

            // Listeners are notified after the new team is stored but before the captured or lost
            // event fires.
            BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);

            // Dropping to team 0 counts as a loss. The previous owner and the time are saved
            // before the event, so handlers and PostZoneLost already see them.
            if (team == 0)
            {
                _prevTeamOnZoneLoss = oldteam;
                _timeLostBefore = Time.time;
                OnZoneWasLost.Invoke(this, oldteam);
                PostZoneLost();
            }
                
            else
                OnZoneWasCaptured.Invoke(this, team);
        }

        // This runs on every call, changed or not.
        if (MatchLogic.GetInstance().SkyScanner == null)
        {
            Debug.LogWarning(" MatchLogic.Instance.SkyScanner == null");
        }
        else
        {
            MatchLogic.GetInstance().SkyScanner.LandingZoneChanged(transform, (EnhancedNationTeam) team, false);
        }

        // Statistics need both a real ownership change and a capturing player ID; -1 means none.
        if (isTeamChanged && capturingPlayerID != -1)
        {
            var allowUpdateStats = false;
            // Each player's capture counts only if more than captureInterval seconds passed since
            // their previous capture. The timestamp is updated even when the capture does not
            // count, so quick repeats keep pushing the window: captures at 10, 50 and 100 count
            // only the first, because 50 < 70 and 100 < 110.
            if (_lastTimeCapturedBy.ContainsKey(capturingPlayerID))
            {
                allowUpdateStats = Time.time > _lastTimeCapturedBy[capturingPlayerID] + captureInterval;
                _lastTimeCapturedBy[capturingPlayerID] = Time.time;
            }
            else
            {
                allowUpdateStats = true;
                _lastTimeCapturedBy.Add(capturingPlayerID, Time.time);
            }

            if (allowUpdateStats)
            {
                CombatStatistics.PlayerCapture(capturingPlayerID);
                // The combat log is written only when the capturing player is the local actor
                // reported by Battlefield.ActorId().
                if (Battlefield.ActorId() == capturingPlayerID)
                {
                    CombatLog.AddEvent(new CombatLog.Capture());
                    // Reported when the team that last lost this zone differs from the new owner,
                    // passing the time of that loss.
                    if (_prevTeamOnZoneLoss != team)
                    {
                        CombatLog.PossibleRecapture(_timeLostBefore);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cooldown in seconds of Time.time between counted captures by the same player.
    /// </summary>
    private readonly float captureInterval = 60f;
    readonly Dictionary<int, float> _lastTimeCapturedBy = new Dictionary<int, float> { };

    protected virtual void PostZoneLost()
    {

    }

    /// <summary>
    /// Меняет состояние укомплектованности зоны техникой.
    /// </summary>
    public void ChangeReinforced(bool to)
    {
        // Setting the same value returns early so listeners are not notified again.
        if (reinforced == to)
            return;

        reinforced = to;

        BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);
    }

    /// <summary>
    /// Whole-number percent of captured positions, truncated: 1 of 3 gives 33.
    /// </summary>
    int positionsCapturedPercent100;

    public void SetPositionsStatus(bool positionsAreCaptured, int total, int captured)
    {
        // A total of 0 or less leaves the stored percent unchanged, which avoids dividing by zero;
        // the boolean flag below is still updated. One call can send two notifications, one for
        // the percent and one for the flag.
        if (total > 0)
        {
            int prevPercent = positionsCapturedPercent100;
            positionsCapturedPercent100 = (int)((100f * captured / total));
            if (prevPercent != positionsCapturedPercent100)
            {
                BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);
            }
        }

        if (positionsCaptured == positionsAreCaptured)
            return;

        positionsCaptured = positionsAreCaptured;
        BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);
    }

    protected bool positionsCaptured;

    /// <summary>
    /// Same pattern as ChangeReinforced: only a real change notifies listeners.
    /// </summary>
    public void SetWarriorsStatus(bool inside)
    {
        if (warriorsInside == inside)
            return;

        warriorsInside = inside;
        BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);
    }

    protected bool warriorsInside;
   

    /// <summary>
    /// Same pattern: notifies only when the contested state flips; ShowContestedIcon reads it.
    /// </summary>
    public void SetContestedStatus(bool contested)
    {
        if (isContested == contested)
            return;

        isContested = contested;
        BattlefieldNotificationCenter.OnLandingZoneWasChanged(this);
    }

    protected bool isContested;

    /// <summary>
    /// Soldiers count as present if either soldiers are inside or positions are captured.
    /// </summary>
    public bool AreSoldiersInside()
    {
        return warriorsInside || positionsCaptured;
    }

    public EnhancedNationTeam GetTeam()
    {
        return (EnhancedNationTeam)team;
    }

    public string GetName()
    {
        return name;
    }

    public bool NeedsVehicleReinforcement()
    {
        return canBeReinforced && (!reinforced);
    }

    public bool IsReinforcedWithVehicles()
    {
        return reinforced;
    }


    /// <summary>
    /// Only a vehicle-only zone without vehicles is hidden; every other zone is shown.
    /// </summary>
    public bool ShowOnMinimap()
    {
        if (onlyVehicleCapture && !IsReinforcedWithVehicles())
            return false;

        return true;
    }

    public static bool ShowOnMinimap(LandingZone lz)
    {
        return lz.ShowOnMinimap();
    }

    /// <summary>
    /// Looks the zone up by name through Battlefield before asking the instance method.
    /// </summary>
    public static bool ShowOnMinimap(string lzname)
    {
        return ShowOnMinimap(Battlefield.GetLandingZone(lzname));
    }


    /// <summary>
    /// Only a zone that is owned and can be reinforced loses the simple icon.
    /// </summary>
    public static bool ShowSimpleIcon(string lzname)
    {
        LandingZone zone = Battlefield.GetLandingZone(lzname);
        if (zone.team != 0 && zone.canBeReinforced)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Both branches need vehicles present; reinforceable and vehicle-only zones qualify equally.
    /// </summary>
    public static bool ShowVehicleIcon(string lzname)
    {
        LandingZone zone = Battlefield.GetLandingZone(lzname);
        if (zone.canBeReinforced && zone.IsReinforcedWithVehicles())
        {
            return true;
        }
        if (zone.onlyVehicleCapture && zone.IsReinforcedWithVehicles())
        {
            return true;
        }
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


    /// <summary>
    /// Same condition as NeedsVehicleReinforcement: a reinforceable zone still waiting for
    /// vehicles.
    /// </summary>
    public bool ShowHalfIcon()
    {
        if (canBeReinforced && (!IsReinforcedWithVehicles()))
        {
            return true;
        }

        return false;
    }

    public bool ShowOnlySoldiersIcon()
    {
        if (canBeReinforced && (!IsReinforcedWithVehicles()) && (warriorsInside || positionsCaptured))
        {
            return true;
        }

        return false;
    }

    public bool ShowOnlyVehiclesIcon()
    {
        if (canBeReinforced && IsReinforcedWithVehicles() && (!warriorsInside) && (!positionsCaptured))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A reinforceable zone needs both vehicles and soldiers for the full icon; any other zone
    /// needs soldiers only.
    /// </summary>
    public bool ShowFullIcon()
    {
        if (canBeReinforced)
        {
            if (IsReinforcedWithVehicles())
            {
                if (warriorsInside || positionsCaptured)
                {
                    return true;
                }
            }
            return false;
        }

        return warriorsInside || positionsCaptured;
    }

    /// <summary>
    /// Same condition as IsVehicledAndSoldiered.
    /// </summary>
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

    /// <summary>
    /// Both this and IsSoldiersOnPremises return false for zones that cannot be reinforced.
    /// </summary>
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
    /// The three experimental checks share one condition: an experimental, reinforced zone with
    /// captured positions at a stored percent of exactly 100. For example, 5 of 5 positions passes,
    /// while 4 of 5 gives 80 and fails.
    /// </summary>
    public bool ShowActionReady()
    {
        if (!experimental)
            return false;

        return IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100;
    }

    public bool IsProvidingWeaponResupply()
    {
        if (!experimental)
            return false;

        return IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100;
    }

    public bool IsProvidingSoldierResupply()
    {
        if (!experimental)
            return false;

        return IsVehicledAndPositionCaptured() && GetSoldierPercent() == 100;
    }

    /// <summary>
    /// The editor sphere has radius zoneRadius; the in-zone test ignores height, so the real area
    /// is a vertical cylinder.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, zoneRadius);
    }

}
