/*
 * Packs one battlefield target (a helicopter, vehicle or warrior by ID, or a soldier position or
 * dynamic turret by world position) into an object that can be turned into a Photon Hashtable and
 * back, and resolved to a live PossibleTarget through Battlefield lookups. A zero ID or
 * Vector3.zero means that slot is unset, so each instance is meant to carry a single kind, as the
 * factory methods build it. A target with ID 0, or a position at the world origin, therefore reads
 * as no target at all.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class DefinitiveTargetInfo
{
  public int helicopterId;
  public int vehicleId;
  public int warriorId;
  public Vector3 soldierPosition = Vector3.zero;
  public Vector3 turretPosition = Vector3.zero;

  /// <summary>
  /// Writes only the first set field, checked in the order helicopter, vehicle, warrior, soldier
  /// position, turret, under integer keys 1 to 5. If nothing is set, the Hashtable comes back
  /// empty.
  /// </summary>
  public static Hashtable ToHashtable( DefinitiveTargetInfo dti ) {
    Hashtable hash = new Hashtable();
    if( dti.helicopterId != 0 ) {
      hash.Add( 1, dti.helicopterId );
    }
    else if( dti.vehicleId != 0 ) {
      hash.Add( 2, dti.vehicleId );
    }
    else if( dti.warriorId != 0 ) {
      hash.Add( 3, dti.warriorId );
    }
    else if( dti.soldierPosition != Vector3.zero ) {
      hash.Add( 4, dti.soldierPosition );
    }
    else if( dti.turretPosition != Vector3.zero ) {
      hash.Add( 5, dti.turretPosition );
    }
    return hash;
  }

  /// <summary>
  /// Reads the keys in the same 1-to-5 order that ToHashtable writes them. An empty table returns
  /// null. The casts expect each value to be stored as an int for keys 1 to 3 and as a Vector3 for
  /// keys 4 and 5.
  /// </summary>
  public static DefinitiveTargetInfo FromHashtable( Hashtable hash ) {
    if( hash.ContainsKey( 1 ) ) {
      return HelicopterTarget( (int)hash[1] );
    }
    else if( hash.ContainsKey( 2 ) ) {
      return VehicleTarget( (int)hash[2] );
    }
    else if( hash.ContainsKey( 3 ) ) {
      return WarriorTarget( (int)hash[3] );
    }
    else if( hash.ContainsKey( 4 ) ) {
      return PositionTarget( (Vector3)hash[4] );
    }
    else if( hash.ContainsKey( 5 ) ) {
      return DynamicTurretTarget( (Vector3)hash[5] );
    }
    return null;
  }

  /// <summary>
  /// Checks the runtime type in the order helicopter, vehicle, soldier position, dynamic turret,
  /// warrior. Helicopters are keyed by their actor ID and positions by GetPosition(). Any other
  /// PossibleTarget type yields null.
  /// </summary>
  public static DefinitiveTargetInfo PossibleTarget( PossibleTarget targ ) {
    if( targ is PhotonHelicopterBase ) {
      var phb = (PhotonHelicopterBase)targ;
      return HelicopterTarget( phb.GetActorId() );
    }
    else if( targ is Vehicle ) {
      var phb = (Vehicle)targ;
      return VehicleTarget( phb.id );
    }
    else if( targ is SoldierPosition ) {
      var phb = (SoldierPosition)targ;
      return PositionTarget( phb.GetPosition() );
    }
    else if( targ is DynamicTurret ) {
      var phb = (DynamicTurret)targ;
      return DynamicTurretTarget( phb.GetPosition() );
    }
    else if ( targ is WarriorController ) {
      var phb = (WarriorController)targ;
      return WarriorTarget( phb.id );
    }
    return null;
  }

  public static DefinitiveTargetInfo HelicopterTarget( int id ) {
    return new DefinitiveTargetInfo() { helicopterId = id };
  }
  public static DefinitiveTargetInfo VehicleTarget( int id ) {
    return new DefinitiveTargetInfo() { vehicleId = id };
  }
  public static DefinitiveTargetInfo WarriorTarget( int id ) {
    return new DefinitiveTargetInfo() { warriorId = id };
  }
  public static DefinitiveTargetInfo PositionTarget( Vector3 pos ) {
    return new DefinitiveTargetInfo() { soldierPosition = pos };
  }
  public static DefinitiveTargetInfo DynamicTurretTarget( Vector3 pos ) {
    return new DefinitiveTargetInfo() { turretPosition = pos };
  }

  /// <summary>
  /// Each check is true when its slot is non-zero, so they agree with the choices ToHashtable and
  /// FromHashtable make.
  /// </summary>
  public bool IsHelicopter() { return false == ( helicopterId == 0 ); }
  public bool IsVehicle() { return false == ( vehicleId == 0 ); }
  public bool IsWarrior() { return false == ( warriorId == 0 ); }
  public bool IsSoldierPosition() { return false == ( soldierPosition == Vector3.zero ); }
  public bool IsDynamicTurret() { return false == ( turretPosition == Vector3.zero ); }

  /// <summary>
  /// Resolves in the same priority order, returning whatever Battlefield finds for the stored ID or
  /// position. It returns null when no slot is set.
  /// </summary>
  public PossibleTarget GetPossibleTarget() {
    if( IsHelicopter() ) {
      return Battlefield.GetPhotonHelicopter( helicopterId );
    }
    else if( IsVehicle() ) {
      return Battlefield.GetVehicle( vehicleId );
    }
    else if( IsWarrior() ) {
      return Battlefield.GetWarrior( warriorId );
    }
    else if( IsSoldierPosition() ) {
      return Battlefield.GetSoldierPosition( soldierPosition );
    }
    else if( IsDynamicTurret() ) {
      return Battlefield.GetDynamicTurret( turretPosition );
    }
    return null;
  }
}
