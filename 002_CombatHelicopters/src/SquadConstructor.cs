using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;

public partial class SquadConstructor
{
    private List<int> nationRestrictions;

    /// <summary>
    /// Max points with current squad gen.
    /// </summary>
    public int MaxPoints
    {
        get
        {
            if (squad != null && !squad.IsEmpty)
            {
                int i = squad.Generation;
            }
            return MaxPointsForGen(squad.Generation);
        }
    }

    /// <summary>
    /// Max points with specified gen.
    /// </summary>
    public static int MaxPointsForGen(int smallestGeneration)
    {
        // Generation 0 gives a zero budget, so nothing is affordable until a generation is set.
        switch (smallestGeneration)
        {
            case 0: return 0;
            case 1: return 150;
            case 2: return 250;
            case 3: return 480;
            case 4: return 550;
            default:
                Debug.LogError("Unknown points for gen: " + smallestGeneration);
                return 160;
        }
    }

    private int currentPoints;

    /// <summary>
    /// Amount of points spent with current squad configuration.
    /// </summary>
    // ReSharper disable once ConvertToAutoPropertyWhenPossible I don't want to make it private
    public int CurrentPoints => currentPoints;

    /// <summary>
    /// Current generation of helicopters in squad. Even if squad is empty - it'll returns
    /// initial generation value. <see cref="SetInitialGeneration"/> and <see cref="SetInitialNation"/>
    /// </summary>
    public int Generation => squad.Generation;

    /// <summary>
    /// Current restriction for nation. If squad is not empty - it will return list with one element (nation of squad).
    /// Otherwise it'll return initial value. See <see cref="SetInitialNation"/> method.
    /// </summary>
    [NotNull] public List<int> NationRestriction => this.nationRestrictions;

    public SquadConstructor(SquadData squ, int gen = 0, int nation = -1)
    {
        this.squad = squ;
        // 0 means no initial generation. The squad's own generation is kept.
        if (gen != 0)
        {
            SetInitialGeneration(gen);
        }

        // -1 means no initial nation restriction.
        if (nation != -1)
        {
            SetInitialNation(nation);
        }

        // This runs even with defaults, so the points and the restriction list are filled before
        // first use.
        RecalculateRestrictions();
    }

    public int initialNation = -1;
    private SquadData squad;

    /// <summary>
    /// Return SquadData instance, stored in constructor.
    /// </summary>
    public SquadData GetSquad()
    {
        return squad;
    }

    /// <summary>
    /// Changes the squad's name.
    /// </summary>
    /// <param name="newname">New name</param>
    public void NewSquadName(string newname)
    {
        this.squad.Name = newname;
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    /// <summary>
    /// Returns current squad's name.
    /// </summary>
    public string GetSquadName()
    {
        return squad.Name;
    }

    /// <summary>
    /// Specifies which nation will be initiall restricted. For example if you want to create Russian squad specify Russian.
    /// If -1 (default) nation restriction will be not initially applied. See <see cref="GameData"/> nation list. It doesn't
    /// force you to use that nation, it just will not allow you to change it.
    /// </summary>
    /// <param name="nation">Nation you want to initialize.</param>
    public void SetInitialNation(int nation = -1)
    {
        this.initialNation = nation;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Specifies which generation will be initiall for squad. If squad is not empty (e.g. from profile) it'll force
    /// values from this squad.
    /// </summary>
    /// <param name="gen">Generation you want to initialize.</param>
    public void SetInitialGeneration(int gen = -1)
    {
        // The generation is written only into an empty squad. A squad loaded with helicopters
        // keeps its own generation, and values of 0 or below are ignored.
        if (gen > 0 && squad.IsEmpty)
        {
            this.squad.SetGeneration(gen);
        }

        RecalculateRestrictions();
    }

    /// <summary>
    /// Returns current initial nation value. See <see cref="SetInitialNation"/>.
    /// </summary>
    public int GetInitialNation()
    {
        return initialNation;
    }

    /// <summary>
    /// Points and nation are rebuilt from scratch on each call and never adjusted step by step.
    /// Every method that changes the squad or the tested helicopter calls this so CurrentPoints
    /// stays in sync.
    /// </summary>
    private void RecalculateRestrictions()
    {
        currentPoints = 0;
        // With an empty squad and no initial nation, both nations 0 and 1 are allowed.
        nationRestrictions = new List<int> {0, 1};

        var hn = helicopter;
        if (squad != null && !squad.Helicopters.Empty()) // If there are helicopters in squad
        {
            squad.RecalculateRestrictions();
            // Once the squad has a helicopter, its nation becomes the only one allowed and
            // overrides initialNation.
            nationRestrictions = new List<int> {squad.Nation};
            // CurrentPoints covers squad members only, with their soldiers. A tested helicopter
            // that is not yet added is priced separately.
            currentPoints = squad.GetPriceWithSoldiers();
        }
        else if (initialNation != -1)
        {
            // The initial nation restricts only while the squad is empty.
            nationRestrictions = new List<int> {initialNation};
        }
    }

    /// <summary>
    /// Checks if specified helicopter model already in squad.
    /// </summary>
    /// <param name="model">Model you want to check.</param>
    public bool IsHelicopterInSquad([NotNull] string model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // This matches by model name, unlike IsPotentialAddition, which compares instances.
        return squad.Helicopters.Exists(helicopter => helicopter.Model == model);
    }

    /// <summary>
    /// Checks and returns true if specified helicopter model can be added in squad. Checks additionaly if<br/> 
    /// helicopter can fly (has transport helipad) and if it is already in the squad.
    /// </summary>
    /// <param name="helicopterName">Helicopter model you want to check.</param>
    public bool IsHelicopterPossible([NotNull] in string helicopterName)
    {
        var exactGeneration = false;
        return IsHelicopterPossible(helicopterName, exactGeneration);
    }

    /// <summary>
    /// Checks and returns true if specified helicopter model can be added in squad. Checks additionaly if<br/> 
    /// helicopter can fly (has transport helipad) and if it is already in the squad.
    /// </summary>
    /// <param name="helicopterName">Helicopter model you want to check.</param>
    /// <param name="exactGeneration">e.g. if new updated Ka-52 came out and you have restriction only old Ka-52s and you click
    /// on that updated Ka-52 - if exactGeneration will be false - it's allowed, cause there is a setting inside of the helicopter
    /// that forces it to work as a gen 2.</param>
    public bool IsHelicopterPossible([NotNull] in string helicopterName, in bool exactGeneration)
    {
        if (helicopterName == null)
        {
            throw new ArgumentNullException(nameof(helicopterName));
        }

        // An unknown model name returns false here and does not throw.
        var model = HelicopterLoader.Instance.GetHelicopterPrefab(helicopterName);
        if (model == null)
        {
            return false;
        }
        
        var helicopterInfo = model.GetComponent<EnhancedHelicopterInfo>();
        
        return IsHelicopterPossible(helicopterInfo, exactGeneration);
    }
    
    /// <summary>
    /// Checks and returns true if specified helicopter model can be added in squad. Checks additionaly if<br/> 
    /// helicopter can fly (has transport helipad) and if it is already in the squad.
    /// </summary>
    /// <param name="helicopterInfo">Helicopter model info you want to check.</param>
    /// <param name="exactGeneration">e.g. if updated Ka-52 - new help version of Ka-52 came out and you have restriction only old Ka-52s
    /// click on updated Ka-52 - if exactGeneration = false - it's allowed, cause there is a setting inside of the helicopter
    /// that forces it to work as a gen 2.</param>
    public bool IsHelicopterPossible([NotNull] in EnhancedHelicopterInfo helicopterInfo, in bool exactGeneration)
    {
        if (helicopterInfo == null)
        {
            throw new ArgumentNullException(nameof(helicopterInfo));
        }
        
        // Generation and nation are checked before the duplicate check. Both must pass.
        if (!HelicopterAllowed(helicopterInfo, Generation, exactGeneration, nationRestrictions))
        {
            return false;
        }
        var model = helicopterInfo.gameObject.name;

        // An allowed model already in the squad cannot be added a second time.
        if (IsHelicopterInSquad(model))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Check if new helicopter can be affordable with current points.
    /// </summary>
    /// <param name="helicopterModel">Helicopter model you want to check.</param>
    public bool IsHelicopterAffordable([NotNull] in string helicopterModel)
    {
        if (helicopterModel == null)
        {
            throw new ArgumentNullException(nameof(helicopterModel));
        }
        
        // Only the base price is checked: modification 1, no door gunner variant, no flares and no
        // soldiers. Extras chosen later can still exceed the budget.
        return CurrentPoints + GameData.PriceHelicopter(helicopterModel, 1, 0, false, 0) <= MaxPoints;
    }

    /// <summary>
    /// Checks generation and nation restrictions.
    /// </summary>
    /// <param name="helicopterInfo">Helicopter model info you want to check.</param>
    /// <param name="generation">Current generation.</param>
    /// <param name="exactGeneration">e.g. if updated Ka-52 - new help version of Ka-52 came out and you have restriction only old Ka-52s
    /// click on updated ka52 - if exactGeneration = false - it's allowed, cause there is a setting inside of the helicopter
    /// that forces it to work as a gen 2.</param>
    /// <param name="nations">List of restrictions nation.</param>
    public static bool HelicopterAllowed([NotNull] in EnhancedHelicopterInfo helicopterInfo, in int generation,
        in bool exactGeneration, [NotNull] in List<int> nations)
    {
        // A single generation is wrapped in a list to reuse the list-based overload.
        var gens = new List<int> {generation};
        return HelicopterAllowed(helicopterInfo, gens, exactGeneration, nations);
    }

    /// <summary>
    /// Checks generation and nation restrictions without requiring the exact generation.
    /// </summary>
    /// <param name="helicopterInfo">Helicopter model info you want to check.</param>
    /// <param name="generations">Generations restriction (if helicopter's generation match one of them - it's allowed).</param>
    /// <param name="nations">Nation restrictions.</param>
    public static bool HelicopterAllowed([NotNull] in EnhancedHelicopterInfo helicopterInfo, [NotNull] in List<int> generations,
        [NotNull] in List<int> nations)
    {
        var exact = false;
        return HelicopterAllowed(helicopterInfo, generations, exact, nations);
    }

    /// <summary>
    /// Calculate helicopter price from squad (with armament in that squad).
    /// </summary>
    /// <param name="model">Helicopter model you want to check.</param>
    public int PriceForSquadHelicopter(string model)
    {
        var helicopterData = squad.FindHelicopter(model);
        if (helicopterData != null)
        {
            // Generation 0, no flares and door gunner variant 0 are passed, so this price ignores
            // those extras of the squad entry.
            return GameData.PriceHelicopter(helicopterData.Model, helicopterData.Armament, 0,
                false, 0);
        }

        // 0 is returned for a model that is not in the squad.
        return 0;
    }

    /// <summary>
    /// Get all helicopters from the squad.
    /// </summary>
    public List<SquadData.HelicopterData> GetSquadHelicopterList()
    {
        return squad.Helicopters;
    }

    // ReSharper disable once MemberCanBePrivate.Global
    /// <summary>
    /// Current tested helicopter instance.
    /// </summary>
    public SquadData.HelicopterData helicopter { get; private set; }

    /// <summary>
    /// This function adds helicopter for testing. It creates new helicopter data and assigns it to
    /// <see cref="helicopter"/> field. But it won't affect anything just yet. It must be used
    /// only for testing (calculations) and for assigning exactly tested one model to the squad.
    /// So it means that all buttons must work with <see cref="helicopter"/>, but nothing should
    /// affect <see cref="squad"/> contents until player decided <i>(pressed the button)</i>
    /// for new exact model.
    /// </summary>
    /// <param name="helicopterModel">Helicopter model assigned to new helicopter data.</param>
    /// <param name="armament">Armament assigned to new helicopter data.</param>
    /// <param name="dgVar">Door gunner variant assigned to new helicopter data.</param>
    /// <param name="flares">If the helicopter carries flares.</param>
    /// <param name="camo">Camo variant (if any)</param>
    public bool LetsTryHelicopter(string helicopterModel, int armament = 1, int dgVar = 0,
        bool flares = false, int camo = 0)
    {
        // An existing squad entry is returned as the same instance, so later LetsTry* edits change
        // the squad member directly and show up in CurrentPoints at the next recalculation.
        var existing = squad.FindHelicopter(helicopterModel);
        if (existing != null)
        {
            helicopter = existing;
            return true;
        }

        // A new instance is not part of the squad, so edits to it do not touch the squad until
        // AddHelicopterToSquad or SetHelicopterInSquad.
        helicopter = new SquadData.HelicopterData(helicopterModel, armament, dgVar, flares, camo);

        return true;
    }

    /// <summary>
    /// Check if tested helicopter isn't in squad yet and if it's instance exists (not null).
    /// </summary>
    /// <returns>True if tested helicopter isn't a part of squad and is a potential addition.</returns>
    public bool IsPotentialAddition()
    {
        // Contains compares references, so a separate instance with the same model still counts as
        // a potential addition.
        return helicopter != null && !squad.Helicopters.Contains(helicopter);
    }

    /// <summary>
    /// Checks if tested helicopter isn't in squad yet, doesn't equals null and Model parameter equals tested helicopter model.
    /// </summary>
    /// <param name="model">Model to compare.</param>
    public bool IsPotentionallyAdding(string model)
    {
        return IsPotentialAddition() && helicopter.Model == model;
    }
    
    // ReSharper disable once MemberCanBePrivate.Global
    /// <summary>
    /// Check if tested helicopter price can fit in points available.
    /// </summary>
    public bool IsCurrentHelicopterPotentiallyAffordable()
    {
        // A helicopter already in the squad always gives false, because its price is already part
        // of CurrentPoints.
        return IsPotentialAddition() && GetCurrentHelicopterPrice() <= MaxPoints - CurrentPoints;
    }

    /// <summary>
    /// True if current helicopter instance isn't null.
    /// </summary>
    public bool IsTryingHelicopter()
    {
        return helicopter != null;
    }
    
    // ReSharper disable once MemberCanBePrivate.Global
    /// <summary>
    /// Get current helicopter instance.
    /// </summary>
    public SquadData.HelicopterData GetCurrentHelicopter()
    {
        return helicopter;
    }

    /// <summary>
    /// True if tested helicopter already presents in squad.
    /// </summary>
    public bool IsCurrentHelicopterFromSquad()
    {
        // True only when the tested instance is the squad's own entry, as returned by
        // LetsTryHelicopter.
        return IsTryingHelicopter() && squad.Helicopters.Contains(helicopter);
    }

    /// <summary>
    /// Resets instance of tested helicopter to null. It's a kind of forbidding to tell that it's ok to change squad.
    /// Should be used after AddHelicopterToSquad or SetHelicopterInSquad.
    /// </summary>
    public void LetsNotTryAnything()
    {
        // Clearing the tested helicopter forces a recalculation, so points reflect only the squad.
        helicopter = null;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Check if tested helicopter can afford another modification (if it exists).
    /// </summary>
    /// <param name="mod">Modification you want to check, can be 1 - default, 2 - strengthened or 3 - reinforced.</param>
    /// <param name="changingModification">If false - it'll check affordability without price of previous mod subtracted.</param>
    public bool IsModificationAffordable(int mod, bool changingModification)
    {
        // When changingModification is true only the price difference must fit, since the current
        // variant is already paid for. Example: tested price 120 and mod price 150 give 30, which
        // fails if MaxPoints is 250 and CurrentPoints is 230, because only 20 points are left.
        var cost = changingModification
            ? GetCurrentHelicopterPriceForMod(mod) - GetCurrentHelicopterPrice()
            : GetCurrentHelicopterPriceForMod(mod);
        // A zero or negative difference means the option costs the same or less, so it always
        // counts as affordable, even when the squad is already over budget.
        if (cost > 0 && cost > MaxPoints - CurrentPoints)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Check if mod is current.
    /// </summary>
    /// <param name="mod">Modification you want to check, can be 1 - default, 2 - strengthened or 3 - reinforced.</param>
    public bool IsModificationCurrent(int mod)
    {
        if (helicopter != null)
        {
            return mod == helicopter.Armament;
        }

        // With nothing under test, modification 1 counts as the current one.
        return mod == 1;
    }

    /// <summary>
    /// Specify for tested helicopter that new modification should be its current one (for recalculations, affordability checks etc).
    /// </summary>
    /// <param name="mod">Modification you want to specify, can be 1 - default, 2 - strengthened or 3 - reinforced.</param>
    public void LetsTryModification(int mod, bool isInit = false)
    {
        // This throws if no helicopter is under test. Call LetsTryHelicopter first.
        this.helicopter.Armament = mod;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Check if tested helicopter can afford another door gunner variant (if it exists).
    /// </summary>
    /// <param name="variant">Variant you want to check, can be 0 - standard 2 man crew, 1 - Ka-60 frag 5 gunner crew,
    /// 2 - deep strike 3 x 2man crew door gunners config, 3 - ground defense 3 x 3 man crew config.</param>
    /// <param name="changingModification">If false - it'll check affordability without price of previous variant subtracted.</param>
    public bool IsDoorGunnerVariantAffordable(int variant, bool changingModification = true)
    {
        // This is the same rule as for modifications: with changingModification only the extra
        // cost of the gunner variant is compared with the free points.
        var cost = changingModification
            ? GetCurrentHelicopterPriceForGunners(variant) - GetCurrentHelicopterPrice()
            : GetCurrentHelicopterPriceForGunners(variant);
        // A cheaper or equal door gunner variant is never blocked here.
        if (cost > 0 && cost > MaxPoints - CurrentPoints)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Check if variant is current.
    /// </summary>
    /// <param name="variant">Variant you want to check, can be 0 - standard 2 man crew, 1 - Ka-60 frag 5 gunner crew,
    /// 2 - deep strike 3 x 2man crew door gunners config, 3 - ground defense 3 x 3 man crew config.</param>
    public bool IsDoorGunnerVariantCurrent(int variant)
    {
        if (helicopter != null)
        {
            return variant == helicopter.DoorGunnerVariant;
        }
        // With nothing under test, variant 0 counts as the current one.
        return variant == 0;
    }

    /// <summary>
    /// Specify for tested helicopter that new door gunner variant should be its current one (for recalculations, affordability checks etc).
    /// </summary>
    /// <param name="variant">Variant you want to specify, can be 0 - standard 2 man crew, 1 - Ka-60 frag 5 gunner crew,
    /// 2 - deep strike 3 x 2man crew door gunners config, 3 - ground defense 3 x 3 man crew config.</param>
    public void LetsTryDoorGunnerVariant(int variant, bool isInit = false)
    {
        // A tested helicopter is required, as for modifications.
        this.helicopter.DoorGunnerVariant = variant;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Return camo number of tested helicopter.
    /// </summary>
    public int GetCurrentCamo()
    {
        if (helicopter == null)
        {
            return 0;
        }

        return helicopter.CamoNum;
    }

    /// <summary>
    /// Specify for tested helicopter that new camo number should be its current one (for UI representation purposes).
    /// </summary>
    /// <param name="camo">Camo number your want to specify.</param>
    public void LetsTryCamoVariant(int camo)
    {
        // Camo does not affect price, so no recalculation follows.
        if (helicopter != null)
        {
            helicopter.CamoNum = camo;
        }
    }

    /// <summary>
    /// Check if tested helicopter can afford flares (if it exists).
    /// </summary>
    /// <param name="changingModification">If false - it'll check affordability without price without flares.</param>
    public bool IsFlareStateAffordable( bool changingModification = true)
    {
        int cost;
        if (changingModification)
        {
            // This is the extra cost of switching flares on, measured against the tested
            // helicopter's current price with soldiers.
            cost = GetCurrentHelicopterPriceForFlares() - GetCurrentHelicopterPrice();
            Debug.Log($"price difference between flare and no flare = {cost} flare = {GetCurrentHelicopterPriceForFlares()} no flare = {GetCurrentHelicopterPrice()}");
        }
        else
        {
            cost = GetCurrentHelicopterPriceForFlares();
        }
        
        // Switching to a state that costs nothing more is always allowed.
        if (cost > 0 && cost > MaxPoints - CurrentPoints)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Check if flareState is current.
    /// </summary>
    /// <param name="flareState">Flare state you want to check.</param>
    public bool IsFlareStateCurrent(bool flareState)
    {
        if (helicopter != null)
        {
            return flareState == helicopter.Flares;
        }

        // With nothing under test, "no flares" counts as the current state.
        return !flareState;
    }

    /// <summary>
    /// Specify for tested helicopter that new flare state should be its current one (for recalculations, affordability checks etc).
    /// </summary>
    /// <param name="flareState">Flare state you want to specify.</param>
    public void LetsTryFlareState(bool flareState)
    {
        // A tested helicopter is required. The recalculation updates points when it is a squad
        // member.
        this.helicopter.Flares = flareState;
        RecalculateRestrictions();
    }

    /// <summary>
    /// Returns total amount of soldiers of tested helicopter.
    /// </summary>
    public int GetCurrentSoldiersTotalAmount()
    {
        if (helicopter != null)
        {
            return helicopter.MaxSoldierAmount;
        }
        return 0;
    }

    /// <summary>
    /// Returns currentRegular soldiers amount.
    /// </summary>
    public int GetCurrentRegularSoldiersAmount()
    {
        if (helicopter != null)
        {
            return helicopter.RegularSoldierAmount;
        }
        return 0;
    }

    /// <summary>
    /// Returns number of special soldiers (of specified type) in tested helicopter.
    /// </summary>
    /// <param name="type">Soldier type (FO, Demining, Snipers and MGs)</param>
    public int GetCurrentSpecialSoldiersAmount(int type)
    {
        if (helicopter != null)
        {
            return helicopter.GetSoldierTypeAmount(type);
        }
        return 0;
    }

    /// <summary>
    /// Get current tested helicopter <b>model</b>.
    /// </summary>
    public string GetCurrentHelicopterModel()
    {
        if (helicopter == null)
        {
            return "";
        }

        return helicopter.Model;
    }

    /// <summary>
    /// Returns modification (equipment) of current tested helicopter.
    /// </summary>
    public int GetCurrentHelicopterModification()
    {
        if (helicopter == null)
        {
            return 1; // 1 is just a default modification for all helicopters.
        }

        return helicopter.Armament;
    }

    /// <summary>
    /// Returns current EnhancedHelicopterInfo about tested helicopter.
    /// </summary>
    [CanBeNull]
    public EnhancedHelicopterInfo GetCurrentHelicopterInfo()
    {
        return helicopter == null ? null : GetHelicopterInfo(helicopter.Model);
    }

    /// <summary>
    /// Total price of tested helicopter.
    /// </summary>
    public int GetCurrentHelicopterPrice()
    {
        // Prices use the squad's generation, so the same helicopter can cost differently once the
        // generation changes.
        return helicopter == null ? 0 : helicopter.GetPriceWithSoldiers(squad.Generation);
    }

    /// <summary>
    /// Get price for tested helicopter for specified modification.
    /// </summary>
    /// <param name="mod">Modification you want to test, can be 1 - default, 2 - strengthened or 3 - reinforced.</param>
    public int GetCurrentHelicopterPriceForMod(int mod)
    {
        return helicopter == null ? 0 : helicopter.GetPriceWithSoldiers(squad.Generation, mod);
    }

    /// <summary>
    /// Get price for tested helicopter for specified variant.
    /// </summary>
    /// <param name="var">Door gunner variant you want to test, can be 0 - standard 2 man crew, 1 - Ka-60 frag 5 
    /// gunner crew, 2 - deep strike 3 x 2man crew or 3 - ground defense 3 x 3 man crew.</param>
    public int GetCurrentHelicopterPriceForGunners(int var)
    {
        return helicopter == null ? 0 : helicopter.GetPriceWithSoldiersForDoorGunners(squad.Generation, var);
    }

    /// <summary>
    /// Get price for tested helicopter with flares.
    /// </summary>
    public int GetCurrentHelicopterPriceForFlares()
    {
        return helicopter == null ? 0 : helicopter.GetPriceWithSoldiersForFlares(squad.Generation, true);
    }

    /// <summary>
    /// Check if tested helicopter can still afford a soldier.
    /// </summary>
    /// <param name="type">Soldier type you want to test: can be 0 - regular, 1 - forward observer, 2 - sapper (demining), 
    /// 3 - machine gunner or 4 - sniper (designated marksman).</param>
    /// <param name="amount">Amount of soldiers you want to test.</param>
    public bool IsAnotherSoldierAffordable(int type, int amount = 1)
    {
        if (helicopter == null) return false;
        // Free seats are checked before price, so a full helicopter returns false even when points
        // are left.
        if (!helicopter.HaveSpareSpace(amount))
        {
            return false;
        }

        // The tested helicopter's own price is added only when it is not yet in the squad. A squad
        // member is already counted in CurrentPoints, and counting it twice would block soldiers
        // it can afford. Example: CurrentPoints 100, a new tested helicopter at 80 and two
        // soldiers at 10 each give 200, which is checked against MaxPoints.
        var curPlusNewSoldierPrice =
            this.CurrentPoints + (IsPotentialAddition() ? GetCurrentHelicopterPrice() : 0) +
            GameData.PriceSoldier(type) * amount;
        var affordable = curPlusNewSoldierPrice <= MaxPoints;
        return affordable;
    }

    /// <summary>
    /// Add another special (e.g. sapper or FO) soldier in squad.
    /// </summary>
    /// <param name="type">Special soldier type. Can be 1 - forward observer, 2 - sapper (demining), 
    /// 3 - machine gunner or 4 - sniper (designated marksman).</param>
    /// <param name="amount">Amount of soldiers you want to add.</param>
    public bool LetsAddAnotherSoldier(int type, int amount = 1)
    {
        // Affordability and free seats are checked before anything changes, so a failed call
        // leaves the helicopter as it was.
        if (!IsAnotherSoldierAffordable(type, amount))
        {
            return false;
        }

        // The helicopter itself can still refuse the soldier. Points are recalculated only on
        // success.
        if (helicopter != null && helicopter.AddSoldierOfType(type, amount))
        {
            RecalculateRestrictions();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Remove soldiers from tested helicopter.
    /// </summary>
    /// <param name="type">Soldier type: can be 0 - regular, 1 - forward observer, 2 - sapper (demining), 3 - machine gunner or 4 - sniper (designated marksman).</param>
    /// <param name="amount">Amount of soldiers you want to remove.</param>
    public bool LetsRemoveSoldier(int type, int amount = 1)
    {
        // Points are recalculated only when something was actually removed.
        if (helicopter != null && helicopter.RemoveSoldierOfType(type, amount))
        {
            RecalculateRestrictions();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Add tested helicopter to squad if it doesn't exist, squad helicopters amount is less than 3 and the difference fits points.
    /// </summary>
    public bool AddHelicopterToSquad()
    {
        // Returns false quietly when nothing is being tested.
        if (helicopter == null)
        {
            return false;
        }

        // The cap is three helicopters, and the tested price must fit in the points that are left.
        if (squad.Helicopters.Count < 3
            && !this.IsHelicopterInSquad(helicopter.Model)
            && GetCurrentHelicopterPrice() <= MaxPoints - CurrentPoints)
        {
            squad.Helicopters.Add(helicopter);
            RecalculateRestrictions();
            return true;
        }

        Debug.Log($"Cant add {helicopter.Model} arm {helicopter.Armament} its already exist or difference too big " +
                      $"({GetCurrentHelicopterPrice()} vs {MaxPoints - CurrentPoints})");
        return false;
    }

    /// <summary>
    /// Set tested helicopter in squad on index/slot. This method will return false if tested helicopter is already in squad or difference for it
    /// is too big. It will replace previous helicopter in this slot.
    /// </summary>
    /// <param name="slot">Index (slot) you want to place tested helicopter into. Can be 0, 1 or 2.</param>
    public bool SetHelicopterInSquad(int slot)
    {
        // There are three slots, matching the three-helicopter cap in AddHelicopterToSquad.
        if (slot < 0 || slot >= 3)
        {
            throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
        }

        // The slot must already exist in the list; indexing past Count throws even for slot values
        // 0 to 2.
        var prev = squad.Helicopters[slot];
        var price = GetCurrentHelicopterPrice();
        if (prev != null)
        {
            // The previous occupant's price is taken off, so replacing a helicopter only needs the
            // difference to fit. Example: new 200, old 150, so 50 must fit in MaxPoints minus
            // CurrentPoints.
            price -= prev.GetPriceWithSoldiers(Generation);
        }

        // A model already in the squad is refused, so one model never fills two slots.
        if (!this.IsHelicopterInSquad(helicopter.Model) && price <= MaxPoints - CurrentPoints)
        {
            squad.Helicopters[slot] = helicopter;
            RecalculateRestrictions();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Delete helicopter from squad.
    /// </summary>
    /// <param name="model">Helicopter model you want to remove from the squad if it exists.</param>
    public bool DeleteHelicopterFromSquad(string model)
    {
        if (this.IsHelicopterInSquad(model))
        {
            // Every entry with this model is removed, not just the first.
            squad.Helicopters.RemoveAll(h => h.Model == model);
            RecalculateRestrictions();
            return true;
        }

        return false;
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    /// <summary>
    /// Getting <see cref="EnhancedHelicopterInfo"/> about specified helicopter model.
    /// </summary>
    /// <param name="model">Model you want to get info for.</param>
    /// <returns>Found info. We suppose that it's not gonna be null.</returns>
    [NotNull]
    public static EnhancedHelicopterInfo GetHelicopterInfo([NotNull] string model)
    {
        return HelicopterLoader.Instance.GetHelicopterPrefab(model).GetComponent<EnhancedHelicopterInfo>();
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    /// <summary>
    /// Get generation restrictions of some helicopter model. E.g. for updated UH-9 it'll return 1 and 2.
    /// </summary>
    /// <param name="model">Model you want to get generation restrictions for.</param>
    /// <returns>List of ints of helicopter generations</returns>
    [NotNull]
    public static List<int> GetGenerationRestrictions([NotNull] string model)
    {
        return HelicopterLoader.Instance.GetHelicopterPrefab(model).GetComponent<EnhancedHelicopterInfo>().Generations;
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    /// <summary>
    /// Get nation restriction of some helicopter model.
    /// </summary>
    /// <param name="model">Model you want to get nation restrictions for.</param>
    /// <returns>List of ints with nation of specified helicopter.</returns>
    [NotNull]
    public static List<int> GetNationRestrictions([NotNull] string model)
    {
        var nations = new List<int>
        {
            (int) HelicopterLoader.Instance.GetHelicopterPrefab(model).GetComponent<EnhancedHelicopterInfo>().Nation
        };
        return nations;
    }
}
