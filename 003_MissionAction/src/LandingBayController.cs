/*
 * Keeps the troop bench of the local player's helicopter: how many soldiers of each of the four
 * types it carries, how many seats each type may still fill, and how many evacuees it holds.
 * InitializeSoldierSetup sets three parallel arrays indexed by soldier type. Update then drives
 * everything from the helicopter's landed state: on the home base it rearms, repairs and refills
 * the bench; elsewhere it auto-drops regular soldiers, deploys specialists on key press, starts
 * pickups and resupplies from landing zones or cargo every mini tick. The counts and the prefab
 * models parented to the bench's seat points are changed together, so each count change is paired
 * with putting models on the bench or removing them.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes; // make some variables hard to hack

public class LandingBayController : MonoBehaviour {
    /// <summary>
    /// Bench models in the order they were placed; RemoveTroopersFromBench destroys from the front,
    /// so the earliest placed models go first, whatever their type.
    /// </summary>
    private List<Transform> airborne = new List<Transform>();
    /// <summary>
    /// Soldier types whose maximum is above zero, rebuilt from scratch on each
    /// InitializeSoldierSetup call.
    /// </summary>
    private List<int> availibleSoldierTypes = new List<int>();
    public GameObject airbornePrefab;
    private static int SOLDIER_RESERVE_RATE = 1;
    private Transform bench;
    /// <summary>
    /// Set by FindDropPoints; while it is null, the counting methods return 0 and no troops can be
    /// dropped or aimed.
    /// </summary>
    private Transform dropPoint; // !sic: where to setup a (global) mouse-click position

    /// <summary>
    /// Taken from the parent in Start; while it is null, Update only clears the zone flags and
    /// returns.
    /// </summary>
    private PhotonLocalHelicopter plh;

    /// <summary>
    /// Order in which a non-full bench refill tries soldier types: type 3 first, regular soldiers
    /// (type 0) last; the first type that accepts a soldier ends the refill tick.
    /// </summary>
    private static List<int> SoldierRefillOrder = new List<int>() { 3, 1, 2, 0 };
    /// <summary>
    /// Special types that may give up a free seat or a seated soldier to make room for an evacuee,
    /// tried in this order.
    /// </summary>
    private static List<int> SoldierEvacReplaceOrder = new List<int>() { 1, 2, 3 };

    // Soldier amounts.
    ObscuredInt[] maxSoldierAmount = null;
    /// <summary>
    /// Each array has four slots indexed by soldier type, 0 being the regular soldier; slot 0 of
    /// the current amounts also includes evacuees, which is why GetCurrentSoldierAmount(0)
    /// subtracts them.
    /// </summary>
    ObscuredInt[] currentSoldierAmount = null;
    // Soldier seats amounts.
    ObscuredInt[] AvailableSeatsAmount = null;

    /// <summary>
    /// Number of evacuees on board; it is raised by one per evacuee picked up and set back to 0 by
    /// OffloadEvacuees.
    /// </summary>
    ObscuredInt evacuated = 0;
    /// <summary>
    /// Set only by InitializeSoldierSetup for an evacuation helicopter; while true,
    /// TrySoldierRefill adds no soldiers.
    /// </summary>
    ObscuredBool evacuationMode = false;

    /// <summary>
    /// Time of the last landing-zone and cargo check; Update runs that check only when more than
    /// MINITICK_COOLDOWN seconds have passed since it.
    /// </summary>
    private float lastMiniTick = 0.0f;

    public static float SOLDIER_DROP_COOLDOWN = 0.75f;
    float lastDropTick = 0.0f;

    public static float SOLDIER_REPLENISHMENT_COOLDOWN = 0.9f;
    float lastWeaponRefillTick = 0.0f;
    float lastSoldierRefillTick = 0.0f;

    public static float WEAPON_REFILL_COOLDOWN = 3.0f;
    public static float REPAIR_COOLDOWN = 1.0f;

    public static float MINITICK_COOLDOWN = 0.2f;
    float lastRepairTick = 0.0f;

    /// <summary>
    /// Refill kinds passed to FillWeapons, to plh.HelicopterRefilled and back in through
    /// NetworkRefilled.
    /// </summary>
    public static readonly int REFILL_FULL = 1;
    public static readonly int REFILL_BENCH = 2;
    public static readonly int REFILL_PARTIAL = 3;

    private LandingZone lastDroppedLZ;
    private LandingZone lastResuppliedLZ;
    private float lastResupplyTime;

    // Minimum period between resupply events logged at the same landing zone.
    private float minimumResupplyPeriod = 60.0f;

    // Field repair/rearm prize system: valid for 1 for 10 seconds, 5 max times per each
    // 90 second window.
    // 1 second is the requirement on granularity
    // 10 seconds is the requirement on progressing necessary to get "1" credit.
    // 90 seconds is the time window in which maximum of 5 rewards can be awarded.
    private const float TAKEOFF_COOLDOWN = 1.0f;
    /// <summary>
    /// Besides the reward timing, the two ten-second periods are used by the Try...Refill methods
    /// as a staleness limit: a cooldown timer older than this is reset to now, so the next refill
    /// waits a full cooldown.
    /// </summary>
    private const float FIELD_REPAIR_PERIOD = 10.0f;
    private const float FIELD_REARM_PERIOD = 10.0f;
    private const float REWARD_PERIOD = 90.0f;
    private const int MAX_FIELD_REWARDS_PER_PERIOD = 5;
    private float fieldRepairLast = 0.0f;
    private float fieldRepairProgress = 0.0f;
    private float fieldRearmLast = 0.0f;
    private float fieldRearmProgress = 0.0f;
    /// <summary>
    /// Times at which field rewards were given; repair and rearm share this list, so together they
    /// get at most five rewards in any 90 second window.
    /// </summary>
    private List<float> FieldRewardsAt = new List<float> { }; 

    /// <summary>
    /// Set to false at the start of each Update with a helicopter, and to true only while it is
    /// landed off base.
    /// </summary>
    public bool ShowTroopsDeployer { get; private set; }

    /// <summary>
    /// True only in a frame where the aim is on a ground layer within the deploy distance of the
    /// drop point; it gates the specialist drop keys.
    /// </summary>
    public bool IsPossibleToDeployTroops { get; private set; }

    public bool IsInsideWeaponReinforcement { get; private set; }
    public bool IsInsideRepairZone { get; private set; }
    public bool IsInsideSoldierReinforcement { get; private set; }

	// Use this for initialization
    void Start() {
        // The bench is looked up under the DeadController's alive root; when it is missing, no
        // drop point is found and the bench stays empty.
        bench = gameObject.GetComponent<DeadController>().aliveRoot.transform.Find("Bench");
               
        if (transform.parent != null && transform.parent.GetComponent<PhotonLocalHelicopter>())
            plh = transform.parent.GetComponent<PhotonLocalHelicopter>();

        if (null != bench) {
            FindDropPoints();
            // Puts a model on every active seat point no matter what the soldier counts say.
            FillBench(true);
        }

        ShowTroopsDeployer = false;
        IsPossibleToDeployTroops = false;
    }

    public bool IsEvacuationMode() {
        return evacuationMode;
    }

    public int GetEvacuatedCount() {
        return evacuated;
    }

    /// <summary>
    /// Must run before any count getter, because the arrays are null until it does. Each listed
    /// trooper type gets its maximum, a current amount capped by how many of that type are not yet
    /// deployed in the field, and the difference as free seats. Example: a type 1 amount of 4 with
    /// 3 already deployed gives 4 - 3 = 1 available, so current is 1 and free seats are 3. Type 0
    /// is set after the loop from the helicopter's totals, with the special soldiers already on
    /// board taking regular seats.
    /// </summary>
    public void InitializeSoldierSetup(SquadData.HelicopterData helicopter)
    {
        maxSoldierAmount = new ObscuredInt[4];
        currentSoldierAmount = new ObscuredInt[4];
        AvailableSeatsAmount = new ObscuredInt[4];

        if (helicopter != null)
        {
            foreach (SquadData.SoldierData soldierData in helicopter.Troopers)
            {
                int typeID = soldierData.type;

                maxSoldierAmount[typeID] = soldierData.amount;
                // GetAvailableSoldierAmount reads maxSoldierAmount[typeID], so the assignment just
                // above must come first; the result is floored at 0 because more soldiers than the
                // maximum may already be deployed.
                int outofbase_count = Mathf.Max(0, GetAvailableSoldierAmount(typeID));
                int amount = Mathf.Min(soldierData.amount, outofbase_count);
                currentSoldierAmount[typeID] = amount;
                AvailableSeatsAmount[typeID] = maxSoldierAmount[typeID] - currentSoldierAmount[typeID];
            }

            int curSpecOps = GetCurrentSpecialSoldierAmount();
            // An evacuation helicopter starts with no regular soldiers and keeps the regular seats
            // left after the specialists free for evacuees; any other helicopter fills every
            // regular seat the specialists leave over.
            if (helicopter.IsEvacuationHelo)
            {
                evacuationMode = true;
                maxSoldierAmount[0] = helicopter.MaxSoldierAmount;
                currentSoldierAmount[0] = 0;
                AvailableSeatsAmount[0] = helicopter.RegularSoldierAmount - curSpecOps;
            }
            else
            {
                maxSoldierAmount[0] = helicopter.MaxSoldierAmount;
                currentSoldierAmount[0] = helicopter.MaxSoldierAmount - curSpecOps;
                AvailableSeatsAmount[0] = 0;
            }

            availibleSoldierTypes.Clear();
            for (int i = 0; i < maxSoldierAmount.Length; ++i)
            {
                if (maxSoldierAmount[i] > 0)
                {
                    availibleSoldierTypes.Add(i);
                }
            }
        }
        else
        {
            // A null helicopter is only logged as an error outside the scene with build index 0.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 0) // if not main menu
                Debug.LogError("LandingBayController are being initialized with null helicopter!");
        }
    }

    public int GetCurrentSoldierAmount(int type)
    {
        if (0 == type) // For regular soldier there's special case.
        {
            // Evacuees are counted in slot 0, so they are taken out here to leave only the regular
            // soldiers that can be dropped.
            return currentSoldierAmount[type] - evacuated;
        }
        else
        {
            return currentSoldierAmount[type];
        }
    }

    /// <summary>
    /// Returns the configured maximum; both branches give the same result for any type.
    /// </summary>
    public int GetTotalSoldierAmount(int type)
    {
        if (0 == type)
        {
            return maxSoldierAmount[type];
        }
        else
        {
            return maxSoldierAmount[type];
        }
    }
        
    /// <summary>
    /// Sums the maximum of types 1 to 3, leaving out regular soldiers.
    /// </summary>
    public int GetTotalSpecialSoldierAmount()
    {
        int result = 0;
        for (int i = 1, count = maxSoldierAmount.Length; i < count; ++i)
        {
            result += maxSoldierAmount[i];
        }

        return result;
    }
    
    /// <summary>
    /// Sums every slot, so evacuees are included in this total.
    /// </summary>
    public int GetCurrentSoldierAmount()
    {
        int result = 0;
        for (int i = 0, count = currentSoldierAmount.Length; i < count; ++i)
        {
            result += currentSoldierAmount[i];
        }

        return result;
    }

    public int GetCurrentSpecialSoldierAmount()
    {
        int result = 0;
        for (int i = 1, count = currentSoldierAmount.Length; i < count; ++i)
        {
            result += currentSoldierAmount[i];
        }

        return result;
    }

    /// <summary>
    /// Gets amount of soldiers of specific type deployed by me.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public int GetDeployedSoldierAmount(int type)
    {
        int result = WarriorsCounter.GetAmount(type);

        return result;
    }

    /// <summary>
    /// Gives how many more soldiers of a type may be carried: the maximum times the rate, minus
    /// those already deployed in the field, which may come out negative. Type 3 is deployed in
    /// pairs, so unless onlyTrueAmount is set an odd deployed count is rounded up. Example: maximum
    /// 4 with 3 deployed gives 4 - 4 = 0, but 4 - 3 = 1 with onlyTrueAmount.
    /// </summary>
    public int GetAvailableSoldierAmount(int type, bool onlyTrueAmount=false)
    {
        int rate = SOLDIER_RESERVE_RATE;

        int deployedAmount = GetDeployedSoldierAmount(type);
        if (3 == type)
        {
            if (!onlyTrueAmount)
            {
                if (deployedAmount % 2 != 0)
                {
                    deployedAmount++;
                }
            }
            rate = 1;
        }
        return rate * maxSoldierAmount[type] - deployedAmount;
    }
    
    /// <summary>
    /// Counts only types 1 to 3, each capped by that type's free seats.
    /// </summary>
    public int CountMySuitableWarrior()
    {
        int result = 0;
        if (dropPoint != null)
        {
            for (int i = 1, count = maxSoldierAmount.Length; i < count; ++i)
            {
                result += CountMySuitableWarrior(i);
            }
        }

        return result;
    }

    /// <summary>
    /// The number of own soldiers of this type near the drop point, capped by the free seats for
    /// the type; a result of 8 or more for type 1 triggers an achievement check.
    /// </summary>
    public int CountMySuitableWarrior(int type)
    {
        int result = 0;
        if (dropPoint != null)
        {
            float mdist = Singleton<MatchLogic>.Instance.PickUpTrooperMaxDistance;
            int count = Battlefield.CountMySuitableWarrior(dropPoint.position, mdist, type);
            int availableAmount = AvailableSeatsAmount[type];

            result = Mathf.Min(count, availableAmount);

            if (type == 1 && result >= 8)
                Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.IGLA_PILLOW);
        }

        return result;
    }

    public int GetAmountOfEvacueesAround()
    {
        int result = 0;
        if (dropPoint != null)
        {
            float mdist = Singleton<MatchLogic>.Instance.PickUpTrooperMaxDistance;
            int count1 = Battlefield.CountEvacueesAround(dropPoint.position, mdist);
            // Evacuees are capped by the regular seat total minus the evacuees already on board.
            int count2 = maxSoldierAmount[0] - evacuated;

            result = Mathf.Min(count1, count2);
        }

        return result;
    }
    public int CountMyPickingUpWarriors(int type)
    {
        int result = Battlefield.CountMyPickingUpWarriors(type);
        return result;
    }
    
    public void NetworkRefilled(int type)
    {
        if(type == REFILL_FULL || type == REFILL_PARTIAL)
        {
            FillWeapons(type);
        }
        else if(type == REFILL_BENCH)
        {
            // Only places models; the soldier counts are not changed here.
            FillBench(true); // Done by true because bench will have trash if there was not enough soldiers. Fill bench fully by new soldiers in that case.
        }
    }

    /// <summary>
    /// Adds some teammates to the bench. If fully option is false, the helicopter will be filled one by one.
    /// </summary>
    private void FillBench(bool fully = false, bool onlySpecials = false)
    {
        // A full fill walks through every active seat but PutTroopersOnTheBench only uses the
        // empty ones, so afterwards each active seat holds a model and the models already seated
        // stay.
        if (fully)
        {
            int emptySitPointsAmount = GetAmountOfSeats();
            PutTroopersOnTheBench(emptySitPointsAmount);
        }
        else
        {
            // A partial fill adds at most one soldier per call and one model for it, even when
            // type 3 adds two to its count.
            foreach (int i in SoldierRefillOrder)
            {
                if (onlySpecials && i == 0)
                    continue;
                if (AddSoldier(i))
                {
                    PutTroopersOnTheBench(1);
                    break;
                }
            }            
        }
    }
    
    /// <summary>
    /// Regular soldiers fill the seats the specialists leave, so type 0 may hold at most the
    /// maximum minus the current specialists; above that it is clamped down and false is returned.
    /// Specialists need both a free slot below the maximum and a soldier not yet deployed. Type 3
    /// grows in pairs: an odd count is made even, withOneSoldier adds just one, and otherwise it
    /// adds up to two. Example: maximum 4, one deployed, count 0: the true available amount is 3,
    /// so it adds 2 and then only 1 on the next call.
    /// </summary>
    private bool AddSoldier(int type, bool withOneSoldier = false)
    {
        if(type == 0)
        {
            int curSpecOps = GetCurrentSpecialSoldierAmount();
            if (currentSoldierAmount[0] < (maxSoldierAmount[0] - curSpecOps))
            {
                currentSoldierAmount[0]++;
                AvailableSeatsAmount[0] = Mathf.Max(0, (int)AvailableSeatsAmount[0] - 1);
                return true;
            }
            else
            {
                // When there is no room, type 0 is clamped to the specialists' leftover, which can
                // lower it if the specialists have grown.
                currentSoldierAmount[0] = maxSoldierAmount[0] - curSpecOps;
                return false;
            }
        }
        else
        {
            if (GetCurrentSoldierAmount(type) < GetTotalSoldierAmount(type)
                && GetCurrentSoldierAmount(type) < GetAvailableSoldierAmount(type, true))
            {
                if (3 == type)
                {
                    if (currentSoldierAmount[type] % 2 != 0)
                    {
                        currentSoldierAmount[type]++;
                        AvailableSeatsAmount[type]--;
                    }
                    else if (withOneSoldier)
                    {
                        currentSoldierAmount[type]++;
                        AvailableSeatsAmount[type]--;
                    }
                    else
                    {
                        int seats_amount =
                            GetAvailableSoldierAmount(type, true) - currentSoldierAmount[type];
                        currentSoldierAmount[type] += Mathf.Min(2, seats_amount);
                        AvailableSeatsAmount[type] -= Mathf.Min(2, seats_amount);
                    }
                }
                else
                {
                    currentSoldierAmount[type]++;
                    AvailableSeatsAmount[type]--;
                }


                // A specialist added here may take a seat a regular soldier was using, so type 0
                // is clamped to what remains.
                int curSpecOps = GetCurrentSpecialSoldierAmount();
                if (currentSoldierAmount[0] > (maxSoldierAmount[0] - curSpecOps))
                {
                    currentSoldierAmount[0] = maxSoldierAmount[0] - curSpecOps;
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// The count is the number of evacuees including the new one, so the caller must raise
    /// evacuated first. A free regular seat is used when there is one; if slot 0 already covers the
    /// count, nothing changes. Otherwise one free seat, or failing that one seated soldier, of the
    /// first special type in SoldierEvacReplaceOrder that has either is given up, by two for an
    /// even type 3 count. Slot 0 is then raised even if no type could give anything up.
    /// </summary>
    private bool IncreaseEvacueesByOneToTotalCount(int count)
    {
        // Above the regular seat total no more evacuees are accepted; the caller ignores this
        // result.
        if (count <= maxSoldierAmount[0])
        {
            if (AvailableSeatsAmount[0] > 0)
            {
                AvailableSeatsAmount[0]--;
                currentSoldierAmount[0]++;

                return true;
            }
            else if (currentSoldierAmount[0] >= count)
            {
                // The evacuee already has a seat.
                return true;
            }
            else
            {
                foreach (int i in SoldierEvacReplaceOrder)
                {
                    if (currentSoldierAmount[i] == 0 && AvailableSeatsAmount[i] == 0)
                        continue;
                    
                    // Decrease by free seats first.
                    if (AvailableSeatsAmount[i] > 0)
                    {
                        if (3 == i)
                        {
                            if (AvailableSeatsAmount[3] % 2 != 0)
                            {
                                AvailableSeatsAmount[i]--;
                            }
                            else
                            {
                                AvailableSeatsAmount[i] -= 2;
                            }
                        }
                        else
                        {
                            AvailableSeatsAmount[i]--;
                        }
                        break;
                    }

                    // Take soldiers from bench in other case.
                    if (currentSoldierAmount[i] > 0)
                    {
                        if (3 == i)
                        {
                            if (currentSoldierAmount[3] % 2 != 0)
                            {
                                currentSoldierAmount[i]--;
                            }
                            else
                            {
                                currentSoldierAmount[i] -= 2;
                            }
                        }
                        else
                        {
                            currentSoldierAmount[i]--;
                        }
                        break;
                    }
                }
                currentSoldierAmount[0]++;

                return true;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Adds an evacuee to the bench.
    /// </summary>
    private void FillBenchWithEvacuee()
    {
        if (null != bench)
        {
            // evacuated has already been raised by the caller, so it holds the count including
            // this evacuee.
            IncreaseEvacueesByOneToTotalCount(evacuated);
            PutTroopersOnTheBench(1);
        }
    }

    /// <summary>
    /// Adds a trooper of the given type to the bench.
    /// </summary>
    private void FillBench(int typeID)
    {
        if (null != bench)
        {
            // withOneSoldier makes a picked-up type 3 soldier count as one; the model is placed
            // even when the count was not raised.
            if (!AddSoldier(typeID, true))
            {
                UnityEngine.Debug.LogError("FillBench didn't add soldier");
            }
            PutTroopersOnTheBench(1);
        }
    }

    /// <summary>
    /// Gets amount of free seats on the aircraft.
    /// </summary>
    private int GetAmountOfFreeSeats()
    {
        return GetAmountOfSeats(true);
    }

    /// <summary>
    /// Gets amount of seats on aircraft
    /// </summary>
    /// <returns></returns>
    private int GetAmountOfSeats(bool onlyFreeSeats=false)
    {
        int freeSitPointsCount = 0;
        if (null != bench)
        {        
            foreach (Transform sitPoint in bench) 
            {
                if (sitPoint.name == "SitPoint" && sitPoint.gameObject.activeSelf)
                {
                    if (onlyFreeSeats)
                    {
                        if (0 == sitPoint.childCount)
                        {
                            ++freeSitPointsCount;                    
                        }
                    }
                    else
                    {
                        ++freeSitPointsCount;                    
                    }
                }
            }
        }
                
        return freeSitPointsCount;
    }

    /// <summary>
    /// Add 'amount' of teammates on the bench
    /// </summary>
    private void PutTroopersOnTheBench(int amount)
    {
        if(null != bench)
        {
            int addedCount = 0;
            // Each pass places one model on the first empty active seat; a pass with no empty seat
            // adds nothing, so fewer than amount may be placed.
            for (int i = 0, count = amount; i < count; ++i)
            {
                foreach (Transform sitPoint in bench) 
                {   // find next empty sitpoint and add one teammate to it
                    if (sitPoint.name == "SitPoint" && sitPoint.gameObject.activeSelf && 0 == sitPoint.childCount)
                    { 
                        GameObject go = Instantiate(airbornePrefab, sitPoint.position, sitPoint.rotation);
                        go.transform.parent = sitPoint;
                        airborne.Add(go.transform);
                        ++addedCount;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remove 'amount' of teammates from the bench
    /// </summary>
    private void RemoveTroopersFromBench(int amount)
    {
        if(null != bench)
        {
            for (int currRobot = 0; currRobot < amount; ++currRobot)
            {
                if(airborne.Count > 0)
                {
                    Destroy(airborne.First().gameObject);
                    airborne.RemoveFirst();                
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Finds global mouse position drop points in hierarchy.
    /// </summary>
    private void FindDropPoints()
    {
        // If several children are named DropPoint, the last one met in child order becomes the
        // drop point.
        if (null != bench)
        {
            int foundDropPoints = 0;
            foreach (Transform tr in bench) 
            {
                if (tr.name == "DropPoint")
                {
                    ++foundDropPoints;
                    dropPoint = tr;
                }
            }
            
            if (foundDropPoints == 0)
            {
                Debug.Log("FindDropPoints cannot find at least 1 drop point on " + gameObject.name);
            }
        }
    }

    /// <summary>
    /// Fires a large broadcast message through all the objects which knows how to react to 'RefillWeaponsType'
    /// </summary>
    private void FillWeapons(int refillType)
    {
        // Reaches this GameObject and all its children; objects without a RefillWeaponsType
        // handler are skipped without error.
        BroadcastMessage("RefillWeaponsType", refillType, SendMessageOptions.DontRequireReceiver);
    }

    void Update() {
        if (null == plh) {
            IsInsideSoldierReinforcement = false;
            IsInsideWeaponReinforcement = false;
            IsInsideRepairZone = false;
            return;
        }

        // Both flags are cleared each frame and set again below only while landed off base.
        ShowTroopsDeployer = false;
        IsPossibleToDeployTroops = false;

        if (plh.IsLanded()) {
            if (plh.IsLandedOnBase()) {
                // On the base the weapons, the repair and the whole bench are refilled, each at
                // its own cooldown.
                TryFullRefill();
                TrySoldierRefill();
                IsInsideSoldierReinforcement = true;
                IsInsideWeaponReinforcement = true;
                IsInsideRepairZone = true;
                // Moving the mini tick time here keeps the field checks from firing at once after
                // the helicopter leaves the base.
                lastMiniTick = Time.time;

                // !sic: evacuee dealer.
                if (evacuated > 0)
                    OffloadEvacuees();
            } 
            else {
                // calc drop position:
                Vector3 argetPoint = Vector3.zero;
                if (null != dropPoint && Helper.GroundLayers.Contains(CameraAim.AimLayer))
                {
                    Vector3 dropPos = dropPoint.position;
                    Vector3 clickPos = CameraAim.Aim;
                    float mdist = Singleton<MatchLogic>.Instance.DeployTrooperMaxDistance;
                    if (dropPos.Distance2DXZ(clickPos) < mdist)
                    {
                        IsPossibleToDeployTroops = true;
                        argetPoint = clickPos;
                    }
                }

                ShowTroopsDeployer = true;
                // Every action in this block, including reading the trooper and pickup keys, runs
                // only once the drop cooldown has passed; lastDropTick is only advanced when a
                // trooper is actually dropped.
                if (SOLDIER_DROP_COOLDOWN < (Time.time - lastDropTick))
                {
                    // Regular soldiers drop by themselves, one per cooldown, as long as any remain
                    // apart from evacuees.
                    if (GetCurrentSoldierAmount(0) > 0 && null != dropPoint)
                    {
                        if(Battlefield.PossibleCapturePointAt(dropPoint.position, plh.GetTeam(), 0))
                        {
                            lastDropTick = Time.time;
                            DeployTrooper(0, 1);
                        }
                        else
                        {
                            Vector3 destination = Battlefield.GetTemporaryDestinationForRegularSoldier(dropPoint.position, plh.GetTeam(), Singleton<MatchLogic>.Instance.DeployTrooperMaxDistance);
                            // A zero vector stands for no destination found, and then nothing is
                            // dropped.
                            if(Vector3.zero != destination)
                            {
                                lastDropTick = Time.time;
                                DeployTrooper(0, destination, 1);
                            }
                        }
                    }

                    if(IngameHUD.Ref.CanListenKeys())
                    {
                        // drop other soldier types by their trooper buttons
                        for (int type = 0; type < 4; ++type)
                        {
                            if (0 == type) continue; // skip regular soldier button click
                            // Team 1's enemy is team 2 and every other team's is team 1;
                            // specialist drops are blocked inside the enemy base's immunity area.
                            int enemyTeam = (1 == plh.GetTeam()) ? 2 : 1;
                            if (IsPossibleToDeployTroops && GameKey.IsTrooperButtonDown(type) && !BaseHelipad.IsInsideBaseImmunity(enemyTeam, transform.position))
                            {
                                // A specialist drop takes a whole prefab's worth of soldiers at
                                // once, and is refused if fewer than that are on board.
                                int intPrefabCount = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(type);

                                int availableAmount = GetCurrentSoldierAmount(type);
                                if (availableAmount >= intPrefabCount && Battlefield.PossibleFreeDropAt(transform.position, plh.GetTeam()))
                                {
                                    lastDropTick = Time.time;
                                    DeployTrooper(type, argetPoint, intPrefabCount);
                                }
                            }
                        }

                        // pickup
                        if (GameKey.IsDown("Pickup Trooper"))
                        {
                            TryPickUpTrooper();
                        }
                    }
                }

                // The zone and cargo checks run on the mini tick, which is about five times a
                // second.
                if (MINITICK_COOLDOWN < (Time.time - lastMiniTick)) {
                    LandingZone lz = Battlefield.GetLandingZoneAt(plh.GetTeam(), transform.position, false);
                    if (null != lz)
                    {
                        if (evacuated > 0 && Battlefield.IsEvacLocation(lz))
                        {
                            OffloadEvacuees();
                        }

                        if (lz.IsProvidingWeaponResupply())
                        {
                            TryWeaponRefill(true);
                            IsInsideWeaponReinforcement = true;
                        }
                        if (Battlefield.IsEvacLocation(lz) || lz.IsProvidingSoldierResupply())
                        {
                            // The argument false means every soldier type may be refilled here,
                            // regular soldiers included.
                            TrySoldierRefill(false);
                            IsInsideSoldierReinforcement = true;
                        }
                    }
                    else
                    {
                        // Leaving every landing zone clears all three zone flags; cargo found
                        // below may set the repair and weapon flags again.
                        IsInsideWeaponReinforcement = false;
                        IsInsideSoldierReinforcement = false;
                        IsInsideRepairZone = false;
                    }

                    // repair cargo
                    if (CargoSystem.IsRepairCargoNear(plh.GetTeam(), transform.position))
                    {
                        IsInsideRepairZone = true;
                        TryRepairRefill();
                        // The time since the previous mini tick is passed in, so field progress
                        // grows in steps of about 0.2 seconds.
                        ProcessFieldRepair(Time.time - lastMiniTick);
                    }

                    // rearm cargo
                    if (CargoSystem.IsReammoCargoNear(plh.GetTeam(), transform.position))
                    {
                        IsInsideWeaponReinforcement = true;
                        TryWeaponRefill();
                        ProcessFieldRearm(Time.time - lastMiniTick);
                    }
                    
                    lastMiniTick = Time.time;
                }
            }
        }
        else {
            // In the air, any pickup is cancelled and every timer is set to now, so each cooldown
            // starts over after touchdown. Example: the first drop comes after 0.75 seconds, and
            // the first weapon refill after 3 seconds.
            CancelPickUpTrooper();

            float currentTime = Time.time;
            lastDropTick = currentTime;
            lastWeaponRefillTick = currentTime;
            lastSoldierRefillTick = currentTime;
            lastRepairTick = currentTime;
            lastMiniTick = currentTime;
            
            IsInsideWeaponReinforcement = false;
            IsInsideSoldierReinforcement = false;
        }
    }

    private void TryRepairRefill() {
        // A timer more than ten seconds old is reset to now, so after a long break the first
        // repair tick waits a full REPAIR_COOLDOWN instead of coming at once; after that the
        // helicopter is repaired once a second.
        if (Time.time - lastRepairTick > FIELD_REPAIR_PERIOD)
        {
            lastRepairTick = Time.time;
        }

        if (REPAIR_COOLDOWN < (Time.time - lastRepairTick)) {
            plh.hitDetector.RepairTick();
            lastRepairTick = Time.time;
        }
    }

    /// <summary>
    /// Uses the same stale reset as repair, then refills at most every three seconds, both through
    /// the local broadcast and through plh; the same ResupplyAtBase log event is added whether the
    /// refill is partial or full.
    /// </summary>
    private void TryWeaponRefill(bool partial = false) {
        if (Time.time - lastWeaponRefillTick > FIELD_REARM_PERIOD)
        {
            lastWeaponRefillTick = Time.time;
        }

        if (WEAPON_REFILL_COOLDOWN < (Time.time - lastWeaponRefillTick)) {
            FillWeapons(partial ? REFILL_PARTIAL : REFILL_FULL);
            plh.HelicopterRefilled(partial ? REFILL_PARTIAL : REFILL_FULL);
            lastWeaponRefillTick = Time.time;

            CombatLog.AddEvent(new CombatLog.ResupplyAtBase());
        }
    }

    /// <summary>
    /// Shares its weapon and repair timers with TryWeaponRefill and TryRepairRefill, so all of them
    /// keep the same pace; the callers here always use the default full refill.
    /// </summary>
    private void TryFullRefill(bool partial = false) {
        if (Time.time - lastWeaponRefillTick > FIELD_REARM_PERIOD)
        {
            lastWeaponRefillTick = Time.time;
        }

        if (Time.time - lastRepairTick > FIELD_REPAIR_PERIOD)
        {
            lastRepairTick = Time.time;
        }

        if (WEAPON_REFILL_COOLDOWN < (Time.time - lastWeaponRefillTick)) {
            FillWeapons(partial ? REFILL_PARTIAL : REFILL_FULL);
            plh.HelicopterRefilled(partial ? REFILL_PARTIAL : REFILL_FULL);
            lastWeaponRefillTick = Time.time;

            CombatLog.AddEvent(new CombatLog.ResupplyAtBase());
        }
        
        // repair
        if (REPAIR_COOLDOWN < (Time.time - lastRepairTick)) {
            plh.hitDetector.RepairTick();
            lastRepairTick = Time.time;
        }       
    }

    /// <summary>
    /// After the stale reset, one bench refill step runs at most every 0.9 seconds. In evacuation
    /// mode the timer still moves on, but no soldiers are added.
    /// </summary>
    private void TrySoldierRefill(bool specopsOnly = false) {
        if (Time.time - lastSoldierRefillTick > FIELD_REARM_PERIOD)
        {
            lastSoldierRefillTick = Time.time;
        }

        if (SOLDIER_REPLENISHMENT_COOLDOWN < (Time.time - lastSoldierRefillTick)) {
            if (!evacuationMode)
            {
                bool specOpts = specopsOnly;
                FillBench(false, specOpts);
                plh.HelicopterRefilled(REFILL_BENCH);
            }
            lastSoldierRefillTick = Time.time;
        }
    }

	/// <summary>
	/// Drops at the drop point with no destination; only this overload plays the infantry melody.
	/// </summary>
	void DeployTrooper(int type, int seatsAmount = 1) {
        AudioInHUD.RequestInfantryMelody();
        DeployTrooper(type, Vector3.zero, seatsAmount);
	}

    private void DeployTrooper(int type, Vector3 destination, int seatsAmount) {
        DeployTrooper(dropPoint.position, type, destination, seatsAmount);
    }

    /// <summary>
    /// The counts and models are changed before the drop is sent to the battlefield, and the models
    /// removed are the earliest placed, whatever the type. The landing zone is looked up at the
    /// destination when there is one, otherwise at the spawn point; it decides both the resupply
    /// log and the radio chatter type.
    /// </summary>
    public void DeployTrooper (Vector3 spawnPosition, int type, Vector3 destination, int seatsAmount) {
        RemoveTroopersFromBench(seatsAmount);
        currentSoldierAmount[type] -= seatsAmount;
        AvailableSeatsAmount[type] += seatsAmount;
        int teamID = plh.GetTeam();

        Vector3 chatterPoint = spawnPosition;
        if(destination != Vector3.zero)
        {
            chatterPoint = destination;
        }

        LandingZone droppedLZ = Battlefield.GetLandingZoneAt(teamID, chatterPoint, false);
        if (null != droppedLZ)
        {
            CheckForResupplyEvent(droppedLZ);
        }
        
        int localPlayerID = PhotonStarter.Ref.LocalPlayerId();
        Battlefield.LocalSoldierDrop(spawnPosition, destination, dropPoint.rotation, plh.GetTeam(), type, localPlayerID, 0, 0, 0);

        if (null != droppedLZ)
        {
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_LZ_DROP);
        }
        else if (type == 3)
        {
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_MORTAR_DROP);
        }
        else
        {
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_FIELD_DROP);
        }
    }
    
    /// <summary>
    /// Removes as many bench models as there are evacuees, then rebuilds the seat counts before
    /// evacuated is set back to 0.
    /// </summary>
    private void OffloadEvacuees()
    {
        Battlefield.LocalEvacuationPerformed(plh.GetActorId());

        RemoveTroopersFromBench(evacuated);

        if (IsEvacuationMode())
        {
            currentSoldierAmount[0] = 0;
            // In evacuation mode every regular seat left after the specialists' maximum is freed
            // again, floored at 0.
            AvailableSeatsAmount[0] = maxSoldierAmount[0] - GetTotalSpecialSoldierAmount();
            if (currentSoldierAmount[0] < 0)
            {
                currentSoldierAmount[0] = 0;
            }
            if (AvailableSeatsAmount[0] < 0)
            {
                AvailableSeatsAmount[0] = 0;
            }
        }
        else
        {
            foreach (int i in SoldierRefillOrder)
            {
                if(i == 0)
                    continue;
                // Outside evacuation mode each special type's free seats are rebuilt as the
                // maximum minus those on board and those deployed, clamped to the range 0 to the
                // maximum. Example: maximum 4, one on board and two deployed gives 4 - 3 = 1 seat.
                AvailableSeatsAmount[i] = Mathf.Clamp(maxSoldierAmount[i]
                                                     - (currentSoldierAmount[i] + GetDeployedSoldierAmount(i)), 0, maxSoldierAmount[i]);
            }

            int curSpecOps = GetCurrentSpecialSoldierAmount();
            // The evacuees are taken out of slot 0, and what remains is kept between 0 and the
            // seats the specialists leave.
            currentSoldierAmount[0] = Mathf.Clamp(currentSoldierAmount[0] - evacuated, 0, maxSoldierAmount[0] - curSpecOps);
            AvailableSeatsAmount[0] = 0;
        }

        evacuated = 0;
    }

    private void CheckForResupplyEvent(LandingZone lz)
    {
        // The time is recorded whichever team owns the zone, but only a zone of the helicopter's
        // own team adds a combat log entry.
        if (null == lastResuppliedLZ)
        {
            // If there was no resupply yet, allow.
            lastResuppliedLZ = lz;
            lastResupplyTime = Time.time;

            // And add to combat log
            if (lastResuppliedLZ.team == plh.GetTeam())
                CombatLog.AddEvent(new CombatLog.Resupply());
        }
        else if (lastResuppliedLZ == lz)
        {
            // Case when the LZ was not changed since last supply event
            if (Time.time > lastResupplyTime + minimumResupplyPeriod)
            {
                // Allow rearm, but only after configurable period between resupplies
                // has occured. (default=60s)
                lastResupplyTime = Time.time;

                // And add to combat log
                if (lastResuppliedLZ.team == plh.GetTeam())
                    CombatLog.AddEvent(new CombatLog.Resupply());

            }
            // don't reset in case the check fails.
        }
        else
        {
            // The LZ has changed: allow resupply right away.
            lastResuppliedLZ = lz;
            lastResupplyTime = Time.time;

            // And add to combat log
            if (lastResuppliedLZ.team == plh.GetTeam())
                CombatLog.AddEvent(new CombatLog.Resupply());
        }
    }

    /// <summary>
    /// Try to start pickup soldier on own drop point maximum distance
    /// </summary>
    void TryPickUpTrooper() {
        // Starts a pickup around the drop point within the pickup distance; the free seat array is
        // passed together with the number of evacuees that may still board, and
        // TrooperReadyToPickUp is called back when a trooper is ready.
        Battlefield.PickUpSoldierStart(dropPoint.position, Singleton<MatchLogic>.Instance.PickUpTrooperMaxDistance, TrooperReadyToPickUp, AvailableSeatsAmount, (maxSoldierAmount[0] - evacuated));
    }

    /// <summary>
    /// Cancel pickup soldier process
    /// </summary>
    void CancelPickUpTrooper() {
        Battlefield.PickUpSoldierInterrupt();
    }

    void TrooperReadyToPickUp(int id, int type) {
        // The callback may come after takeoff; then the trooper is neither finished nor seated.
        if (plh.IsLanded())
        {
            WarriorController warrior = Battlefield.GetWarrior(id);
            bool evac = false;
            
            if (warrior.RequiresEvac())
                evac = true;
            
            Battlefield.PickUpSoldierFinish(id, plh.GetActorId(), evac);
            if (evac)
            {
                // The counter must go up before FillBenchWithEvacuee, which uses it as the new
                // total.
                evacuated++;
                FillBenchWithEvacuee();
            }
            else
            {
                FillBench(type);
            }

            Singleton<AchievementsManager>.Instance.TrooperPickedUp(type);
        }
    }

    private void ClearFieldRewards()
    {
        // Drops reward times older than 90 seconds, so the list only holds rewards in the current
        // window.
        FieldRewardsAt.RemoveAll(fra => fra + REWARD_PERIOD < Time.time);
    }

    private bool IsFieldRepairRewardPossible()
    {
        ClearFieldRewards();
        return FieldRewardsAt.Count < MAX_FIELD_REWARDS_PER_PERIOD;
    }

    private void AwardFieldReward(int supplier)
    {
        FieldRewardsAt.Add(Time.time);
        CombatLog.AddEvent(new CombatLog.FieldRepairDone(supplier));
    }

    /// <summary>
    /// Grows a progress timer while a repair cargo of another player is near and the helicopter is
    /// below full health; 0 means no supplier. A gap of more than one second since the last call
    /// starts it over. Once it passes ten seconds and the shared cap allows it, the supplier gets a
    /// reward and the timer restarts. Example: at 0.2 second steps, about 51 steps are needed.
    /// While the cap is reached, progress keeps growing, so the reward comes as soon as an old one
    /// leaves the window.
    /// </summary>
    private void ProcessFieldRepair(float timestep)
    {
        int supplier = CargoSystem.GetNearestRepairCargoSupplier(plh.GetTeam(), transform.position);
        if (supplier == 0) return;
        if (supplier == plh.GetActorId()) return;
        if (plh.GetHealthPercent() == 100.0f) return;

        if (Time.time - fieldRepairLast > TAKEOFF_COOLDOWN) fieldRepairProgress = 0.0f;
        fieldRepairLast = Time.time;
        fieldRepairProgress += timestep;

        if (fieldRepairProgress > FIELD_REPAIR_PERIOD && IsFieldRepairRewardPossible())
        {
            fieldRepairProgress = 0.0f;
            AwardFieldReward(supplier);
        }
    }

    /// <summary>
    /// Works like ProcessFieldRepair without the health check, and counts against the same reward
    /// cap.
    /// </summary>
    private void ProcessFieldRearm(float timestep)
    {
        int supplier = CargoSystem.GetNearestRearmCargoSupplier(plh.GetTeam(), transform.position);
        if (supplier == 0) return;
        if (supplier == plh.GetActorId()) return;

        if (Time.time - fieldRearmLast > TAKEOFF_COOLDOWN) fieldRearmProgress = 0.0f;
        fieldRearmLast = Time.time;
        fieldRearmProgress += timestep;

        if (fieldRearmProgress > FIELD_REARM_PERIOD && IsFieldRepairRewardPossible())
        {
            fieldRearmProgress = 0.0f;
            AwardFieldReward(supplier);
        }
    }

    /// <summary>
    /// Looks the bench up again instead of using the field, since the field may not be set when
    /// this runs; it draws red spheres on active seats, blue ones on drop points, and a black one
    /// at the helicopter's start position when plh is known.
    /// </summary>
    void OnDrawGizmosSelected() {

        Transform bench = gameObject.GetComponent<DeadController>().aliveRoot.transform.Find("Bench");
        if(null == bench)
            return;

        foreach( Transform tr in bench) {
            if (tr.name == "SitPoint" && tr.gameObject.activeSelf) {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(tr.position, 0.3f);
            }
            else if(tr.name == "DropPoint") {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(tr.position, 0.5f);
            }
        }
        
        if(null != plh)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawSphere(plh.StartPosition(), 1f);            
        }
    }
}
