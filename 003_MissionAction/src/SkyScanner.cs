/*
 * Keeps the match's list of ScannedObject entries and notifies subscribers when one is added,
 * changed or removed. Game code reports targets through the Changed methods, all of which go
 * through TargetChanged. TargetChanged finds an entry by type, transform and position, then either
 * creates one if the input is not empty or updates it and drops it once it is empty. The Spotted
 * methods look up an existing entry by transform and set a visibility deadline. The inspector
 * arrays here are the tuning each ScannedObject reads through its settings field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkyScanner : MonoBehaviour
{
    /// <summary>
    /// Per-team arrays are indexed by ScannedObject.StrangerIndex, 0 or 1, so each needs at least
    /// two elements.
    /// </summary>
    [Header( "Element 0 - friendly (наш); Element 1 - enemy (враг)" )]
    [Header( "Visibility Distances" )] 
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
    /// The arrays below are indexed by the viewer's combat class cast to int.
    /// </summary>
    [Header( "0 - первый - разведка, 1 - второй - ударный, 2 - третий - транспорт" )] 
    public float[] aaDistanceByClass;

    public float[] vehicleDistanceByClass;
    public float[] soldierDistanceByClass;
    public float[] mortarDistanceByClass;
    public float[] specialViewVisibilityByClass;

    [Header( "Visibility Multipliers" )]
    public float ATGMVisibilityAdditionForCamera;
    [Tooltip( "В усиленном зуме")]
    public float ATGMCloseVisibilityAdditionForCamera;

    /// <summary>
    /// Kept in insertion order; lookups return the first match.
    /// </summary>
    private List<ScannedObject> ScannedObjects = new List<ScannedObject>();

    /// <summary>
    /// Seeded with a no-op, so invoking them never meets null, even after every subscriber has
    /// unsubscribed.
    /// </summary>
    private System.Action<ScannedObject> OnScannedObjectChanged = ( a ) => { };
    private System.Action<ScannedObject> OnScannedObjectRemoved = ( a ) => { };

    /// <summary>
    /// Per-type chains are created on first subscribe, each seeded with a no-op; types with no
    /// subscriber have no key.
    /// </summary>
    private Dictionary<ScannedObject.Type, System.Action<ScannedObject>> OnSpecificTypeScannedObjectChanged =
        new Dictionary<ScannedObject.Type, System.Action<ScannedObject>>();

    private Dictionary<ScannedObject.Type, System.Action<ScannedObject>> OnSpecificTypeScannedObjectRemoved =
        new Dictionary<ScannedObject.Type, System.Action<ScannedObject>>();

    private PhotonLocalHelicopter localHelicopter;

    /// <summary>
    /// Decides friend or enemy indexing for every entry: the local helicopter's team when one is
    /// set, otherwise PlayerData.CurrentTeam.
    /// </summary>
    private int LocalHelicopterTeam
    {
        get
        {
            var result = -1;

            if ( localHelicopter != null )
            {
                result = localHelicopter.GetTeam();
            }
            else
            {
                result = PlayerData.CurrentTeam;
            }

            return result;
        }
    }

    public void SubscribeOnScannedObjectChanged( System.Action<ScannedObject> callback )
    {
        OnScannedObjectChanged += callback;

        // Replays every current entry to the new callback at once, so a late subscriber sees the
        // full list.
        for ( int i = 0, c = ScannedObjects.Count; i < c; ++i )
        {
            callback( ScannedObjects[ i ] );
        }
    }

    public void UnsubscribeOnScannedObjectChanged( System.Action<ScannedObject> callback )
    {
        OnScannedObjectChanged -= callback;
    }

    public void SubscribeOnScannedObjectRemoved( System.Action<ScannedObject> callback )
    {
        // Unlike change subscriptions, removal subscriptions are not replayed.
        OnScannedObjectRemoved += callback;
    }

    public void UnsubscribeOnScannedObjectRemoved( System.Action<ScannedObject> callback )
    {
        OnScannedObjectRemoved -= callback;
    }

    public void SubscribeOnSpecificTypeScannedObjectChanged( System.Action<ScannedObject> callback, ScannedObject.Type type )
    {
        SubscribeOnSpecificType( OnSpecificTypeScannedObjectChanged, callback, type );

        // Replays only the current entries of the requested type.
        for ( int i = 0, c = ScannedObjects.Count; i < c; ++i )
        {
            var scannedObject = ScannedObjects[ i ];

            if ( scannedObject.type == type )
            {
                callback( scannedObject );
            }
        }
    }

    public void UnsubscribeOnSpecificTypeScannedObjectChanged( System.Action<ScannedObject> callback, ScannedObject.Type type )
    {
        UnsubscribeOnSpecificType( OnSpecificTypeScannedObjectChanged, callback, type );
    }

    public void SubscribeOnSpecificTypeScannedObjectRemoved( Action<ScannedObject> callback, ScannedObject.Type type )
    {
        SubscribeOnSpecificType( OnSpecificTypeScannedObjectRemoved, callback, type );
    }

    public void UnsubscribeOnSpecificTypeScannedObjectRemoved( System.Action<ScannedObject> callback, ScannedObject.Type type )
    {
        UnsubscribeOnSpecificType( OnSpecificTypeScannedObjectRemoved, callback, type );
    }

    private void SubscribeOnSpecificType( Dictionary<ScannedObject.Type, Action<ScannedObject>> actions, Action<ScannedObject> callback, ScannedObject.Type type )
    {
        if ( !actions.ContainsKey( type ) )
        {
            actions.Add( type, ( a ) => { } );
        }

        actions[ type ] += callback;
    }

    private void UnsubscribeOnSpecificType( Dictionary<ScannedObject.Type, Action<ScannedObject>> actions, Action<ScannedObject> callback, ScannedObject.Type type )
    {
        // An unknown type only logs an error and adds no key.
        if ( actions.TryGetValue( type, out var action ) )
        {
            actions[ type ] = action - callback;
        }
        else
        {
            Debug.LogError( "SkyScanner try unsubscribe by strange type - " + type );
        }
    }

    public void LocalHelicopterChanged( PhotonLocalHelicopter newLocalHelicopter )
    {
        // Stored before the loop because LocalHelicopterTeam reads it; entries whose team relation
        // changed are reinitialised and announced.
        localHelicopter = newLocalHelicopter;

        for ( int i = 0, c = ScannedObjects.Count; i < c; ++i )
        {
            var scannedObject = ScannedObjects[ i ];

            var somethingChanged = scannedObject.LocalHelicopterTeamChanged( LocalHelicopterTeam, autoupdate: true );
            if ( somethingChanged )
            {
                ScannedObjectChanged( scannedObject );
            }
        }
    }

    public void SoldierChanged( Transform targetTransform, int team )
    {
        TargetChanged( targetTransform, Vector3.zero, team, ScannedObject.Type.Soldier );
    }

    public void SoldierMarkedForEvac( Transform targetTransform, bool requiresEvac = true )
    {
        // Transforms that are not tracked are ignored. An entry that has become empty is removed
        // instead of being flagged.
        var scannedObject = FindScannedObject( targetTransform );
        if ( scannedObject != null )
        {
            if ( scannedObject.isEmpty )
            {
                Remove( scannedObject );
                scannedObject = null;
            }
            else
            {
                scannedObject.IsRequestingHelp = requiresEvac;
                ScannedObjectChanged( scannedObject );
            }
        }
    }

    public void SoldierSpotted( int id, float time, bool andMarkForStrike = false )
    {
        // time is a duration; the deadline becomes Time.time plus time.
        var targetTransform = Battlefield.GetWarrior( id );
        if ( targetTransform != null )
        {
            var scannedObject = FindScannedObject( targetTransform.transform );
            // FindScannedObject can return null when the warrior isn't tracked yet; the other
            // Spotted methods can meet the same case.
            if ( scannedObject != null )
            {
                scannedObject.VisibleTill( Time.time + time, andMarkForStrike );
            }
        }
    }

    public void HelicopterChanged( Transform targetTransform, int team )
    {
        TargetChanged( targetTransform, Vector3.zero, team, ScannedObject.Type.Helicopter );
    }

    public void AntiaircraftChanged( Transform targetTransform, int team )
    {
        TargetChanged( targetTransform, Vector3.zero, team, ScannedObject.Type.Antiaircraft );
    }

    public void AntiaircraftSpotted( Vector3 pos, float time, bool andMarkForStrike = false )
    {
        // The target is found by position through Battlefield.GetSoldierPosition, and its entry is
        // then found by transform.
        var targetTransform = Battlefield.GetSoldierPosition( pos );
        if ( targetTransform != null )
        {
            var scannedObject = FindScannedObject( targetTransform.transform );
            scannedObject.VisibleTill( Time.time + time, andMarkForStrike );
        }
    }

    public void VehicleChanged( Transform targetTransform, int team )
    {
        TargetChanged( targetTransform, Vector3.zero, team, ScannedObject.Type.Vehicle );
    }

    public void VehicleSpotted( int id, float time, bool andMarkForStrike = false )
    {
        var targetTransform = Battlefield.GetVehicle( id );
        if ( targetTransform != null )
        {
            var scannedObject = FindScannedObject( targetTransform.transform );
            scannedObject.VisibleTill( Time.time + time, andMarkForStrike );
        }
    }

    public void LandingZoneChanged( Transform targetTransform, int team, bool forceReinit = false )
    {
        TargetChanged( targetTransform, Vector3.zero, team, ScannedObject.Type.Landingzone, forceChange: forceReinit );
    }

    public void HelipadChanged( Vector3 position )
    {
        // Helipads have no transform and team 0, so their position is their identity.
        TargetChanged( null, position, 0, ScannedObject.Type.Helipad );
    }

    public void DynamicTurretChanged( DynamicTurret turret )
    {
        TargetChanged( turret.transform, Vector3.zero, turret.GetTeam(), ScannedObject.Type.DynamicTurret );
    }

    public void DynamicTurretSpotted( Vector3 pos, float time, bool andMarkForStrike = false )
    {
        // The turret is looked up by position through the turret manager, then its entry is found
        // by transform.
        var targetTransform = Singleton<MatchLogic>.Instance.DynamicTurretsManager.GetTurretByID( pos );
        if ( targetTransform != null )
        {
            var scannedObject = FindScannedObject( targetTransform.transform );
            scannedObject.VisibleTill( Time.time + time, andMarkForStrike );
        }
    }

    public void CargoChanged( Transform cargoTransform, int team )
    {
        TargetChanged( cargoTransform, Vector3.zero, team, ScannedObject.Type.Cargo );
    }

    private void TargetChanged( Transform transform, Vector3 position, int team, ScannedObject.Type type, bool forceChange = false )
    {
        // Lookup needs the same transform and position, so the update branch mostly catches team
        // changes and helipad height. The empty case arises when the tracked Unity object has been
        // destroyed, since a destroyed transform compares equal to null. A repeat call that
        // changes nothing and has no forceChange nulls scannedObject, so nothing is announced.
        var scannedObject = FindScannedObject( transform, position, type );

        if ( scannedObject == null )
        {
            if ( !ScannedObject.IsEmptyTest( transform, position ) )
            {
                scannedObject = new ScannedObject();
                ScannedObjects.Add( scannedObject );
                scannedObject.settings = this;
                scannedObject.Init( transform, position, team, type, LocalHelicopterTeam );
            }
        }
        else
        {
            var somethingChanged = scannedObject.SomethingChanged( transform, position, team, LocalHelicopterTeam, forceReInit: forceChange );
            if ( !somethingChanged && !forceChange )
            {
                scannedObject = null;
            }
            else
            {
                if ( scannedObject.isEmpty )
                {
                    // A removed entry gets removal callbacks only; nulling it makes the change
                    // notification below a no-op.
                    Remove( scannedObject );
                    scannedObject = null;
                }
            }
        }

        ScannedObjectChanged( scannedObject );
    }

    public void Remove( Transform targetTransform )
    {
        // Walks backwards so removals do not shift indexes not yet visited, and removes every
        // entry with this transform, whatever its type.
        for ( int i = ScannedObjects.Count - 1; 0 <= i; --i )
        {
            var scannedObject = ScannedObjects[ i ];

            if ( scannedObject.targetTransform == targetTransform )
            {
                Remove( scannedObject );
            }
        }
    }

    public void Remove( Vector3 position )
    {
        for ( int i = ScannedObjects.Count - 1; 0 <= i; --i )
        {
            var scannedObject = ScannedObjects[ i ];

            // Helipads match on x and z only, as in FindScannedObject. Other entries need an exact
            // match, and transform-based entries store Vector3.zero, so passing zero matches all
            // of those.
            if ( scannedObject.type == ScannedObject.Type.Helipad
                ? scannedObject.targetPosition.x == position.x && scannedObject.targetPosition.z == position.z
                : scannedObject.targetPosition == position )
            {
                Remove( scannedObject );
            }
        }
    }

    public void Remove( ScannedObject scannedObject )
    {
        // Removal callbacks fire even if the entry was not in the list.
        ScannedObjects.Remove( scannedObject );
        ScannedObjectRemoved( scannedObject );
    }

    public bool CheckEnemyHelicopterVisibility( Transform helicopter )
    {
        var result = false;

        var scannedHeli = FindScannedObject( helicopter );
        if ( scannedHeli != null )
        {
            // True when any pair whose value equals PlayerData.CurrentTeam has a position from
            // which the tracked helicopter is in range; an untracked helicopter gives false.
            foreach ( var item in HelicopterLoader.GetHeliTeams() )
            {
                if ( item.Value == PlayerData.CurrentTeam && scannedHeli.IsHelicopterVisibleByOther( item.Key.position ) )
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    private ScannedObject FindScannedObject( Transform transform )
    {
        ScannedObject result = null;

        // A null transform logs an error and returns null.
        if ( transform != null )
        {
            for ( int i = 0, c = ScannedObjects.Count; i < c && result == null; ++i )
            {
                var scannedObject = ScannedObjects[ i ];

                if ( scannedObject.targetTransform == transform )
                {
                    result = scannedObject;
                }
            }
        }
        else
        {
            Debug.LogError( "transform is null" );
        }

        return result;
    }
    private ScannedObject FindScannedObject( Transform transform, Vector3 position, ScannedObject.Type type )
    {
        ScannedObject result = null;


        for ( int i = 0, c = ScannedObjects.Count; i < c && result == null; ++i )
        {
            var scannedObject = ScannedObjects[ i ];

            // Type, transform, x and z must match exactly. y must match too, except for helipads,
            // so a helipad reported at a new height updates the same entry.
            if (scannedObject.type == type && scannedObject.targetTransform == transform && scannedObject.targetPosition.x == position.x )
            {
                if (scannedObject.targetPosition.y == position.y || scannedObject.type == ScannedObject.Type.Helipad)
                {
                    if ( scannedObject.targetPosition.z == position.z )
                    {
                        result = scannedObject;
                    }
                }
            }
        }

        return result;
    }

    private void ScannedObjectChanged( ScannedObject scannedObject )
    {
        // Accepts null so callers can pass an entry they decided not to announce. Global callbacks
        // run before per-type ones.
        if ( scannedObject != null )
        {
            OnScannedObjectChanged( scannedObject );

            if ( OnSpecificTypeScannedObjectChanged.TryGetValue( scannedObject.type, out var action ) )
            {
                action( scannedObject );
            }
        }
    }

    private void ScannedObjectRemoved( ScannedObject scannedObject )
    {
        if ( scannedObject != null )
        {
            // Global removal callbacks run before the per-type ones.
            OnScannedObjectRemoved( scannedObject );

            if ( OnSpecificTypeScannedObjectRemoved.TryGetValue( scannedObject.type, out var action ) )
            {
                action( scannedObject );
            }
        }
    }
}
