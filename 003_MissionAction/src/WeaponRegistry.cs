/*
 * Static lookups keyed by a gun game object id (owner ids, name indexes and calibers), plus lists
 * of ground turret and door gunner instance ids. AddGun resolves the owner through PhotonStarter
 * before storing it, and any unregistered id reads back as 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Shared;

public static class WeaponRegistry
{
    static Dictionary<int, int> registry = new Dictionary<int, int> ();
    static Dictionary<int, float> calibers = new Dictionary<int, float>();
    static List<int> GroundTurretsIDs = new List<int>();
    static List<int> DoorGunnerIDs = new List<int>();
    static Dictionary<int, int> gunNameIndexes = new Dictionary<int, int>();

    public static bool AddGun (int gunGameObjectId, int ownerId)
	{
        int ownerTrueId = PhotonStarter.Ref.ResolveHeliId(ownerId);

        return AddGunResolvedID (gunGameObjectId, ownerTrueId);
	}
	
	/// <summary>
	/// An owner id of 0 is rejected, since 0 is what GetGunOwnerId returns for unregistered guns;
	/// registering the same gun again overwrites its owner.
	/// </summary>
	public static bool AddGunResolvedID(int gunGameObjectId, int ownerTrueId)
	{
        if (ownerTrueId == 0)
            return false;

        if (registry.ContainsKey (gunGameObjectId))
			registry [gunGameObjectId] = ownerTrueId;
		else
			registry.Add(gunGameObjectId, ownerTrueId);

        return true;
	}

    /// <summary>
    /// A later index for the same gun replaces the earlier one.
    /// </summary>
    public static bool AddGunNameIndex(int gunGameObjectId, int gunNameIndex)
    {
        if (gunNameIndexes.ContainsKey(gunGameObjectId))
            gunNameIndexes[gunGameObjectId] = gunNameIndex;
        else
            gunNameIndexes.Add(gunGameObjectId, gunNameIndex);

        return true;
    }

    public static int GetGunOwnerId (int gunGameObjectId)
	{
		int ownerViewId = 0;

		registry.TryGetValue(gunGameObjectId, out ownerViewId);

		return ownerViewId;
	}

    public static float GetGunCaliber(int gunGameObjectId)
    {
        float cal = 0f;
        calibers.TryGetValue(gunGameObjectId, out cal);

        return cal;
    }

	/// <summary>
	/// Resets calibers, owners, name indexes and ground turrets; the door gunner list is not
	/// touched here.
	/// </summary>
	public static void Clear()
	{
		calibers.Clear ();
		registry.Clear ();
        gunNameIndexes.Clear ();
        GroundTurretsIDs.Clear();
    }

    /// <summary>
    /// Both id lists skip duplicates, and each check is a linear search.
    /// </summary>
    public static void AddGroundTurret(int instanceID)
    {
        if (!IsGroundTurret(instanceID))
            GroundTurretsIDs.Add(instanceID);
    }

    public static bool IsGroundTurret(int instanceID)
    {
        return GroundTurretsIDs.Contains(instanceID);
    }

    public static void AddDoorGunner(int instanceID)
    {
        if (!IsDoorGunner(instanceID))
            DoorGunnerIDs.Add(instanceID);
    }

    public static bool IsDoorGunner(int instanceID)
    {
        return DoorGunnerIDs.Contains(instanceID);
    }
}
