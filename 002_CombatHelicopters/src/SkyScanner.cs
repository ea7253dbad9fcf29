/*
 * Keeps the list of ScannedObjects for the battlefield and also serves as the settings object they
 * read their visibility distances from. Game code reports targets through the per-type Changed
 * methods, which all go through TargetChanged to create, update or drop an entry. The Spotted
 * methods open a visibility window on an existing entry. Listeners get change and removal
 * callbacks, for all objects or per ScannedObject.Type; a change subscription immediately replays
 * every current matching object, a removal subscription does not. The local helicopter's team
 * decides which entries count as friendly, and LocalHelicopterChanged re-evaluates the entries
 * when it changes.
 */
using System;
using CombatHelicopters;
using CombatHelicopters.Common;
using JEM.Unity.Common;
using System.Collections.Generic;
using UnityEngine;

public class SkyScanner : MonoBehaviour
{
	#region Visibility Distances
	/// <summary>
	/// Each array is indexed by ScannedObject.StrangerIndex (0 for the same team, 1 otherwise), so
	/// each needs two entries.
	/// </summary>
	[Header("Element 0 - friendly (наш); Element 1 - enemy (враг)")]
	[Header("Visibility Distances")]
	public float[] soldiersVisibilityDistances;
	public float[] helicoptersVisibilityDistances;
	public float[] antiaircraftsVisibilityDistances;
	public float[] vehiclesVisibilityDistances;
	public float[] landingsVisibilityDistances;
	public float cargoVisibilityDistance;
	public float landingZoneVisibilityDistance;
	public float helipadVisibilityDistance;
    public float friendlySoldierDistanceBonus;
	/// <summary>
	/// These arrays are indexed by the int value of the viewer's EnhancedHelicopterCombatClass.
	/// Except for specialViewVisibilityByClass, ScannedObject scales them by its night multiplier.
	/// </summary>
	[Header("0 - первый - разведка, 1 - второй - ударный, 2 - третий - транспорт")]
	public float[] aaDistanceByClass;
	public float[] vehicleDistanceByClass;
	public float[] soldierDistanceByClass;
    public float[] mortarDistanceByClass;
    public float[] specialViewVisibilityByClass;
	#endregion

	#region Visibility Multipliers
	[Header("Visibility Multipliers")]
	public float ATGMVisibilityAdditionForCamera;
    [Tooltip("В усиленном зуме")]
	public float ATGMCloseVisibilityAdditionForCamera;
	#endregion

    private PhotonLocalHelicopter localHelicopter;

    /// <summary>
    /// Falls back to the player's current team while no local helicopter is set, so entries still
    /// get a friend or enemy status.
    /// </summary>
    private EnhancedNationTeam LocalHelicopterTeam => localHelicopter != null ? localHelicopter.GetTeam() : PlayerData.CurrentTeam;

    /// <summary>
    /// The new callback is called at once for every existing object, so a late subscriber catches
    /// up; removal subscriptions get no such replay.
    /// </summary>
    public void SubscribeOnScannedObjectChanged(System.Action<ScannedObject> callback)
    {
        OnScannedObjectChanged += callback;

        for(int i = 0, cnt = ScannedObjects.Count; i < cnt; ++i) {
            callback.Invoke(ScannedObjects[i]);
        }
    }

    public void UnsubscribeOnScannedObjectChanged(System.Action<ScannedObject> callback)
    {
        OnScannedObjectChanged -= callback;
    }

    public void SubscribeOnScannedObjectRemoved(System.Action<ScannedObject> callback)
    {
        OnScannedObjectRemoved += callback;
    }

    public void UnsubscribeOnScannedObjectRemoved(System.Action<ScannedObject> callback)
    {
        OnScannedObjectRemoved -= callback;
    }

    /// <summary>
    /// Same catch-up as the all-type subscription, limited to objects of the given type.
    /// </summary>
    public void SubscribeOnSpecificTypeScannedObjectChanged(System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        SubscribeOnSpecificType(OnSpecificTypeScannedObjectChanged, callback, type);

        for (int i = 0, cnt = ScannedObjects.Count; i < cnt; ++i)
        {
            ScannedObject scannedObject = ScannedObjects[i];

            if(scannedObject.type == type)
            {
                callback.Invoke(scannedObject);
            }
        }
    }

    public void UnsubscribeOnSpecificTypeScannedObjectChanged(System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        UnsubscribeOnSpecificType(OnSpecificTypeScannedObjectChanged, callback, type);
    }

    public void SubscribeOnSpecificTypeScannedObjectRemoved(System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        SubscribeOnSpecificType(OnSpecificTypeScannedObjectRemoved, callback, type);
    }

    public void UnsubscribeOnSpecificTypeScannedObjectRemoved(System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        UnsubscribeOnSpecificType(OnSpecificTypeScannedObjectRemoved, callback, type);
    }

    /// <summary>
    /// Seeds a missing key with a no-op, so the += below has a delegate to combine with and
    /// invoking the entry later never hits null.
    /// </summary>
    private void SubscribeOnSpecificType(Dictionary<ScannedObject.Type, System.Action<ScannedObject>> actions, System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        if(!actions.ContainsKey(type))
        {
            actions.Add(type, (a)=>{ });
        }

        actions[type] += callback;
    }

    /// <summary>
    /// Delegates are immutable, so the reduced delegate must be written back into the dictionary.
    /// Unsubscribing from a type that was never subscribed logs an error.
    /// </summary>
    private void UnsubscribeOnSpecificType(Dictionary<ScannedObject.Type, System.Action<ScannedObject>> actions, System.Action<ScannedObject> callback, ScannedObject.Type type)
    {
        if(actions.TryGetValue(type, out var act))
        {
            act -= callback;
            actions[type] = act;
        }
        else
        {
            Debug.LogError("SkyScanner try unsubscribe by strange type - " + type);
        }
    }

    /// <summary>
    /// Re-initialises and announces only the entries whose local team actually changed.
    /// </summary>
    public void LocalHelicopterChanged(PhotonLocalHelicopter newLocalHelicopter)
    {
        localHelicopter = newLocalHelicopter;

        for(int i = 0, cnt = ScannedObjects.Count; i < cnt; ++i)
        {
            ScannedObject scannedObject = ScannedObjects[i];

            if (scannedObject.LocalHelicopterTeamChanged(LocalHelicopterTeam, true))
            {
                ScannedObjectChanged(scannedObject);
            }
        }
    }

    /// <summary>
    /// Soldiers, helicopters, anti-aircraft, vehicles, landing zones, turrets and cargo are keyed
    /// by transform with a zero position; only helipads are keyed by position.
    /// </summary>
    public void SoldierChanged(Transform targetTransform, EnhancedNationTeam team)
    {
        TargetChanged(targetTransform, Vector3.zero, team, ScannedObject.Type.Soldier, false);
    }

    /// <summary>
    /// Updates the help flag on a tracked soldier and announces it; an entry that has become empty
    /// is removed instead. An untracked transform does nothing, and a null one also logs an error
    /// in FindScannedObject.
    /// </summary>
    public void SoldierMarkedForEvac(Transform targetTransform, bool requiresEvac = true)
    {
        var scanned = FindScannedObject(targetTransform);
        if(scanned != null)
        {
            if (scanned.isEmpty)
            {
                Remove(scanned);
                scanned = null;
            }
            else
            {
                scanned.IsRequestingHelp = requiresEvac;
                ScannedObjectChanged(scanned);
            }
        }
    }

    /// <summary>
    /// Spotted methods turn a duration into an absolute deadline (Time.time + time), so
    /// IsTargetVisible treats the target as visible until then, regardless of class range and line
    /// of sight.
    /// </summary>
    public void SoldierSpotted(int id, float time, bool andMarkForStrike = false)
    {
        var wc = Battlefield.GetWarrior(id);
        if(wc != null)
        {
            var sc =  FindScannedObject(wc.transform);
            // An untracked warrior makes FindScannedObject return null.
            if (sc != null)
                sc.VisibleTill(Time.time + time, andMarkForStrike);
        }
    }

    public void HelicopterChanged(Transform targetTransform, EnhancedNationTeam team)
    {
        TargetChanged(targetTransform, Vector3.zero, team, ScannedObject.Type.Helicopter, false);
    }

    public void AntiaircraftChanged(Transform targetTransform, EnhancedNationTeam team)
    {
        TargetChanged(targetTransform, Vector3.zero, team, ScannedObject.Type.Antiaircraft, false);
    }
    
    public void AntiaircraftSpotted(Vector3 pos, float time, bool andMarkForStrike = false)
    {
        var soldierPos = Battlefield.GetSoldierPosition(pos);
        if(soldierPos != null)
        {
            var sc =  FindScannedObject(soldierPos.transform);
            sc.VisibleTill(Time.time + time, andMarkForStrike);
        }
    }

    public void VehicleChanged(Transform targetTransform, EnhancedNationTeam team)
    {
        TargetChanged(targetTransform, Vector3.zero, team, ScannedObject.Type.Vehicle, false);
    }
    
    public void VehicleSpotted(int id, float time, bool andMarkForStrike = false)
    {
        var vehicle = Battlefield.GetVehicle(id);
        if(vehicle != null)
        {
            var sc =  FindScannedObject(vehicle.transform);
            sc.VisibleTill(Time.time + time, andMarkForStrike);
        }
    }

    public void LandingZoneChanged(Transform targetTransform, EnhancedNationTeam team, bool forceReinit = false)
    {
        TargetChanged(targetTransform, Vector3.zero, team, ScannedObject.Type.Landingzone, forceReinit);
    }

    /// <summary>
    /// Helipads have no transform or team; the position identifies them, and height is ignored when
    /// matching.
    /// </summary>
    public void HelipadChanged(Vector3 position)
    {
        TargetChanged(null, position, EnhancedNationTeam.Unknown, ScannedObject.Type.Helipad, false);
    }

    public void DynamicTurretChanged(DynamicTurret turret)
    {
        TargetChanged(turret.transform, Vector3.zero, turret.GetTeam(), ScannedObject.Type.DynamicTurret, false);
    }

    public void DynamicTurretSpotted(Vector3 pos, float time, bool andMarkForStrike = false)
    {
        var turretID = MatchLogic.Instance.DynamicTurretsManager.GetTurretByID(pos);
        if(turretID != null)
        {
            var sc =  FindScannedObject(turretID.transform);
            sc.VisibleTill(Time.time + time, andMarkForStrike);
        }
    }

    public void CargoChanged(Transform cargoTransform, EnhancedNationTeam team)
    {
        TargetChanged(cargoTransform, Vector3.zero, team, ScannedObject.Type.Cargo, false);
    }

    /// <summary>
    /// This is the central update path. It looks for an exact match on type, transform and
    /// position, ignoring height for helipads. With no match, non-empty input creates an entry;
    /// settings is assigned before Init because the InitAs methods read it. With a match, transform
    /// and position already agree, so SomethingChanged can only find a team, local-team or helipad
    /// height difference. An entry that tests empty after the update is removed and gets the
    /// removal notice instead.
    /// </summary>
    private void TargetChanged(Transform transform, Vector3 position, EnhancedNationTeam team, ScannedObject.Type type, bool forceChange = false)
    {
        ScannedObject scannedObject = FindScannedObject(transform, position, type);

        if (scannedObject == null)
        {
            if(!ScannedObject.IsEmptyTest(transform,position))
            {
                scannedObject = new ScannedObject();
                ScannedObjects.Add(scannedObject);
                scannedObject.settings = this;
                scannedObject.Init(transform, position, team, type, LocalHelicopterTeam);
            }
        }
        else if(!scannedObject.SomethingChanged(transform, position, team, LocalHelicopterTeam, forceChange) && !forceChange)
        {
            // Null suppresses the change callback below, because ScannedObjectChanged ignores
            // null.
            scannedObject = null;
        }
        else
        {
            if(scannedObject.isEmpty)
            {
                Remove(scannedObject);
                scannedObject = null;
            }
        }

        // Fires for new entries and for real or forced updates; every other path has set
        // scannedObject to null.
        ScannedObjectChanged(scannedObject);
    }

    /// <summary>
    /// Walks backwards so that removing an entry does not shift the entries still to be checked;
    /// every entry with this transform is removed and announced.
    /// </summary>
    public void Remove(Transform targetTransform)
    {
        for (int i = ScannedObjects.Count - 1; i >= 0; --i)
        {
            ScannedObject scannedObject = ScannedObjects[i];
            if(scannedObject.targetTransform == targetTransform)
            {
                Remove(scannedObject);
            }
        }
    }

    /// <summary>
    /// Helipads match on x and z only, as in FindScannedObject, so a helipad whose height was
    /// updated can still be removed by its ground point. Other types need an exact position.
    /// </summary>
    public void Remove(Vector3 position)
    {
        for (int i = ScannedObjects.Count - 1; i >= 0; --i)
        {
            ScannedObject scannedObject = ScannedObjects[i];

            if( scannedObject.type == ScannedObject.Type.Helipad ?
                scannedObject.targetPosition.x == position.x && scannedObject.targetPosition.z == position.z :
                scannedObject.targetPosition == position)
            {
                Remove(scannedObject);
            }
        }
    }

    /// <summary>
    /// Takes the object out of the list, then notifies the removal listeners, all-type listeners
    /// first.
    /// </summary>
    public void Remove(ScannedObject scannedObject)
    {
        ScannedObjects.Remove(scannedObject);

        ScannedObjectRemoved(scannedObject);
    }

    /// <summary>
    /// Returns true if any helicopter listed for the player's current team can see the given
    /// helicopter, judged by its spotting distance and line of sight. An untracked helicopter
    /// returns false.
    /// </summary>
    public bool CheckEnemyHelicopterVisibility(Transform helicopter)
    {
        bool visible = false;
        ScannedObject scannedObject = FindScannedObject(helicopter);

        if(scannedObject != null)
        {
            Dictionary<Transform, EnhancedNationTeam> enemies = CombatHelicopters.Common.HelicopterLoader.GetHeliTeams();
            foreach(KeyValuePair<Transform, EnhancedNationTeam> kv in enemies)
            {
                if(kv.Value == PlayerData.CurrentTeam)
                {
                    if(scannedObject.IsHelicopterVisibleByOther(kv.Key.position))
                    {
                        visible = true;
                        break;
                    }
                }
            }
        }
        return visible;
    }

    /// <summary>
    /// Returns the first entry tracking this transform; the loop condition stops at the first hit.
    /// A null transform logs an error and returns null.
    /// </summary>
    private ScannedObject FindScannedObject(Transform transform)
    {
        ScannedObject result = null;

        if(transform != null)
        {
            for (int i = 0, cnt = ScannedObjects.Count; i < cnt && result == null; ++i)
            {
                ScannedObject scannedObject = ScannedObjects[i];

                if(scannedObject.targetTransform == transform)
                {
                    result = scannedObject;
                }
            }
        }
        else
        {
            Debug.LogError("transform is null");
        }

        return result;
    }

    /// <summary>
    /// Matches type, transform and position exactly, except that helipads ignore height. A helipad
    /// reported again at another height therefore updates its entry rather than adding a new one.
    /// </summary>
    private ScannedObject FindScannedObject(Transform transform, Vector3 position, ScannedObject.Type type)
    {
        ScannedObject result = null;

        for (int i = 0, cnt = ScannedObjects.Count; i < cnt && result == null; ++i)
        {
            ScannedObject scannedObject = ScannedObjects[i];

            if(scannedObject.type == type && 
                scannedObject.targetTransform == transform && 
                scannedObject.targetPosition.x == position.x &&
                (scannedObject.targetPosition.y == position.y || scannedObject.type == ScannedObject.Type.Helipad) && 
                scannedObject.targetPosition.z == position.z)
            {
                result = scannedObject;
            }
        }

        return result;
    }

    private List<ScannedObject> ScannedObjects = new List<ScannedObject>();

    /// <summary>
    /// Start as no-op delegates that unsubscribing never removes, so they can be invoked without
    /// null checks.
    /// </summary>
    private System.Action<ScannedObject> OnScannedObjectChanged = (a)=>{ };
    private System.Action<ScannedObject> OnScannedObjectRemoved = (a)=>{ };

    private Dictionary<ScannedObject.Type, System.Action<ScannedObject>> OnSpecificTypeScannedObjectChanged = new Dictionary<ScannedObject.Type, System.Action<ScannedObject>>();
    private Dictionary<ScannedObject.Type, System.Action<ScannedObject>> OnSpecificTypeScannedObjectRemoved = new Dictionary<ScannedObject.Type, System.Action<ScannedObject>>();

    /// <summary>
    /// Calls the all-type listeners first, then those for the object's type. Null input, which
    /// TargetChanged uses to mean no change, does nothing.
    /// </summary>
    private void ScannedObjectChanged(ScannedObject scannedObject)
    {
        if(scannedObject != null)
        {
            OnScannedObjectChanged(scannedObject);

            System.Action<ScannedObject> action;
            if(OnSpecificTypeScannedObjectChanged.TryGetValue(scannedObject.type, out action))
            {
                action(scannedObject);
            }

        }
    }

    /// <summary>
    /// Same order as ScannedObjectChanged; it runs after the object has left the list.
    /// </summary>
    private void ScannedObjectRemoved(ScannedObject scannedObject)
    {
        if(scannedObject != null)
        {
            OnScannedObjectRemoved(scannedObject);

            System.Action<ScannedObject> action;
            if(OnSpecificTypeScannedObjectRemoved.TryGetValue(scannedObject.type, out action))
            {
                action(scannedObject);
            }
        }
    }
}
