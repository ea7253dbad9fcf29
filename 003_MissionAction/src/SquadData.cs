/*
 * Holds a saved squad of helicopters for one generation and nation, each with optional special
 * troopers, and prices and validates it against per-generation point caps. FixIfNeeded repairs
 * loaded data in a fixed order: it drops unknown models, guesses a missing generation, migrates
 * old versions, removes helicopters outside the generation, recomputes the nation, downgrades or
 * removes invalid helicopters, and trims trooper counts to whole prefab slots. Prices come from
 * GameData through HelicopterData and are summed by GetPriceWithSoldiers.
 * SquadConstructor.MaxPointsForGen supplies the cap used by CheckIfPointValid and
 * GetPointUtilization. Features is not saved and is rebuilt on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;

[System.Serializable]
[SkipRename]
public class SquadData
{
    /// <summary>
    /// AddHelicopter enforces this cap unless ignoreRestriction is true; FixIfNeeded does not trim
    /// a squad down to it.
    /// </summary>
    public const int maxHelicoptersInSquad = 3;

    public string Name;

    [NonSerialized]
    public bool TemporarySquad = false;

    [NonSerialized]
    SquadFeatures _Features;

    /// <summary>
    /// The backing field is not saved, so it may be null after loading; it is created on first
    /// access.
    /// </summary>
    public SquadFeatures Features 
    {
        get
        {
            if(_Features == null)
                _Features = new SquadFeatures();
            return _Features;
        }
    }

    DateTime _Created;

	/// <summary>
	/// Zero marks an unknown generation, which FixIfNeeded tries to guess from the helicopter
	/// models.
	/// </summary>
	private int generation;

    /// <summary>
    /// Values below 2 trigger the one-time migration in FixIfNeeded; the constructor starts every
    /// new squad, copies included, at 2.
    /// </summary>
    private int squadVersion;

    /// <summary>
    /// Derived from the first helicopter's model by RecalculateNation or RecalculateRestrictions,
    /// and 0 when the squad is empty; NationTeam is this plus one.
    /// </summary>
    private int nation;

    private DateTime lastUsed;

    public List<HelicopterData> Helicopters = new List<HelicopterData>();

    private List<int> generations;

    public bool IsEmpty => Helicopters == null || Helicopters.Count == 0;

    public int Nation => nation;
    public int NationTeam => nation + 1;

    public int MinGeneration { get; private set;}

    public int MaxGeneration { get; private set; }

    public int Generation => generation;

    public static readonly float BONUS_REPAIR_LIMIT = 0.36f;

    public static readonly float BIG_BONUS_REPAIR_LIMIT = 0.18f;

    /// <summary>
    /// Empty and temporary squads count as researched; otherwise the first helicopter that
    /// ProgressManager reports as locked makes the result false.
    /// </summary>
    public bool CheckIfResearched ()
	{
        if(Helicopters.Count > 0)
        {
            if (TemporarySquad)
                return true;


            for (int i = 0; i < Helicopters.Count; i ++)
            {
                var h = Helicopters[i];

                if(!h.IsResearched())
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns 180 only when the squad holds both a Mi-28N and a Z-19 at armament 3, otherwise 0.
    /// </summary>
    public int GetRespawnDebuff()
    {
        if (Helicopters.Exists(h => h.Model == "Mi-28N" && h.Armament == 3))
        {
            if (Helicopters.Exists(h => h.Model == "Z-19" && h.Armament == 3))
            {
                return 180;
            }
        }

        return 0;
    }

    /// <summary>
    /// Uses the same pairing test as GetRespawnDebuff, but yields 100 instead of 180.
    /// </summary>
    public int GetRepairDebuff()
    {
        if (Helicopters.Exists(h => h.Model == "Mi-28N" && h.Armament == 3))
        {
            if (Helicopters.Exists(h => h.Model == "Z-19" && h.Armament == 3))
            {
                return 100;
            }
        }

        return 0;
    }

    /// <summary>
    /// The total includes troopers and is compared to the cap for the squad's generation, so a
    /// price of 100 against a cap of 100 still passes.
    /// </summary>
    public bool CheckIfPointValid ()
	{
		int pointsUsed = GetPriceWithSoldiers();
		
		return pointsUsed <= SquadConstructor.MaxPointsForGen(this.Generation);
	}

    public bool ShouldBeRemoved ()
	{
		return Helicopters.Count == 0;
	}
	
	public void FixIfNeeded ()
	{
        // Unknown models have no HelicopterInfo, and the steps below read it through
        // GetGenerationRestrictions, so these must be removed first.
        if(Helicopters.RemoveAll(helo => !helo.IsKnown()) > 0)
            UnityEngine.Debug.LogWarning("Removed several helicopters from squad '" + Name + "', because they are unknown models");

        if(generation == 0 && Helicopters.Count > 0)
        {
            // old squad without generation
            // try to guess

            List<int> generationHits = new List<int>();
            // Starts at 20 so that any real value replaces it; it tracks the first-listed
            // generation of each model, not the minimum of each list.
            int smallestGeneration = 20;

            Helicopters.ForEach(h => {
                h.GetGenerationRestrictions().ForEach(g => generationHits.Add(g));
                if(h.GetGenerationRestrictions()[0] < smallestGeneration)
                    smallestGeneration = h.GetGenerationRestrictions()[0];
            });

            // Counts how many models list each generation 1 to 4. For example, models listing
            // {2,3}, {2,3} and {3} give g2 = 2 and g3 = 3, so the guess is 3.
            int g1 = generationHits.FindAll(g => g == 1).Count;
            int g2 = generationHits.FindAll(g => g == 2).Count;
            int g3 = generationHits.FindAll(g => g == 3).Count;
            int g4 = generationHits.FindAll(g => g == 4).Count;


            int guess = 0;
            // A generation wins only by a strict majority; a single model listing {1,2} ties g1
            // and g2, leaves guess at 0 and falls back to smallestGeneration, here 1.
            if(g1 > g4 && g1 > g3 && g1 > g2)
                guess = 1;
            else
            if(g2 > g4 && g2 > g3 && g2 > g1)
                guess = 2;
            else
            if(g3 > g4 && g3 > g2 && g3 > g1)
                guess = 3;
            else
            if(g4 > g3 && g4 > g2 && g4 > g1)
                guess = 4;

            if(guess != 0)
            {
                generation = guess;
                UnityEngine.Debug.Log ("Setting generation to " + generation);
            }
            else
                if(smallestGeneration != 20 && smallestGeneration != 0) // 20 and 0 are special values
                {
                    generation = smallestGeneration;
                    UnityEngine.Debug.Log ("Setting generation to " + generation);
                }
        }

        // The migration gives flares only to models with that option in generations above 2, and
        // sets the door gunner variant to 1 when the model has options, else 0; raising the
        // version makes it run once.
        if (squadVersion < 2)
        {
            UnityEngine.Debug.LogWarning("Squad '" + Name + "', has older squadVersion = " + squadVersion);
            Helicopters.ForEach(h => 
            {
                h.Flares = h.GetHelicopterInfo().HasFlaresOption() ? generation > 2 : false;
                h.DoorGunnerVariant = h.GetHelicopterInfo().GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
            });
            squadVersion = 2; 
        }
        // After this, every kept model lists the squad's generation; if the generation is still 0,
        // only models listing 0 survive.
        Helicopters.RemoveAll(helo => !helo.GetGenerationRestrictions().Contains(generation));

        // The nation must be set from the remaining helicopters before IsValid compares each
        // helicopter against it.
        RecalculateRestrictions ();

        // An invalid helicopter with armament above 1 gets one retry at armament 1 and stays if
        // that passes; otherwise it is removed.
        Helicopters.RemoveAll ( helo => {

            if(!helo.IsValid(nation, generation))
            {
                if(helo.Armament > 1)
                {
                    UnityEngine.Debug.LogWarning("Trying to downgrade armament = " + helo.Armament + " for helicopter = " + helo.Model +" from squad = '"+ Name + "', because it is not valid");
                    helo.Armament = 1;

                    if(! helo.IsValid(nation, generation))
                    {
                        UnityEngine.Debug.LogWarning("Removing Helicopter " + helo.Model + " from squad '" + Name + "', because even armament 1 is not valid");
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Removing Helicopter " + helo.Model + " from squad '" + Name + "', because it is not valid");
                    RecalculateRestrictions ();
                    return true;
                }
            }
            else
            {
                return false;
            }
        });

        // Special trooper counts are cut to a whole number of prefab slots; for example, 5
        // troopers with a slot size of 2 leave a remainder of 1, giving 4. Regular type 0 entries
        // are skipped.
        foreach (HelicopterData h in Helicopters)
        {
            foreach (SoldierData s in h.Troopers)
            {
                if (s.type == 0)//regular trooper
                    continue;

                int slotSize = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(s.type);
                
                int remainder = s.amount % slotSize;
                if (remainder != 0)
                {
                    UnityEngine.Debug.LogWarning("Fixing soldiers amount in " + h.Model +" from squad '"+ Name + "' because they are not paired (" + s.amount + "/" + slotSize + ")");
                    s.amount -= remainder;
                }
            }
        }
    }

    /// <summary>
    /// Fills in a zero MaxSoldierAmount on loaded helicopters, since that value bounds special
    /// troopers in HaveSpareSpace and IsValid.
    /// </summary>
    public void Init()
    {
        foreach(HelicopterData helicopter in Helicopters)
        {
            if(helicopter.MaxSoldierAmount == 0 && helicopter.SoldierAmount > 0) //Legacy, before regular soldier amounts were kept in a var instead of trooper type 0
            {
                helicopter.MaxSoldierAmount = helicopter.SoldierAmount;
            }
            else if(helicopter.MaxSoldierAmount == 0 
                    && helicopter.SoldierAmount == 0) //Legacy, before regular soldier amounts were kept in a var instead of trooper type 0 - and i didnt save actual soldier amounts in the save
            {
                helicopter.SoldierAmount = helicopter.MaxSoldierAmount = GameData.GetHelicopterInfo(helicopter.Model).infantryMaxAmount;
            }
        }
    }

    public DateTime LastUsed => lastUsed;

    public void JustUsed ()
	{
		lastUsed = DateTime.Now;
	}

    public DateTime Created => _Created;

    /// <summary>
    /// Copies are made per helicopter so changing the copy leaves the original alone; nation comes
    /// from the original and version from the constructor.
    /// </summary>
    public static SquadData CreateCopy (SquadData original)
	{
        SquadData copy = new SquadData(original.generation, original.Name);
        copy.Helicopters = new List<HelicopterData>();

        foreach (var h in original.Helicopters)
        {
            copy.Helicopters.Add(HelicopterData.CreateCopy(h));
        }

        copy.nation = original.nation;
        // The use and creation times are carried over so the copy keeps the original's age;
        // TemporarySquad and Features start fresh on the copy.
        copy.lastUsed = original.LastUsed;
        copy._Created = original._Created;

        return copy;
	}
	
	/// <summary>
	/// Reference equality short-circuits; otherwise name, nation, generation and count must match,
	/// and each helicopter of squad1 must have an IsTheSame match somewhere in squad2.
	/// </summary>
	public static bool AreTheSame (SquadData squad1, SquadData squad2)
	{
		if(squad1 == squad2)
			return true;
		
		if(squad1.Name != squad2.Name)
			return false;
		
		if(squad1.Nation != squad2.Nation)
			return false;
		
		if(squad1.Generation != squad2.Generation)
			return false;

        if (squad1.Helicopters.Count != squad2.Helicopters.Count)
            return false;

        if (squad1.Helicopters.Exists(h1 => !squad2.Helicopters.Exists(h2 => HelicopterData.IsTheSame(h1, h2))))
            return false;

        return true;
    }
    /// <summary>
    /// lastUsed starts at DateTime.MinValue to mean never used; the nation stays 0 until it is
    /// recalculated.
    /// </summary>
    public SquadData(int gen, string name)
    {
        Name = name;
        squadVersion = 2; //version2: infantry numbers become part of helo data instead of a var, doorgunners and flares are also separate

        generation = gen;

        Helicopters = new List<HelicopterData>();

        lastUsed = DateTime.MinValue;

        _Created = DateTime.Now;
    }

    /// <summary>
    /// Refused on a non-empty squad, because its helicopters were validated against the current
    /// generation.
    /// </summary>
    public void SetGeneration(int gen)
    {
        if(IsEmpty)
            generation = gen;
        else
            UnityEngine.Debug.LogError("Trying to set generation " + gen + " to squad " + Name + " when its not empty!");
    }

    public void RecalculateNation()
    {
        nation = ListExtensions.Empty(Helicopters) ? 0 : ListExtensions.First(Helicopters).GetNationRestrictions();
    }

    /// <summary>
    /// Ignored unless the squad is temporary; saved squads take their nation from their
    /// helicopters.
    /// </summary>
    public void ApplyNation(int n)
    {
        if(TemporarySquad)
            nation = n;
    }

    public void RecalculateRestrictions()
    {
        // Only the first helicopter decides the nation; FixIfNeeded's IsValid pass then drops
        // helicopters of other nations.
        nation = ListExtensions.Empty(Helicopters) ? 0 : ListExtensions.First(Helicopters).GetNationRestrictions();

        foreach(HelicopterData h in Helicopters)
        {
            AddHelicopterToRestrictions(h);
        }
    }

    void AddHelicopterToRestrictions(HelicopterData heli)
    {
        List<int> heliGenerations = heli.GetGenerationRestrictions();
    }

    /// <summary>
    /// ircm becomes the Flares setting; the door gunner variant of 0 is turned into 1 by the
    /// HelicopterData constructor when the model has options.
    /// </summary>
    public bool AddHelicopter(string name, int armament, bool ignoreRestriction = false, bool ircm = false)
    {
        if(!ignoreRestriction && Helicopters.Count >= maxHelicoptersInSquad)
            return false;

        HelicopterData helo = new HelicopterData(name, armament, 0, ircm, 0);
        Helicopters.Add(helo);

        return true;
    }

    public bool AddHelicopter(HelicopterData helo, bool ignoreRestriction = false)
    {
        if(!ignoreRestriction && Helicopters.Count >= maxHelicoptersInSquad)
            return false;

        Helicopters.Add(helo);

        return true;
    }

    /// <summary>
    /// Returns the first helicopter with that model, or null if there is none.
    /// </summary>
    public HelicopterData FindHelicopter(string modelName)
    {
        return Helicopters.Find(h => h.Model == modelName);
    }

    /// <summary>
    /// Each helicopter is priced for the squad's own generation, troopers included.
    /// </summary>
    public int GetPriceWithSoldiers()
    {
        int price = 0;
        foreach(HelicopterData h in Helicopters)
        {
            price += h.GetPriceWithSoldiers(Generation);
        }

        return price;
    }

    /// <summary>
    /// Per-helicopter loadout. Regular soldiers are not stored in Troopers; they are whatever
    /// capacity of MaxSoldierAmount the special troopers leave free.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class HelicopterData
    {
        public string Model;
        public int Armament;
        public int DoorGunnerVariant; //ordered number of a particular armament (1 = first, 2 = second etc)
        public bool Flares;
        public int SoldierAmount;
        public int MaxSoldierAmount;
        public int CamoNum;

        /// <summary>
        /// Not saved, so it reads false after loading.
        /// </summary>
        [NonSerialized]
        public bool IsEvacuationHelo = false;        
        /// <summary>
        /// Special trooper types with their counts, kept sorted by type by AddSoldierOfType.
        /// </summary>
        public List<SoldierData> Troopers;

        /// <summary>
        /// The model must resolve in GameData, since its info is used directly. With 2 door gunner
        /// options, dgVariant 0 becomes 1, 2 stays 2 and 3 becomes 1; with no options it becomes 0.
        /// Flares are forced off when the model lacks them, and soldier capacity starts at the
        /// model's maximum.
        /// </summary>
        public HelicopterData (string name, int armament, int dgVariant = 0, bool flares = false, int camo = 0)
        {
            Model = name;
            Armament = armament;

            int doorgunnerOptions = GameData.GetHelicopterInfo(Model).GetAmountOfDoorGunnerOptions();
            if(doorgunnerOptions > 0)
                DoorGunnerVariant = dgVariant > 0 ? (dgVariant <= doorgunnerOptions ? dgVariant : 1) : 1;
            else
                DoorGunnerVariant = 0;

            CamoNum = camo;

            bool flareOption = GameData.GetHelicopterInfo(Model).HasFlaresOption();
            Flares = flareOption ? flares : false; //This one is dependant on generation, but not actualizing it is fine i think

            SoldierAmount = MaxSoldierAmount = GetHelicopterInfo().infantryMaxAmount;

            Troopers = new List<SoldierData>();
        }

        /// <summary>
        /// Troopers are re-added through AddSoldierOfType, so each is checked against the copy's
        /// capacity. The soldier amounts are reset to the model's maximum rather than copied, and
        /// IsEvacuationHelo is not carried over.
        /// </summary>
        public static HelicopterData CreateCopy (HelicopterData original)
        {
            var copy = new HelicopterData(original.Model, original.Armament, original.DoorGunnerVariant, original.Flares);
            copy.CamoNum = original.CamoNum;

            copy.Troopers = new List<SoldierData>();

            foreach(var s in original.Troopers)
            {
                copy.AddSoldierOfType(s.type, s.amount);
            }

            copy.SoldierAmount = copy.MaxSoldierAmount = copy.GetHelicopterInfo().infantryMaxAmount;

            return copy;
        }

        /// <summary>
        /// Troopers are compared for types 1 to 3 only, after a count check on the entries; regular
        /// soldier numbers are not compared.
        /// </summary>
        public static bool IsTheSame (HelicopterData helo1, HelicopterData helo2)
        {
            if(helo1.Model != helo2.Model)
                return false;

            if(helo1.Armament != helo2.Armament)
                return false;

            if(helo1.DoorGunnerVariant != helo2.DoorGunnerVariant)
                return false;

            if(helo1.Flares != helo2.Flares)
                return false;

            if(helo1.CamoNum != helo2.CamoNum)
                return false;


            if(helo1.Troopers.Count != helo2.Troopers.Count)
                return false;

            foreach(var warriorType in warriorTypesToCompare)
            {
                if(helo1.GetSoldierTypeAmount(warriorType) != helo2.GetSoldierTypeAmount(warriorType))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Because Troopers is sorted by type, the last entry holds the highest type; the result is
        /// 0 when there are no special troopers.
        /// </summary>
        public int TopSoldierType 
        { 
            get 
            { 
                return Troopers.Count > 0 ? Troopers.Last().type : 0;
            } 
        }

        /// <summary>
        /// For example, a capacity of 8 with special troopers 2 + 1 leaves 5 regular soldiers.
        /// </summary>
        public int RegularSoldierAmount 
        {
            get { return MaxSoldierAmount - GetSpecialSoldierTotalAmount(); } 
        }

        /// <summary>
        /// For example, a capacity of 8 with 6 special troopers fits 2 more seats but not 3.
        /// </summary>
        public bool HaveSpareSpace(int requiredSeats = 1)
        {
            return MaxSoldierAmount - GetSpecialSoldierTotalAmount() >= requiredSeats;
        }
        
        /// <summary>
        /// Type 0 is derived from the remaining capacity; other types return the first matching
        /// entry, or 0 if absent.
        /// </summary>
        public int GetSoldierTypeAmount (int type)
        {
            if(type == 0)
                return RegularSoldierAmount;

            foreach(var soldierType in Troopers)
            {
                if(soldierType.type == type)
                    return soldierType.amount;
            }

            return 0;
        }

        public int GetSpecialSoldierTotalAmount() //does not include regular, as they are managed separately
        {
            int result = 0;
            foreach (SoldierData st in Troopers)
            {
                result += st.amount;
            }

            return result;
        }

        /// <summary>
        /// Returns false and changes nothing when the capacity would be exceeded. A new type is
        /// appended and the list re-sorted so that TopSoldierType stays correct.
        /// </summary>
        public bool AddSoldierOfType (int type, int amount = 1)
        {
            if(HaveSpareSpace(amount))
            {
                var trooper = Troopers.Find(s => s.type == type);
            
                if(trooper == null)
                {
                    trooper = new SoldierData(type);
                    Troopers.Add(trooper);
                    Troopers.Sort( (s1, s2) => s1.type < s2.type ? -1 : 1);
                }
                
                trooper.Increase(amount);
                
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Fails when the type is absent or holds fewer than the amount; any entry that reaches
        /// zero is dropped.
        /// </summary>
        public bool RemoveSoldierOfType (int type, int amount = 1)
        {
            var t = Troopers.Find(s => s.type == type);       
            
            if(t != null && t.Decrease(amount))
            {
                Troopers.RemoveAll(s => s.amount == 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The only trooper types that IsTheSame compares.
        /// </summary>
        private static List<int> warriorTypesToCompare = new List<int>(new int[3]{1, 2, 3});

        public void RemoveAllSpecialTroopers()
        {
            Troopers.RemoveAll(s => s.type != 0);
        }

        public bool HasSpecialTroopers()
        {
            return Troopers.Exists(s => s.type != 0);
        }

        public int GetPriceWithSoldiers(int forGeneration)
        {
            int price = GetPriceForModification(Model, Armament, forGeneration, Flares, DoorGunnerVariant) + GetTroopersPrice();
            
            return price;
        }

        /// <summary>
        /// This overload and the next two price the helicopter with one setting swapped (armament,
        /// door gunner variant or flare state) without changing the fields.
        /// </summary>
        public int GetPriceWithSoldiers(int forGeneration, int armament)
        {
            int price = GetPriceForModification(Model, armament, forGeneration, Flares, DoorGunnerVariant) + GetTroopersPrice();
            
            return price;
        }

        public int GetPriceWithSoldiersForDoorGunners(int forGeneration, int variant)
        {
            int price = GetPriceForModification(Model, Armament, forGeneration, Flares, variant) + GetTroopersPrice();

            return price;
        }

        public int GetPriceWithSoldiersForFlares(int forGeneration, bool flareState)
        {
            int price = GetPriceForModification(Model, Armament, forGeneration, flareState, DoorGunnerVariant) + GetTroopersPrice();

            return price;
        }

        public static int GetPriceForModification(string model, int mod, int generation = 0, bool flares = false, int doorGunnerVariant = 0)
        {
            int price = GameData.PriceHelicopter(model, mod, generation, flares, doorGunnerVariant);

            return price;
        }

        /// <summary>
        /// Pricing also mutates Troopers: entries of type 4 or higher are logged, left out of the
        /// sum, and then removed. For example, 2 type 1 troopers add 2 × PriceSoldier(1).
        /// </summary>
        public int GetTroopersPrice()
        {
            int result = 0;
            foreach (SoldierData t in Troopers)
            {
                if (t.type >= 4)
                {
                    UnityEngine.Debug.LogError("SquadData.GetTroopersPrice" + 
                        " helicopter model " + Model +
                        " has soldier type " + t.type +
                        " amount " + t.amount + "! WILL BE REMOVED!");                     
                    continue;
                }

                result += t.amount * GameData.PriceSoldier(t.type);
            }
            
            Troopers.RemoveAll(s => s.type >= 4);
            return result;
        }

        /// <summary>
        /// Not saved, so it is looked up again after loading; the cached value is not refreshed if
        /// Model changes later.
        /// </summary>
        [NonSerialized]
        private HelicopterInfo helinfo;

        public HelicopterInfo GetHelicopterInfo()
        {
            if(helinfo == null)
                helinfo = GameData.GetHelicopterInfo(Model);

            return helinfo;
        }

        public List<int> GetGenerationRestrictions()
        {
            return GetHelicopterInfo().generations;
        }

        public int GetNationRestrictions()
        {
            return (int)GetHelicopterInfo().nation;
        }
        public bool IsKnown()
        {
            return GetHelicopterInfo() != null;
        }

        /// <summary>
        /// Requires armament within 1 to the model's armamentAmount, capacity within the model's
        /// maximum, special troopers within capacity, a matching nation, and the squad generation
        /// in the model's list.
        /// </summary>
        public bool IsValid(int requiredNation, int squadGen)
        {
            HelicopterInfo heli = GetHelicopterInfo();

            if(heli == null)
                return false;

            if(this.Armament <= 0 || this.Armament > heli.armamentAmount)
                return false;

            if(MaxSoldierAmount > heli.infantryMaxAmount)
                return false;

            if(GetSpecialSoldierTotalAmount() > MaxSoldierAmount)
                return false;

            if(requiredNation != (int)heli.nation)
                return false;

            if(!heli.generations.Contains(squadGen))
                return false;

            return true;
        }
        
        /// <summary>
        /// Research state depends on the model, armament, door gunner variant and flares together.
        /// </summary>
        public bool IsResearched ()
        {
            return Singleton<ProgressManager>.Instance.IsHelicopterOpen(Model, Armament, DoorGunnerVariant, Flares);
        }
    }
    
    /// <summary>
    /// A count of troopers of one type; type 0 is the regular soldier.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class SoldierData
    {
        public int type;
        public int amount;
        
        public SoldierData (int t)
        {
            type = t;
        }
        
        public void Increase (int increaseAmount = 1)
        {
            amount += increaseAmount;
        }
        
        /// <summary>
        /// Refuses to go below zero, leaving the amount unchanged and returning false.
        /// </summary>
        public bool Decrease (int decreaseAmount = 1)
        {
            if(amount >= decreaseAmount)
            {
                amount -= decreaseAmount;
                return true;
            }
            
            return false;
        }
    }

    /// <summary>
    /// Spent points over the generation cap; for example, 75 against a cap of 100 gives 0.75.
    /// Squads with generation 0 and temporary squads report 1.
    /// </summary>
    public static float GetPointUtilization(SquadData forSquad)
    {
        if(forSquad.Generation > 0)
        {
            if(!forSquad.TemporarySquad)
            {
                float percentage = ((float)forSquad.GetPriceWithSoldiers() / (float)SquadConstructor.MaxPointsForGen(forSquad.Generation));
                return percentage;
            }
            else
                return 1f;
        }
        else
            return 1f;
    }

    public float GetPointUtilization()
    {
        return GetPointUtilization(this);
    }
}
