/*
 * Tracks damage on a helicopter's engines, fuel, rotor, tail and hydraulics modules, routes bullet
 * and explosion hits to them, and decides when the aircraft counts as crashed. AddModule files
 * each module by type and maps each of its colliders back to it. ReceiveDamage uses that collider
 * map to find the modules a hit reaches, and all damage goes through AddDamageToModule. Every
 * damage stage is a per-type fraction of one shared threshold, moduleHealthDestroyed, which
 * Prepare sets from the helicopter's hit points; until then it stays 75. Groups that newly become
 * critical are queued in recentlyCriticalModule and taken out one at a time by GetRecentCritical.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelicopterModuleSystem
{
    /// <summary>
    /// Damage at or above this value counts a module as destroyed, and every stage table below is
    /// scaled by it, so changing it moves all stage boundaries at once.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat moduleHealthDestroyed = 75;

    /// <summary>
    /// Engines, fuel and rotor may hold several modules each, while tail and hydraulics hold at
    /// most one.
    /// </summary>
    public List<HelicopterModule> engines = new List<HelicopterModule>();
    public List<HelicopterModule> fuel = new List<HelicopterModule>();
    public List<HelicopterModule> rotor = new List<HelicopterModule>();
    public HelicopterModule tail;
    public HelicopterModule hydraulics;

    /// <summary>
    /// One collider can belong to several modules, so each key maps to a list, and a bullet on a
    /// shared collider damages every module in it.
    /// </summary>
    public Dictionary<Collider, List<HelicopterModule>> colliderToModule = new Dictionary<Collider, List<HelicopterModule>>();

    /// <summary>
    /// FIFO of module types whose group has just turned critical; the same type can appear again if
    /// the group is repaired and then goes critical again.
    /// </summary>
    public List<HelicopterModule.HelicopterModuleType> recentlyCriticalModule = new List<HelicopterModule.HelicopterModuleType>();

    /// <summary>
    /// Lower bound of the "hit" stage as a fraction of the destroyed threshold; at a threshold of
    /// 72, an engine enters it at 0.15 * 72 = 10.8 damage. Indexing any of these tables with a type
    /// they lack, such as UNKNOWN, throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage1Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
            {HelicopterModule.HelicopterModuleType.ENGINE, 0.15f},
            {HelicopterModule.HelicopterModuleType.FUEL, 0.15f},
            {HelicopterModule.HelicopterModuleType.ROTOR, 0.15f},
            {HelicopterModule.HelicopterModuleType.TAIL, 0.2f},
            {HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.2f}
    };
    /// <summary>
    /// Boundary between the "hit" and "damaged" stages; an engine at threshold 72 is damaged from
    /// 0.28 * 72 = 20.16.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage2Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
            {HelicopterModule.HelicopterModuleType.ENGINE, 0.28f},
            {HelicopterModule.HelicopterModuleType.FUEL, 0.28f},
            {HelicopterModule.HelicopterModuleType.ROTOR, 0.30f},
            {HelicopterModule.HelicopterModuleType.TAIL, 0.4f},
            {HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.36f}
    };
    /// <summary>
    /// Critical-state fraction; a tail at threshold 72 is critical from 0.8 * 72 = 57.6 damage, and
    /// critical modules are skipped by both damage paths.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> critStateTable = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
            {HelicopterModule.HelicopterModuleType.ENGINE, 0.55f},
            {HelicopterModule.HelicopterModuleType.FUEL, 0.55f},
            {HelicopterModule.HelicopterModuleType.ROTOR, 0.6f},
            {HelicopterModule.HelicopterModuleType.TAIL, 0.8f},
            {HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.73f}
    };

    public void AddModule(HelicopterModule module) {
        // A second tail or hydraulics module replaces the first after logging an error, and the
        // first is no longer checked as tail or hydraulics. An unknown type is logged but its
        // colliders are still registered below.
        switch (module.moduleType) {
            case HelicopterModule.HelicopterModuleType.ENGINE:
                engines.Add(module);
                break;
            case HelicopterModule.HelicopterModuleType.FUEL:
                fuel.Add(module);
                break;
            case HelicopterModule.HelicopterModuleType.ROTOR:
                rotor.Add(module);
                break;
            case HelicopterModule.HelicopterModuleType.TAIL:
                if (tail != null) {
                    Debug.LogError("HelicopterModuleSystem: duplicate module of type " + module.moduleType + " on module " + module.name);
                }
                tail = module;
                break;
            case HelicopterModule.HelicopterModuleType.HYDRAULICS:
                if (hydraulics != null) {
                    Debug.LogError("HelicopterModuleSystem: duplicate module of type " + module.moduleType + " on module " + module.name);
                }
                hydraulics = module;
                break;
            default:
                Debug.LogError("HelicopterModuleSystem: unknown module type on " + module.name);
                break;
        }

        // Null colliders are skipped, so they can never route a hit to this module.
        foreach (var col in module.colliders) {
            if (col == null)
                continue;
            if (colliderToModule.ContainsKey(col))
                colliderToModule[col].Add(module);
            else {
                var toModuleList = new List<HelicopterModule>();
                toModuleList.Add(module);
                colliderToModule.Add(col, toModuleList);
            }
        }

        // Engines are re-sorted after each add by the local x of their collider centre, keeping
        // the list ordered from lowest to highest x.
        if (engines.Count > 1)
            engines.Sort((HelicopterModule e1, HelicopterModule e2) => {
                return e1.ColliderCenterRelative.x.CompareTo(e2.ColliderCenterRelative.x);
            });
    }

    /// <summary>
    /// Clears the critical queue and picks the destroyed threshold from hit points. For example, HP
    /// 85 gives 72, HP 70 gives 65 and HP 40 gives 58. Existing module damage is kept, so a lower
    /// threshold can move modules into later stages straight away.
    /// </summary>
    public void Prepare(float helicopterHP) {
        recentlyCriticalModule.Clear();
        if (helicopterHP >= 80)
            moduleHealthDestroyed = 72;
        else if (helicopterHP >= 60)
            moduleHealthDestroyed = 65;
        else
            moduleHealthDestroyed = 58;
    }

    /// <summary>
    /// A single destroyed hydraulics, rotor or tail module crashes the helicopter, but engines and
    /// fuel crash it only when every module in the group is destroyed. Empty groups and null
    /// modules never trigger a crash. Checks stop at the first positive result.
    /// </summary>
    public bool HasDestroyedModules() {
        bool crashed = false;

        if (!crashed && hydraulics != null) {
            if (hydraulics.Damage >= moduleHealthDestroyed)
                crashed = true;
        }

        if (!crashed && rotor.Count > 0 && rotor.Exists((HelicopterModule em) => { return em.Damage >= moduleHealthDestroyed; })) {
            crashed = true;
        }

        if (!crashed && tail != null) {
            if (tail.Damage >= moduleHealthDestroyed)
                crashed = true;
        }

        if (!crashed && engines.Count > 0) {
            var countOfDestroyedModules = engines.FindAll((HelicopterModule em) => { return em.Damage >= moduleHealthDestroyed; }).Count;
            if (countOfDestroyedModules == engines.Count)
                crashed = true;
        }

        if (!crashed && fuel.Count > 0) {
            var countOfDestroyedModules = fuel.FindAll((HelicopterModule em) => { return em.Damage >= moduleHealthDestroyed; }).Count;
            if (countOfDestroyedModules == fuel.Count)
                crashed = true;
        }

        return crashed;
    }

    /// <summary>
    /// Counts critical groups rather than modules, so the result ranges from 0 to 5, and a list
    /// group counts only when all of its modules are critical.
    /// </summary>
    public int GetAmountOfCritedModules() {
        int amountOfBreakedModule = 0;

        if (IsModuleCritical(hydraulics))
            amountOfBreakedModule += 1;

        if (IsModuleCritical(rotor))
            amountOfBreakedModule += 1;

        if (IsModuleCritical(tail))
            amountOfBreakedModule += 1;

        if (IsModuleCritical(engines))
            amountOfBreakedModule += 1;

        if (IsModuleCritical(fuel))
            amountOfBreakedModule += 1;

        return amountOfBreakedModule;
    }

    /// <summary>
    /// The comparison is strict, so the default of 0 returns true for any positive damage.
    /// </summary>
    public bool IsModuleHasDamage(HelicopterModule module, float amountOfDamage = 0)
    {
        return module != null && module.Damage > amountOfDamage;
    }

    public bool IsModuleHasDamage(List<HelicopterModule> moduleList, float amountOfDamage = 0)
    {
        return moduleList != null && moduleList.Exists(m => m.Damage > amountOfDamage);
    }

    public bool IsModuleCritical(HelicopterModule module, float amountOfDamage = 0)
    {
        return module != null && InCritState(module.moduleType, module.Damage);
    }

    public bool IsModuleCritical(List<HelicopterModule> moduleList)
    {
        // An empty list does not count as critical.
        return moduleList != null && moduleList.Count > 0 && moduleList.FindAll(m => InCritState(m.moduleType, m.Damage)).Count == moduleList.Count;
    }

    /// <summary>
    /// True when damage lies in the half-open band from stage 1 to stage 2, and false once a module
    /// is damaged or critical.
    /// </summary>
    public bool IsModuleHit(HelicopterModule module)
    {
        return module != null && InDamageGap(module.moduleType, module.Damage);
    }

    /// <summary>
    /// Takes the type from the first element, so the list is assumed to hold a single type. Rotor
    /// counts as hit if any blade is in the band. Other groups count if any module has reached
    /// stage 2 or every module is in the band.
    /// </summary>
    public bool IsModuleHit(List<HelicopterModule> moduleList)
    {
        if (moduleList == null || moduleList.Count == 0)
            return false;

        if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR)
            return IsAnyModuleInDamagedState(moduleList);

        return IsAnyModuleCriticalOrAllInDamagedState(moduleList);
    }

    private bool IsAnyModuleCriticalOrAllInDamagedState(List<HelicopterModule> moduleList)
    {
        return moduleList.Exists(m => IsModuleDamaged(m)) || moduleList.FindAll(m=>IsModuleHit(m)).Count == moduleList.Count;
    }

    private bool IsAnyModuleInDamagedState(List<HelicopterModule> moduleList)
    {
        return moduleList.Exists(m => IsModuleHit(m));
    }

    /// <summary>
    /// True at or above the stage-2 fraction, which also covers modules that are already critical.
    /// </summary>
    public bool IsModuleDamaged(HelicopterModule module)
    {
        return module != null && InCriticalGap(module.moduleType, module.Damage);
    }

    /// <summary>
    /// The type comes from the first element. A rotor counts as damaged if any module is, while
    /// engines and fuel need every module damaged.
    /// </summary>
    public bool IsModuleDamaged(List<HelicopterModule> moduleList)
    {
        if (moduleList == null || moduleList.Count == 0)
            return false;

        if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR)
            return IsAnyModuleInCriticalState(moduleList);

        return IsAllModulesInCriticalState(moduleList);
    }

    private bool IsAllModulesInCriticalState(List<HelicopterModule> moduleList)
    {
        return moduleList.FindAll(m => IsModuleDamaged(m)).Count == moduleList.Count;
    }

    private bool IsAnyModuleInCriticalState(List<HelicopterModule> moduleList)
    {
        return moduleList.Exists(m => IsModuleDamaged(m));
    }

    private float GetStage1Percent(HelicopterModule.HelicopterModuleType type)
    {
        return stage1Table[type];
    }

    private float GetStage2Percent(HelicopterModule.HelicopterModuleType type)
    {
        return stage2Table[type];
    }

    private float GetCritPercent(HelicopterModule.HelicopterModuleType type)
    {
        return critStateTable[type];
    }

    private float GetDamageForCrit(HelicopterModule.HelicopterModuleType type)
    {
        return GetCritPercent(type) * moduleHealthDestroyed;
    }

    private bool InDamageGap(HelicopterModule.HelicopterModuleType type, float dam)
    {
        return dam >= GetStage1Percent(type) * moduleHealthDestroyed && dam < GetStage2Percent(type) * moduleHealthDestroyed;
    }

    private bool InCriticalGap(HelicopterModule.HelicopterModuleType type, float dam)
    {
        return dam >= GetStage2Percent(type) * moduleHealthDestroyed;
    }

    private bool InCritState(HelicopterModule.HelicopterModuleType type, float dam)
    {
        return dam >= GetCritPercent(type) * moduleHealthDestroyed;
    }

    /// <summary>
    /// Reusable buffer for the modules reached by the latest explosion. It is cleared at the start
    /// of each explosion and pruned in place by ModuleCouldBeHitExplosion.
    /// </summary>
    List<HelicopterModule> lastExplosionDamagedModules = new List<HelicopterModule>();

    /// <summary>
    /// Returns true if any module took damage. Bullet-calibre hits go only to the modules on the
    /// collider with the given instance ID; an ID of 0 or an unmatched ID returns false. Any other
    /// hit is treated as an explosion and reaches modules through collider bounds within its damage
    /// radius.
    /// </summary>
    public bool ReceiveDamage(float damage, int colliderId, Vector3 damageIntersection, ExplosionData explosionData)
    {
        if (HitDetector.IsBulletCalibre(explosionData))
        {
            if (colliderId != 0)
            {
                // Linear search by instance ID; the first matching collider ends the search,
                // whether or not its modules took damage.
                foreach (var col in colliderToModule.Keys)
                {
                    if (col.GetInstanceID() == colliderId)
                    {
                        bool isDamageReceived = false;
                        foreach (var module in colliderToModule[col])
                        {
                            if (ModuleCouldBeHit(module, damageIntersection, damage))
                                isDamageReceived = true;
                        }
                        return isDamageReceived;
                    }
                }
            }
        }
        else
        {
            // A module reached through several colliders is added only once.
            lastExplosionDamagedModules.Clear();
            foreach (var col in colliderToModule.Keys)
            {
                Vector3 closestPointOnBounds = col.ClosestPointOnBounds(damageIntersection);
                float distance = Vector3.Distance(closestPointOnBounds, damageIntersection);
                if (distance < explosionData.DamageRadius)
                {
                    foreach (var module in colliderToModule[col])
                    {
                        if (!lastExplosionDamagedModules.Contains(module))
                            lastExplosionDamagedModules.Add(module);
                    }
                }
            }
            if (lastExplosionDamagedModules.Count > 0)
            {
                // Sorting nearest-first by collider centre means the mandatory-crit loop spends
                // its crits on the closest modules first.
                lastExplosionDamagedModules.Sort((HelicopterModule m1, HelicopterModule m2) => { return Vector3.Distance(m1.ColliderCenterWorld, damageIntersection).CompareTo(Vector3.Distance(m2.ColliderCenterWorld, damageIntersection)); });
                return ModuleCouldBeHitExplosion(lastExplosionDamagedModules, damageIntersection, explosionData);
            }
        }
        return false;
    }

    bool ModuleCouldBeHitExplosion(List<HelicopterModule> modules, Vector3 damageIntersection, ExplosionData explosionData)
    {
        // Keeps only the nearest module of each type. A module is dropped whenever a same-type
        // module is strictly closer, so two modules at an equal distance both survive.
        modules.RemoveAll((HelicopterModule m) => modules.Exists((HelicopterModule m2) => m2.moduleType == m.moduleType && Vector3.Distance(m2.ColliderCenterWorld, damageIntersection) < Vector3.Distance(m.ColliderCenterWorld, damageIntersection)));

        if (modules.Count > 0)
        {
            int numOfCrit = 0;
            // The mandatory crit count is truncated to an int, so a value of 1.7 gives one crit.
            if (explosionData.DamageMandatoryCrit > 0)
            {
                numOfCrit = (int)explosionData.DamageMandatoryCrit;
            }

            bool crit = false;

            if (numOfCrit > 0)
            {
                foreach (var module in modules)
                {
                    if (InCritState(module.moduleType, module.Damage))
                        continue;

                    // Adds the full crit amount on top of the existing damage, which always pushes
                    // the module past the crit threshold. Modules already critical are skipped and
                    // do not use up a crit.
                    AddDamageToModule(module, GetDamageForCrit(module.moduleType));
                    crit = true;
                    numOfCrit--;
                    if (numOfCrit <= 0)
                        break;
                }
            }
            else
            {
                // Chance that each module is damaged, capped at 0.5. Three modules give 1/3 each,
                // while one or two modules give 0.5.
                float percentagePerOne = Math.Min(0.5f, 1f / modules.Count);
                // DamagePercent scales the destroyed threshold; for example, 25 percent at a
                // threshold of 72 gives 18. Otherwise the raw OriginalDamage is used.
                float originalDamage = explosionData.DamagePercent > 0 ? moduleHealthDestroyed * explosionData.DamagePercent / 100 : explosionData.OriginalDamage;

                foreach (var module in modules)
                {
                    if (InCritState(module.moduleType, module.Damage))
                        continue;

                    if (module.fullDamageFromCollider)
                    {
                        // 1000 works as an "unset" distance. It is replaced by the nearest
                        // distance to the bounds of any non-null collider.
                        float colliderDistance = 1000;
                        foreach (var col in module.colliders)
                        {
                            if (col == null)
                                continue;
                            Vector3 closestPointOnBounds = col.ClosestPointOnBounds(damageIntersection);
                            float distance = Vector3.Distance(closestPointOnBounds, damageIntersection);

                            if (distance < colliderDistance)
                                colliderDistance = distance;
                        }
                        if (UnityEngine.Random.Range(0f, 1f) < percentagePerOne)
                        {
                            // Damage falls off linearly to zero at the blast radius. For example,
                            // 18 at distance 1 with radius 4 gives 18 * 0.75 = 13.5.
                            float dealtDamage = originalDamage * (1f - (colliderDistance / explosionData.DamageRadius));
                            AddDamageToModule(module, dealtDamage);
                            crit = true;
                        }

                        continue;
                    }

                    // The blast radius is subtracted first, so a module counts as reached when its
                    // heart is within the radius plus partialDamageRadius.
                    float distanceToModuleHeart = Vector3.Distance(damageIntersection, module.ModuleHeartWorld) - explosionData.DamageRadius;
                    float multiplierForDamage = 1f;

                    if (distanceToModuleHeart > module.partialDamageRadius)
                        continue;

                    multiplierForDamage = 1f;

                    if (UnityEngine.Random.Range(0f, 1f) < percentagePerOne)
                    {
                        float multiDist = distanceToModuleHeart - module.partialDamageRadius;
                        // multiDist is zero or negative here, so the factor is at least 1 and
                        // grows as the heart gets closer. For example, distance 5, radius 4 and
                        // partialDamageRadius 2 give multiDist -1, so damage is 18 * 1.25 / 2 =
                        // 11.25.
                        float dealtDamage = (originalDamage) * (1f - (multiDist / explosionData.DamageRadius)) / 2;

                        float distanceDamage = multiplierForDamage * dealtDamage;
                        AddDamageToModule(module, distanceDamage);
                        crit = true;
                    }
                }
            }
            return crit;
        }

        return false;
    }

    /// <summary>
    /// Returns false without damage for a critical module. A partial-damage module takes the bullet
    /// only if the hit point is within partialDamageRadius of its heart. A full-damage module
    /// always takes it unreduced.
    /// </summary>
    bool ModuleCouldBeHit(HelicopterModule module, Vector3 damageIntersection, float damage)
    {
        if (InCritState(module.moduleType, module.Damage)) //if crit then next
            return false;

        float multiplierForDamage = 1;

        if (!module.fullDamageFromCollider)
        {
            float distanceToModuleHeart = Vector3.Distance(damageIntersection, module.ModuleHeartWorld);
            if (distanceToModuleHeart > module.partialDamageRadius)
            {
                return false;
            }
            multiplierForDamage = 1;
            float dealtDamage = multiplierForDamage * damage;

            AddDamageToModule(module, dealtDamage);

            return true; //module was hit
        }
        AddDamageToModule(module, damage);

        return true; //module was hit
    }

    /// <summary>
    /// Checks the whole group for the given type. Any type outside the five known ones logs an
    /// error and returns false.
    /// </summary>
    private bool IsModuleCritical(HelicopterModule.HelicopterModuleType moduType)
    {
        switch (moduType)
        {
            case HelicopterModule.HelicopterModuleType.ROTOR: return IsModuleCritical(rotor);
            case HelicopterModule.HelicopterModuleType.TAIL: return IsModuleCritical(tail);
            case HelicopterModule.HelicopterModuleType.ENGINE: return IsModuleCritical(engines);
            case HelicopterModule.HelicopterModuleType.FUEL: return IsModuleCritical(fuel);
            case HelicopterModule.HelicopterModuleType.HYDRAULICS: return IsModuleCritical(hydraulics);
        }

        Debug.LogError("HelicopterModuleSystem.IsModuleTypeInDamagedState unknown moduleType = " + moduType);
        return false;
    }

    /// <summary>
    /// Compares the group's critical state before and after the damage, so a type is queued only on
    /// the transition. For engines and fuel, that transition happens when the last module in the
    /// group crosses the threshold.
    /// </summary>
    private void AddDamageToModule(HelicopterModule module, float damage)
    {
        bool wasCritical = IsModuleCritical(module.moduleType);

        module.AddDamage(damage);

        if (!wasCritical && IsModuleCritical(module.moduleType))
        {
            recentlyCriticalModule.Add(module.moduleType);
        }
    }

    /// <summary>
    /// The order is fixed rather than random: tail, then hydraulics, rotor, fuel and engines. Only
    /// the first group with any damage is repaired, and list groups have every module wiped. If
    /// nothing is damaged, nothing happens.
    /// </summary>
    public void FixRandomModule()
    {
        if (tail != null && IsModuleHasDamage(tail))
        {
            tail.WipeDamage();
        }
        else if (hydraulics != null && IsModuleHasDamage(hydraulics))
        {
            hydraulics.WipeDamage();
        }
        else if (rotor != null && IsModuleHasDamage(rotor))
        {
            rotor.ForEach((HelicopterModule m) => m.WipeDamage());
        }
        else if (fuel != null && IsModuleHasDamage(fuel))
        {
            fuel.ForEach((HelicopterModule m) => m.WipeDamage());
        }
        else if (engines != null && IsModuleHasDamage(engines))
        {
            engines.ForEach((HelicopterModule m) => m.WipeDamage());
        }
    }

    public bool HasRecentCriticalModules()
    {
        return recentlyCriticalModule.Count > 0;
    }

    /// <summary>
    /// Removes and returns the oldest queued type. Callers should check HasRecentCriticalModules
    /// first, because an empty queue logs an error and returns UNKNOWN.
    /// </summary>
    public HelicopterModule.HelicopterModuleType GetRecentCritical()
    {
        if (recentlyCriticalModule.Count > 0)
        {
            var type = recentlyCriticalModule[0];
            recentlyCriticalModule.RemoveAt(0);
            return type;
        }
        Debug.LogError("HelicopterModuleSystem.GetRecentCritical no recent critical!");
        return HelicopterModule.HelicopterModuleType.UNKNOWN;
    }
}
