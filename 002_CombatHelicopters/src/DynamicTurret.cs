/*
 * Runs a networked mortar turret whose soldier count and health mirror each other. HealthChanged
 * turns damage into a soldier count passed to SoldiersDecreasedLocally. SoldierAmountChanged,
 * subscribed to OnSoldierAmountChanged, shows that many soldier models, resyncs health without
 * raising an event and kills the turret at zero. DynamicTurretData carries owner, team, type, pose
 * and soldier count as protocol buffer bytes, and RecieveTurretData applies them. A coroutine
 * started on enable empties the turret once its owner has left the room.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

public class DynamicTurret : SoldierPosition 
{
	public SquadData.HelicopterData OwnerHelicopter { get; private set; }
	public bool TurretIsDead { get; private set; } = false;
	
	/// <summary>
	/// PaintForNext uses this duration whatever seconds it is given.
	/// </summary>
	private const int SECONDS_MORTAR_PAINTED = 180;

    [SerializeField]
    private GameObject[] SoldierObjects;
    [SerializeField]
    private DamagableObject Health;

	// для новых типов турелей тоже бы пригодилось бы, но тогда надо будет помимо прочего вставлять в байтовый массив инфу о типе турели,
	// что будет тянуть весь путь от NetworkManager до SoldierPosition и его наследника DynamicTurret, проще пока не лезть
    [SpaceAttribute(10)]
    [SerializeField]
    private Renderer[] NationRenderers;
    [SerializeField]
    private Material SovietMaterial;
    [SerializeField]
    private Material AmericanMaterial;

    public DynamicTurretsManager.TurretType TurretType;

    /// <summary>
    /// Senders may add to outgoing data before it is returned; receivers react after incoming data
    /// is applied.
    /// </summary>
    public Action<DynamicTurretData> OnTurretDataSend = (a) => { };
    public Action<DynamicTurretData> OnTurretDataRecieved = (a) => { };

	/// <summary>
	/// Static, so one subscriber hears every turret; the int is the change in soldier count,
	/// negative on losses.
	/// </summary>
	public static Action<DynamicTurret, int> OnTurretHealthChanged = (DynamicTurret a, int b) => { };
	
    void Awake() {
        // Subscribed in Awake, so it stays registered across disable and enable.
        OnSoldierAmountChanged += SoldierAmountChanged;
    }

    void Update()
    {
	    if (IsPaintDriedUp())
	    {
		    BattlefieldNotificationCenter.OnTurretPaintWasRemoved(this);
	    }
    }

    void OnEnable()
	{
		Health.OnhealthChanged += HealthChanged;
		// Re-enabling clears the dead flag and restarts the owner check.
		TurretIsDead = false;
		StartCoroutine(CheckOwnerQuited());
	}

	void OnDisable()
	{
		Health.OnhealthChanged -= HealthChanged;
	}

	protected override void PostStart()
	{
	}

	public override void PaintForNext(float seconds, int paintedBy = -1, bool save = false)
	{
		base.PaintForNext(SECONDS_MORTAR_PAINTED, paintedBy, save);
		BattlefieldNotificationCenter.OnTurretWasPainted(this);
	}
	
	public override int GetTargetType() => 4;

    void HealthChanged(float health, DeathData deathData = null)
    {
	    // Rounding up keeps a soldier until health is exactly zero: with 5 soldiers and MaxHealth
	    // 10, health 3 gives 1.5, rounded up to 2.
	    var amount = Mathf.CeilToInt(GetSoldierMax() * health / Health.MaxHealth);
		if (soldiersInside != amount)
		{
			if (amount == 0)
			{
				Debug.Log("MORTAR: got damage (HealthChanged), removing mortar " + ID());
				// Kill credit is logged only on the client whose actor dealt the final damage.
				if (deathData != null && deathData.OffenderId == Battlefield.ActorId())
				{
					CombatLog.AddEvent(new CombatLog.FragMortar((EnhancedNationTeam)team)
					{
						byDoorgunner = deathData != null && deathData.ShotByDoorgunner
					});
					
					if (deathData != null && deathData.ShotFromMortar && GetTeam() == PlayerData.CurrentEnemyTeam)
					{
						// есть вероятность, что убийство совершится не тем, кто разместил миномёт (ждать 15 секунд на эвакуацию,
						// расстреляв 4 из 5 бойцов дешевле для того, кто разместил миномёт). В таком случае тем, кто добил,
						// не будут начисляться бонусы. Поэтому засчитаем анлок тому, кто последний отметился, если он таков
						// не в прицеле
						if (deathData.SupplierId > 0 && deathData.SupplierId != deathData.OffenderId && !IsPaintedBy(deathData.SupplierId))
						{
							// A different supplier gets credit only while it has no paint on this
							// turret.
							CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
						}
					}
				}
			}
			// Partial losses reach the soldier count too, not only the final zero.
			SoldiersDecreasedLocally(amount);
		}
    }

    void SoldierAmountChanged(int newAmount, int previousAmount) {
        for (int i = 0, iLen = SoldierObjects.Length; i < iLen; i++) {
            SoldierObjects[i].SetActive(i < newAmount);
        }
        // No DeathData and events off, so HealthChanged is not re-entered; example: MaxHealth 10,
        // 5 soldiers max, 3 left gives health 6.
        Health.SetHealth((float)Health.MaxHealth * newAmount / GetSoldierMax(), null, false);
        OnTurretHealthChanged(this, newAmount - previousAmount);
        if (newAmount <= 0) {
            KillTurret();
        }
    }

    void KillTurret() {
	    // The flag lets the turret die once, even if damage and the owner check both report zero;
	    // the object is removed 10 seconds later.
	    if (!TurretIsDead)
	    {
		    TurretIsDead = true;
		    Debug.Log("MORTAR: KillTurret() call, removing mortar " + ID());
		    JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.TurretDestroyed(this);
		    Destroy(gameObject, 10);
	    }
    }
    public DynamicTurretData GetTurretData() {
        // SoldierData starts empty; SoldierIDs are filled from it only when Serialize runs.
        var data = new DynamicTurretData()
        {
            PlayerID = this.CapturingPlayedID,
            Position = transform.position,
            RotationY = transform.rotation.eulerAngles.y,
            SoldierData = new DynamicTurretsManager.ArrivedSoldierData(),
            Team = team,
            TurretType = TurretType,
            SoldiersAmount = GetSoldiersInside(),
        };
        OnTurretDataSend(data);
        return data;
    }

    public void RecieveTurretData(DynamicTurretData turretData) {
        SetOwner(turretData.PlayerID, (EnhancedNationTeam)turretData.Team);
        // Only the owning client records its current helicopter as the owner helicopter.
        if (turretData.PlayerID == PhotonStarter.Ref.LocalPlayerId()) {
            this.OwnerHelicopter = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentHelicopterData;
        }
        TurretType = turretData.TurretType;
        SetSoldiersAmount(turretData.SoldiersAmount);
        // EquipProperly reads team, so it runs after SetOwner.
        EquipProperly();

        OnTurretDataRecieved(turretData);
    }

    protected override void SoldierPopulationIncreased() { }

    protected override void SoldierPopulationDecreasedExternally() { }

    protected override void SoldierPopulationClear() { }

    protected override void ReceiveExternalMessage(ExitGames.Client.Photon.Hashtable mes) {
        base.ReceiveExternalMessage(mes);
    }

    public override bool InNeedOfSoldiers(EnhancedNationTeam soldierTeam, int warriorType) => false;

	public void EquipProperly()
	{
		Material equippedMaterial = SovietMaterial;
		// Soviet gets its own material; every other team value gets the American one.
		switch (team)
		{
			case (int)EnhancedNationTeam.Soviet:
				equippedMaterial = SovietMaterial;
				break;
			// default === американец, а для коалиции... эээ... пока только американская форма
			default:
				equippedMaterial = AmericanMaterial;
				break;
		}

		foreach (var renderer in NationRenderers)
		{
			// Empty renderer slots are skipped.
			if (renderer != null)
				renderer.material = equippedMaterial;
		}
    }

    /// <summary>
    /// Проверяет жив ли уже владелец турели и нету ли смысла тогда её тоже держать живой.
    /// Возможен случай, который не обработать, когда поспешил закинуть пару бойцов миномёту, а после вышел из комнаты,
    /// не отправляя им сообщение о том, чтобы они выходили из миномёта. В таких случаях поможет только такая функция,
    /// чтобы когда-то да удалить этот объект.
    /// </summary>
    IEnumerator CheckOwnerQuited()
    {
	    // The check repeats every 5 seconds until the turret dies.
	    var pause = new WaitForSeconds(5f);
	    while (!TurretIsDead)
	    {
		    yield return pause;
		    // Only the leading client acts, and zero soldiers goes through the normal kill path.
		    if (IsLeading() && !PhotonStarter.Ref.IsActorInRoom(CapturingPlayedID))
		    {
			    Debug.Log("MORTAR: Owner " + CapturingPlayedID + " quited, removing mortar " + ID());
			    SoldiersDecreasedLocally(0);
		    }
	    }
    }
}

/// <summary>
/// Member numbers are protocol buffer wire tags, so other clients must use the same ones.
/// </summary>
[ProtoContract]
public class DynamicTurretData
{
    [ProtoMember(1)]
    public int PlayerID;
    [ProtoMember(2)]
    public int Team;
    [ProtoMember(3)]
    public DynamicTurretsManager.TurretType TurretType;
    [ProtoMember(4)]
    public PBVector3 Position;
    [ProtoMember(5)]
    public float RotationY;
    [ProtoMember(6)]
    public int[] SoldierIDs;
    [ProtoMember(7)]
    public int SoldiersAmount;
    /// <summary>
    /// Not sent; Deserialize rebuilds it from SoldierIDs.
    /// </summary>
    [ProtoIgnore]
    public DynamicTurretsManager.ArrivedSoldierData SoldierData;
    [ProtoMember(8)]
    public byte[] AdditionalData;

    public void SetAdditionalData<T>(T dataObject) {
        // An earlier payload is overwritten after the warning.
        if (AdditionalData != null)
            Debug.LogWarning("AdditionalData in DynamicTurretData is not null, some data may be lost on resetting it");
        AdditionalData = MessageParser.Serialize(dataObject);
    }

    public T GetAdditionalData<T>() {
        // No payload yields default(T), which is null for classes.
        if (AdditionalData == null)
            return default(T);
        return MessageParser.Deserialize<T>(AdditionalData);
    }

    void UpdateSoldierIDs() {
        // Needs SoldierData set; each soldier is stored by its warrior controller id.
        var crewList = SoldierData.Soldiers;
        this.SoldierIDs = new int[crewList.Count];
        for (int i = 0, len = crewList.Count; i < len; i++) {
            SoldierIDs[i] = crewList[i].WarriorController.id;
        }
    }
    void FindSoldiers() {
        SoldierData = new DynamicTurretsManager.ArrivedSoldierData();
        // Ids with no warrior are skipped silently; warriors without a MortarHandler are logged
        // and skipped.
        if (SoldierIDs != null)
            for (int i = 0, len = SoldierIDs.Length; i < len; i++) {
                var warrior = Battlefield.GetWarrior(SoldierIDs[i]);
                if (warrior != null) {
                    var soldier = warrior.GetComponent<MortarHandler>();
                    if (soldier != null) {
                        SoldierData.Soldiers.Add(soldier);
                    } else {
                        Debug.LogError("Creating a turret from a wrong warrior id " + SoldierIDs[i] + ", ignoring this one");
                    }
                }
            }
    }
    public static byte[] Serialize(DynamicTurretData turretObject) {
        turretObject.UpdateSoldierIDs();
        return MessageParser.Serialize(turretObject);
    }

    public static DynamicTurretData Deserialize(System.Object bytesArray) {
        // The argument must be a byte array for the cast to succeed.
        DynamicTurretData turretData = MessageParser.Deserialize<DynamicTurretData>((byte[])bytesArray);
        turretData.FindSoldiers();

        return turretData;
    }
}
