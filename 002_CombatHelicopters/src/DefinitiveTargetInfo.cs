/*
 * Describes one combat target as exactly one of five kinds (helicopter id, vehicle id, warrior id,
 * soldier position or turret position), where zero or Vector3.zero means the field is unset.
 * ToHashtable and FromHashtable convert it to and from a Photon Hashtable keyed 1 to 5.
 * PossibleTarget builds one from a live object, and GetPossibleTarget turns it back into a live
 * object through Battlefield. Every check walks the kinds in a fixed order, so the first set field
 * wins.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class DefinitiveTargetInfo
{
    /// <summary>
    /// Zero means unset for each id field, so a real id of 0 cannot be told apart from no target.
    /// </summary>
    public int helicopterId;
    public int vehicleId;
    public int warriorId;

    /// <summary>
    /// Vector3.zero serves as the unset marker, so a target at the world origin reads as having no
    /// position.
    /// </summary>
    public Vector3 soldierPosition = Vector3.zero;
    public Vector3 turretPosition = Vector3.zero;

    /// <summary>
    /// Writes at most one entry, taken from the first set field in the order helicopter, vehicle,
    /// warrior, soldier position, turret. For example, helicopterId 5 with vehicleId 9 yields only
    /// {1: 5}, and an info with nothing set gives an empty table.
    /// </summary>
    public static Hashtable ToHashtable(DefinitiveTargetInfo dti)
    {
        Hashtable resultHash = new Hashtable();
        if (dti.helicopterId != 0)
        {
            resultHash.Add(1, dti.helicopterId);
        }
        else if (dti.vehicleId != 0)
        {
            resultHash.Add(2, dti.vehicleId);
        }
        else if (dti.warriorId != 0)
        {
            resultHash.Add(3, dti.warriorId);
        }
        else if (dti.soldierPosition != Vector3.zero)
        {
            resultHash.Add(4, dti.soldierPosition);
        }
        else if (dti.turretPosition != Vector3.zero)
        {
            resultHash.Add(5, dti.turretPosition);
        }

        return resultHash;
    }

    /// <summary>
    /// Checks keys 1 to 5 in the same order ToHashtable writes them, and returns null for a table
    /// holding none of them. A value of the wrong type makes the cast throw.
    /// </summary>
    public static DefinitiveTargetInfo FromHashtable(Hashtable hash)
    {
        if (hash.ContainsKey(1))
        {
            return HelicopterTarget((int)hash[1]);
        }
        else if (hash.ContainsKey(2))
        {
            return VehicleTarget((int)hash[2]);
        }
        else if (hash.ContainsKey(3))
        {
            return WarriorTarget((int)hash[3]);
        }
        else if (hash.ContainsKey(4))
        {
            return PositionTarget((Vector3)hash[4]);
        }
        else if (hash.ContainsKey(5))
        {
            return DynamicTurretTarget((Vector3)hash[5]);
        }

        return null;
    }

    /// <summary>
    /// The type tests run helicopter, vehicle, soldier position, turret, then warrior. An object
    /// matching none of them returns null.
    /// </summary>
    public static DefinitiveTargetInfo PossibleTarget(PossibleTarget targ)
    {
        if (targ is PhotonHelicopterBase)
        {
            return HelicopterTarget(((PhotonHelicopterBase)targ).GetActorId());
        }
        else if (targ is Vehicle)
        {
            return VehicleTarget(((Vehicle)targ).id);
        }
        else if (targ is SoldierPosition)
        {
            return PositionTarget(((SoldierPosition)targ).GetPosition());
        }
        else if (targ is DynamicTurret)
        {
            return DynamicTurretTarget(((DynamicTurret)targ).GetPosition());
        }
        else if (targ is WarriorController)
        {
            return WarriorTarget(((WarriorController)targ).id);
        }
        
        return null;
    }
    
    public static DefinitiveTargetInfo HelicopterTarget(int id)
    {
        return new DefinitiveTargetInfo {helicopterId = id};
    }

    public static DefinitiveTargetInfo VehicleTarget(int id)
    {
        return new DefinitiveTargetInfo {vehicleId = id};
    }

    public static DefinitiveTargetInfo WarriorTarget(int id)
    {
        return new DefinitiveTargetInfo {warriorId = id};
    }

    public static DefinitiveTargetInfo PositionTarget(Vector3 pos)
    {
        return new DefinitiveTargetInfo {soldierPosition = pos};
    }

    public static DefinitiveTargetInfo DynamicTurretTarget(Vector3 pos)
    {
        return new DefinitiveTargetInfo { turretPosition = pos };
    }

    public bool IsHelicopter()
    {
        return helicopterId != 0;
    }

    public bool IsVehicle()
    {
        return vehicleId != 0;
    }

    public bool IsWarrior()
    {
        return warriorId != 0;
    }

    public bool IsSoldierPosition()
    {
        return soldierPosition != Vector3.zero;
    }

    public bool IsDynamicTurret()
    {
        return turretPosition != Vector3.zero;
    }

    /// <summary>
    /// Looks the target up through Battlefield with the same precedence as ToHashtable, and returns
    /// null when no field is set.
    /// </summary>
    public PossibleTarget GetPossibleTarget()
    {
        if (IsHelicopter())
        {
            return Battlefield.GetPhotonHelicopter(helicopterId);
        }
        else if (IsVehicle())
        {
            return Battlefield.GetVehicle(vehicleId);
        }
        else if (IsWarrior())
        {
            return Battlefield.GetWarrior(warriorId);
        }
        else if (IsSoldierPosition())
        {
            return Battlefield.GetSoldierPosition(soldierPosition);
        }
        else if (IsDynamicTurret())
        {
            return Battlefield.GetDynamicTurret(turretPosition);
        }
        
        return null;
    }
}
