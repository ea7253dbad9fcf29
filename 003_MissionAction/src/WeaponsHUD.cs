/*
 * Builds a vertical stack of indicator widgets for the local helicopter's guns, door gunner, troop
 * types, evacuees, IRCM, radio spotter and helicopter change, then refreshes them every frame.
 * Init must run once the helicopter is set. It recycles earlier indicators, spawns new ones from
 * prefabs, each placed Padding lower than the last with SpecialPadding between groups, and keeps
 * them in typed fields and the Indicators list. Update does nothing until GunIndicators is
 * allocated. It then highlights the selected weapon's indicator and pushes counts, capacities and
 * refill progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponsHUD : GuiBehaviour
{
    /// <summary>
    /// The default prefab, used for the change-helicopter indicator.
    /// </summary>
    [SerializeField] GameObject IndicatorPrefab;
    [SerializeField] GameObject TroopIndicatorPrefab;
    /// <summary>
    /// Prefab for ordinary gun slots and IRCM. The field shares its name with the component type
    /// read from the spawned object.
    /// </summary>
    [SerializeField] GameObject AirRefillableIndicator;
    [SerializeField] GameObject DoorGunnerIndicatorPrefab;
    [SerializeField] GameObject RadioSpotterIndicatorPrefab;
    [SerializeField] IndicatorsParameters Parameters;

    /// <summary>
    /// Vertical step after each indicator; SpecialPadding adds an extra gap between groups.
    /// </summary>
    [SerializeField] float Padding = 40.0f;
    [SerializeField] float SpecialPadding = 20.0f;

    /// <summary>
    /// Indexed by weapon type, 8 slots. Slots stay null for absent weapons and for the door gunner,
    /// which has its own field.
    /// </summary>
    AirRefillableIndicator[] GunIndicators;
    WeaponIndicator ActiveIndicator;

    /// <summary>
    /// Indexed by soldier type. A slot is null when the helicopter carries none of that type.
    /// </summary>
    TroopIndicator[] TroopIndicators;
    TroopIndicator TroopEvacuatedIndicator;

    WeaponIndicator ChangeHelicopterIndicator;

    AirRefillableIndicator IRCMIndicator;

    DoorGunnerIndicator DoorGunIndicator;

    RadioSpotterIndicator SpotterIndicator;

    /// <summary>
    /// Every spawned indicator, kept so that DestroyIndicators can recycle them.
    /// </summary>
    List<WeaponIndicator> Indicators = new List<WeaponIndicator>();

    public void Init()
    {
        // Clears previous indicators first, so Init can be called again for a new helicopter.
        DestroyIndicators();

        PhotonLocalHelicopter plh = IngameHUD.Ref.plh;
        var weapons = plh.GetWeapons();
        // With no weapons the method returns before GunIndicators is allocated, and Update then
        // skips the refresh.
        if (weapons == null || weapons.Count == 0)
        {
            return;
        }

        Vector3 position = Vector3.zero;
        
        if(Parameters.Guns.Length < 8){
            Debug.LogError("HUD Parameters for weapon indicators not set (need " + 8 + ")");
        }
        GunIndicators = new AirRefillableIndicator[8];
        // Only weapons present get an indicator, so the stack has no gaps for missing slots.
        for (int weaponType = (int)ArmamentController.WeaponType.Guns;
             weaponType < 8;
             ++weaponType)
        {
            ArmamentController weapon;
            if (weapons.TryGetValue(weaponType, out weapon))
            {
                // IndicatorParameters is a class, so the line below edits the serialized entry
                // itself, and the flag stays set for later Init calls.
                IndicatorParameters parameters = Parameters.Guns[weaponType];
                var gunController = weapon as GunController;
                if (gunController != null)
                    parameters.ShowAmountText |= gunController.IsRealoadingPossible;

                if (weaponType == (int)ArmamentController.WeaponType.DoorGunner)
                {
                    DoorGunIndicator = weapons.ContainsKey(weaponType) ?
                        CreateIndicator(ref position, parameters, DoorGunnerIndicatorPrefab, GameKey.GetGunButtonKey(weaponType)).GetComponent<DoorGunnerIndicator>() : null;

                    if (DoorGunIndicator)
                    {
                        string modeKey = GameKey.GetButtonKey("Weapon Mode");
                        DoorGunIndicator.SetChangeModeKey(modeKey);
                    }
                }
                else
                {
                    GunIndicators[weaponType] = weapons.ContainsKey(weaponType) ?
                        CreateIndicator(ref position, parameters, AirRefillableIndicator, GameKey.GetGunButtonKey(weaponType)).GetComponent<AirRefillableIndicator>() : null;
                }
            }
        }

        // Gap between the weapon group and the groups below.
        position.Add(0.0f, -SpecialPadding, 0.0f);

        if (plh.HasLandingBay())
        {
            if(Parameters.Troops.Length < 4){
               Debug.LogError("HUD Parameters for troop indicators not set (need " + 4 + ")");
            }
            TroopIndicators = new TroopIndicator[4];
            // Only soldier types with a total above 0 get an indicator. The hidden evacuee
            // indicator is created right after Regular, so it exists whenever the Regular
            // indicator does.
            for (int i = (int)PhotonBoard.SoldierType.Regular; i < 4; i++)
            {
                if (plh.GetTotalSoldierAmount(i) > 0)
                {
                    string keyTag = GameKey.GetTrooperButtonKey(i);
                    TroopIndicators[i] = CreateIndicator(ref position, Parameters.Troops[i], TroopIndicatorPrefab, keyTag).GetComponent<TroopIndicator>();
                    string grabKey = GameKey.GetButtonKey("Pickup Trooper");
                    TroopIndicators[i].SetPickUpTrooperKeyTag(grabKey);
                    
                    if (i == (int)PhotonBoard.SoldierType.Regular)
                    {
                        TroopEvacuatedIndicator = CreateIndicator(ref position, Parameters.EvacuatedTroops, TroopIndicatorPrefab, string.Empty).GetComponent<TroopIndicator>();
                        TroopEvacuatedIndicator.SetPickUpTrooperKeyTag(grabKey);
                        TroopEvacuatedIndicator.gameObject.SetActiveWithTest(false);
                    }
                }
            }
        }

        if (plh.IRCMAvailible)
        {
            IRCMIndicator = CreateIndicator(ref position, Parameters.IRCM, AirRefillableIndicator, GameKey.GetButtonKey("Drop IRCM")).GetComponent<AirRefillableIndicator>();
        }

        if (plh.HasRadioSpotter)
        {
            SpotterIndicator = CreateIndicator(ref position, Parameters.RadioSpotter, RadioSpotterIndicatorPrefab, GameKey.GetButtonKey("Radio Spot")).GetComponent<RadioSpotterIndicator>();
        }
        position.Add(0.0f, -SpecialPadding, 0.0f);
        // Always created last. UpdateAmounts shows it only while landed on base.
        ChangeHelicopterIndicator = CreateIndicator(ref position, Parameters.ChangeHelicopter, GameKey.GetButtonKey("Change Helicopter"));
        ChangeHelicopterIndicator.ChangeHeliText.gameObject.SetActive(true);

        // Refreshes at once, so the new indicators are correct before the next frame.
        Update();
    }

    WeaponIndicator CreateIndicator(ref Vector3 position, IndicatorParameters parameters, string keybind)
    {
        return CreateIndicator(ref position, parameters, IndicatorPrefab, keybind);
    }

    WeaponIndicator CreateIndicator(ref Vector3 position, IndicatorParameters parameters, GameObject prefab, string keybind)
    {
        GameObject indicatorGO = prefab.Spawn(transform, position);
        WeaponIndicator indicator = indicatorGO.GetComponent<WeaponIndicator>();
        indicator.SetParameters(parameters, keybind);

        // Moves the position down for the next indicator. With defaults, two guns sit at 0 and
        // −40, the position ends at −80, and SpecialPadding makes the next group start at −100.
        position.Add(0.0f, -Padding, 0.0f);
        Indicators.Add(indicator);

        return indicator;
    }

    void DestroyIndicators()
    {
        if (ActiveIndicator != null)
        {
            // Switches the highlight off before recycling, so a reused object does not come back
            // highlighted.
            ActiveIndicator.SetActive(false);
        }
        ActiveIndicator = null;
        foreach (var indicator in Indicators)
        {
            if (indicator != null)
            {
                indicator.gameObject.Recycle();
            }
        }
        Indicators.Clear();

        // Nulling GunIndicators makes Update return until Init allocates it again.
        TroopIndicators = null;
        TroopEvacuatedIndicator = null;
        GunIndicators = null;
        IRCMIndicator = null;
        DoorGunIndicator = null;
        SpotterIndicator = null;
    }

    void Update()
    {
        if (IngameHUD.Ref.plh == null || GunIndicators == null)
        {
            return;
        }
        UpdateActiveWeapon();
        UpdateAmounts();
    }

    void UpdateActiveWeapon()
    {
        PhotonLocalHelicopter plh = IngameHUD.Ref.plh;
        int currWeapon = plh.GetCurrentWeapon();
        WeaponIndicator newActiveIndicator = null;
        // The door gunner maps to its own indicator; any other value indexes GunIndicators
        // directly and must lie between 0 and 7.
        if (currWeapon == (int)ArmamentController.WeaponType.DoorGunner)
        {
            newActiveIndicator = DoorGunIndicator;
        }
        else
        {
            newActiveIndicator = GunIndicators[currWeapon];
        }

        // Switches only on a change: the old indicator goes off and the new one goes on. A null
        // entry leaves nothing highlighted.
        if (newActiveIndicator != ActiveIndicator)
        {
            if (ActiveIndicator != null)
            {
                ActiveIndicator.SetActive(false);
            }
            ActiveIndicator = newActiveIndicator;
            if (ActiveIndicator != null)
            {
                ActiveIndicator.SetActive(true);
            }
        }
    }

    void UpdateAmounts()
    {
        PhotonLocalHelicopter plh = IngameHUD.Ref.plh;
        var isLanded = plh.IsLanded();
        var isLandedInWeaponReinforcementZone = plh.IsLandedInWeaponReinforcementZone();
        var weapons = plh.GetWeapons();

        // Weapon Indicators
        for (int weaponType = (int)ArmamentController.WeaponType.Guns; weaponType < 8; ++weaponType)
        {
            if (weaponType == (int)ArmamentController.WeaponType.DoorGunner)
            {
                // The door gunner's mode display and tip panel follow whether it is the selected
                // weapon.
                if (DoorGunIndicator == null) continue;
                var isOn = (plh.GetCurrentWeapon() == (int)ArmamentController.WeaponType.DoorGunner);
                DoorGunIndicator.SetMode(((DoorGunnerController)weapons[(int)ArmamentController.WeaponType.DoorGunner]).GetMode(), isOn);
                DoorGunIndicator.ShowTipPanel = isOn;
            }
            else
            {
                var indicator = GunIndicators[weaponType];
                if (indicator == null) continue;
                var weapon = weapons[weaponType];
                int inreserveAmount = weapon.Amount();
                // Capacity is passed as 0 unless the helicopter is landed in a weapon
                // reinforcement zone.
                int maxInreserveAmount = isLandedInWeaponReinforcementZone ? weapon.MaxAmount() : 0;
                // Air-refillable weapons also report refill state and progress; the others use the
                // count-and-fill helper.
                if (weapon.IsAirRefillable)
                {
                    indicator.SetAmount(inreserveAmount, maxInreserveAmount, weapon.IsRefillingInAir, weapon.AirRefillProgress);
                }
                else
                {
                    SetAmount(indicator, inreserveAmount, maxInreserveAmount);
                }
            }
        }

        // Troops Indicators
        bool isLandedInSoldierReinforcementZone = plh.IsLandedInSoldierReinforcementZone();
        if (plh.HasLandingBay())
        {
            for (int i = (int)PhotonBoard.SoldierType.Regular; i < 4; i++)
            {
                TroopIndicator troopIndicator = TroopIndicators[i];
                if (troopIndicator == null)
                {
                    continue;
                }

                bool isLandedInSoldierReinforcementZoneTop = isLandedInSoldierReinforcementZone;
                bool isNoEvacue = i != (int)PhotonBoard.SoldierType.Regular;
                // Non-regular types show their deployed count while landed in a soldier zone or
                // while marking the map. Otherwise they show a pickup hint when landed with their
                // own suitable warriors nearby; Regular shows neither.
                bool showTroopAmount = (isLandedInSoldierReinforcementZone || GameKey.IsMarkingMap()) && isNoEvacue;
                troopIndicator.ShowTroopsAmount = showTroopAmount;

                if (showTroopAmount)
                {
                    troopIndicator.SetTroopsAmount(plh.GetDeployedSoldierAmount(i));
                }
                else
                {
                    bool isAvailable = false;
                    if (isLanded && isNoEvacue)
                    {
                        int inArea = plh.CountMySuitableWarrior(i);
                        isAvailable = 0 < inArea;
                    }
                    troopIndicator.ShowPickUp = isAvailable;
                }

                // Regular also drives the evacuee indicator, which is visible while evacuees are
                // on board or nearby and offers pickup only when landed with evacuees around.
                if (i == (int)PhotonBoard.SoldierType.Regular)
                {
                    SetAmount(troopIndicator, plh.GetCurrentSoldierAmount(i), 0);
                    int evacuee = plh.GetEvacuatedOnBoardCount();
                    int evacueesAround = plh.GetAmountOfEvacueesAround();

                    if (0 < evacuee || 0 < evacueesAround)
                    {
                        TroopEvacuatedIndicator.gameObject.SetActiveWithTest(true);
                        SetAmount(TroopEvacuatedIndicator, evacuee, 0);
                        TroopEvacuatedIndicator.ShowPickUp = isLanded && 0 < evacueesAround;
                        TroopEvacuatedIndicator.ShowTroopsAmount = false;
                    }
                    else
                    {
                        TroopEvacuatedIndicator.gameObject.SetActiveWithTest(false);
                    }
                }
                else
                {
                    // Other soldier types show their total as capacity only while landed in a
                    // soldier reinforcement zone.
                    SetAmount(troopIndicator, plh.GetCurrentSoldierAmount(i), isLandedInSoldierReinforcementZoneTop ? plh.GetTotalSoldierAmount(i) : 0);
                }
            }
        }

        if (IRCMIndicator != null)
        {
            DropIRCM ircm = plh.GetIRCM();
            // Same rule as guns: capacity is shown only in a weapon reinforcement zone.
            IRCMIndicator.SetAmount(ircm.CurrentAmount, isLandedInWeaponReinforcementZone ? ircm.MaxAmount : 0, ircm.IsRefillingInAir, ircm.AirRefillProgress);
        }

        if (SpotterIndicator != null)
        {
            SpotterIndicator.SetFillAmount(plh.GetRadioSpotterProgress(-1f));
        }

            bool isLandedOnBase = plh.IsLandedOnBase();
            ChangeHelicopterIndicator.gameObject.SetActive(isLandedOnBase);
    }

    /// <summary>
    /// Sets both the count text and the fill from the amount and maximum.
    /// </summary>
    void SetAmount(WeaponIndicator indicator, int amount, int maxAmount)
    {
        indicator.SetAmount(amount);
        indicator.SetFillAmount(amount, maxAmount);
    }

    /// <summary>
    /// Guns is read by weapon type for slots 0 to 7, and Troops by soldier type for slots 0 to 3.
    /// </summary>
    [System.Serializable]
    class IndicatorsParameters
    {
        public IndicatorParameters[] Guns;
        public IndicatorParameters[] Troops;
        public IndicatorParameters EvacuatedTroops;
        public IndicatorParameters PickUpTrooper;
        public IndicatorParameters IRCM;
        public IndicatorParameters ChangeHelicopter;
        public IndicatorParameters RadioSpotter;
    }

    /// <summary>
    /// Sprites for the active and inactive states, and whether the count text is shown.
    /// </summary>
    [System.Serializable]
    public class IndicatorParameters
    {
        public Sprite Active;
        public Sprite Inactive;
        public bool ShowAmountText = true;
    }
}
