/*
 * Tracks one battlefield target for the scanner. A target is identified either by a live Transform
 * or, when that is null, by a fixed position, and it carries a team, a kind and visibility data
 * derived from these. The owning SkyScanner sets settings, then calls Init for a new entry and
 * SomethingChanged or LocalHelicopterTeamChanged when inputs move. Each of these can end in
 * InitByCurrentType, which dispatches to a per-type InitAs method to refresh visibilityDistance,
 * directView and links such as helicopterBase. Visibility queries compare distance with a range
 * that depends on class and view mode, and for direct-view kinds they also need a line cast that
 * is cached for a second.
 */
using System;
using System.Linq;
using UnityEngine;

public class ScannedObject
{
    /// <summary>
    /// Numbering starts at 1, so a field of this type left at its default of 0 matches no named
    /// member and falls into the default branches below, where InitByCurrentType logs an error.
    /// </summary>
    public enum Type
    {
        Soldier = 1,
        Antiaircraft,
        Landingzone,
        Helipad,
        Helicopter,
        Vehicle,
        DynamicTurret,
        Cargo
    }

    /// <summary>
    /// Source of every tuning array and distance. It must be assigned before any InitAs method or
    /// visibility query runs, because they all dereference it; SkyScanner sets it right before
    /// calling Init.
    /// </summary>
    public SkyScanner settings;

    /// <summary>
    /// When this is null, the entry is identified by targetPosition alone, as helipads are;
    /// CurrentPosition prefers the live transform when one exists.
    /// </summary>
    public Transform targetTransform;
    public Vector3 targetPosition;
    public int team;
    public Type type;

    /// <summary>
    /// Filled only by InitAsHelicopter. Init clears it first so a reused entry cannot keep an old
    /// helicopter, and helicopter visibility code dereferences it without checks.
    /// </summary>
    public PhotonHelicopterBase helicopterBase;

    /// <summary>
    /// When true, being in range is not enough: ReconfirmDirectView must also find no obstacle
    /// between eye and target.
    /// </summary>
    public bool directView;
    /// <summary>
    /// Set per type and per team by the InitAs methods; the visibility methods below declare locals
    /// of the same name, which shadow this field.
    /// </summary>
    public float visibilityDistance;

    /// <summary>
    /// Starts at -1, so the first SomethingChanged call that passes any other team counts as a
    /// change.
    /// </summary>
    public int localHelicopterTeam = -1;

    public LandingZone landingZone;

    /// <summary>
    /// Defaults to 1; only InitAsCargo overwrites it, from the CargoBehaviour on the target.
    /// </summary>
    public int additionalType = 1;

    /// <summary>
    /// Cache for ReconfirmDirectView: the Time.time at which a new line cast is allowed, the last
    /// cast result and the interval between casts. directViewCheck starts at 0, so the first query
    /// always casts.
    /// </summary>
    private float directViewCheck;
    private bool directViewConfirmed;
    private float directViewCheckTimeout = 1.0f;

    /// <summary>
    /// Absolute Time.time deadlines written by VisibleTill and MarkForStrikeTill; both start at 0,
    /// so they begin expired.
    /// </summary>
    private float visibleTillTime;
    private float markedForStrikeTill;

    /// <summary>
    /// Empty means no transform and a position exactly at the origin. SkyScanner refuses to create
    /// entries in this state and removes entries that reach it.
    /// </summary>
    public bool isEmpty => IsEmptyTest( targetTransform, targetPosition );

    public Vector3 CurrentPosition => targetTransform != null ? targetTransform.position : targetPosition;

    public bool InThisTeam => team == localHelicopterTeam;

    /// <summary>
    /// Index into SkyScanner's two-element per-team arrays: 0 when team equals the local helicopter
    /// team, 1 otherwise.
    /// </summary>
    public int StrangerIndex => InThisTeam ? 0 : 1;

    /// <summary>
    /// Only landing zones can be hidden, when LandingZone.ShowOnMinimap rejects the LandingZone
    /// component on the target. The getter dereferences targetTransform for that type.
    /// </summary>
    public bool IsHide
    {
        get
        {
            bool result = false;

            switch ( type )
            {
                case Type.Landingzone:
                    if ( !LandingZone.ShowOnMinimap( targetTransform.GetComponent<LandingZone>() ) )
                    {
                        result = true;
                    }
                    break;
            }

            return result;
        }
    }

    public static bool IsEmptyTest( Transform targetTransform, Vector3 targetPosition )
    {
        return targetTransform == null && targetPosition == Vector3.zero;
    }

    /// <summary>
    /// Range at which this target can be spotted by a viewer of the given combat class. The class
    /// is cast to int and indexes the settings arrays, so it must stay within their length.
    /// Hardcore mode uses fixed ranges; otherwise ranges come from settings, scaled at night, plus
    /// bonuses. Every path ends at the 50 floor except the early returns of 0.
    /// </summary>
    public float GetVisibilityDistanceByHelicopterClass( HelicopterInfo.CombatClass helicopterClass, Vector3 viewerPosition, bool isSpecialView, bool isCockpitView = false )
    {
        var klass = (int) helicopterClass;
        float visibilityDistance = 50.0f;

        if ( PlayerData.IsHardcoreMode() )
        {
            switch ( type )
            {
                case Type.Helicopter:
                    // In hardcore mode, a helicopter whose actor id equals Battlefield.ActorId()
                    // gets 0 through an early return, which bypasses the 50 floor.
                    if ( helicopterBase.GetActorId() == Battlefield.ActorId() )
                    {
                        return 0.0f;
                    }
                    else
                    {
                        visibilityDistance = klass == 0 ? 300.0f : 150.0f;
                    }

                    break;
                case Type.Antiaircraft:
                case Type.Vehicle:
                case Type.DynamicTurret:
                    visibilityDistance = klass == 0 ? 300.0f : 100.0f;
                    break;
                case Type.Soldier:
                    visibilityDistance = klass == 0 ? 200.0f : 50.0f;
                    break;
                case Type.Landingzone:
                    return 0.0f;
                case Type.Helipad:
                    visibilityDistance = settings.helipadVisibilityDistance;
                    break;
                case Type.Cargo:
                    visibilityDistance = settings.cargoVisibilityDistance;
                    break;
                default:
                    visibilityDistance = 0.0f;
                    break;
            }
        }
        else
        {
            // Night factor. It is 1.0 on maps that are not night maps. At night, special or
            // cockpit view gives 1.0 for class 0 and 0.8 for other classes, while plain view gives
            // 0.7 or 0.5. Example: at night with class 2, plain view and soldierDistanceByClass[2]
            // = 400, the result is 0.5 * 400 = 200 before the team bonus.
            float nightModeVisibilityModifier = Battlefield.IsNightMap() ? isSpecialView || isCockpitView ? (klass==0 ? 1.0f : 0.8f) : (klass == 0 ? 0.7f : 0.5f) : 1.0f;

            switch ( type )
            {
                case Type.Helicopter:
                    // Passes the viewer's altitude and the maximum distance to the target
                    // helicopter's own spotting function, then applies the night factor.
                    visibilityDistance =
                        nightModeVisibilityModifier * helicopterBase.GetSpottingDistanceByHelicopter( viewerPosition.y, GetHelicopterMaxVisibilityDistance() );
                    break;
                case Type.Antiaircraft:
                    // Only the table value is scaled at night; the special-view and same-team
                    // bonuses are added unscaled. Example: day, class 1, special view, aa 600,
                    // special 200, same team with bonus 100 gives 900.
                    visibilityDistance = nightModeVisibilityModifier * settings.aaDistanceByClass[ klass ] +
                                             ( isSpecialView ? settings.specialViewVisibilityByClass[ klass ] : 0.0f ) +
                                             ( InThisTeam ? settings.friendlySoldierDistanceBonus : 0.0f );
                    break;
                case Type.Vehicle:
                    visibilityDistance = nightModeVisibilityModifier * settings.vehicleDistanceByClass[ klass ] +
                                             ( isSpecialView ? settings.specialViewVisibilityByClass[ klass ] : 0.0f ) +
                                             ( InThisTeam ? settings.friendlySoldierDistanceBonus : 0.0f );
                    break;
                case Type.Soldier:
                    // Soldiers get the same-team bonus but no special-view bonus.
                    visibilityDistance = nightModeVisibilityModifier * settings.soldierDistanceByClass[ klass ] +
                                             ( InThisTeam ? settings.friendlySoldierDistanceBonus : 0.0f );
                    break;
                case Type.DynamicTurret:
                    visibilityDistance = nightModeVisibilityModifier * settings.mortarDistanceByClass[ klass ] +
                                             ( isSpecialView ? settings.specialViewVisibilityByClass[ klass ] : 0.0f ) +
                                             ( InThisTeam ? settings.friendlySoldierDistanceBonus : 0.0f );
                    break;
                // Landing zones, helipads and cargo use fixed distances that ignore class, view
                // mode and night.
                case Type.Landingzone:
                    visibilityDistance = settings.landingZoneVisibilityDistance;
                    break;
                case Type.Helipad:
                    visibilityDistance = settings.helipadVisibilityDistance;
                    break;
                case Type.Cargo:
                    visibilityDistance = settings.cargoVisibilityDistance;
                    break;
                default:
                    visibilityDistance = 0.0f;
                    break;
            }
        }

        // Floor of 50, so the default branch's 0 becomes 50, and a night-scaled soldier range of
        // 30 also becomes 50.
        return Mathf.Max( 50.0f, visibilityDistance );
    }

    /// <summary>
    /// Never less than 900; a larger camera limit raises it.
    /// </summary>
    private float GetHelicopterMaxVisibilityDistance()
    {
        if ( CameraQualityScript.Ref != null )
        {
            return Mathf.Max( 900.0f, CameraQualityScript.Ref.MaximumVisibilityDistance );
        }

        return 900.0f;
    }

    /// <summary>
    /// Uses the helicopter's own spotting range without class, night or bonus adjustments, and
    /// returns false for any other type. For direct-view entries, the cached line-cast result
    /// decides; that cache belongs to the target, so within a second a result cast from one
    /// position is returned for another.
    /// </summary>
    public bool IsHelicopterVisibleByOther( Vector3 position )
    {
        if ( type != Type.Helicopter )
        {
            return false;
        }

        float visibilityDistance = helicopterBase.GetSpottingDistanceByHelicopter( position.y, GetHelicopterMaxVisibilityDistance() );
        var result = false;
        if ( Vector3.Distance( position, CurrentPosition ) < visibilityDistance )
        {
            if ( directView )
            {
                result = ReconfirmDirectView( position );
            }
            else
            {
                result = true;
            }
        }

        return result;
    }

    // Returns true if target is close enough to see
    public bool IsTargetVisible( Vector3 eyePosition, PhotonHelicopterBase viewer, Vector3 targetPosition, out float distanceRatio )
    {
        // Distance is measured from the viewer's last position, while line of sight uses
        // eyePosition. Anything beyond CameraQualityScript.MaximumViewingDistance is never
        // visible. Inside a VisibleTill window, the target counts as visible without the range or
        // line check.
        var result = false;
        // Despite its name, this holds the current viewer-to-target distance.
        float visibilityDistance = Vector3.Distance( viewer.GetLastPosition().position, CurrentPosition );
        if ( visibilityDistance > CameraQualityScript.MaximumViewingDistance )
        {
            distanceRatio = visibilityDistance / CameraQualityScript.MaximumViewingDistance;
            return false;
        }

        if ( Time.time < visibleTillTime )
        {
            distanceRatio = visibilityDistance / CameraQualityScript.MaximumViewingDistance;
            return true;
        }

        float visibilityDistanceByClass = GetVisibilityDistanceByHelicopterClass(
            viewer.GetCombatClass(),
            viewer.GetLastPosition().position,
            viewer.IsSpecialMode(),
            viewer.IsCockpitMode()
        );

        if ( visibilityDistance < visibilityDistanceByClass )
        {
            if ( directView )
            {
                result = ReconfirmDirectView( eyePosition );
            }
            else
            {
                result = true;
            }
        }

        // The ratio is taken against the class range that decided the result; for example, 300
        // against a range of 600 gives 0.5, and anything at or above 1 means out of range.
        distanceRatio = visibilityDistance / visibilityDistanceByClass;

        return result;
    }

    /// <summary>
    /// Casts from the eye to a point 5 units short of the target along the eye direction, so
    /// geometry within those last 5 units never blocks. Any hit on Helper.ObstaclesLayers counts as
    /// blocked. The result is reused until directViewCheckTimeout seconds have passed.
    /// </summary>
    private bool ReconfirmDirectView( Vector3 eyePosition )
    {
        if ( directViewCheck <= Time.time )
        {
            var eyeDirection = ( CurrentPosition - eyePosition ).normalized;
            if ( Physics.Linecast( eyePosition, CurrentPosition - eyeDirection * 5.0f, (int) Helper.ObstaclesLayers ) )
            {
                directViewConfirmed = false;
            }
            else
            {
                directViewConfirmed = true;
            }

            directViewCheck = Time.time + directViewCheckTimeout;
        }

        return directViewConfirmed;
    }

    /// <summary>
    /// Sets the type before SomethingChanged because the InitByCurrentType it triggers dispatches
    /// on type; forceReInit makes that happen even when nothing differs from the defaults.
    /// </summary>
    public void Init( Transform transform, Vector3 position, int team, Type type, int localHelicopterTeam )
    {
        helicopterBase = null;

        this.type = type;

        SomethingChanged( transform, position, team, localHelicopterTeam, forceReInit: true );
    }

    /// <summary>
    /// Runs after every detected change, so each InitAs method must tolerate being called
    /// repeatedly on the same entry.
    /// </summary>
    public void InitByCurrentType()
    {
        switch ( type )
        {
            case Type.Soldier:
                InitAsSoldier();
                break;

            case Type.Helicopter:
                InitAsHelicopter();
                break;

            case Type.Antiaircraft:
                InitAsAntiaircraft();
                break;

            case Type.Vehicle:
                InitAsVehicle();
                break;

            case Type.Landingzone:
                InitAsLandingZone();
                break;

            case Type.Helipad:
                InitAsHelipad();
                break;

            case Type.DynamicTurret:
                InitAsDynamicTurret();
                break;

            case Type.Cargo:
                InitAsCargo();
                break;

            default:
                
                Debug.LogError("Unknown target type: " + type);
                break;
        }
    }

    /// <summary>
    /// additionalType keeps its previous value when there is no transform or no CargoBehaviour on
    /// it.
    /// </summary>
    public void InitAsCargo()
    {
        var index = StrangerIndex;

        if (targetTransform != null)
        {
            var cargo = targetTransform.GetComponent<CargoBehaviour>();
            if (cargo != null)
                additionalType = cargo.cargoType;
        }

        visibilityDistance = settings.cargoVisibilityDistance;
        directView = false;
    }

    /// <summary>
    /// IsRequestingHelp is re-read from WarriorController.RequiresEvac on each reinit, so a value
    /// set directly through SkyScanner.SoldierMarkedForEvac lasts only until the next change.
    /// </summary>
    public void InitAsSoldier()
    {
        var index = StrangerIndex;
        visibilityDistance = settings.soldiersVisibilityDistances[index];
        directView = true;

        if ( targetTransform != null )
        {
            var soldier = targetTransform.GetComponent<WarriorController>();
            if ( soldier != null )
            {
                IsRequestingHelp = soldier.RequiresEvac();
            }
        }
    }

    /// <summary>
    /// Looks for a remote helicopter component first and falls back to a local one.
    /// </summary>
    public void InitAsHelicopter()
    {
        var index = StrangerIndex;
        if ( targetTransform != null )
        {
            helicopterBase = targetTransform.GetComponent<PhotonRemoteHelicopter>();
            if ( helicopterBase == null )
            {
                helicopterBase = targetTransform.GetComponent<PhotonLocalHelicopter>();
            }
        }

        visibilityDistance = settings.helicoptersVisibilityDistances[index];
        directView = true;
    }

    public void InitAsAntiaircraft()
    {
        var index = StrangerIndex;
        visibilityDistance = settings.antiaircraftsVisibilityDistances[index];
        directView = true;
    }

    public void InitAsVehicle()
    {
        var index = StrangerIndex;
        visibilityDistance = settings.vehiclesVisibilityDistances[index];
        directView = true;
    }

    /// <summary>
    /// Looks up the landing zone by the transform's name, so this type needs a non-null transform.
    /// </summary>
    public void InitAsLandingZone()
    {
        var index = StrangerIndex;
        visibilityDistance = settings.landingsVisibilityDistances[index];
        landingZone = Battlefield.GetLandingZone( targetTransform.name );
        directView = false;
    }

    public void InitAsHelipad()
    {
        visibilityDistance = settings.helipadVisibilityDistance;
        directView = false;
    }

    public void InitAsDynamicTurret()
    {
        var index = StrangerIndex;
        // Dynamic turrets reuse the soldier distance table.
        visibilityDistance = settings.soldiersVisibilityDistances[index];
        directView = true;
    }

    /// <summary>
    /// Copies each differing input and returns whether any differed. The team check goes through
    /// LocalHelicopterTeamChanged with autoupdate off, so InitByCurrentType runs at most once, at
    /// the end. forceReInit reinitialises without affecting the return value.
    /// </summary>
    public bool SomethingChanged( Transform transform, Vector3 position, int team, int newLocalHelicopterTeam, bool forceReInit = false )
    {
        var somethingChanged = false;

        if ( targetTransform != transform )
        {
            somethingChanged = true;
            targetTransform = transform;
        }

        if ( targetPosition != position )
        {
            somethingChanged = true;
            targetPosition = position;
        }

        if ( this.team != team )
        {
            somethingChanged = true;
            this.team = team;
        }

        if ( LocalHelicopterTeamChanged( newLocalHelicopterTeam, autoupdate: false ) )
        {
            somethingChanged = true;
        }

        if ( somethingChanged || forceReInit )
        {
            InitByCurrentType();
        }

        return somethingChanged;
    }

    /// <summary>
    /// Returns true when the team differed. With autoupdate, which is the default, it reinitialises
    /// at once, as SkyScanner.LocalHelicopterChanged expects.
    /// </summary>
    public bool LocalHelicopterTeamChanged( int newLocalHelicopterTeam, bool autoupdate = true )
    {
        var equal = localHelicopterTeam == newLocalHelicopterTeam;
        if ( !equal )
        {
            localHelicopterTeam = newLocalHelicopterTeam;

            if ( autoupdate )
            {
                InitByCurrentType();
            }
        }

        return !equal;
    }

    /// <summary>
    /// localTime is an absolute Time.time deadline, not a duration; SkyScanner's callers add the
    /// duration to Time.time.
    /// </summary>
    public void VisibleTill( float localTime, bool andMarkForStrike = false )
    {
        visibleTillTime = localTime;

        if ( andMarkForStrike )
        {
            MarkForStrikeTill( localTime );
        }
    }

    public void MarkForStrikeTill( float localTime )
    {
        markedForStrikeTill = localTime;
    }

    public bool IsMarkedForStrike
    {
        get
        {
            // Stays true until Time.time reaches the stored deadline.
            return Time.time < markedForStrikeTill;
        }
    }

    public bool IsRequestingHelp { get; set; }
}
