/*
 * Manages the soldiers carried by the local helicopter and the resupply it receives while landed.
 * Three parallel arrays, indexed by soldier type 0 to 3, hold capacity, carried soldiers and free
 * seats per type. Type 0 holds regular soldiers plus evacuees, and types 1 to 3 are summed as
 * specials. Start seats a figure on every bench seat, and InitializeSoldierSetup sets the counts.
 * Each frame, Update branches on airborne, landed on base or landed in the field, and drives
 * refills, automatic and keyed drops, pickups, evacuee offloading and field repair or rearm
 * rewards, each gated by its own timestamp.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using JEM.Unity.Common;

namespace CombatHelicopters.Behaviours.Landing
{
    /// <summary>
    /// Does its work only when its parent carries a PhotonLocalHelicopter; on any other copy Update
    /// just clears the zone flags and returns.
    /// </summary>
    public sealed class EnhancedLandingBayController : MonoBehaviour
    {
        /// <summary>
        /// Refill codes passed to NetworkRefilled and HelicopterRefilled and, for weapons, sent
        /// with the RefillWeaponsType message.
        /// </summary>
        public const int RefillFull = 1;
        public const int RefillBench = 2;
        public const int RefillPartial = 3;

        /// <summary>
        /// Cooldowns in seconds, compared against Time.time differences with a strict greater-than,
        /// so an action fires on the first frame after the period has passed.
        /// </summary>
        public const float SoldierDropCooldown = 0.75f;
        public const float SoldierReplenishmentCooldown = 0.9f;
        public const float WeaponRefillCooldown = 3f;
        public const float RepairCooldown = 1f;
        public const float MinitickCooldown = 0.2f;

        // resupply awards memory

        // when resupply happens, will make sure to remember where and when did it happen
        // if player leaves and comes back immediately, will reset the grace period for new resupply points

        private const float MinimumResupplyPeriod = 60f;

        // prefabs

        [FormerlySerializedAs("airbornePrefab")]
        public GameObject AirbornePrefab;

        // flags

        public bool ShowTroopsDeployer { get; private set; }
        /// <summary>
        /// Both flags are cleared at the top of every Update for the local helicopter and set again
        /// only while landed away from base.
        /// </summary>
        public bool IsPossibleToDeployTroops { get; private set; }

        // cache

        private Transform _bench;
        /// <summary>
        /// The last bench child named DropPoint; stays null when none exists, and the drop and
        /// pickup counting queries then return zero.
        /// </summary>
        private Transform _dropPoint;

        /// <summary>
        /// Capacity per soldier type; stays null until InitializeSoldierSetup sizes all three
        /// arrays at four entries.
        /// </summary>
        private ObscuredInt[] _maxSoldierAmount;
        /// <summary>
        /// Soldiers carried per type; index 0 also includes evacuees, which
        /// GetCurrentSoldierAmount(0) subtracts back out.
        /// </summary>
        private ObscuredInt[] _currentSoldierAmount;
        /// <summary>
        /// Free seats per type that pickups may fill; drops add to it, while pickups and evacuees
        /// take from it.
        /// </summary>
        private ObscuredInt[] _availableSeatsAmount;
        /// <summary>
        /// Spawned bench figures in spawn order; removals take from the front, so the oldest figure
        /// goes first.
        /// </summary>
        private readonly List<Transform> _airborne = new List<Transform>();
        /// <summary>
        /// Soldier types whose capacity is above zero, rebuilt by InitializeSoldierSetup.
        /// </summary>
        private readonly List<int> _availibleSoldierTypes = new List<int>();

        // cooldowns

        private const float TakeoffCooldown = 1f;

        /// <summary>
        /// Timestamps taken from Time.time; all five are set to the current time on every airborne
        /// frame, so cooldowns count from the moment of landing.
        /// </summary>
        private float _lastMiniTick;
        private float _lastDropTick;
        private float _lastWeaponRefillTick;
        private float _lastSoldierRefillTick;
        private float _lastRepairTick;

        // refill memory

        private LandingZone _lastDroppedLz;
        /// <summary>
        /// The last landing zone checked by CheckForResupplyEvent and when it was recorded, used to
        /// throttle resupply events.
        /// </summary>
        private LandingZone _lastResuppliedLz;
        private float _lastResupplyTime;

        /// <summary>
        /// Evacuees on board; they are also counted inside _currentSoldierAmount[0].
        /// </summary>
        private ObscuredInt _evacuated = 0;
        private ObscuredBool _evacuationMode = false;
        /// <summary>
        /// Refill priority: type 3 first, then 1 and 2, with regular type 0 last.
        /// </summary>
        private static readonly List<int> SoldierRefillOrder = new List<int>() { 3, 1, 2, 0 };
        /// <summary>
        /// Special types, in order, that give up a seat or a carried soldier when an evacuee needs
        /// room.
        /// </summary>
        private static readonly List<int> SoldierEvacReplaceOrder = new List<int>() { 1, 2, 3 };

        // field repair

        private const float FieldRepairPeriod = 10f;

        // field rearm

        private const float FieldRearmPeriod = 10f;

        // reward no more than 5 per period

        private const float RewardPeriod = 90f;
        /// <summary>
        /// Repair and rearm rewards share one sliding window of at most five rewards in any 90
        /// seconds.
        /// </summary>
        private const int MaxFieldRewardsPerPeriod = 5;

        // eval repair and rearm

        private readonly List<float> _fieldRewardsAt = new List<float>();
        /// <summary>
        /// Continuous time spent near a repair or rearm supplier; progress restarts when more than
        /// a second passes between calls.
        /// </summary>
        private float _fieldRepairLast;
        private float _fieldRepairProgress;
        private float _fieldRearmLast;
        private float _fieldRearmProgress;

        // misc

        private PhotonLocalHelicopter _localHelicopter;

        /// <summary>
        /// Zone flags that Update sets from the current landing situation.
        /// </summary>
        public bool IsInsideWeaponReinforcement { get; private set; }
        public bool IsInsideRepairZone { get; private set; }
        public bool IsInsideSoldierReinforcement { get; private set; }

        /// <summary>
        /// Caches the bench and drop point, decides whether this is the local helicopter, and seats
        /// a figure on every free bench seat.
        /// </summary>
        private void Start()
        {
            // Expects an EnhancedDeadController with an AliveRoot on this object; when no Bench
            // child exists, _bench is null and all bench handling is skipped.
            _bench = gameObject.GetComponent<EnhancedDeadController>().AliveRoot.transform.Find("Bench");
            if (transform.parent != null && transform.parent.GetComponent<PhotonLocalHelicopter>())
            {
                _localHelicopter = transform.parent.GetComponent<PhotonLocalHelicopter>();
            }

            if (_bench != null)
            {
                FindDropPoints();
                // With fully set, spawns one figure per active seat, limited to seats that are
                // still free.
                FillBench(fully: true);
            }

            ShowTroopsDeployer = false;
            IsPossibleToDeployTroops = false;
        }

        public bool IsEvacuationMode()
        {
            return _evacuationMode;
        }

        public int GetEvacuatedCount()
        {
            return _evacuated;
        }

        /// <summary>
        /// Builds the per-type counts from the squad data; if helicopter is null or the active
        /// scene is Aerodrome, all three arrays stay at zero.
        /// </summary>
        public void InitializeSoldierSetup(in SquadData.HelicopterData helicopter)
        {
            _maxSoldierAmount = new ObscuredInt[4];
            _currentSoldierAmount = new ObscuredInt[4];
            _availableSeatsAmount = new ObscuredInt[4];
            if (helicopter != null)
            {
                if (SceneManager.GetActiveScene().name != "Aerodrome")
                {
                    for (var i = 0; i < helicopter.Troopers.Count; i++)
                    {
                        var trooper = helicopter.Troopers[i];
                        // Capacity is stored before GetAvailableSoldierAmount reads it. Example
                        // for type 3 with amount 4 and 1 already deployed: the deployed count
                        // rounds up to 2, so 2 are available, current becomes 2 and free seats 2.
                        _maxSoldierAmount[trooper.type] = trooper.amount;
                        var available = Mathf.Max(0, GetAvailableSoldierAmount(trooper.type));
                        var current = Mathf.Min(trooper.amount, available);
                        _currentSoldierAmount[trooper.type] = current;
                        _availableSeatsAmount[trooper.type] = (_maxSoldierAmount[trooper.type] - _currentSoldierAmount[trooper.type]);
                    }

                    // Specials are summed after the loop, so regular seats are whatever
                    // MaxSoldierAmount leaves after them.
                    var specialCount = GetCurrentSpecialSoldierAmount();
                    // An evacuation helicopter starts with no regulars and offers
                    // RegularSoldierAmount minus the specials as free seats. Any other helicopter
                    // fills every remaining seat with regulars and leaves none free. Example:
                    // MaxSoldierAmount 8 with 3 specials gives 5 regulars.
                    if (helicopter.IsEvacuationHelo)
                    {
                        _evacuationMode = true;
                        _maxSoldierAmount[0] = helicopter.MaxSoldierAmount;
                        _currentSoldierAmount[0] = 0;
                        _availableSeatsAmount[0] = helicopter.RegularSoldierAmount - specialCount;
                    }
                    else
                    {
                        _maxSoldierAmount[0] = helicopter.MaxSoldierAmount;
                        _currentSoldierAmount[0] = helicopter.MaxSoldierAmount - specialCount;
                        _availableSeatsAmount[0] = 0;
                    }

                    // Type 0 entries in Troopers are overwritten by the setup above, so this list
                    // reflects the final capacities.
                    _availibleSoldierTypes.Clear();
                    for (var i = 0; i < _maxSoldierAmount.Length; i++)
                    {
                        if (_maxSoldierAmount[i] > 0)
                        {
                            _availibleSoldierTypes.Add(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For type 0 the evacuees are subtracted, giving the regular soldiers that can still be
        /// dropped; 6 in slot 0 with 2 evacuees returns 4.
        /// </summary>
        public int GetCurrentSoldierAmount(in int soldierType)
        {
            if (soldierType == 0)
            {
                return (int) _currentSoldierAmount[soldierType] - (int) _evacuated;
            }

            return (int) _currentSoldierAmount[soldierType];
        }

        public int GetTotalSoldierAmount(in int soldierType)
        {
            return (int) _maxSoldierAmount[soldierType];
        }

        /// <summary>
        /// Sums capacity, not carried counts, of types 1 to 3.
        /// </summary>
        public int GetTotalSpecialSoldierAmount()
        {
            var specialCapacity = 0;
            for (int i = 1, n = _maxSoldierAmount.Length; i < n; ++i)
            {
                specialCapacity += _maxSoldierAmount[i];
            }
            return specialCapacity;
        }

        /// <summary>
        /// Includes type 0 and therefore any evacuees.
        /// </summary>
        public int GetCurrentSoldierAmount()
        {
            int specials = 0;
            for (int i = 0, n = _currentSoldierAmount.Length; i < n; ++i)
            {
                specials += _currentSoldierAmount[i];
            }
            return specials;
        }

        public int GetCurrentSpecialSoldierAmount()
        {
            int specials = 0;
            for (int i = 1, n = _currentSoldierAmount.Length; i < n; ++i)
            {
                specials += _currentSoldierAmount[i];
            }
            return specials;
        }

        /// <summary>
        /// Capacity minus the soldiers of this type already deployed, as counted by
        /// WarriorsCounter. For type 3, unless onlyTrueAmount is set, an odd deployed count is
        /// rounded up to the next even number, so 3 deployed out of 4 leaves 0 rather than 1.
        /// </summary>
        private int GetAvailableSoldierAmount(in int soldierType, in bool onlyTrueAmount = false)
        {
            var amountOfSquads = GetDeployedSoldierAmount(soldierType);
            if (soldierType == 3 && !onlyTrueAmount && amountOfSquads % 2 != 0)
            {
                amountOfSquads++;
            }

            return _maxSoldierAmount[soldierType] - amountOfSquads;
        }

        /// <summary>
        /// Sums pickup candidates over special types 1 to 3 only; returns zero without a drop
        /// point.
        /// </summary>
        public int CountMySuitableWarrior()
        {
            var result = 0;
            if (_dropPoint != null)
            {
                for (int i = 1, n = _maxSoldierAmount.Length; i < n; ++i)
                {
                    result += CountMySuitableWarrior(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Nearby friendly soldiers of one type, capped by the free seats of that type; an
        /// achievement is checked when the type 1 result reaches 8.
        /// </summary>
        public int CountMySuitableWarrior(in int type)
        {
            var result = 0;
            if (_dropPoint != null)
            {
                var maxDist = MatchLogic.GetInstance().PickUpTrooperMaxDistance;
                var closestWarriors = Battlefield.CountMySuitableWarrior(_dropPoint.position, maxDist, type);
                var availableCount = _availableSeatsAmount[type];
                result = Mathf.Min(closestWarriors, availableCount);

                if (type == 1 && result >= 8)
                {
                    AchievementsManager.GetInstance().CheckAndSetAchieved(AchievementsManager.Achievement.IGLA_PILLOW);
                }
            }
            return result;
        }

        /// <summary>
        /// Nearby evacuees, capped by the type 0 capacity minus the evacuees already aboard.
        /// </summary>
        public int GetAmountOfEvacueesAround()
        {
            var result = 0;
            if (_dropPoint != null)
            {
                var maxDist = MatchLogic.GetInstance().PickUpTrooperMaxDistance;
                var closestEvac = Battlefield.CountEvacueesAround(_dropPoint.position, maxDist);
                var remainingSeats = _maxSoldierAmount[0] - _evacuated;
                result = Mathf.Min(closestEvac, remainingSeats);
            }
            return result;
        }

        /// <summary>
        /// Applies a refill code: 1 and 3 become a weapon refill message, and 2 refills the bench
        /// fully; other values are ignored.
        /// </summary>
        public void NetworkRefilled(int type)
        {
            switch (type)
            {
                case RefillFull: // full weapon refill
                    {
                        FillWeapons(type);
                        break;
                    }
                case RefillBench: //bench full refill
                    {
                        const bool fully = true;
                        const bool onlySpecials = false;
                        FillBench(fully, onlySpecials);
                        break;
                    }
                case RefillPartial: // partially refill weapons
                    {
                        FillWeapons(type);
                        break;
                    }
            }
        }

        /// <summary>
        /// With fully set, only seats figures on free bench seats and leaves the counts alone.
        /// Otherwise it walks SoldierRefillOrder and stops at the first type AddSoldier accepts, so
        /// one call adds to at most one type and seats one figure.
        /// </summary>
        private void FillBench(in bool fully = false, in bool onlySpecials = false)
        {
            if (fully)
            {
                var minimum = GetAmountOfSeats();
                PutTroopersOnTheBench(minimum);
                return;
            }

            for (var i = 0; i < SoldierRefillOrder.Count; i++)
            {
                var type = SoldierRefillOrder[i];
                // onlySpecials skips the regulars.
                if (onlySpecials && type == 0)
                {
                    continue;
                }

                var withOneSoldier = false;
                if (AddSoldier(type, withOneSoldier))
                {
                    const int minimum = 1;
                    PutTroopersOnTheBench(minimum);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds to the carried count of one type and reports whether it did.
        /// </summary>
        private bool AddSoldier(in int type, in bool withOneSoldier = false)
        {
            // Regulars may fill only what capacity leaves after the carried specials; when they
            // are full, the count is clamped to that cap, which also trims regulars if specials
            // have grown.
            if (type == 0)
            {
                var specialCapacity = GetCurrentSpecialSoldierAmount();
                if (_currentSoldierAmount[0] < _maxSoldierAmount[0] - specialCapacity)
                {
                    _currentSoldierAmount[0] += 1;
                    _availableSeatsAmount[0] = Mathf.Max(0, (int)_availableSeatsAmount[0] - 1);
                    return true;
                }

                _currentSoldierAmount[0] = _maxSoldierAmount[0] - specialCapacity;
                return false;
            }

            
            // Specials need room under both the capacity and the capacity minus deployed, here
            // without the even rounding.
            if (GetCurrentSoldierAmount(type) < GetTotalSoldierAmount(type) && GetCurrentSoldierAmount(type) < GetAvailableSoldierAmount(type, true))
            {
                // Type 3 is added in pairs: an odd count is first completed to even,
                // withOneSoldier adds a single one, and otherwise up to two are added. Example:
                // capacity 4, 1 deployed and 2 carried gives a deficit of 1, so only one is added.
                if (type == 3)
                {
                    if (_currentSoldierAmount[type] % 2 != 0)
                    {
                        _currentSoldierAmount[type] += 1;
                        _availableSeatsAmount[type] -= 1;
                    }
                    else if (withOneSoldier)
                    {
                        _currentSoldierAmount[type] += 1;
                        _availableSeatsAmount[type] -= 1;
                    }
                    else
                    {
                        var deficit = GetAvailableSoldierAmount(type, true) - _currentSoldierAmount[type];
                        _currentSoldierAmount[type] += Mathf.Min(2, deficit);
                        _availableSeatsAmount[type] -= Mathf.Min(2, deficit);
                    }
                }
                else
                {
                    _currentSoldierAmount[type] += 1;
                    _availableSeatsAmount[type] -= 1;
                }

                // Specials take seats from regulars: with capacity 8 and 3 specials now carried, 6
                // regulars drop to 5.
                var specialCapacity = GetCurrentSpecialSoldierAmount();
                if (_currentSoldierAmount[0] > _maxSoldierAmount[0] - specialCapacity)
                {
                    _currentSoldierAmount[0] = (int)_maxSoldierAmount[0] - specialCapacity;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Called after _evacuated has been incremented, with that total as count; returns false
        /// and changes nothing if the total exceeds the type 0 capacity.
        /// </summary>
        private bool IncreaseEvacueesByOneToTotalCount(in int count)
        {
            if (count <= _maxSoldierAmount[0])
            {
                // A free regular seat is used first.
                if (_availableSeatsAmount[0] > 0)
                {
                    _availableSeatsAmount[0] -= 1;
                    _currentSoldierAmount[0] += 1;

                    return true;
                }
                else if (_currentSoldierAmount[0] >= count)
                {
                    // When slot 0 already holds at least as many as the evacuee total, the evacuee
                    // takes the place of a carried regular, and GetCurrentSoldierAmount(0) then
                    // reports one fewer.
                    return true;
                }

                // Otherwise room is taken from the first type in SoldierEvacReplaceOrder that has
                // free seats or carried soldiers. Seats are given up before soldiers, and type 3
                // gives up two unless its count is odd.
                for (int i = 0; i < SoldierEvacReplaceOrder.Count; i++)
                {
                    var type = SoldierEvacReplaceOrder[i];
                    if (_currentSoldierAmount[type] == 0 && _availableSeatsAmount[type] == 0)
                    {
                        continue;
                    }

                    if (_availableSeatsAmount[type] > 0)
                    {
                        if (type == 3)
                        {
                            if (_availableSeatsAmount[3] % 2 != 0)
                            {
                                _availableSeatsAmount[type] -= 1;
                                break;
                            }

                            _availableSeatsAmount[type] -= 2;
                            break;
                        }

                        _availableSeatsAmount[type] -= 1;
                        break;
                    }

                    if (_currentSoldierAmount[type] > 0)
                    {
                        if (type == 3)
                        {
                            if (_currentSoldierAmount[3] % 2 != 0)
                            {
                                _currentSoldierAmount[type] -= 1;
                                break;
                            }

                            _currentSoldierAmount[type] -= 2;
                            break;
                        }

                        _currentSoldierAmount[type] -= 1;
                        break;
                    }
                }

                // The evacuee is counted even if no special type could give way.
                _currentSoldierAmount[0] += 1;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Records one more evacuee in the counts and seats one figure for it; does nothing without
        /// a bench.
        /// </summary>
        private void FillBenchWithEvacuee()
        {
            if (_bench == null)
            {
                return;
            }

            var maxAmount = _evacuated;
            IncreaseEvacueesByOneToTotalCount(maxAmount);

            const int minimum = 1;
            PutTroopersOnTheBench(minimum);
        }

        //fills bench with respect to typeID and makes one wounded (--bench max amount)
        private void FillBench(in int typeID)
        {
            // Used for a picked-up soldier: adds a single one of that type, and seats a figure
            // even when the add fails and only an error is logged.
            if (_bench != null)
            {
                if (!AddSoldier(typeID, true))
                {
                    Debug.LogError("FillBench didn't add soldier");
                }

                const int minimum = 1;

                PutTroopersOnTheBench(minimum);
            }
        }

        private int GetAmountOfFreeSeats()
        {
            return GetAmountOfSeats(true);
        }

        /// <summary>
        /// Counts active SitPoint children of the bench; a seat counts as free while it has no
        /// child, since spawned figures are parented to it.
        /// </summary>
        private int GetAmountOfSeats(bool onlyFreeSeats = false)
        {
            if (_bench == null)
            {
                return 0;
            }

            var seats = 0;
            foreach (Transform child in _bench)
            {
                if (child.name == "SitPoint" && child.gameObject.activeSelf)
                {
                    if (onlyFreeSeats)
                    {
                        if (child.childCount == 0)
                        {
                            seats++;
                        }
                    }
                    else
                    {
                        seats++;
                    }
                }
            }

            return seats;
        }

        /// <summary>
        /// For each requested figure, uses the first active, empty SitPoint; when no seat is free
        /// that step adds nothing, so at most the free seats are filled.
        /// </summary>
        private void PutTroopersOnTheBench(in int amount)
        {
            if (_bench != null)
            {
                var counter = 0;
                for (var n = 0; n < amount; ++n)
                {
                    foreach (Transform child in _bench)
                    {
                        if (child.name != "SitPoint" || !child.gameObject.activeSelf ||
                                           child.childCount != 0)
                            continue;
                        var clone = Instantiate(AirbornePrefab, child.position, child.rotation);
                        clone.transform.parent = child;
                        _airborne.Add(clone.transform);
                        counter++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes up to amount figures, oldest first, stopping when none are left. Unity destroys
        /// them at the end of the frame, so their seats still read as occupied until then.
        /// </summary>
        private void RemoveTroopersFromBench(in int amount)
        {
            if (_bench == null)
            {
                return;
            }

            for (var i = 0; i < amount; ++i)
            {
                if (_airborne.Count <= 0)
                {
                    break;
                }

                Destroy(_airborne.First().gameObject);
                _airborne.RemoveFirst();
            }
        }

        /// <summary>
        /// The last DropPoint child found wins; without one only a log line is written and
        /// _dropPoint stays null.
        /// </summary>
        private void FindDropPoints()
        {
            if (_bench == null)
            {
                return;
            }

            var dropPoints = 0;
            foreach (Transform child in _bench)
            {
                if (child.name == "DropPoint")
                {
                    dropPoints++;
                    _dropPoint = child;
                }
            }

            if (dropPoints == 0)
            {
                Debug.Log("FindDropPoints cannot find at least 1 drop point on " + gameObject.name);
            }
        }

        /// <summary>
        /// Sends RefillWeaponsType with the code to this object and all its children; having no
        /// receiver is not an error.
        /// </summary>
        private void FillWeapons(in int refillType)
        {
            BroadcastMessage("RefillWeaponsType", refillType, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Runs the landing state machine for the local helicopter: landed on base, landed in the
        /// field, or airborne.
        /// </summary>
        private void Update()
        {
            if (_localHelicopter == null)
            {
                IsInsideSoldierReinforcement = false;
                IsInsideWeaponReinforcement = false;
                IsInsideRepairZone = false;
                return;
            }

            // Reset every frame so the deployer shows only while landed in the field.
            ShowTroopsDeployer = false;
            IsPossibleToDeployTroops = false;

            if (_localHelicopter.IsLanded())
            {
                // At base, weapons, repair and soldiers are refilled on their cooldowns, all zone
                // flags are on and evacuees are offloaded. The mini-tick time is kept current, so
                // the first field tick afterwards measures from here.
                if (_localHelicopter.IsLandedOnBase())
                {
                    const bool partial = false;
                    TryFullRefill(partial);

                    const bool specopsOnly = false;
                    TrySoldierRefill(specopsOnly);

                    IsInsideSoldierReinforcement = true;
                    IsInsideWeaponReinforcement = true;
                    IsInsideRepairZone = true;
                    _lastMiniTick = Time.time;

                    if (_evacuated > 0)
                    {
                        OffloadEvacuees();
                    }
                }
                else
                {
                    var evacLocation = Vector3.zero;
                    // Keyed drops need the camera aim on a ground layer, within
                    // DeployTrooperMaxDistance of the drop point measured on the XZ plane;
                    // evacLocation stays zero otherwise.
                    if (_dropPoint != null && Helper.GroundLayers.Contains(CameraAim.AimLayer))
                    {
                        var dropPos = _dropPoint.position;
                        var aim = CameraAim.Aim;
                        if (VectorExtensions.Distance2DXZ(dropPos, aim) < MatchLogic.GetInstance().DeployTrooperMaxDistance)
                        {
                            IsPossibleToDeployTroops = true;
                            evacLocation = aim;
                        }
                    }

                    ShowTroopsDeployer = true;

                    // Key handling below also sits inside this cooldown, so trooper keys and
                    // pickup are read only after 0.75 s have passed since the last drop.
                    if (Time.time - _lastDropTick > SoldierDropCooldown)
                    {
                        const int type = 0;

                        // Regulars are dropped automatically one at a time while any are carried.
                        // They go straight onto a capture point if one is possible here, otherwise
                        // toward a temporary destination, where a zero vector means none was found
                        // and nothing drops.
                        if (GetCurrentSoldierAmount(type) > 0 && _dropPoint != null)
                        {
                            //drop to position 
                            if (Battlefield.PossibleCapturePointAt(_dropPoint.position, _localHelicopter.GetTeam(), type))
                            {
                                _lastDropTick = Time.time;
                                const int defaultType = 0;
                                const int defaultMinimum = 1;
                                
                                DeployTrooper(defaultType, defaultMinimum);
                            }
                            else
                            {
                                Vector3 tempDestination = Battlefield.GetTemporaryDestinationForRegularSoldier(_dropPoint.position, _localHelicopter.GetTeam(), MatchLogic.GetInstance().DeployTrooperMaxDistance);
                                if (tempDestination != Vector3.zero)
                                {
                                    _lastDropTick = Time.time;
                                    const int defaultType = 0;
                                    const int defaultMinimum = 1;

                                    DeployTrooper(defaultType, tempDestination, defaultMinimum);
                                }
                            }
                        }


                        // welcome to the rabbit hole

                        if (IngameHUD.Ref.CanListenKeys())
                        {
                            // Only special types 1 to 3 are dropped by key.
                            for (var i = 0; i < 4; i++)
                            {
                                if (i == 0)
                                {
                                    continue;
                                }

                                // The opposite team, whose base immunity area blocks keyed drops.
                                var landingTeam = _localHelicopter.GetTeam() == EnhancedNationTeam.TeamA
                                    ? EnhancedNationTeam.TeamB
                                    : EnhancedNationTeam.TeamA;
                                if (IsPossibleToDeployTroops && GameKey.IsTrooperButtonDown(i) && !BaseHelipad.IsInsideBaseImmunity(landingTeam, transform.position))
                                {
                                    // A keyed drop releases a whole group of the size the
                                    // helicopter loader gives for that type, and only when at
                                    // least that many are carried.
                                    var amount = HelicopterLoader.GetInstance().GetWarriorsInPrefabAmount(i);
                                    if (GetCurrentSoldierAmount(i) >= amount && Battlefield.PossibleFreeDropAt(transform.position, _localHelicopter.GetTeam()))
                                    {
                                        _lastDropTick = Time.time;
                                        DeployTrooper(i, evacLocation, amount);
                                    }
                                }
                            }

                            if (GameKey.IsDown("Pickup Trooper"))
                            {
                                TryPickUpTrooper();
                            }
                        }
                    }

                    // Field zones are checked every 0.2 s rather than every frame.
                    if (Time.time - _lastMiniTick > MinitickCooldown)
                    {
                        // Inside a landing zone, evacuees are offloaded at an evac location,
                        // weapon resupply zones give partial weapon refills, and evac or soldier
                        // resupply zones refill soldiers.
                        var landingZone = Battlefield.GetLandingZoneAt(_localHelicopter.GetTeam(), transform.position);

                        if (landingZone != null)
                        {
                            if (_evacuated > 0 && Battlefield.IsEvacLocation(landingZone))
                            {
                                OffloadEvacuees();
                            }

                            if (landingZone.IsProvidingWeaponResupply())
                            {
                                var partial = true;
                                TryWeaponRefill(partial);
                                IsInsideWeaponReinforcement = true;
                            }

                            if (Battlefield.IsEvacLocation(landingZone) || landingZone.IsProvidingSoldierResupply())
                            {
                                const bool specopsOnly = false;
                                TrySoldierRefill(specopsOnly);
                                IsInsideSoldierReinforcement = true;
                            }
                        }
                        else
                        {
                            // Outside any landing zone the flags are cleared before the cargo
                            // checks may set them again.
                            IsInsideWeaponReinforcement = false;
                            IsInsideSoldierReinforcement = false;
                            IsInsideRepairZone = false;
                        }


                        if (CargoSystem.IsRepairCargoNear(_localHelicopter.GetTeam(), transform.position))
                        {
                            IsInsideRepairZone = true; 
                            TryRepairRefill();
                            // The step is the time since the previous mini-tick, about 0.2 s, and
                            // feeds the field reward progress.
                            var stepSize = Time.time - _lastMiniTick;
                            ProcessFieldRepair(stepSize);

                        }

                        // Rearm cargo gives a full weapon refill, unlike the partial one from
                        // zones.
                        if (CargoSystem.IsReammoCargoNear(_localHelicopter.GetTeam(), transform.position))
                        {
                            IsInsideWeaponReinforcement = true;
                            var partial = false;
                            TryWeaponRefill(partial);
                            var stepSize = Time.time - _lastMiniTick;
                            ProcessFieldRearm(stepSize);

                        }

                        _lastMiniTick = Time.time;
                    }
                }
            }
            else
            {
                // Airborne: any pending pickup is cancelled, every timestamp is set to now so
                // refills and drops wait their full cooldown after landing, and two zone flags are
                // cleared.
                CancelPickUpTrooper();

                _lastRepairTick = _lastSoldierRefillTick = _lastWeaponRefillTick = _lastDropTick = _lastMiniTick = Time.time;
                IsInsideWeaponReinforcement = false;
                IsInsideSoldierReinforcement = false;
            }
        }

        /// <summary>
        /// Repairs once per second. A timestamp older than 10 s is first moved to now, so after a
        /// long gap the wait restarts: with the last repair at 0 and the time now 15, no repair
        /// happens until just after 16.
        /// </summary>
        private void TryRepairRefill()
        {
            if (Time.time - _lastRepairTick > 10f)
            {
                _lastRepairTick = Time.time;
            }

            if (Time.time - _lastRepairTick <= RepairCooldown)
            {
                return;
            }

            _localHelicopter.hitDetector.RepairTick();
            _lastRepairTick = Time.time;
        }

        /// <summary>
        /// Applies the same 10 s gap rule as repair, then a weapon refill every 3 s. Each refill is
        /// reported to the helicopter with its code and logged as a ResupplyAtBase event, partial
        /// ones included.
        /// </summary>
        private void TryWeaponRefill(in bool partial = false)
        {
            if (Time.time - _lastWeaponRefillTick > 10f)
            {
                _lastWeaponRefillTick = Time.time;
            }

            if (Time.time - _lastWeaponRefillTick > WeaponRefillCooldown)
            {
                var method = partial ? RefillPartial : RefillFull;
                FillWeapons(method);
                _localHelicopter.HelicopterRefilled(partial ? RefillPartial : RefillFull);
                _lastWeaponRefillTick = Time.time;

                CombatLog.AddEvent(new CombatLog.ResupplyAtBase());
            }
        }

        /// <summary>
        /// Base version that combines the weapon and repair timers, each with its own 10 s gap
        /// reset.
        /// </summary>
        private void TryFullRefill(in bool partial = false)
        {
            if (Time.time - _lastWeaponRefillTick > 10f)
            {
                _lastWeaponRefillTick = Time.time;
            }

            if (Time.time - _lastRepairTick > 10f)
            {
                _lastRepairTick = Time.time;
            }

            if (Time.time - _lastWeaponRefillTick > WeaponRefillCooldown)
            {
                var method = partial ? RefillPartial : RefillFull;
                FillWeapons(method);
                _localHelicopter.HelicopterRefilled(partial ? RefillPartial : RefillFull);
                _lastWeaponRefillTick = Time.time;

                CombatLog.AddEvent(new CombatLog.ResupplyAtBase());
            }

            if (Time.time - _lastRepairTick <= RepairCooldown)
            {
                return;
            }

            _localHelicopter.hitDetector.RepairTick();
            _lastRepairTick = Time.time;
        }

        // refills troopers

        private void TrySoldierRefill(in bool specopsOnly = false)
        {
            // After the 10 s gap rule, adds soldiers at most once per 0.9 s, one FillBench step
            // each time.
            if (Time.time - _lastSoldierRefillTick > 10f)
            {
                _lastSoldierRefillTick = Time.time;
            }

            if (!(Time.time - _lastSoldierRefillTick > SoldierReplenishmentCooldown))
            {
                return;
            }

            // Evacuation helicopters get no soldiers here, but the timestamp still advances.
            if (!_evacuationMode)
            {
                const bool fully = false;
                FillBench(fully, specopsOnly);
                _localHelicopter.HelicopterRefilled(RefillBench);
            }

            _lastSoldierRefillTick = Time.time;
        }

        // drops troopers

        private void DeployTrooper(in int type, in int seatsAmount = 1)
        {
            // Plays the infantry cue and drops with a zero destination, which means no separate
            // target.
            AudioInHUD.RequestInfantryMelody();
            DeployTrooper(type, Vector3.zero, seatsAmount);
        }

        private void DeployTrooper(in int type, in Vector3 destination, in int seatsAmount)
        {
            // Reads _dropPoint without a null check, so the caller must have one.
            var spawnPosition = _dropPoint.position;
            DeployTrooper(spawnPosition, type, destination, seatsAmount);
        }

        /// <summary>
        /// Drops seatsAmount soldiers of one type without checking the counts, so callers must make
        /// sure enough are carried.
        /// </summary>
        public void DeployTrooper(in Vector3 spawnPosition, in int type, in Vector3 destination, in int seatsAmount)
        {
            // Bench figures, the carried count and free seats change together, so later pickups
            // can refill those seats.
            RemoveTroopersFromBench(seatsAmount);

            _currentSoldierAmount[type] -= seatsAmount;
            _availableSeatsAmount[type] += seatsAmount;

            // With no destination, the landing zone is looked up at the spawn point.
            var landingZone = Battlefield.GetLandingZoneAt(_localHelicopter.GetTeam(), destination == Vector3.zero ? spawnPosition : destination);
            if (landingZone != null)
            {
                CheckForResupplyEvent(landingZone);
            }

            var localPlayerId = PhotonStarter.Ref.LocalPlayerId();
            Battlefield.LocalSoldierDrop(spawnPosition, destination, _dropPoint.rotation, _localHelicopter.GetTeam(), type, localPlayerId);

            // Radio chatter depends on whether the drop hit a landing zone, and otherwise on type
            // 3 versus the other types.
            if (landingZone != null)
            {
                RadioChatterSystem.GetInstance().RequestLocalChatter(PhotonLauncher.GetInstance().CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_LZ_DROP);
            }
            else
            {
                RadioChatterSystem.GetInstance().RequestLocalChatter(PhotonLauncher.GetInstance().CurrentLocalHelicopter.GetActorId(), (type == 3) ? RadioChatterSystem.ChatterType.HELO_ADDITIONAL_SUPPORT_DROP : RadioChatterSystem.ChatterType.HELO_INFANTRY_DROP);
            }
        }

        /// <summary>
        /// Hands the evacuees over and rebuilds the type 0 and seat counts.
        /// </summary>
        private void OffloadEvacuees()
        {
            Battlefield.LocalEvacuationPerformed(_localHelicopter.GetActorId());

            var count = _evacuated;
            // Removes as many bench figures as there were evacuees.
            RemoveTroopersFromBench(count);

            // Evacuation helicopters empty slot 0 and reopen every seat not reserved by special
            // capacity, never below zero.
            if (IsEvacuationMode())
            {
                _currentSoldierAmount[0] = 0;
                _availableSeatsAmount[0] = (int)_maxSoldierAmount[0] - GetTotalSpecialSoldierAmount();
                if (_currentSoldierAmount[0] < 0)
                {
                    _currentSoldierAmount[0] = 0;
                }

                if (_availableSeatsAmount[0] < 0)
                {
                    _availableSeatsAmount[0] = 0;
                }
            }
            else
            {
                // Other helicopters recompute special free seats as capacity minus carried minus
                // deployed, clamped to between 0 and capacity. Capacity 4, 2 carried and 1
                // deployed gives 1, which restores seats given up to evacuees.
                for (var i = 0; i < SoldierRefillOrder.Count; ++i)
                {
                    var type = SoldierRefillOrder[i];
                    if (type == 0)
                    {
                        continue;
                    }

                    _availableSeatsAmount[type] =
                        Mathf.Clamp(
                            (int)_maxSoldierAmount[type] - ((int)_currentSoldierAmount[type] + GetDeployedSoldierAmount(type)),
                            0,
                            (int)_maxSoldierAmount[type]);
                }

                var specialCapacity = GetCurrentSpecialSoldierAmount();
                // Evacuees leave slot 0, and the remaining regulars are capped by what the carried
                // specials allow.
                _currentSoldierAmount[0] = Mathf.Clamp(_currentSoldierAmount[0] - (int)_evacuated, 0, _maxSoldierAmount[0] - specialCapacity);
                _availableSeatsAmount[0] = 0;
            }

            _evacuated = 0;
        }

        /// <summary>
        /// Logs a Resupply event when a drop hits a friendly landing zone for the first time, a
        /// different zone than last, or the same zone more than 60 s later. Example: zone A at 10 s
        /// logs, A at 50 s does not, A at 75 s does, and B then A again logs twice, since only the
        /// last zone is remembered.
        /// </summary>
        private void CheckForResupplyEvent(LandingZone landingZone)
        {
            // check whether this creates resupply event

            if (_lastResuppliedLz == null)
            {
                // The remembered zone and time are updated even for enemy zones, which produce no
                // event themselves.
                _lastResuppliedLz = landingZone;
                _lastResupplyTime = Time.time;

                if (_lastResuppliedLz.team == (int)_localHelicopter.GetTeam())
                {
                    CombatLog.AddEvent(new CombatLog.Resupply());
                }

                return;
            }

            if (_lastResuppliedLz == landingZone)
            {
                if (Time.time > _lastResupplyTime + MinimumResupplyPeriod)
                {
                    _lastResupplyTime = Time.time;

                    if (_lastResuppliedLz.team == (int)_localHelicopter.GetTeam())
                    {
                        CombatLog.AddEvent(new CombatLog.Resupply());
                    }
                }
            }
            else
            {
                _lastResuppliedLz = landingZone;
                _lastResupplyTime = Time.time;

                if (_lastResuppliedLz.team == (int)_localHelicopter.GetTeam())
                {
                    CombatLog.AddEvent(new CombatLog.Resupply());
                }
            }
        }

        /// <summary>
        /// Starts a search around the drop point, limited by per-type free seats and remaining
        /// evacuee room; results arrive through TrooperReadyToPickUp.
        /// </summary>
        private void TryPickUpTrooper()
        {
            Battlefield.PickUpSoldierStart(_dropPoint.position, MatchLogic.GetInstance().PickUpTrooperMaxDistance,
                TrooperReadyToPickUp, _availableSeatsAmount,
                (_maxSoldierAmount[0] - _evacuated));
        }

        private void CancelPickUpTrooper() // called on helo takeoff
        {
            Battlefield.PickUpSoldierInterrupt();
        }

        /// <summary>
        /// Ignored if the helicopter has taken off meanwhile; evacuees go through the evacuee path,
        /// and others fill one seat of their type.
        /// </summary>
        private void TrooperReadyToPickUp(int id, int type) // called once the searching is complete
        {
            if (_localHelicopter.IsLanded() == false)
            {
                return;
            }

            var warrior = Battlefield.GetWarrior(id); // get based on "id"
            var requiresEvac = warrior.RequiresEvac();

            Battlefield.PickUpSoldierFinish(id, _localHelicopter.GetActorId(), requiresEvac); // never want to send RPC caller as it would be two events then for remote players

            if (requiresEvac)
            {
                _evacuated++;
                FillBenchWithEvacuee();
            }
            else
            {
                FillBench(type);
            }

            // achievements

            AchievementsManager.GetInstance().TrooperPickedUp(type);
        }

        /// <summary>
        /// Drops reward timestamps older than 90 s from the window.
        /// </summary>
        private void ClearFieldRewards()
        {
            _fieldRewardsAt.RemoveAll((float fra) => { return fra + RewardPeriod < Time.time; });
        }

        /// <summary>
        /// Also called for rearm, so both kinds of reward share the cap.
        /// </summary>
        private bool IsFieldRepairRewardPossible()
        {
            ClearFieldRewards();

            return _fieldRewardsAt.Count < MaxFieldRewardsPerPeriod;
        }

        private void AwardFieldReward(in int supplier)
        {
            _fieldRewardsAt.Add(Time.time);
            CombatLog.AddEvent(new CombatLog.FieldRepairDone(supplier));
        }

        /// <summary>
        /// Rewards the nearest other repair supplier once the helicopter has stayed in its repair
        /// range for more than 10 s.
        /// </summary>
        private void ProcessFieldRepair(in float timeStep)
        {
            int cargoer = CargoSystem.GetNearestRepairCargoSupplier(_localHelicopter.GetTeam(), transform.position);
            // Zero means no supplier, and a helicopter never rewards itself.
            if (cargoer == 0 || cargoer == _localHelicopter.GetActorId())
            {
                return;
            }

            // Nothing accrues at full health.
            if (Math.Abs(_localHelicopter.GetHealthPercent() - 100f) < float.Epsilon)
            {
                return;
            }

            // A gap of more than a second between calls starts the progress over.
            if (Time.time - _fieldRepairLast > 1f)
            {
                _fieldRepairProgress = 0.0f;
            }

            _fieldRepairLast = Time.time;
            _fieldRepairProgress += timeStep;

            // If the window is full, progress is kept, so the reward comes on the first tick after
            // an older reward expires.
            if (_fieldRepairProgress > FieldRepairPeriod)
            {
                if (IsFieldRepairRewardPossible())
                {
                    _fieldRepairProgress = 0.0f;
                    AwardFieldReward(cargoer);
                }
            }
        }

        /// <summary>
        /// Works like field repair for a rearm supplier, but without the health check.
        /// </summary>
        private void ProcessFieldRearm(in float timeStep)
        {
            int cargoer = CargoSystem.GetNearestRearmCargoSupplier(_localHelicopter.GetTeam(), transform.position);
            if (cargoer == 0 || cargoer == _localHelicopter.GetActorId())
            {
                return;
            }

            if (Time.time - _fieldRearmLast > 1f)
            {
                _fieldRearmProgress = 0.0f;
            }

            _fieldRearmLast = Time.time;
            _fieldRearmProgress += timeStep;

            if (_fieldRearmProgress > FieldRearmPeriod)
            {
                if (IsFieldRepairRewardPossible())
                {
                    _fieldRearmProgress = 0.0f;
                    AwardFieldReward(cargoer);
                }
            }
        }

        /// <summary>
        /// Editor view: red spheres on active seats, blue on drop points, and black at the
        /// helicopter's start position.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            var bench = gameObject.GetComponent<EnhancedDeadController>().AliveRoot.transform.Find("Bench");
            if (bench == null)
            {
                return;
            }

            foreach (Transform child in bench)
            {
                switch (child.name)
                {
                    case "SitPoint":
                        {
                            if (!child.gameObject.activeSelf) continue;
                            Gizmos.color = Color.red;
                            Gizmos.DrawSphere(child.position, 0.3f);
                            break;
                        }
                    case "DropPoint":
                        {
                            Gizmos.color = Color.blue;
                            Gizmos.DrawSphere(child.position, 0.5f);
                            break;
                        }
                }
            }

            if (_localHelicopter != null)
            {
                Gizmos.color = Color.black;
                Gizmos.DrawSphere(_localHelicopter.StartPosition(), 1);
            }
        }

        /// <summary>
        /// Reads the count of this soldier type already on the field from WarriorsCounter.
        /// </summary>
        public static int GetDeployedSoldierAmount(in int soldierType)
        {
            return WarriorsCounter.GetAmount(soldierType);
        }

        /// <summary>
        /// Forwards to Battlefield for soldiers of this type currently being picked up.
        /// </summary>
        public static int CountMyPickingUpWarriors(in int soldierType)
        {
            return Battlefield.CountMyPickingUpWarriors(soldierType);
        }
    }
}
