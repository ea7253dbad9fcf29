/*
 * Builds a squad of helicopters within a points budget set by the squad's generation, and limits
 * the squad to allowed nations and generations. A SquadConstructor wraps one SquadData.
 * RecalculateRestrictions rebuilds the spent points and the allowed nations, and most edits call
 * it afterwards. The helicopter property holds the helicopter being tried: an existing squad
 * member, or a new HelicopterData that is not yet in the list. Modification, door gunner, flare,
 * camo and soldier edits apply to that helicopter. Checks compare its price with MaxPoints minus
 * CurrentPoints. AddHelicopterToSquad adds a new one to the squad, and LetsNotTryAnything clears
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquadConstructor
{
    /// <summary>
    /// A value of -1 means no nation has been chosen. The initial nation only matters while the
    /// squad has no helicopters.
    /// </summary>
    private int initialNation = -1;

    /// <summary>
    /// Lists the nation ids a helicopter may have and still be allowed. RecalculateRestrictions
    /// rebuilds it, and it defaults to {0, 1} when nothing fixes the nation.
    /// </summary>
    private List<int> nationRestrictions = null;
    /// <summary>
    /// Holds the cached price of the squad's helicopters with soldiers. It only changes when
    /// RecalculateRestrictions runs.
    /// </summary>
    private int currentPoints = 0;

    private SquadData squad = null;

    #region Class init and common get methods
    /// <summary>
    /// A gen of 0 or a nation of -1 leaves that setting alone. The final recalculation fills the
    /// points and nations even when neither argument is given.
    /// </summary>
    public SquadConstructor(SquadData squ, int gen = 0, int nation = -1)
    {
        squad = squ;
        if (gen != 0)
            SetInitialGeneration(gen);
        if (nation != -1)
            SetInitialNation(nation);
        RecalculateRestrictions();
    }

    public int MaxPoints
    {
        get
        {
            return MaxPointsForGen(squad.Generation);
        }
    }

    /// <summary>
    /// Maps a generation to its budget; for example, generation 3 gives 480. Generation 0 gives a
    /// budget of 0, so nothing is affordable. An unknown generation logs an error and falls back to
    /// 160.
    /// </summary>
    public static int MaxPointsForGen(int smallestGeneration)
    {
        switch (smallestGeneration)
        {
            case 0:
                return 0;
            case 1:
                return 150;
            case 2:
                return 250;
            case 3:
                return 480;
            case 4:
                return 550;
            default:
                Debug.LogError("Unknown points for gen: " + smallestGeneration);
                return 160;
        }
    }

    public int CurrentPoints
    {
        get
        {
            return currentPoints;
        }
    }

    public int Generation
    {
        get
        {
            return squad.Generation;
        }
    }

    public List<int> NationRestriction
    {
        get
        {
            return nationRestrictions;
        }
    }

    public SquadData GetSquad()
    {
        return squad;
    }

    public void NewSquadName(string newname)
    {
        squad.Name = newname;
    }

    public string GetSquadName()
    {
        return squad.Name;
    }

    public void SetInitialNation(int nation = -1)
    {
        initialNation = nation;
        RecalculateRestrictions();
    }

    /// <summary>
    /// The generation only changes when gen is positive and the squad is empty. The default of -1
    /// just recalculates.
    /// </summary>
    public void SetInitialGeneration(int gen = -1)
    {
        if (gen > 0 && squad.IsEmpty)
            squad.SetGeneration(gen);
        RecalculateRestrictions();
    }

    public int GetInitialNation()
    {
        return initialNation;
    }
    #endregion

    #region Squad restrictions recalculation and getters
    /// <summary>
    /// Applies rules in this order: squad helicopters fix the nation to squad.Nation and the points
    /// to the squad's price; otherwise the chosen initial nation is used; otherwise nations {0, 1}
    /// with 0 points. currentPoints comes from the squad alone, never from a new helicopter being
    /// tried.
    /// </summary>
    private void RecalculateRestrictions()
    {
        currentPoints = 0;
        nationRestrictions = new List<int>() { 0, 1 };
        if (squad != null && !squad.Helicopters.Empty())
        {
            squad.RecalculateRestrictions();
            nationRestrictions = new List<int>() { squad.Nation };
            currentPoints = squad.GetPriceWithSoldiers();
        }
        else if (initialNation != -1)
        {
            nationRestrictions = new List<int>() { initialNation };
        }
    }

    public bool IsHelicopterInSquad(string model)
    {
        return squad.Helicopters.Exists(h => h.Model == model);
    }

    public bool IsHelicopterPossible(string model)
    {
        // Loads the prefab by model name and reads its HelicopterInfo component.
        var hi = HelicopterLoader.Ref.GetHelicopterPrefab(model).GetComponent<HelicopterInfo>();
        return IsHelicopterPossible(hi);
    }

    /// <summary>
    /// The helicopter's nation must be in the allowed nations, and one of its generations must
    /// equal the squad's generation. A model that is already in the squad is rejected, so each
    /// model appears only once.
    /// </summary>
    public bool IsHelicopterPossible(HelicopterInfo hi)
    {
        if (!HelicopterAllowed(hi, new List<int>() { Generation }, nationRestrictions))
            return false;

        var model = hi.gameObject.name;
        if (IsHelicopterInSquad(model))
            return false;

        return true;
    }

    public bool IsHelicopterAffordable(string model)
    {
        // Prices the model at armament 1. Other modifications are checked separately by
        // IsModificationAffordable.
        return (CurrentPoints + GameData.PriceHelicopter(model, 1) <= MaxPoints);
    }

    /// <summary>
    /// Both the nation and the generation must match. An empty gen or nations list rejects every
    /// helicopter.
    /// </summary>
    public static bool HelicopterAllowed(HelicopterInfo hi, List<int> gen, List<int> nations)
    {
        var nationHas = nations.Contains((int)hi.nation);
        if (!nationHas)
            return false;

        var genHas = hi.generations.Exists(g => gen.Contains(g));
        if (!genHas)
            return false;

        return true;
    }

    /// <summary>
    /// Returns 0 when the model is not in the squad.
    /// </summary>
    public int PriceForSquadHelicopter(string model)
    {
        var helicopter = squad.FindHelicopter(model);
        if (helicopter != null)
        {
            return GameData.PriceHelicopter(helicopter.Model, helicopter.Armament);
        }

        return 0;
    }

    public List<SquadData.HelicopterData> GetSquadHelicopterList()
    {
        return squad.Helicopters;
    }
    #endregion

    #region Trying actions
    public SquadData.HelicopterData helicopter { get; private set; }
    /// <summary>
    /// If the model is already in the squad, that member is selected and arm, dgVar, flares and
    /// camo are ignored. Otherwise a new HelicopterData is made but not added. The method returns
    /// true in both cases.
    /// </summary>
    public bool LetsTryHelicopter(string model, int arm = 1, int dgVar = 0, bool flares = false, int camo = 0)
    {
        var helicopterInSquad = squad.FindHelicopter(model);
        if (helicopterInSquad != null)
        {
            helicopter = helicopterInSquad;
            return true;
        }

        helicopter = new SquadData.HelicopterData(model, arm, dgVar, flares, camo);
        return true;
    }

    /// <summary>
    /// Tells a new candidate apart from a squad member that is being edited.
    /// </summary>
    public bool IsPotentialAddition()
    {
        return (helicopter != null) && !squad.Helicopters.Contains(helicopter);
    }

    public bool IsPotentionallyAdding(string model)
    {
        return IsPotentialAddition() && helicopter.Model == model;
    }

    /// <summary>
    /// Only a new candidate can pass. A selected squad member returns false here.
    /// </summary>
    public bool IsCurrentHelicopterPotentiallyAffordable()
    {
        if (IsPotentialAddition())
        {
            if (GetCurrentHelicopterPrice() <= MaxPoints - CurrentPoints)
                return true;
        }

        return false;
    }

    public bool IsTryingHelicopter()
    {
        return helicopter != null;
    }
    
    public SquadData.HelicopterData GetCurrentHelicopter()
    {
        return helicopter;
    }

    public bool IsCurrentHelicopterFromSquad()
    {
        if (IsTryingHelicopter())
            return squad.Helicopters.Contains(helicopter);
        return false;
    }

    public void LetsNotTryAnything()
    {
        helicopter = null;
        RecalculateRestrictions();
    }

    /// <summary>
    /// When changingModification is true, only the price increase over the current setup is
    /// checked. For example, with a budget of 250, 200 spent, a current price of 40 and a mod price
    /// of 100, diff = 60, which is more than 50, so the result is false. When it is false, the
    /// whole mod price must fit. A price drop or no change always passes.
    /// </summary>
    public bool IsModificationAffordable(int mod, bool changingModification)
    {
        int diff;
        if (changingModification)
            diff = GetCurrentHelicopterPriceForMod(mod) - GetCurrentHelicopterPrice();
        else
            diff = GetCurrentHelicopterPriceForMod(mod);

        if (diff > 0)
            if (diff > (MaxPoints - CurrentPoints))
                return false;

        return true;
    }

    public bool IsModificationCurrent(int mod)
    {
        // With nothing being tried, armament 1 counts as current, which matches the defaults of
        // LetsTryHelicopter.
        if (helicopter != null)
        {
            return mod == helicopter.Armament;
        }

        return mod == 1;
    }

    /// <summary>
    /// Requires a helicopter being tried. The recalculation refreshes currentPoints so that later
    /// checks use the squad's new price.
    /// </summary>
    public void LetsTryModification(int mod, bool isInit = false)
    {
        helicopter.Armament = mod;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Uses the same price-difference rule as IsModificationAffordable, with door gunner variant
    /// prices.
    /// </summary>
    public bool IsDoorGunnerVariantAffordable(int variant, bool changingModification)
    {
        int diff;
        if (changingModification)
            diff = GetCurrentHelicopterPriceForGunners(variant) - GetCurrentHelicopterPrice();
        else
            diff = GetCurrentHelicopterPriceForGunners(variant);

        if (diff > 0)
            if (diff > (MaxPoints - CurrentPoints))
                return false;

        return true;
    }

    public bool IsDoorGunnerVariantCurrent(int variant)
    {
        if (helicopter != null)
        {
            return variant == helicopter.DoorGunnerVariant;
        }

        // With nothing being tried, variant 0 counts as current, which matches the
        // LetsTryHelicopter default.
        return variant == 0;
    }

    public void LetsTryDoorGunnerVariant(int variant, bool isInit = false)
    {
        helicopter.DoorGunnerVariant = variant;
        RecalculateRestrictions();
    }

    public int GetCurrentCamo()
    {
        if (helicopter == null)
        {
            return 0;
        }

        return helicopter.CamoNum;
    }

    /// <summary>
    /// Does nothing when no helicopter is being tried, and unlike the other edits it does not
    /// recalculate.
    /// </summary>
    public void LetsTryCamoVariant(int camo)
    {
        if (helicopter != null)
        {
            helicopter.CamoNum = camo;
        }
    }

    /// <summary>
    /// The flare price is always computed with flares on. If flares are already on, diff is 0 and
    /// the check passes.
    /// </summary>
    public bool IsFlareStateAffordable(bool changingModification)
    {
        int diff;
        if (changingModification)
        {
            diff = GetCurrentHelicopterPriceForFlares() - GetCurrentHelicopterPrice();
            Debug.Log("price difference between flare and no flare = " + diff + " flare = " + GetCurrentHelicopterPriceForFlares() + " no flare = " + GetCurrentHelicopterPrice());
        }
        else
            diff = GetCurrentHelicopterPriceForFlares();

        if (diff > 0)
            if (diff > (MaxPoints - CurrentPoints))
                return false;

        return true;
    }

    public bool IsFlareStateCurrent(bool flareState)
    {
        if (helicopter != null)
        {
            return flareState == helicopter.Flares;
        }

        // With nothing being tried, "no flares" counts as current.
        return !flareState;
    }

    public void LetsTryFlareState(bool flareState)
    {
        helicopter.Flares = flareState;
        RecalculateRestrictions();
    }

    public int GetCurrentSoldiersTotalAmount()
    {
        if (helicopter != null)
        {
            return helicopter.MaxSoldierAmount;
        }
        return 0;
    }

    public int GetCurrentRegularSoldiersAmount()
    {
        if (helicopter != null)
        {
            return helicopter.RegularSoldierAmount;
        }
        return 0;
    }

    public int GetCurrentSpecialSoldiersAmount(int type)
    {
        if (helicopter != null)
        {
            return helicopter.GetSoldierTypeAmount(type);
        }
        return 0;
    }

    public string GetCurrentHelicopterModel()
    {
        if (helicopter == null)
            return string.Empty;

        return helicopter.Model;
    }

    public int GetCurrentHelicopterModification()
    {
        return helicopter != null ? helicopter.Armament : 1;
    }

    public HelicopterInfo GetCurrentHelicopterInfo()
    {
        if (helicopter != null)
        {
            return GetHelicopterInfo(helicopter.Model);
        }
        return null;
    }

    public int GetCurrentHelicopterPrice()
    {
        if (helicopter != null)
        {
            return helicopter.GetPriceWithSoldiers(squad.Generation);
        }
        return 0;
    }

    public int GetCurrentHelicopterPriceForMod(int mod)
    {
        if (helicopter != null)
        {
            return helicopter.GetPriceWithSoldiers(squad.Generation, mod);
        }
        return 0;
    }

    public int GetCurrentHelicopterPriceForGunners(int var)
    {
        if (helicopter != null)
        {
            return helicopter.GetPriceWithSoldiersForDoorGunners(squad.Generation, var);
        }
        return 0;
    }

    public int GetCurrentHelicopterPriceForFlares()
    {
        if (helicopter != null)
        {
            return helicopter.GetPriceWithSoldiersForFlares(squad.Generation, true);
        }
        return 0;
    }

    /// <summary>
    /// Checks seats first. The tried helicopter's price is added only for a new candidate, because
    /// squad members are already in CurrentPoints. For example, with a budget of 250, 150 spent, a
    /// new helicopter at 60 and two soldiers at 15 each, the total is 240, which is at most 250, so
    /// the result is true.
    /// </summary>
    public bool IsAnotherSoldierAffordable(int type, int amount = 1)
    {
        if (helicopter == null)
        {
            return false;
        }

        if (!helicopter.HaveSpareSpace(amount))
        {
            return false;
        }

        var currentHelicopterPrice = IsPotentialAddition() ? GetCurrentHelicopterPrice() : 0;
        var soldierCost = GameData.PriceSoldier(type) * amount;
        var total = CurrentPoints + currentHelicopterPrice + soldierCost;

        return total <= MaxPoints;
    }

    /// <summary>
    /// The budget and seat check runs before the soldiers are added. The recalculation only happens
    /// when the add succeeds.
    /// </summary>
    public bool LetsAddAnotherSoldier(int type, int amount = 1)
    {
        if (!IsAnotherSoldierAffordable(type, amount))
            return false;

        if (helicopter != null && helicopter.AddSoldierOfType(type, amount))
        {
            RecalculateRestrictions();
            return true;
        }
        return false;
    }

    /// <summary>
    /// No budget check is needed because removing soldiers never raises the price. The
    /// recalculation only happens on success.
    /// </summary>
    public bool LetsRemoveSoldier(int type, int amount = 1)
    {
        if (helicopter != null && helicopter.RemoveSoldierOfType(type, amount))
        {
            RecalculateRestrictions();
            return true;
        }
        return false;
    }
    #endregion

    #region accepting that we want to add this helicopter
    /// <summary>
    /// Allows at most 3 helicopters, no duplicate model, and a price that fits the points left. For
    /// example, with a budget of 480, 400 spent and a price of 90, the add fails because 90 is more
    /// than 80. The added helicopter stays selected and now counts as a squad member.
    /// </summary>
    public bool AddHelicopterToSquad()
    {
        if (helicopter != null)
        {
            if (squad.Helicopters.Count < 3 && !IsHelicopterInSquad(helicopter.Model) && GetCurrentHelicopterPrice() <= MaxPoints - CurrentPoints)
            {
                squad.Helicopters.Add(helicopter);
                RecalculateRestrictions();
                return true;
            }

            Debug.Log("Cant add " + helicopter.Model + " arm " + helicopter.Armament + " its already exist or difference too big (" + GetCurrentHelicopterPrice() + " vs " + (MaxPoints - CurrentPoints) + ")");
        }
        return false;
    }

    /// <summary>
    /// Removes every entry with that model. The helicopter being tried is left as it is, even if it
    /// was the one removed.
    /// </summary>
    public bool DeleteHelicopterFromSquad(string model)
    {
        if (IsHelicopterInSquad(model))
        {
            squad.Helicopters.RemoveAll(h => h.Model == model);
            RecalculateRestrictions();
            return true;
        }

        return false;
    }
    #endregion

    #region static utility
    /// <summary>
    /// These static helpers need HelicopterLoader.Ref to return a prefab for the model.
    /// </summary>
    public static HelicopterInfo GetHelicopterInfo(string model)
    {
        var heli = HelicopterLoader.Ref.GetHelicopterPrefab(model);
        return heli.GetComponent<HelicopterInfo>();
    }

    public static List<int> GetGenerationRestrictions(string model)
    {
        return HelicopterLoader.Ref.GetHelicopterPrefab(model).GetComponent<HelicopterInfo>().generations;
    }

    public static List<int> GetNationRestrictions(string model)
    {
        // Wraps the model's single nation in a list, in the same form as nationRestrictions.
        return new List<int>() { (int)HelicopterLoader.Ref.GetHelicopterPrefab(model).GetComponent<HelicopterInfo>().nation };
    }
    #endregion
}
