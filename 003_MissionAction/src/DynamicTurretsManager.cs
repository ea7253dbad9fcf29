/*
 * Keeps the list of live dynamic turrets and moves soldiers in and out of them. A local spawn
 * averages the soldiers' placement, snaps it to the ground, builds a DynamicTurretData, adds the
 * turret and sends it over the network. A network spawn, or a snapshot read by CreateAllTurrets,
 * goes straight to AddTurret. Despawning turns a turret back into soldiers, with IDs shared
 * between the local call and the network message. Both removal paths end in TurretDestroyed, which
 * unregisters the turret from the notification center, battlefield, sky scanner and, for the
 * owner, the warrior counter.
 */
using Newtonsoft.Json.Utilities;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UberStrike.Core.Models;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DynamicTurretsManager : ModernBehaviour
{
    public Action<DynamicTurret, Vector3> OnTurretSpawned = (DynamicTurret a, Vector3 b) => { };
    public Action<DynamicTurret> OnTurretDestroyed = (DynamicTurret a) => { };

    [Serializable]
    private class TurretPrefabData
    {
        public GameObject Data;
        public TurretType Type = TurretType.Mortar;
    }

    [SerializeField]
    private List<TurretPrefabData> TurretPrefabsList;
    /// <summary>
    /// Filled from TurretPrefabsList in Awake; a spawn of a type missing here is logged and
    /// skipped.
    /// </summary>
    private Dictionary<TurretType, GameObject> TurretPrefabs = new Dictionary<TurretType, GameObject>();

    public List<DynamicTurret> Turrets = new List<DynamicTurret>();    
    /// <summary>
    /// Gives the soldier type recreated when a turret is despawned; a turret type without an entry
    /// makes DespawnTurret throw KeyNotFoundException.
    /// </summary>
    public Dictionary<TurretType, int> TurretToSoldierTypes = new Dictionary<TurretType, int>()
    {
        { TurretType.Mortar, Helper.BR_MORTAR },
    };

    [ProtoContract]
    public enum TurretType
    {
        Mortar = 1,       
    }

    public class ArrivedSoldierData
    {
        public List<MortarHandler> Soldiers = new List<MortarHandler>();
        public DateTime CreationDate = DateTime.Now;
    }

    void Awake()
    {
        CreatePrefabsDictionary();

        
    }

    private void OnEnable()
    {
        // Static event, so this manager hears health changes from every turret.
        DynamicTurret.OnTurretHealthChanged += TurretHealthChanged;
    }

    private void OnDisable()
    {
        DynamicTurret.OnTurretHealthChanged -= TurretHealthChanged;
    }

    public void SpawnTurretLocal(Vector3 position, ArrivedSoldierData soldierData, TurretType turretType)
    {
        float rotation;
        // Replaces the requested point with the soldiers' mean position and heading whenever there
        // are soldiers.
        position = RecalculatePosition(position, soldierData, out rotation);

        float expDistance = 100f;
        RaycastHit hit;
        // Casts from 100 units above to 100 below so the turret lands on the obstacle surface
        // under it; without a hit, nothing is spawned or sent.
        if (Physics.Linecast(position + Vector3.up * expDistance, position - Vector3.up * expDistance, out hit, Helper.ObstaclesLayers))
        {                      
            // The first soldier decides owner and team, so the list must hold at least one soldier
            // or First throws.
            WarriorController firstSoldier = soldierData.Soldiers.First().GetComponent<WarriorController>();

            int playerId = firstSoldier.OwnerID;
            int team = firstSoldier.GetTeam();
            position = hit.point;

            DynamicTurretData turretData = new DynamicTurretData
            {
                PlayerID = playerId,
                Team = team,
                Position = position,
                RotationY = rotation,
                TurretType = turretType,
                SoldierData = soldierData,
                SoldiersAmount = soldierData.Soldiers.Count,
            };

            // The turret is added locally, from the same data, before the spawn message goes out.
            AddTurret(turretData);
            PhotonStarter.Ref.SendTurretSpawn(turretData);            
        }
        else
        {
            Debug.LogError("Couldn't spawn turret '" + turretType + "' in " + position + " - can't raycast the ground");
        }
    }

    public void SpawnTurretNetwork(DynamicTurretData turretData)
    {
        AddTurret(turretData);
    }

    private void AddTurret(DynamicTurretData turretData)
    {
        GameObject turretPrefab;
        if (TurretPrefabs.TryGetValue(turretData.TurretType, out turretPrefab))
        {
            //in case IDs are all over the place, the sound will be played in the center of negative values or where the host is
            Vector3 sourcePosition = turretData.SoldierData.Soldiers.Empty() ? (Vector3)turretData.Position : turretData.SoldierData.Soldiers.First().GetComponent<WarriorController>().destination;

            foreach (MortarHandler soldier in turretData.SoldierData.Soldiers)
            {
                // Crew warriors leave the battlefield before the turret appears, without being
                // counted as killed.
                Battlefield.RemoveSoldierSilently(soldier.WarriorController, turnEmblemOff: true);
            }

            GameObject spawned = turretPrefab.Spawn(Helper.TurretsRoot, turretData.Position, Quaternion.Euler(0,turretData.RotationY, 0));
            DynamicTurret turret = spawned.GetComponent<DynamicTurret>();
            // RecieveTurretData runs before registration, so owner, team and soldier count are set
            // by the time the sky scanner and notification center see the turret.
            turret.RecieveTurretData(turretData);            
            Singleton<MatchLogic>.Instance.SkyScanner.DynamicTurretChanged(turret);

            Turrets.Add(turret);
            BattlefieldNotificationCenter.Instance.TurretWasAdded((DynamicTurret)turret);
            if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
            {
                // Only the owning client counts the turret in WarriorsCounter.
                WarriorsCounter.AddDynamicTurret(turret);
            }

            OnTurretSpawned(turret, sourcePosition);            
        }
        else
        {
            Debug.LogError("Can't find prefab for turret " + turretData.TurretType);
        }
    }

    public void DespawnTurretLocal(DynamicTurret turret, List<int> warriorIDs)
    {
        // The warriorIDs list is filled for the turret's soldier count and copied into one array,
        // which is used for both the local respawn and the despawn message so both sides get
        // matching IDs.
        Battlefield.GenerateSoldierIDs(turret.GetSoldiersInside(), warriorIDs);        
        int[] warrirorIDsArray = warriorIDs.ToArray();
        
        Debug.Log("MORTAR: despawning locally : " + turret.ID());
        DespawnTurret(turret, warrirorIDsArray);
        PhotonStarter.Ref.SendTurretDespawn(turret.ID(), warrirorIDsArray);
    }

    public void DespawnTurretNetwork(Vector3 turretID, int[] warriorIDs)
    {
        // An unknown ID, such as a turret already removed here, is logged by GetTurretByID and
        // then ignored.
        DynamicTurret turret = GetTurretByID(turretID);
        if (turret == null)
        {
            return;
        }

        Debug.Log("MORTAR: despawning by network : " + turret.ID());
        DespawnTurret(turret, warriorIDs);
    }

    private void DespawnTurret(DynamicTurret turret, int[] warriorIDs)
    {
        int soldierType = TurretToSoldierTypes[turret.TurretType];
        
        // Soldiers spawn at the turret's position and rotation, on the turret's team.
        Battlefield.LocalSoldierSilentSpawn(turret.transform.position,
                                        turret.transform.rotation,
                                        turret.GetTurretData().Team,
                                        soldierType, warriorIDs);

        
        // The turret is removed at once, unlike the 10-second delay in KillTurret.
        RemoveTurretSilently(turret);
    }

    /// <summary>
    /// Shared end of both removal paths, KillTurret and RemoveTurretSilently; it unregisters the
    /// turret and leaves destroying the object to the caller.
    /// </summary>
    public void TurretDestroyed(DynamicTurret turret)
    {
        BattlefieldNotificationCenter.Instance.TurretWasDeleted((DynamicTurret)turret);
        Turrets.Remove(turret);

        Battlefield.DestroySoldierPosition(turret.transform.position, turret);
        Singleton<MatchLogic>.Instance.SkyScanner.Remove(turret.transform);
        if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
        {            
            WarriorsCounter.RemoveDynamicTurret(turret.OwnerHelicopter, turret);
        }

        OnTurretDestroyed(turret);
    }

    private void RemoveTurretSilently(DynamicTurret turret)
    {
        TurretDestroyed(turret);
        Destroy(turret.gameObject);
    }

    public Hashtable GetAllTurretsInfo()
    {
        // Holds one protobuf byte array per turret, in list order, stored under the key "turrets"
        // for CreateAllTurrets to read back.
        byte[][] allTurretsData = new byte[Turrets.Count][];

        for (int i = 0, ti = Turrets.Count; i < ti; ++i)
        {
            allTurretsData[i] = DynamicTurretData.Serialize(Turrets[i].GetTurretData());            
        }

        Hashtable allTurrets = new Hashtable();
        allTurrets.Add("turrets", allTurretsData);

        return allTurrets;
    }

    public void CreateAllTurrets(Hashtable data)
    {        
        // Expects the layout written by GetAllTurretsInfo; a missing key or another type makes the
        // cast fail.
        byte[][] allTurretsData = (byte[][])data["turrets"];

        foreach (byte[] turretData in allTurretsData)
        {
            DynamicTurretData data1 = DynamicTurretData.Deserialize(turretData);
            AddTurret(data1);
        }
    }

    public DynamicTurret GetTurretByID(Vector3 id)
    {
        foreach (DynamicTurret turret in Turrets)
        {
            // Turret IDs are positions, compared with Unity's Vector3 equality, which allows tiny
            // differences.
            if (turret.ID() == id)
            {
                return turret;
            }
        }

        Debug.LogWarning("Couldn't find turret with id: " + id);

        return null;
    }

    public static int GetTurretOwnerID(Transform turretTransform)
    {
        // Returns 0 when the transform has no DynamicTurret.
        int playerID = 0;

        DynamicTurret turret = turretTransform.GetComponent<DynamicTurret>();

        if (turret != null)
        {
            playerID = turret.CapturingPlayedID;
        }
        else
        {
            Debug.LogWarning("Can't find DynamicTurret for transform " + turretTransform.name);
        }

        return playerID;
    }

    private void TurretHealthChanged(DynamicTurret turret, int deltaHealth)
    {
        // Only the owner's counter follows crew changes, matching the owner checks in AddTurret
        // and TurretDestroyed.
        if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
        {
            WarriorsCounter.DynamicTurretHealthChange(turret.OwnerHelicopter, turret, deltaHealth);
        }
    }

    private void CreatePrefabsDictionary()
    {
        foreach (TurretPrefabData prefabData in TurretPrefabsList)
        {
            // Dictionary.Add throws on a duplicate Type, and a null prefab is still stored after
            // the error is logged.
            TurretPrefabs.Add(prefabData.Type, prefabData.Data);

            if (prefabData.Data == null)
            {
                Debug.LogError("Turret of type '" + prefabData.Type + "' has no prefab!");
            }
        }
    }

    /// Set the turrets position as average of positions of all its soldiers
    private Vector3 RecalculatePosition(Vector3 basePosition, ArrivedSoldierData soldierData, out float yRotation)
    {
        yRotation = 0f;

        if (!soldierData.Soldiers.Empty())
        {
            Vector3 average = Vector3.zero;
            // Headings are summed as unit vectors instead of averaged as angles: soldiers at 350°
            // and 10° give sines of about -0.17 and 0.17 and cosines of about 0.98 each, so
            // Atan2(0, 1.97) yields 0° instead of the 180° a plain average would give.
            Vector2 heading = Vector2.zero;
            foreach(MortarHandler soldier in soldierData.Soldiers)
            {
                average += soldier.transform.position;
                float angle = soldier.transform.eulerAngles.y * Mathf.Deg2Rad;
                heading += new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
            }
            average /= (float)soldierData.Soldiers.Count;
            yRotation = Mathf.Atan2(heading.x, heading.y) * Mathf.Rad2Deg;

            return average;
        }

        // Without soldiers, the base position and a rotation of 0 are kept.
        return basePosition;
    }
}
