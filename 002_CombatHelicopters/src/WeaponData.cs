/*
 * Keeps static lookups for combat: WeaponDamage copies its inspector-set table of per-weapon
 * damage and caliber into static dictionaries keyed by name when Start runs, and the static
 * getters read them from anywhere. WeaponRegistry maps gun game object ids to owner ids and gun
 * name indexes, and lists ids registered as ground turrets or door gunners.
 */
using CombatHelicopters.Photon;
using UnityEngine;


using System.Collections.Generic;

public class WeaponDamage : MonoBehaviour
{
    // required for serialization
    [System.Serializable]
    public class WeaponDamageData
    {
        public string name;
        public float damage;
        public float caliber = 7.62f;
    }

    private static Dictionary<string, float> damage = new Dictionary<string, float>();
    private static Dictionary<string, WeaponDamageData> dicdata = new Dictionary<string, WeaponDamageData>();

    public WeaponDamageData[] data;

    /// <summary>
    /// Clears and refills the static dictionaries from data; lookups made before Start return the
    /// fallbacks. On a duplicate name the first entry is kept and an error is logged.
    /// </summary>
    private void Start()
    {
        damage.Clear();
        dicdata.Clear();

        foreach (WeaponDamageData entry in data)
        {
            if (damage.ContainsKey(entry.name))
                Debug.LogError("WeaponDamage DUPLICATE " + entry.name);
            else
            {
                damage.Add(entry.name, entry.damage);
                dicdata.Add(entry.name, entry);
            }
        }

        heliCollision = helicopterCollisionDamage;
    }

    private static float heliCollision = 150;
    public float helicopterCollisionDamage = 150;

    /// <summary>
    /// Unlisted names ending in "_Root" get the collision damage set in the inspector; any other
    /// unknown name gets 0.
    /// </summary>
    public static float GetDamage(string name)
    {
        if (damage.ContainsKey(name))
            return damage[name];

        if (name.EndsWith("_Root"))
            return heliCollision;

        return 0f;
    }

    public static float GetCaliber(string name)
    {
        if (dicdata.ContainsKey(name))
            return dicdata[name].caliber;
        return 0f;
    }

}

[System.Serializable]
public class ArmorValue
{
    public float full = 7.62f;
    public float none = 7.62f;
}



public static class WeaponRegistry
{
    /// <summary>
    /// Owner ids stored here are always non-zero, because AddGunResolvedID rejects 0, so the 0 that
    /// GetGunOwnerId returns for an unknown gun means "no owner".
    /// </summary>
    private static Dictionary<int, int> registry = new Dictionary<int, int>(); //Gun Game Object -> Owner
    private static Dictionary<int, float> calibers = new Dictionary<int, float>();
    private static List<int> GroundTurretsIDs = new List<int>();
    private static List<int> DoorGunnerIDs = new List<int>();
    private static Dictionary<int, int> gunNameIndexes = new Dictionary<int, int>(); //Gun Game Object -> Gun Name Index
    
    /// <summary>
    /// Passes the raw owner id through PhotonStarter's ResolveHelicopterIdentity before registering
    /// it.
    /// </summary>
    public static bool AddGun(int gunGameObjectId, int ownerId)
    {
        var ownerTrueId = PhotonStarter.Ref.ResolveHelicopterIdentity(ownerId);
        
        return AddGunResolvedID(gunGameObjectId, ownerTrueId);
    }
    
    /// <summary>
    /// Registering the same gun again overwrites its owner instead of throwing.
    /// </summary>
    public static bool AddGunResolvedID(int gunGameObjectId, int ownerTrueId)
    {
        if (ownerTrueId == 0)
            return false;
        
        if (registry.ContainsKey(gunGameObjectId))
        {
            registry[gunGameObjectId] = ownerTrueId;
        }
        else
        {
            registry.Add(gunGameObjectId, ownerTrueId);
        }
        
        return true;
    }
    
    public static bool AddGunNameIndex(int gunGameObjectId, int gunNameIndex)
    {
        if (gunNameIndexes.ContainsKey(gunGameObjectId))
        {
            gunNameIndexes[gunGameObjectId] = gunNameIndex;
        }
        else
        {
            gunNameIndexes.Add(gunGameObjectId, gunNameIndex);
        }
        
        return true;
    }

    public static int GetGunOwnerId(int gunGameObjectId)
    {
        int result;
        registry.TryGetValue(gunGameObjectId, out result);
        return result;
    }

    /// <summary>
    /// Linear scan that returns the first gun found for the owner, or −1 when none is registered.
    /// </summary>
    public static int GetGunIdByOwner(int ownerId)
    {
        foreach (var pair in registry)
        {
            if (pair.Value == ownerId)
            {
                return pair.Key;
            }
        }

        return -1;
    }

    public static float GetGunCaliber(int gunGameObjectId)
    {
        float result;
        calibers.TryGetValue(gunGameObjectId, out result);
        return result;
    }

    public static void Clear()
    {
        calibers.Clear();
        registry.Clear();
        gunNameIndexes.Clear();
        GroundTurretsIDs.Clear();
    }

    public static void AddGroundTurret(int instanceID)
    {
        if (!IsGroundTurret(instanceID))
        {
            GroundTurretsIDs.Add(instanceID);
        }
    }

    public static bool IsGroundTurret(int instanceID)
    {
        return GroundTurretsIDs.Contains(instanceID);
    }

    public static void AddDoorGunner(int instanceID)
    {
        if (!IsGroundTurret(instanceID))
        {
            DoorGunnerIDs.Add(instanceID);
        }
    }

    public static bool IsDoorGunner(int instanceID)
    {
        return DoorGunnerIDs.Contains(instanceID);
    }
}
