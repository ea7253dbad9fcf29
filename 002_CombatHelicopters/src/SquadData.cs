/*
 * Models a helicopter squad: its generation, nation and helicopters, and the troopers carried by
 * each helicopter, together with pricing, validation and repair of loaded data. HelicopterData
 * prices itself through GameData and fetches its model info once, then caches it. SquadData adds
 * up those prices and compares the total with SquadConstructor.MaxPointsForGen. FixIfNeeded
 * repairs a squad in a fixed order: drop unknown models, infer a missing generation, migrate old
 * versions, drop helicopters outside the generation, take the nation from the first helicopter,
 * downgrade or drop invalid helicopters, then round special troopers to whole prefab groups.
 * SquadFeatures keeps a per-squad queue of strike abilities and raises the mortar controller's
 * update event when that queue changes.
 */
using System;
using System.Collections.Generic;
using JEM.Unity.Common;
using CombatHelicopters.HUD;
using System.Xml.Serialization;
using Newtonsoft.Json;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Common;
using System.Linq;
using JEM.Unity;
using UnityEngine;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using CombatHelicopters.Photon;
using Obfuscator = Beebyte.Obfuscator;

#pragma warning disable CS0618

[Serializable]
[Obfuscator.SkipRename]
public class SquadData
{
    /// <summary>
    /// Cap used by both AddHelicopter overloads unless they are called with ignoreRestriction.
    /// </summary>
    public const int maxHelicoptersInSquad = 3;
    public string Name;
    public int MinGeneration { get; private set; }
    public int MaxGeneration { get; private set; }
    /// <summary>
    /// Public backing field for Generation; SetGeneration and FixIfNeeded write it directly.
    /// </summary>
    public int generation;

    [Serializable]
    [Obfuscator.SkipRename]
    public class HelicopterData
    {
        public string Model;
        public int Armament;
        public int DoorGunnerVariant;
        public bool Flares;
        /// <summary>
        /// Seat count; it is set equal to MaxSoldierAmount on construction and used by Init to
        /// migrate saves where MaxSoldierAmount is zero.
        /// </summary>
        public int SoldierAmount;
        public int MaxSoldierAmount;
        public int CamoNum;

        [NonSerialized] public bool IsEvacuationHelo;

        /// <summary>
        /// One entry per soldier type with its count; AddSoldierOfType keeps the entries sorted by
        /// ascending type.
        /// </summary>
        public List<SoldierData> Troopers;

        [CanBeNull]
        [NonSerialized]private EnhancedHelicopterInfo helinfo;

        /// <summary>
        /// Because Troopers is sorted ascending by type, the last entry holds the highest type; an
        /// empty list yields 0.
        /// </summary>
        public int TopSoldierType
        {
            get
            {
                if (Troopers.Count == 0)
                    return 0;
                return Troopers[Troopers.Count - 1].type;
            }
        }

        /// <summary>
        /// Seats left after special troopers. Example: MaxSoldierAmount 8 with entries of type 1 ×2
        /// and type 2 ×2 gives 8 − 4 = 4.
        /// </summary>
        public int RegularSoldierAmount
        {
            get { return MaxSoldierAmount - GetSpecialSoldierTotalAmount(); }
        }

        /// <summary>
        /// Example: 8 seats with 6 taken by special troopers leaves 2, so a request for 2 passes
        /// and one for 3 fails.
        /// </summary>
        public bool HaveSpareSpace(int requiredSeats = 1)
        {
            return MaxSoldierAmount - GetSpecialSoldierTotalAmount() >= requiredSeats;
        }

        /// <summary>
        /// Type 0 is not looked up in Troopers; its count is derived from the free seats through
        /// RegularSoldierAmount. Other types return their entry's amount, or 0 when there is no
        /// entry.
        /// </summary>
        public int GetSoldierTypeAmount(int type)
        {
            if (type == 0)
                return RegularSoldierAmount;

            foreach (var trooper in Troopers)
            {
                if (trooper.type == type)
                {
                    return trooper.amount;
                }
            }

            return 0;
        }

        /// <summary>
        /// Sums the amount of every Troopers entry, whatever its type.
        /// </summary>
        public int GetSpecialSoldierTotalAmount()
        {
            int result = 0;
            foreach (var trooper in Troopers)
            {
                result += trooper.amount;
            }

            return result;
        }

        /// <summary>
        /// Returns false and changes nothing when the seats are short. A new type gets a fresh
        /// entry, and the list is re-sorted so that TopSoldierType stays correct.
        /// </summary>
        public bool AddSoldierOfType(int type, int amount = 1)
        {
            if (HaveSpareSpace(amount))
            {
                SoldierData existing = Troopers.Find(s => s.type == type);
                if (existing == null)
                {
                    existing = new SoldierData(type);
                    Troopers.Add(existing);
                    Troopers.Sort((s1, s2) => s1.type < s2.type ? -1 : 1);
                }

                existing.Increase(amount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decrease fails when the entry holds fewer than amount, and then nothing changes. On
        /// success, any entry that has dropped to zero is removed from the list.
        /// </summary>
        public bool RemoveSoldierOfType(int type, int amount = 1)
        {
            SoldierData existing = Troopers.Find(s => s.type == type);
            if (existing != null && existing.Decrease(amount))
            {
                Troopers.RemoveAll(s => s.amount == 0);
                return true;
            }

            return false;
        }

        public void RemoveAllSpecialTroopers()
        {
            Troopers.RemoveAll(s => s.type != 0);
        }

        public bool HasSpecialTroopers()
        {
            return Troopers.Exists(s => s.type != 0);
        }

        /// <summary>
        /// The overloads below each swap one option (armament, door gunner variant or flares) for a
        /// candidate value, so a caller can price a change before applying it; troopers are always
        /// added at their current price.
        /// </summary>
        public int GetPriceWithSoldiers(int forGeneration)
        {
            return GetPriceForModification(Model, Armament, forGeneration, Flares, DoorGunnerVariant) + GetTroopersPrice();
        }

        public int GetPriceWithSoldiers(int forGeneration, int armament)
        {
            return GetPriceForModification(Model, armament, forGeneration, Flares, DoorGunnerVariant) + GetTroopersPrice();
        }

        public int GetPriceWithSoldiersForDoorGunners(int forGeneration, int variant)
        {
            return GetPriceForModification(Model, Armament, forGeneration, Flares, variant) + GetTroopersPrice();
        }

        public int GetPriceWithSoldiersForFlares(int forGeneration, bool flareState)
        {
            return GetPriceForModification(Model, Armament, forGeneration, flareState, DoorGunnerVariant) + GetTroopersPrice();
        }

        public static int GetPriceForModification(string model, int mod, int generation = 0, bool flares = false, int doorGunnerVariant = 0)
        {
            return GameData.PriceHelicopter(model, mod, generation, flares, doorGunnerVariant);
        }

        /// <summary>
        /// Entries with type 4 or above are logged, skipped in the sum and then removed from
        /// Troopers, so this getter also changes the helicopter's contents.
        /// </summary>
        public int GetTroopersPrice()
        {
            int result = 0;
            foreach (var soldierData in Troopers)
            {
                if (soldierData.type >= 4)
                {
                    Debug.LogError($"SquadData.GetTroopersPrice helicopter model {Model} has soldier type {soldierData.type} amount {soldierData.amount}! WILL BE REMOVED!");
                    continue;
                }
                
                result += soldierData.amount * GameData.PriceSoldier(soldierData.type);
            }

            Troopers.RemoveAll(s => s.type >= 4);
            
            return result;
        }

        /// <summary>
        /// Soldier types compared by IsTheSame; type 0 is left out because its count is derived
        /// from free seats.
        /// </summary>
        static readonly List<int> warriorTypesToCompare = new List<int> { 1, 2, 3 };

        /// <summary>
        /// Returns null for a model GameData does not know, and callers such as IsKnown and IsValid
        /// rely on that.
        /// </summary>
        [CanBeNull]
        public EnhancedHelicopterInfo GetHelicopterInfo()
        {
            if (helinfo == null)
            {
                helinfo = GameData.GetHelicopterInfo(Model);
            }

            return helinfo;
        }

        [CanBeNull]
        public List<int> GetGenerationRestrictions()
        {
            var info = GetHelicopterInfo();
            if (info == null)
                return null;

            return info.Generations;
        }

        public int GetNationRestrictions()
        {
            var info = GetHelicopterInfo();
            if (info == null)
                return 0;

            return (int)info.Nation;
        }

        public bool IsKnown()
        {
            return GetHelicopterInfo() != null;
        }

        /// <summary>
        /// Requires a known model, armament in 1..ArmamentAmount, seats within the model's infantry
        /// maximum, special troopers within those seats, a matching nation, and the squad
        /// generation among the model's generations.
        /// </summary>
        public bool IsValid(int requiredNation, int squadGen)
        {
            var info = GetHelicopterInfo();

            if (info == null)
                return false;

            if (Armament <= 0 || Armament > info.ArmamentAmount)
                return false;

            if (MaxSoldierAmount > info.InfantryMaxAmount)
                return false;

            if (GetSpecialSoldierTotalAmount() > MaxSoldierAmount)
                return false;

            if (requiredNation != (int)info.Nation)
                return false;

            if (!info.Generations.Contains(squadGen))
                return false;

            return true;
        }

        public bool IsResearched()
        {
            return JEMSingletonBehaviour<ProgressManager>.Instance.IsHelicopterOpen(Model, Armament, DoorGunnerVariant, Flares);
        }

        /// <summary>
        /// Door gunner variant is clamped against the model's option count. Example with 2 options:
        /// requested 0 gives 1, 2 gives 2, 3 gives 1; a model without options gets 0. Flares stay
        /// on only when the model offers them. Seats start at the model's infantry maximum and
        /// Troopers starts empty.
        /// </summary>
        public HelicopterData(string name, int armament, int doorGunnerVariant = 0, bool flares = false, int camo = 0)
        {
            Model = name;
            Armament = armament;
            CamoNum = camo;

            var helinfo = GameData.GetHelicopterInfo(Model);
            if (helinfo != null)
            {
                int variantAmount = helinfo.GetAmountOfDoorGunnerOptions();
                if (variantAmount > 0)
                    DoorGunnerVariant = doorGunnerVariant > 0 ? (doorGunnerVariant <= variantAmount ? doorGunnerVariant : 1) : 1;
                else
                    DoorGunnerVariant = 0;

                var haveFlaresOption = helinfo.HasFlaresOption();
                Flares = haveFlaresOption && flares;
            }
            else
            {
                DoorGunnerVariant = 0;
                flares = false;
            }

            var helicrft = GetHelicopterInfo();
            if (helicrft != null)
            {
                SoldierAmount = MaxSoldierAmount = helicrft.InfantryMaxAmount;
            }
            else
            {
                SoldierAmount = MaxSoldierAmount = 0;
            }

            Troopers = new List<SoldierData>();
        }

        /// <summary>
        /// Building the copy through the constructor re-clamps the options against the current
        /// model info. Troopers go back in through AddSoldierOfType, so they still have to fit the
        /// seat count. The model must be known, because its info is dereferenced to reset the
        /// seats.
        /// </summary>
        public static HelicopterData CreateCopy(HelicopterData original)
        {
            HelicopterData copy = new HelicopterData(original.Model,
                original.Armament,
                original.DoorGunnerVariant,
                original.Flares);
            copy.CamoNum = original.CamoNum;
            copy.Troopers = new List<SoldierData>();
            foreach (var trooper in original.Troopers)
            {
                copy.AddSoldierOfType(trooper.type, trooper.amount);
            }
            copy.SoldierAmount = copy.MaxSoldierAmount = copy.GetHelicopterInfo().InfantryMaxAmount;
            return copy;
        }

        /// <summary>
        /// Troopers.Count must match, but only the amounts of types 1 to 3 are compared.
        /// </summary>
        public static bool IsTheSame(HelicopterData helo1, HelicopterData helo2)
        {
            if (helo1.Model != helo2.Model)
                return false;
            if (helo1.Armament != helo2.Armament)
                return false;
            if (helo1.DoorGunnerVariant != helo2.DoorGunnerVariant)
                return false;
            if (helo1.Flares != helo2.Flares)
                return false;
            if (helo1.CamoNum != helo2.CamoNum)
                return false;
            if (helo1.Troopers.Count != helo2.Troopers.Count)
                return false;

            foreach (var trooperType in warriorTypesToCompare)
            {
                if (helo1.GetSoldierTypeAmount(trooperType) != helo2.GetSoldierTypeAmount(trooperType))
                   return false;
            }

            return true;
        }
    }

    [Serializable]
    [Obfuscator.SkipRename]
    public class SoldierData
    {
        public int type, amount;

        /// <summary>
        /// amount starts at 0; Increase then raises it to the requested count.
        /// </summary>
        public SoldierData(int soldierType)
        {
            type = soldierType;
        }

        public void Increase(int increaseAmount = 1)
        {
            amount += increaseAmount;
        }

        /// <summary>
        /// Returns false and leaves amount unchanged when decreaseAmount is larger than what is
        /// held, so a count never goes negative.
        /// </summary>
        public bool Decrease(int decreaseAmount = 1)
        {
            if (amount >= decreaseAmount)
            {
                amount -= decreaseAmount;
                return true;
            }
            return false;
        }
    }

    public int Nation { get { return nation; } }
    int nation;

    public void SetNation(int value)
    {
        nation = value;
    }

    /// <summary>
    /// Maps the stored nation index onto the enum by adding one; for example, nation 0 becomes
    /// EnhancedNationTeam value 1.
    /// </summary>
    public EnhancedNationTeam NationTeam { get { return (EnhancedNationTeam)(nation + 1); } }

    public int Generation { get { return generation; } }

    /// <summary>
    /// An empty squad or a temporary squad counts as researched; otherwise every helicopter has to
    /// be open in ProgressManager.
    /// </summary>
    public bool CheckIfResearched()
    {
        if (Helicopters.Count > 0)
        {
            if (TemporarySquad)
                return true;

            foreach (var squadHelicopterData in Helicopters)
            {
                if (!squadHelicopterData.IsResearched())
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns a penalty only when the squad holds both of the two named models at armament 3;
    /// GetRepairDebuff uses the same test.
    /// </summary>
    public int GetRespawnDebuff()
    {
        if (Helicopters.Exists(h => (h.Model == "Mi-28N" && h.Armament == 3))
            && Helicopters.Exists(h => (h.Model == "Z-19" && h.Armament == 3)))
        {
            return 180;
        }

        return 0;
    }

    public int GetRepairDebuff()
    {
        if (Helicopters.Exists(h => (h.Model == "Mi-28N" && h.Armament == 3))
            && Helicopters.Exists(h => (h.Model == "Z-19" && h.Armament == 3)))
        {
            return 100;
        }

        return 0;
    }

    public static readonly float BONUS_REPAIR_LIMIT = 0.36f;
    /// <summary>
    /// Half of BONUS_REPAIR_LIMIT, which is 0.18.
    /// </summary>
    public static readonly float BIG_BONUS_REPAIR_LIMIT = BONUS_REPAIR_LIMIT/2f;
    
    public bool CheckIfPointValid()
    {
        return GetPriceWithSoldiers() <= SquadConstructor.MaxPointsForGen(Generation);
    }

    public bool ShouldBeRemoved()
    {
        return Helicopters.Count == 0;
    }

    /// <summary>
    /// Unknown models are removed first, because the steps after this call
    /// GetGenerationRestrictions and GetHelicopterInfo and expect non-null info.
    /// </summary>
    public void FixIfNeeded()
    {
        //remove unknown helicopters
        int heliBeforeCount = Helicopters.Count;
        
        Helicopters.RemoveAll(helo => !helo.IsKnown());
        if (Helicopters.Count < heliBeforeCount)
        {
            Debug.LogWarning($"Removed several helicopters from squad '{Name}', because they are unknown models");
        }

        //empty squads fix
        if (generation == 0 && Helicopters.Count > 0)
        {
            // Every generation listed by every helicopter is counted, and smallestGeneration keeps
            // the lowest first-listed generation, with 20 as the "not set" value.
            List<int> generationHits = new List<int>();
            int smallestGeneration = 20;
            Helicopters.ForEach(h =>
            {
                h.GetGenerationRestrictions().ForEach(g => { generationHits.Add(g); });
                if (h.GetGenerationRestrictions()[0] < smallestGeneration)
                    smallestGeneration = h.GetGenerationRestrictions()[0];
            });

            int genOneAmount = generationHits.FindAll(g => g == 1).Count;
            int genTwoAmount = generationHits.FindAll(g => g == 2).Count;
            int genThreeAmount = generationHits.FindAll(g => g == 3).Count;
            int genFourAmount = generationHits.FindAll(g => g == 4).Count;
            int maxGeneration = 0;
            
            // Only a strict winner among generations 1 to 4 is taken. Example: helicopters listing
            // [1,2], [2,3] and [2] give generation 2 three hits, so 2 wins. A tie such as [1] and
            // [2] leaves 0 and falls back to smallestGeneration, which is 1.
            if (genOneAmount > genFourAmount && genOneAmount > genThreeAmount && genOneAmount > genTwoAmount)
                maxGeneration = 1;
            else if (genTwoAmount > genFourAmount && genTwoAmount > genThreeAmount && genTwoAmount > genOneAmount)
                maxGeneration = 2;
            else if (genThreeAmount > genFourAmount && genThreeAmount > genTwoAmount && genThreeAmount > genOneAmount)
                maxGeneration = 3;
            else if (genFourAmount > genThreeAmount && genFourAmount > genTwoAmount && genFourAmount > genOneAmount)
                maxGeneration = 4;

            if (maxGeneration != 0)
            {
                generation = maxGeneration;
                Debug.Log($"Setting generation to {generation}");
            } 
            else if (smallestGeneration != 20 && smallestGeneration != 0)
            {
                generation = smallestGeneration;
                Debug.Log($"Setting generation to {generation}");
            }
        }
            
        // Migration for squads below version 2: flares are switched on only for models that
        // support them when the generation is above 2, and the door gunner variant is reset to 1
        // or 0. squadVersion is then raised so the migration runs once.
        if (squadVersion <2)
        {
            Debug.LogWarning($"Squad '{Name}', has older squadVersion = {squadVersion}");
            
            //fix flares for no flare helicopters (old bug)
            Helicopters.ForEach(h =>
            {
                //Fix flares
                h.Flares = h.GetHelicopterInfo().HasFlaresOption() ? generation > 2 : false;
                //Fix doorgunner variants applied to helicopters that have no door gunners
                h.DoorGunnerVariant = h.GetHelicopterInfo().GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
            });

            squadVersion = 2;
        }
        
        // Drops helicopters that do not list the squad's generation, then takes the nation from
        // the first remaining helicopter; every later IsValid check compares against that nation.
        Helicopters.RemoveAll(helo => !helo.GetGenerationRestrictions().Contains(generation));
        RecalculateRestrictions();

        // An invalid helicopter with armament above 1 is retried at armament 1 and kept if that
        // passes; otherwise it is removed from the squad.
        Helicopters.RemoveAll(helo =>
        {
            if (!helo.IsValid(nation, generation))
            {
                if (helo.Armament > 1)
                {
                    Debug.LogWarning($"Trying to downgrade armament = {helo.Armament} for helicopter = {helo.Model} from squad = '{Name}', because it is not valid");
                    helo.Armament = 1;
                    if (!helo.IsValid(nation, generation))
                    {
                        Debug.LogWarning($"Removing Helicopter {helo.Model} from squad '{Name}', because even armament 1 is not valid");
                        return true;
                    }

                    return false;
                }

                Debug.LogWarning($"Removing Helicopter {helo.Model} from squad '{Name}', because it is not valid");
                RecalculateRestrictions();
                return true;
            }

            return false;
        });

        // Special trooper counts are rounded down to a whole number of prefab groups. Example: 5
        // soldiers with 2 per prefab leaves a remainder of 1, so the count becomes 4.
        foreach (var helo in Helicopters)
        {
            foreach (var soldiers in helo.Troopers)
            {
                if (soldiers.type != 0)
                {
                    int paired = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(soldiers.type);
                    int remainder = soldiers.amount % paired;
                    if (remainder != 0)
                    {
                        Debug.LogWarning($"Fixing soldiers amount in {helo.Model} from squad '{Name}' because they are not paired ({soldiers.amount}/{paired})");
                        soldiers.amount -= remainder;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Migrates older saves: a zero MaxSoldierAmount takes the stored SoldierAmount, or the model's
    /// infantry maximum when both are zero.
    /// </summary>
    public void Init()
    {
        //fix soldier amount related stuff for older saves
        foreach (var helicopterData in Helicopters)
        {
            if (helicopterData.MaxSoldierAmount == 0 && helicopterData.SoldierAmount > 0)
            {
                helicopterData.MaxSoldierAmount = helicopterData.SoldierAmount;
            }
            else if (helicopterData.MaxSoldierAmount == 0 && helicopterData.SoldierAmount == 0)
            {
                helicopterData.SoldierAmount = helicopterData.MaxSoldierAmount = GameData.GetHelicopterInfo(helicopterData.Model).InfantryMaxAmount;
            }
        }
    }

    public DateTime LastUsed { get { return lastUsed; } }
    private DateTime lastUsed;

    /// <summary>
    /// Records the local time; a new squad starts at DateTime.MinValue.
    /// </summary>
    public void JustUsed()
    {
        lastUsed = DateTime.Now;
    }

    public DateTime Created { get { return _Created; } }

    public bool wasDeleted;

    public List<HelicopterData> Helicopters = new List<HelicopterData>();
    
    private List<int> generations;

    /// <summary>
    /// New squads start at version 2, so FixIfNeeded skips the old-version migration for them, and
    /// each one gets a fresh guid.
    /// </summary>
    public SquadData(int gen, string name)
    {
        this.Name = name;
        this.squadVersion = 2;
        this.generation = gen;
        this.Helicopters = new List<HelicopterData>();
        this.lastUsed = DateTime.MinValue;
        _Created = DateTime.Now;
        guid = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Temporary squads skip the research and point checks and may have their nation set through
    /// ApplyNation.
    /// </summary>
    [NonSerialized] public bool TemporarySquad;

    [NonSerialized]
    private SquadFeatures _Features = null;
    /// <summary>
    /// Created on first access; since the field is not serialized, a loaded squad starts without
    /// features.
    /// </summary>
    public SquadFeatures Features
    {
        get
        {
            if (_Features == null)
            {
                _Features = new SquadFeatures();
            }
            return _Features;
        }
    }
    private DateTime _Created;
    private int squadVersion;

    public string guid { get; private set; }

    public static SquadData CreateCopy(SquadData original)
    {
        // The copy gets a new guid. squadVersion and TemporarySquad are not carried over.
        var copy = new SquadData(original.generation, original.Name);
        copy.Helicopters = new List<HelicopterData>();
        foreach (var helicopter in original.Helicopters)
        {
            copy.Helicopters.Add(HelicopterData.CreateCopy(helicopter));
        }
        copy.nation = original.nation;
        copy.lastUsed = original.LastUsed;
        copy._Created = original._Created;
        return copy;
    }
    
    /// <summary>
    /// Reference-equal squads match at once. Otherwise each helicopter in squad1 needs some equal
    /// helicopter in squad2; matches are not paired off, so one helicopter in squad2 can match
    /// several in squad1.
    /// </summary>
    public static bool AreTheSame(SquadData squad1, SquadData squad2)
    {
        if (squad1 == squad2)
            return true;
        if (squad1.Name != squad2.Name)
            return false;
        if (squad1.Nation != squad2.Nation)
            return false;
        if (squad1.Generation != squad2.Generation)
            return false;
        if (squad1.Helicopters.Count != squad2.Helicopters.Count)
            return false;

        if (squad1.Helicopters.Exists(h1 => 
                !squad2.Helicopters.Exists(h2 => HelicopterData.IsTheSame(h1, h2))))
            return false;

        return true;
    }

    /// <summary>
    /// Generation can only change while the squad has no helicopters; otherwise an error is logged
    /// and the value stays.
    /// </summary>
    public void SetGeneration(int gen)
    {
        if (IsEmpty)
        {
            this.generation = gen;
        }
        else
        {
            Debug.LogError($"Trying to set generation {gen} to squad {Name} when its not empty!");
        }
    }

    public void RecalculateNation()
    {
        // Nation comes from the first helicopter only, or is 0 for an empty squad.
        this.nation = Helicopters.Empty() ? 0 : Helicopters.First().GetNationRestrictions();
    }

    public void ApplyNation(int newNation)
    {
        if (TemporarySquad)
            nation = newNation;
    }

    public void RecalculateRestrictions()
    {
        this.nation = Helicopters.Empty() ? 0 : Helicopters.First().GetNationRestrictions();

        foreach (var helicopterData in Helicopters)
        {
            AddHelicopterToRestrictions(helicopterData);
        }
    }

    void AddHelicopterToRestrictions(HelicopterData heli)
    {
        List<int> gens = heli.GetGenerationRestrictions();
    }

    /// <summary>
    /// The door gunner variant passed on is 0, which the HelicopterData constructor turns into 1
    /// when the model has door gunner options.
    /// </summary>
    public bool AddHelicopter(string name, int armament, bool ignoreRestriction = false, bool ircm = false)
    {
        if (!ignoreRestriction && Helicopters.Count >= maxHelicoptersInSquad)
            return false;

        Helicopters.Add(new HelicopterData(name, armament, 0, ircm));

        return true;
    }

    public bool AddHelicopter(HelicopterData helo, bool ignoreRestriction = false)
    {
        if (!ignoreRestriction && Helicopters.Count >= maxHelicoptersInSquad)
            return false;

        Helicopters.Add(helo);

        return true;
    }

    /// <summary>
    /// Returns the first helicopter with that model, or null when there is none.
    /// </summary>
    public HelicopterData FindHelicopter(string modelName)
    {
        return Helicopters.Find(a => a.Model == modelName);
    }

    public int GetPriceWithSoldiers()
    {
        int result = 0;
        foreach (var helicopterData in Helicopters)
        {
            result += helicopterData.GetPriceWithSoldiers(Generation);
        }

        return result;
    }

    public float GetPointUtilization()
    {
        return GetPointUtilization(this);
    }

    /// <summary>
    /// Ratio of spent to allowed points; for example, 900 of 1200 gives 0.75. Squads with
    /// generation 0 and temporary squads report 1.
    /// </summary>
    public static float GetPointUtilization(SquadData forSquad)
    {
        if (forSquad.Generation > 0 && !forSquad.TemporarySquad)
        {
            return (float)forSquad.GetPriceWithSoldiers() / (float)SquadConstructor.MaxPointsForGen(forSquad.Generation);
        }

        return 1f;
    }
    
    /// <summary>
    /// A null Helicopters list also counts as empty.
    /// </summary>
    public bool IsEmpty { get { return (Helicopters == null) || (Helicopters.Count == 0); } }
}

[Serializable]
public class SquadFeatures
{
    public delegate void CallbackStrikePoped(StrikeAbility type);

    CallbackStrikePoped OnStrikePoped;

    public enum StrikeAbility : int
    {
        None = 0,
        ArtyStrike = 1,
        GradStrike = 2,
        NapalmStrike = 3,
        NapalmPhosphorusStrike = 4,
        BombStrike = 5
    }

    public class PossibleStrike
    {
        public StrikeAbility Type;
        public int Amount;
    }

    /// <summary>
    /// Ordered queue of strike types, each with a count; the type added first is served first.
    /// </summary>
    public List<PossibleStrike> AvailableStrikes = new List<PossibleStrike>();

    public void SetCallback(CallbackStrikePoped cb)
    {
        OnStrikePoped = cb;
    }

    /// <summary>
    /// A type already queued only has its count raised, so it keeps its place. Example: adding
    /// Arty, Grad and then Arty gives [Arty×2, Grad×1].
    /// </summary>
    public void AddStrike(StrikeAbility strike)
    {
        if (AvailableStrikes.Exists(s => { return s.Type == strike; }))
        {
            AvailableStrikes.Find(s => { return s.Type == strike; }).Amount++;
            JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();
        }
        else
        {
            AvailableStrikes.Add(new PossibleStrike { Type = strike, Amount = 1 });
            JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();
        }
    }

    public bool HasStrikeWaiting()
    {
        return AvailableStrikes.Count > 0;
    }

    public StrikeAbility ShowNextStrike()
    {
        if (AvailableStrikes.Count > 0)
        {
            return AvailableStrikes[0].Type;
        }

        return StrikeAbility.None;
    }

    /// <summary>
    /// Takes one strike from the front entry, removing that entry when its count reaches zero; with
    /// [Arty×2, Grad×1], pops return Arty, Arty and then Grad. silently skips both the callback and
    /// the update event.
    /// </summary>
    public StrikeAbility PopOneStrike(bool silently = false)
    {
        if (AvailableStrikes.Count > 0)
        {
            PossibleStrike strike = AvailableStrikes[0];
            StrikeAbility type = strike.Type;

            if (strike.Amount > 1)
            {
                strike.Amount--;
            }
            else
            {
                AvailableStrikes.Remove(strike);
            }

            if (!silently)
            {
                if (OnStrikePoped != null)
                    OnStrikePoped(type);

                JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.OnMassiveStrikeUpdated.Invoke();
            }

            return type;
        }

        return StrikeAbility.None;
    }
}
