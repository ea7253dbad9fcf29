/*
 * Runs a placed turret whose crew size and health mirror each other. Damage reported by the
 * attached DamagableObject is converted to a soldier count and passed to SoldiersDecreasedLocally.
 * Every count change toggles the soldier models, rescales health without raising the damage event
 * and informs listeners. When the count reaches 0, the turret reports itself to the turrets
 * manager and destroys itself 10 seconds later. GetTurretData and RecieveTurretData convert its
 * state to and from DynamicTurretData, a protobuf message carrying owner, team, placement, soldier
 * count, soldier IDs and optional extra bytes.
 */
using ExitGames.Client.Photon;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DynamicTurret : SoldierPosition
{
    [SerializeField]
    private GameObject[] SoldierObjects;
    [SerializeField]
    private DamagableObject Health;
    [Space(10)]
    [SerializeField]
    private Renderer[] NationRenderers;
    [SerializeField]
    private Material SovietMaterial;
    [SerializeField]
    private Material AmericanMaterial;

    public DynamicTurretsManager.TurretType TurretType;

    /// <summary>
    /// Static, so a single subscriber such as the turrets manager hears every turret; the int is
    /// the change in soldier count, negative on losses.
    /// </summary>
    public static Action<DynamicTurret, int> OnTurretHealthChanged = (DynamicTurret a, int b) => { };
    public Action<DynamicTurretData> OnTurretDataSend = (DynamicTurretData a) => { };
    public Action<DynamicTurretData> OnTurretDataRecieved = (DynamicTurretData a) => { };

    public SquadData.HelicopterData OwnerHelicopter { get; private set; }
    public bool TurretIsDead { get; private set; }
    /// <summary>
    /// Paint duration in seconds (3 minutes), used by PaintForNext whatever duration the caller
    /// asks for.
    /// </summary>
    private const int SECONDS_MORTAR_PAINTED = 3 * 60;


    new private void Awake()
    {
        // The base-class count event drives SoldierAmountChanged, which keeps models and health in
        // step with the crew.
        OnSoldierAmountChanged += SoldierAmountChanged;
    }

    void Update()
    {
        // Checked every frame, so the notification center is told on each frame this reports true.
        if (IsPaintDriedUp())
        {
            BattlefieldNotificationCenter.Instance.TurretPaintRemoved((DynamicTurret)this);
        }
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so that re-enabling does not add a second
        // handler.
        Health.OnhealthChanged += HealthChanged;
        TurretIsDead = false;

        // The coroutine stops with the object's disable, so the owner check runs only while the
        // turret is enabled and alive.
        StartCoroutine(CheckOwnerQuited());
    }

    private void OnDisable()
    {
        Health.OnhealthChanged -= HealthChanged;
    }

    protected override void PostStart()
    {
        
    }

    public override void PaintForNext(float seconds, int paintedBy = -1, bool save = false)
    {
        // The painter and save flag pass through unchanged, and the paint is announced after the
        // base call.
        base.PaintForNext(SECONDS_MORTAR_PAINTED, paintedBy, save);
        BattlefieldNotificationCenter.Instance.TurretWasPainted((DynamicTurret)this);
    }

    public override int GetTargetType()
    {
        //maybe it will not always be a mortar
        return 4;
    }

    /// <summary>
    /// Maps remaining health back to a soldier count, rounding up so that any health above zero
    /// keeps at least one soldier: with 4 soldiers max and MaxHealth 10, health 6 gives ceil(2.4) =
    /// 3 and health 0.5 gives ceil(0.2) = 1.
    /// </summary>
    private void HealthChanged(float health, DeathData deathData = null)
    {
        //hack to consider floating points relatively to the size of the mortar
        int calculatedSolidersCount = Mathf.CeilToInt((float)GetSoldierMax() * health / Health.MaxHealth);

        // Only a changed count is acted on, so a small hit that keeps the rounded count just
        // lowers health.
        if (soldiersInside != calculatedSolidersCount)
        {
            if (calculatedSolidersCount == 0)
            {                
                Debug.Log("MORTAR: got damage (HealthChanged), removing mortar " + ID());

                // Kill events go to the combat log only on the machine whose actor dealt the
                // killing damage.
                if (deathData != null && deathData.OffenderId == Battlefield.ActorId())
                {
                    CombatLog.AddEvent(new CombatLog.FragMortar(team)
                    {
                        byDoorgunner = deathData != null ? deathData.ShotByDoorgunner : false,
                    });

                    // A mortar kill of an enemy turret also credits the supplier, but only when
                    // the supplier is a real player other than the shooter and did not paint this
                    // turret.
                    if (deathData != null
                        && deathData.ShotFromMortar
                        && GetTeam() == PlayerData.CurrentEnemyTeam
                        && deathData.SupplierId > 0
                        && deathData.SupplierId != deathData.OffenderId
                        && !IsPaintedBy(deathData.SupplierId))
                    {
                        CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
                    }
                }
            }

            // Runs for every changed count, including 0.
            SoldiersDecreasedLocally(calculatedSolidersCount);
        }
    }

    private void SoldierAmountChanged(int newAmount, int previousAmount)
    {
        // Soldier model i stays visible only while i is below the count: with 3 soldiers, models 0
        // to 2 show and the rest hide.
        for (int i = 0, soldiersCount = SoldierObjects.Length; i < soldiersCount; i++)
        {
            SoldierObjects[i].SetActive(i < newAmount);
        }

        // Health is rescaled to the count with no DeathData and the event off, so HealthChanged
        // does not run again for this change; 2 of 4 soldiers with MaxHealth 10 sets health 5.
        Health.SetHealth((float)Health.MaxHealth * newAmount / GetSoldierMax(), invokeChangeEvent: false);
        // Reports the difference, so losing two soldiers sends -2.
        OnTurretHealthChanged(this, newAmount - previousAmount);

        if (newAmount <= 0)
        {
            KillTurret();
        }
    }

    private void KillTurret()
    {
        // The guard makes sure the manager is notified once, even if a count of 0 arrives more
        // than once; OnEnable clears it.
        if (!TurretIsDead)
        {
            TurretIsDead = true;

            Debug.Log("MORTAR: KillTurret() call, removing mortar " + ID());
            Singleton<MatchLogic>.Instance.DynamicTurretsManager.TurretDestroyed(this);
            // The object stays in the scene for 10 seconds after being reported destroyed.
            Destroy(gameObject, 10f);
        }
    }

    public DynamicTurretData GetTurretData()
    {
        // SoldierData is a fresh empty list, so serialized snapshots carry no soldier IDs and a
        // receiver removes no soldiers when it builds the turret.
        DynamicTurretData turretData = new DynamicTurretData()
        {
            PlayerID = CapturingPlayedID,
            Position = transform.position,
            RotationY = transform.rotation.eulerAngles.y,
            SoldierData = new DynamicTurretsManager.ArrivedSoldierData(),
            Team = team,
            TurretType = TurretType,
            SoldiersAmount = GetSoldiersInside(),
        };

        OnTurretDataSend?.Invoke(turretData);

        return turretData;
    }

    public void RecieveTurretData(DynamicTurretData turretData)
    {
        SetOwner(turretData.PlayerID, turretData.Team);
        // Only the owning client records its helicopter, which the manager later passes to
        // WarriorsCounter.
        if (turretData.PlayerID == PhotonStarter.Ref.LocalPlayerId())
        {
            OwnerHelicopter = PhotonLauncher.Ref.CurrentHelicopterData;
        }

        TurretType = turretData.TurretType;

        SetSoldiersAmount(turretData.SoldiersAmount);
        // Runs after SetOwner, which receives the team that picks the materials.
        EquipProperly();
        OnTurretDataRecieved?.Invoke(turretData);
    }

    protected override void SoldierPopulationIncreased()
    {
        
    }

    protected override void SoldierPopulationDecreasedExternally()
    {
        
    }

    protected override void SoldierPopulationClear()
    {
        
    }
    
    protected override void ReceiveExternalMessage(Hashtable mes)
    {
        base.ReceiveExternalMessage(mes);
    }

    public override bool InNeedOfSoldiers(int soldierTeam, int warriorType) { return false; } 

    public void EquipProperly()
    {
        Material material = SovietMaterial;
        // Team 1 gets SovietMaterial; every other value, not just 2, gets AmericanMaterial.
        switch (team)
        {
            case 1: material = SovietMaterial; break;
            case 2:
            default: material = AmericanMaterial; break;
        }
        
        foreach (var r in NationRenderers)
        {
            if (r != null)
            {
                r.material = material;
            }
        }
    }

    private IEnumerator CheckOwnerQuited()
    {
        // A single WaitForSeconds is reused across loop iterations.
        WaitForSeconds pause = new WaitForSeconds(5);

        //there was a bug when a player hosting a match creates a turret and the room is empty when other players join.
        //He kills himself, and as a result none of them get the turret remove on their side
        //With this checker we create the turret but then it is being removed later
        while (!TurretIsDead)
        {
            yield return pause;

            // Only the leading client checks, and a missing owner drops the crew to 0 through the
            // same local path as lethal damage.
            if (IsLeading() && !PhotonStarter.Ref.IsActorInRoom(CapturingPlayedID))
            {
                Debug.Log("MORTAR: Owner " + CapturingPlayedID + " quited, removing mortar " + ID());
                SoldiersDecreasedLocally(0);
            }
        }
    }
}



/// <summary>
/// Field tags 1 to 8 define the wire format; SoldierData is excluded and rebuilt from SoldierIDs
/// after deserialization.
/// </summary>
[ProtoBuf.ProtoContract]
public class DynamicTurretData
{
    [ProtoBuf.ProtoMember(1)]
    public int PlayerID;

    [ProtoBuf.ProtoMember(2)]
    public int Team;

    [ProtoBuf.ProtoMember(3)]
    public DynamicTurretsManager.TurretType TurretType;

    [ProtoBuf.ProtoMember(4)]
    public PBVector3 Position;

    [ProtoBuf.ProtoMember(5)]
    public float RotationY;

    [ProtoBuf.ProtoMember(6)]
    public int[] SoldierIDs;

    [ProtoBuf.ProtoMember(7)]
    public int SoldiersAmount;

    //Bytes to store some additional data, for example generic components that turrets may have.
    [ProtoBuf.ProtoMember(8)]
    public byte[] AdditionalData;

    [ProtoBuf.ProtoIgnore]
    public DynamicTurretsManager.ArrivedSoldierData SoldierData;

    /// Sets AdditionalData as Bytes of the object serialized with MessageParser
    public void SetAdditionalData<T>(T dataObject)
    {
        if (AdditionalData != null)
        {
            // The old bytes are replaced anyway; the warning is the only trace.
            Debug.LogWarning("AdditionalData in DynamicTurretData is not null, some data may be lost on resetting it");
        }
        AdditionalData = MessageParser.Serialize<T>(dataObject);
    }

    /// Returns deserialized AdditionalData if it's not null, default T otherwise
    public T GetAdditionalData<T>()
    {
        if (AdditionalData == null)
        {
            return default(T);
        }
        return MessageParser.Deserialize<T>(AdditionalData);
    }

    private void UpdateSoldierIDs()
    {
        // Copies each soldier's warrior id, in list order, into SoldierIDs just before
        // serialization.
        List<MortarHandler> soldiers = SoldierData.Soldiers;
        SoldierIDs = new int[soldiers.Count];
        for (int i = 0, ii = soldiers.Count; i < ii; ++i)
        {
            SoldierIDs[i] = soldiers[i].WarriorController.id;
        }
    }

    private void FindSoldiers()
    {
        SoldierData = new DynamicTurretsManager.ArrivedSoldierData();

        if (SoldierIDs != null)
        {
            for (int i = 0, ii = SoldierIDs.Length; i < ii; ++i)
            {                
                // IDs with no matching warrior are dropped without a log, while warriors lacking a
                // MortarHandler are dropped with an error.
                WarriorController warrior = Battlefield.GetWarrior(SoldierIDs[i]);

                if (warrior != null)
                {
                    MortarHandler mortar = warrior.GetComponent<MortarHandler>();

                    if (mortar != null)
                    {
                        SoldierData.Soldiers.Add(mortar);
                    }
                    else
                    {
                        Debug.LogError("Creating a turret from a wrong warrior id " + SoldierIDs[i] + ", ignoring this one");
                    }
                }
            }
        }
    }

    public static byte[] Serialize(DynamicTurretData turretObject)
    {
        // SoldierIDs is refreshed from SoldierData first, so the message carries the current crew.
        turretObject.UpdateSoldierIDs();

        return MessageParser.Serialize(turretObject);
    }

    public static DynamicTurretData Deserialize(System.Object bytesArray)
    {
        // The argument must be a byte array, or the cast throws.
        DynamicTurretData turret = MessageParser.Deserialize<DynamicTurretData>((byte[])bytesArray);
        turret.FindSoldiers();

        return turret;
    }
}
