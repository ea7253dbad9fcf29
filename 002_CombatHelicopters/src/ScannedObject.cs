/*
 * Holds one radar or minimap target, either a tracked Transform or a fixed position, with its
 * team, type and visibility rules. SkyScanner creates it, assigns itself as settings and calls
 * Init or SomethingChanged. These store the target and then run the per-type InitAs method, which
 * picks a visibility distance and whether line of sight is needed. Viewers then call
 * IsTargetVisible or IsHelicopterVisibleByOther, which compare distance with
 * GetVisibilityDistanceByHelicopterClass or the helicopter's spotting distance and, for
 * line-of-sight types, a throttled linecast. VisibleTill and MarkForStrikeTill set Time.time
 * deadlines that force visibility or flag a strike.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Level;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using UnityEngine;

public class ScannedObject
{
    /// <summary>
    /// Values start at 1, so a type left at 0 falls to the default branches: InitByCurrentType logs
    /// an error and the distance method returns its floor of 50.
    /// </summary>
    public enum Type
    {
        Soldier         = 1,
        Antiaircraft    = 2,
        Landingzone     = 3,
        Helipad         = 4,
        Helicopter      = 5,
        Vehicle         = 6,
        DynamicTurret   = 7,
        Cargo           = 8
    }

    /// <summary>
    /// Empty means no transform and a zero position, so a position-only target at the world origin
    /// also counts as empty. SkyScanner creates no entry for empty input and removes an entry it
    /// finds empty in TargetChanged or SoldierMarkedForEvac.
    /// </summary>
    public bool isEmpty => IsEmptyTest(targetTransform, targetPosition);

    /// <summary>
    /// Follows the live transform when there is one, otherwise the stored position, so helipads,
    /// which are added with a null transform, report their fixed point.
    /// </summary>
    public Vector3 CurrentPosition => targetTransform != null ? targetTransform.position : targetPosition;

    /// <summary>
    /// SkyScanner assigns this before Init, because every InitAs method and the distance
    /// calculation read their tables from it.
    /// </summary>
    public SkyScanner settings;

    public Transform targetTransform;

    public Vector3 targetPosition;

    public int team;

    public Type type;

    public PhotonHelicopterBase helicopterBase;

    /// <summary>
    /// Starts at -1, so the first LocalHelicopterTeamChanged call reports a change for any team
    /// whose int value is not -1, and that triggers initialisation.
    /// </summary>
    public int localHelicopterTeam = -1;

    public bool InThisTeam => team == localHelicopterTeam;

    /// <summary>
    /// 0 for the local team and 1 otherwise. It indexes the friendly/enemy distance arrays on
    /// SkyScanner, so each of those needs at least two entries.
    /// </summary>
    public int StrangerIndex => InThisTeam ? 0 : 1;

    /// <summary>
    /// When true, visibility also needs an unobstructed line, confirmed by ReconfirmDirectView;
    /// each InitAs method sets it for its type.
    /// </summary>
    public bool directView;

    /// <summary>
    /// Seconds between linecasts in ReconfirmDirectView; within that window the last result is
    /// reused.
    /// </summary>
    private float directViewCheckTimeout = 1.0f;

    public float visibilityDistance;

    /// <summary>
    /// Only landing zones can report hidden, and the LandingZone component is fetched from the
    /// transform on every read.
    /// </summary>
    public bool IsHide => type == Type.Landingzone && !LandingZone.ShowOnMinimap(targetTransform.GetComponent<LandingZone>());

    public LandingZone landingZone;

    /// <summary>
    /// Defaults to 1 and is overwritten only for cargo, from the CargoBehaviour's cargoType.
    /// </summary>
    public int additionalType = 1;

    public static bool IsEmptyTest(Transform targetTransform, Vector3 targetPosition)
    {
        return targetTransform == null && targetPosition == Vector3.zero;
    }

    /// <summary>
    /// Returns how far from the viewer this target can be seen, given the viewer's helicopter class
    /// and view modes. Hardcore mode uses fixed per-type ranges. Otherwise ranges come from
    /// SkyScanner tables indexed by (int)helicopterClass, so each ByClass array needs an entry for
    /// every class passed in. Both paths apply a floor of 50, except for the early returns of 0.
    /// </summary>
    public float GetVisibilityDistanceByHelicopterClass(EnhancedHelicopterCombatClass helicopterClass, Vector3 viewerPosition, bool isSpecialView, bool isCockpitView = false)
    {
        float distance = 50;

        // In hardcore, a First-class viewer gets the larger fixed range; for example, a soldier is
        // seen at 200 by First class and at 50 otherwise.
        if (PlayerData.IsHardcoreMode())
        {
            switch (type)
            {
                case Type.Helicopter:
                // The viewer's own helicopter (same actor id as Battlefield.ActorId()) gets 0,
                // which skips the 50 floor.
                if(helicopterBase.GetActorId() == Battlefield.ActorId())
                {
                    return 0f;
                }
                distance = helicopterClass == EnhancedHelicopterCombatClass.First ? 300f : 150f;
                break;
                case Type.Antiaircraft:
                case Type.Vehicle:
                case Type.DynamicTurret:
                distance = helicopterClass == EnhancedHelicopterCombatClass.First ? 300f : 100f;
                break;
                case Type.Soldier:
                distance = helicopterClass == EnhancedHelicopterCombatClass.First ? 200f : 50f;
                break;
                // Landing zones get 0 in hardcore, returned before the floor is applied.
                case Type.Landingzone:
                return 0f;
                case Type.Helipad:
                distance = settings.helipadVisibilityDistance;
                break;
                case Type.Cargo:
                distance = settings.cargoVisibilityDistance;
                break;
                default:
                distance = 0f;
                break;
            }

            return Mathf.Max(50f, distance);
        }

        // Night maps scale the table ranges. In special or cockpit view, First class keeps 1.0 and
        // other classes get 0.8; in normal view, First gets 0.7 and the others 0.5. Day maps keep
        // 1.0.
        float multiplier = 1.0f;
        if (Battlefield.IsNightMap())
        {
            if (isSpecialView || isCockpitView)
                multiplier = helicopterClass == EnhancedHelicopterCombatClass.First ? 1f : 0.8f;
            else
                multiplier = helicopterClass == EnhancedHelicopterCombatClass.First ? 0.7f : 0.5f;
        }
        switch (type)
        {
            case Type.Helicopter:
                // Uses the target helicopter's own spotting distance for the viewer's height, with
                // the larger of 900 and the camera's maximum viewing distance as the second
                // argument, then applies the night multiplier.
                distance = multiplier * helicopterBase.GetSpottingDistanceByHelicopter(viewerPosition.y, GetHelicopterMaxVisibilityDistance());
                break;
            // For ground targets the multiplier scales only the class base; the special-view bonus
            // (not given to soldiers) and the same-team bonus are added unscaled.
            case Type.Antiaircraft:
                distance = multiplier * settings.aaDistanceByClass[(int)helicopterClass] + (isSpecialView ? settings.specialViewVisibilityByClass[(int)helicopterClass] : 0) + (InThisTeam ? settings.friendlySoldierDistanceBonus : 0);
                break;
            case Type.Vehicle:
                distance = multiplier * settings.vehicleDistanceByClass[(int)helicopterClass] + (isSpecialView ? settings.specialViewVisibilityByClass[(int)helicopterClass] : 0) + (InThisTeam ? settings.friendlySoldierDistanceBonus : 0);
                break;
            case Type.Soldier:
                // Example: night map, normal view, non-First class, soldierDistanceByClass entry
                // 200 and friendly bonus 30 gives 0.5 × 200 + 30 = 130 for a same-team soldier and
                // 100 for an enemy one.
                distance = multiplier * settings.soldierDistanceByClass[(int)helicopterClass] + (InThisTeam ? settings.friendlySoldierDistanceBonus : 0);
                break;
            case Type.DynamicTurret:
                distance = multiplier * settings.mortarDistanceByClass[(int)helicopterClass] + (isSpecialView ? settings.specialViewVisibilityByClass[(int)helicopterClass] : 0) + (InThisTeam ? settings.friendlySoldierDistanceBonus : 0);
                break;
            // Landing zones, helipads and cargo use fixed distances, with no multiplier and no
            // class dependence.
            case Type.Landingzone:
                distance = settings.landingZoneVisibilityDistance;
                break;
            case Type.Helipad:
                distance = settings.helipadVisibilityDistance;
                break;
            case Type.Cargo:
                distance = settings.cargoVisibilityDistance;
                break;
            default:
                distance = 0f;
                break;
        }
        // The result is at least 50, even if the tables hold smaller values.
        return Mathf.Max(50f, distance);
    }

    /// <summary>
    /// At least 900, or more when the camera quality allows a longer view.
    /// </summary>
    private float GetHelicopterMaxVisibilityDistance()
    {
        return Mathf.Max(900f,
            EnhancedCameraQuality.MaximumViewingDistance);
    }

    /// <summary>
    /// Checks whether a viewer at the given position could see this helicopter; any other target
    /// type returns false. Uses the helicopter's own spotting distance, then the shared
    /// line-of-sight cache.
    /// </summary>
    public bool IsHelicopterVisibleByOther(Vector3 position)
    {
        if(type != Type.Helicopter)
        {
            return false;
        }

        float distance = helicopterBase.GetSpottingDistanceByHelicopter(position.y, GetHelicopterMaxVisibilityDistance());
        bool view = false;

        // The distance must be strictly smaller than the range; line of sight is only checked
        // inside it.
        if (Vector3.Distance(position, CurrentPosition) < distance)
        {
            if (directView)
            {
                view = ReconfirmDirectView(position);
            }
            else
            {
                view = true;
            }
        }

        return view;
    }

    /// <summary>
    /// Decides whether this target is visible to the viewer and reports distanceRatio, the
    /// viewer-to-target distance divided by the range in use, so values below 1 lie inside it.
    /// Distance is measured from the viewer's last recorded position, while line of sight is traced
    /// from eyePosition.
    /// </summary>
    public bool IsTargetVisible(Vector3 eyePosition, PhotonHelicopterBase viewer, Vector3 targetPosition, out float distanceRatio)
    {
        bool view = false;

        float lookDistance = Vector3.Distance(viewer.GetLastPosition().position, CurrentPosition);
        // Beyond the short camera range nothing is visible, not even a spotted target, and the
        // ratio is above 1.
        if (lookDistance > EnhancedCameraQuality.MaximumViewingDistanceShort)
        {
            distanceRatio = lookDistance / EnhancedCameraQuality.MaximumViewingDistanceShort;
            return false;
        }

        // A spotting window set by VisibleTill overrides range and line of sight, but not the
        // short camera range checked above. visibleTillTime starts at 0, so no window is open
        // until one is set.
        if (Time.time < visibleTillTime)
        {
            distanceRatio = lookDistance / EnhancedCameraQuality.MaximumViewingDistanceShort;
            return true;
        }

        // The class- and view-dependent range is computed only here, so targets outside the camera
        // range or inside a spotting window skip it.
        float dist = GetVisibilityDistanceByHelicopterClass(viewer.GetCombatClass(), viewer.GetLastPosition().position,
            viewer.IsSpecialMode(), viewer.IsCockpitMode());

        if (lookDistance < dist)
        {
            if (directView)
            {
                view = ReconfirmDirectView(eyePosition);
            }
            else
            {
                view = true;
            }
        }

        // Example: a look distance of 150 against a range of 300 gives 0.5, whether or not the
        // line-of-sight check passed.
        distanceRatio = lookDistance / dist;
        return view;
    }

    /// <summary>
    /// Runs a linecast at most once per directViewCheckTimeout and otherwise returns the cached
    /// answer. The cache belongs to the target, not the viewer, so within that second a different
    /// eye position gets the earlier result. directViewCheck starts at 0, so the first call always
    /// casts.
    /// </summary>
    private bool ReconfirmDirectView(Vector3 eyePosition)
    {
        if(directViewCheck <= Time.time)
        {
            Vector3 directVec = (CurrentPosition - eyePosition).normalized;
            // The line stops 5 units short of the target along the viewing direction, so colliders
            // on ObstaclesLayers in that last stretch do not count as blocking.
            bool hit = Physics.Linecast(eyePosition, CurrentPosition - directVec * 5f, Helper.ObstaclesLayers);

            if(hit)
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

    private float directViewCheck;
    private bool directViewConfirmed;

    private float visibleTillTime;
    private float markedForStrikeTill;

    /// <summary>
    /// Sets up a new entry. The type must be set before SomethingChanged, because its forced
    /// re-init dispatches on it. helicopterBase is cleared so only InitAsHelicopter can fill it.
    /// </summary>
    public void Init(Transform transform, Vector3 position, EnhancedNationTeam team, Type type, EnhancedNationTeam localHelicopterTeam)
    {
        helicopterBase = null;
        this.type = type;

        SomethingChanged(transform, position, team, localHelicopterTeam, true);
    }

    /// <summary>
    /// Re-derives per-type data from the current type, transform and team. It runs after every
    /// detected change, so each InitAs method must tolerate repeated calls.
    /// </summary>
    public void InitByCurrentType()
    {
        switch (type)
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
    /// Cargo is visible without line of sight. Its cargo kind comes from CargoBehaviour when the
    /// transform has one; otherwise additionalType keeps its previous value.
    /// </summary>
    public void InitAsCargo()
    {
        int strangerIndex = StrangerIndex;

        if(targetTransform != null)
        {
            var cargoBehaviour = targetTransform.GetComponent<CargoBehaviour>();

            if(cargoBehaviour != null)
            {
                additionalType = cargoBehaviour.cargoType;
            }
        }

        visibilityDistance = settings.cargoVisibilityDistance;
        directView = false;
    }

    /// <summary>
    /// Soldiers need line of sight. Their help-request flag is refreshed from the
    /// WarriorController, overwriting any value set directly through IsRequestingHelp.
    /// </summary>
    public void InitAsSoldier()
    {
        int strangerIndex = StrangerIndex;
        
        visibilityDistance = settings.soldiersVisibilityDistances[strangerIndex];
        directView = true;

        if (targetTransform != null)
        {
            var warriorController = targetTransform.GetComponent<WarriorController>();

            if (warriorController != null)
            {
                IsRequestingHelp = warriorController.RequiresEvac();
            }
        }
    }

    /// <summary>
    /// Looks for a remote helicopter component first, then a local one. Without a transform,
    /// helicopterBase keeps its value, which after Init is null.
    /// </summary>
    public void InitAsHelicopter()
    {
        int strangerIndex = StrangerIndex;
        
        if (targetTransform != null)
        {
            helicopterBase = targetTransform.GetComponent<PhotonRemoteHelicopter>();

            if (helicopterBase == null)
            {
                helicopterBase = targetTransform.GetComponent<PhotonLocalHelicopter>();
            }
        }

        visibilityDistance = settings.helicoptersVisibilityDistances[strangerIndex];
        directView = true;
    }

    public void InitAsAntiaircraft()
    {
        int strangerIndex = StrangerIndex;
        
        visibilityDistance = settings.antiaircraftsVisibilityDistances[strangerIndex];
        directView = true;
    }

    public void InitAsVehicle()
    {
        int strangerIndex = StrangerIndex;
        
        visibilityDistance = settings.vehiclesVisibilityDistances[strangerIndex];
        directView = true;
    }

    /// <summary>
    /// Requires a transform, because the landing zone is looked up by the transform's name.
    /// </summary>
    public void InitAsLandingZone()
    {
        int strangerIndex = StrangerIndex;
        
        visibilityDistance = settings.landingsVisibilityDistances[strangerIndex];

        landingZone = Battlefield.GetLandingZone(targetTransform.name);

        directView = false;
    }

    /// <summary>
    /// Helipads use a single distance, with no friendly/enemy split and no line-of-sight check.
    /// </summary>
    public void InitAsHelipad()
    {
        visibilityDistance = settings.helipadVisibilityDistance;

        directView = false;
    }

    /// <summary>
    /// Dynamic turrets reuse the soldier distance table but need line of sight.
    /// </summary>
    public void InitAsDynamicTurret()
    {
        int strangerIndex = StrangerIndex;

        visibilityDistance = settings.soldiersVisibilityDistances[strangerIndex];
        directView = true;
    }

    /// <summary>
    /// Copies in any differing transform, position and team and updates the local team without its
    /// own re-init. It then re-initialises once if anything changed or forceReInit is set. Returns
    /// true only for a real difference, so a forced call with identical data still returns false.
    /// </summary>
    public bool SomethingChanged(Transform transform, Vector3 position, EnhancedNationTeam team, EnhancedNationTeam newLocalHelicopterTeam, bool forceReInit = false)
    {
        bool changed = false;

        if (targetTransform != transform)
        {
            changed = true;
            targetTransform = transform;
        }

        if (targetPosition != position)
        {
            changed = true;
            targetPosition = position;
        }

        if (this.team != (int)team)
        {
            changed = true;
            this.team = (int)team;
        }

        // autoupdate is false here so that the single InitByCurrentType call below also covers
        // this change.
        if (LocalHelicopterTeamChanged(newLocalHelicopterTeam, false))
        {
            changed = true;
        }

        if (changed || forceReInit)
        {
            InitByCurrentType();
        }

        return changed;
    }

    /// <summary>
    /// Stores a new local team and by default re-initialises, because friend or enemy status
    /// changes StrangerIndex and the distances picked with it.
    /// </summary>
    public bool LocalHelicopterTeamChanged(EnhancedNationTeam newLocalHelicopterTeam, bool autoupdate = true)
    {
        bool changed = localHelicopterTeam != (int)newLocalHelicopterTeam;

        if (changed)
        {
            localHelicopterTeam = (int)newLocalHelicopterTeam;
            if (autoupdate)
            {
                InitByCurrentType();
            }

        }

        return changed;
    }

    /// <summary>
    /// localTime is an absolute Time.time value, not a duration; SkyScanner passes Time.time plus
    /// the spotting time. With andMarkForStrike, the strike window ends at the same moment.
    /// </summary>
    public void VisibleTill(float localTime, bool andMarkForStrike = false)
    {
        visibleTillTime = localTime;

        if (andMarkForStrike)
        {
            MarkForStrikeTill(localTime);
        }
    }

    public void MarkForStrikeTill(float localTime)
    {
        markedForStrikeTill = localTime;
    }

    /// <summary>
    /// True while Time.time is before the strike deadline; the default deadline of 0 means the
    /// target is not marked.
    /// </summary>
    public bool IsMarkedForStrike => Time.time < markedForStrikeTill;

    /// <summary>
    /// Set from WarriorController in InitAsSoldier and by SkyScanner.SoldierMarkedForEvac; a later
    /// soldier re-init replaces the value.
    /// </summary>
    public bool IsRequestingHelp { get; set; }
}
