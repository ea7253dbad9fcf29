/*
 * Tracks a helicopter's damageable parts and turns incoming hits into damage on them. Parts are
 * registered by type and by collider through AddModule. Prepare then sets the damage threshold
 * from the helicopter's HP and clears the queue of newly critical types. ReceiveDamage sends a
 * bullet to the parts on the struck collider, or an explosion to the nearest part of each type
 * within its radius. Each damage reading is compared with fixed fractions of the threshold, and
 * group types that turn critical are queued in order for GetRecentCritical to drain.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class HelicopterModuleSystem  {
    /// <summary>
    /// Engines, fuel and rotor can have several parts, and the group checks below treat them as a
    /// set.
    /// </summary>
    public List<HelicopterModule> engines =new List<HelicopterModule>();
    public List<HelicopterModule>fuel = new List<HelicopterModule>();
    public List<HelicopterModule> rotor = new List<HelicopterModule>();
    /// <summary>
    /// Tail and hydraulics hold one part each; registering a second one logs an error and replaces
    /// the first.
    /// </summary>
    public HelicopterModule tail;
    public HelicopterModule hydraulics;

    /// <summary>
    /// One collider can belong to several parts, so each key maps to every part registered with it.
    /// </summary>
    public Dictionary<Collider, List<HelicopterModule>> colliderToModule = new Dictionary<Collider, List<HelicopterModule>>();
    /// <summary>
    /// First-in, first-out queue of group types that turned critical through AddDamageToModule;
    /// GetRecentCritical removes from the front and Prepare empties it.
    /// </summary>
    public List<HelicopterModule.HelicopterModuleType> recentlyCriticalModule = new List<HelicopterModule.HelicopterModuleType>();

    /// <summary>
    /// Damage threshold that every band below is scaled by; it stays 75 until Prepare sets 72, 65
    /// or 58.
    /// </summary>
    private ObscuredFloat moduleHealthDestroyed = 75;

    /// <summary>
    /// Fractions of moduleHealthDestroyed where each type enters the first band; with a threshold
    /// of 72, an engine starts this band at 0.15 * 72 = 10.8 damage.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage1Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
        { HelicopterModule.HelicopterModuleType.ENGINE, 0.15f },
        { HelicopterModule.HelicopterModuleType.FUEL, 0.15f},
        { HelicopterModule.HelicopterModuleType.ROTOR, 0.15f },
        { HelicopterModule.HelicopterModuleType.TAIL, 0.2f },
        { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.2f },
    };
    /// <summary>
    /// Start of the second band; for an engine at a threshold of 72 this is 0.28 * 72 = 20.16,
    /// which is also where the first band ends.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage2Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
        { HelicopterModule.HelicopterModuleType.ENGINE, 0.28f },
        { HelicopterModule.HelicopterModuleType.FUEL, 0.28f},
        { HelicopterModule.HelicopterModuleType.ROTOR, 0.30f },
        { HelicopterModule.HelicopterModuleType.TAIL, 0.40f },
        { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.36f },
    };
    /// <summary>
    /// Critical level; for an engine at a threshold of 72 this is 0.55 * 72 = 39.6 damage, and
    /// critical parts take no further hit damage.
    /// </summary>
    public static Dictionary<HelicopterModule.HelicopterModuleType, float> critStateTable = new Dictionary<HelicopterModule.HelicopterModuleType, float>() {
        { HelicopterModule.HelicopterModuleType.ENGINE, 0.55f },
        { HelicopterModule.HelicopterModuleType.FUEL, 0.55f},
        { HelicopterModule.HelicopterModuleType.ROTOR, 0.60f },
        { HelicopterModule.HelicopterModuleType.TAIL, 0.8f },
        { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.73f },
    };
    /// <summary>
    /// Scratch list reused by each explosion and cleared before use; ModuleCouldBeHitExplosion also
    /// prunes it in place.
    /// </summary>
    private List<HelicopterModule> lastExplosionDamagedModules = new List<HelicopterModule>();

    /// <summary>
    /// Files the part under its type, then indexes its non-null colliders so that ReceiveDamage can
    /// find it from a collider.
    /// </summary>
    public void AddModule(HelicopterModule module) {
        switch (module.moduleType) {
            case HelicopterModule.HelicopterModuleType.ENGINE :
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

        foreach (var collider in module.colliders) {
            if (collider == null) {
                continue;
            }

            if (colliderToModule.ContainsKey(collider)) {
                colliderToModule[collider].Add(module);
            } else {
                var colliderModules = new List<HelicopterModule>();
                colliderModules.Add(module);
                colliderToModule.Add(collider, colliderModules);
            }
        }

        // Keeps engines ordered by ascending local x of their collider centre, re-sorting after
        // every add.
        if (engines.Count > 1) {
            engines.Sort((e1, e2) => e1.ColliderCenterRelative.x.CompareTo(e2.ColliderCenterRelative.x));
        }
    }

    /// <summary>
    /// Call before damage is applied: a lower HP lowers the threshold, so every band is reached
    /// with less damage. HP 85 gives 72, HP 60 gives 65 and HP 59 gives 58.
    /// </summary>
    public void Prepare(float helicopterHP) {
        recentlyCriticalModule.Clear();

        if (helicopterHP >= 80) {
            moduleHealthDestroyed = 72;
        } else if (helicopterHP >= 60) {
            moduleHealthDestroyed = 65;
        } else {
            moduleHealthDestroyed = 58;
        }
    }



    /// <summary>
    /// True if hydraulics, tail or any rotor part has reached the full threshold, or if every
    /// engine or every fuel part has. Later checks are skipped once one check matches.
    /// </summary>
    public bool HasDestroyedModules() {
        var anyEnginesDestroyed = false;
        if (hydraulics!=null && hydraulics.Damage >= moduleHealthDestroyed) {
            anyEnginesDestroyed = true;
        }

        if (anyEnginesDestroyed == false) {
            if (rotor.Count > 0 && rotor.Exists(em => em.Damage >= moduleHealthDestroyed)) {
                anyEnginesDestroyed = true;
            }
        }

        if (anyEnginesDestroyed == false) {
            if (tail != null && tail.Damage >= moduleHealthDestroyed) {
                anyEnginesDestroyed = true;
            }
        }

        if (anyEnginesDestroyed == false) {
            // A lone destroyed engine is not enough; all registered engines must be at or above
            // the threshold.
            if (engines.Count > 0 && engines.FindAll(em => em.Damage >= moduleHealthDestroyed).Count == engines.Count) {
                anyEnginesDestroyed = true;
            }
        }

        if (anyEnginesDestroyed == false) {
            if (fuel.Count > 0 && fuel.FindAll(em => em.Damage >= moduleHealthDestroyed).Count == fuel.Count) {
                anyEnginesDestroyed = true;
            }
        }

        return anyEnginesDestroyed;
    }

    /// <summary>
    /// Counts critical groups out of five: hydraulics, rotor, tail, engines and fuel. Each list
    /// group counts only when all of its parts are critical.
    /// </summary>
    public int GetAmountOfCritedModules() {
        int c = 0;

        if (IsModuleCritical(hydraulics)) {
            c++;
        }
        if (IsModuleCritical(rotor)) {
            c++;
        }
        if (IsModuleCritical(tail)) {
            c++;
        }
        if (IsModuleCritical(engines)) {
            c++;
        }
        if (IsModuleCritical(fuel)) {
            c++;
        }

        return c;
    }

    /// <summary>
    /// Strictly greater than the given amount, so with the default of 0 any positive damage counts.
    /// </summary>
    public bool IsModuleHasDamage(HelicopterModule module, float amountOfDamage = 0) {
        return module != null && module.Damage > amountOfDamage;
    }

    public bool IsModuleHasDamage (List<HelicopterModule> moduleList, float amountOfDamage = 0) {
        return moduleList != null && moduleList.Exists(m => m.Damage > amountOfDamage);
    }

    /// <summary>
    /// Compares the part's damage with its crit fraction of the threshold; the amountOfDamage
    /// argument plays no part in the result.
    /// </summary>
    public bool IsModuleCritical(HelicopterModule module, float amountOfDamage = 0) {
        return module != null && InCritState(module.moduleType, module.Damage);
    }

    /// <summary>
    /// An empty list is not critical; otherwise every part must be critical.
    /// </summary>
    public bool IsModuleCritical(List<HelicopterModule> moduleList) {
        return moduleList != null && moduleList.Count > 0 && moduleList.FindAll(m => InCritState(m.moduleType, m.Damage)).Count == moduleList.Count;
    }

    public bool IsModuleHit(HelicopterModule module) {
        return module != null && InDamageGap(module.moduleType, module.Damage);
    }

    /// <summary>
    /// Uses the first band. Rotor groups match if any part is in that band. Other groups match if
    /// any part is in the second band or beyond, or if all parts are in the first band.
    /// </summary>
    public bool IsModuleHit(List<HelicopterModule> moduleList) {
        if (moduleList == null || moduleList.Count == 0) {
            return false;
        }

        // The group's kind is read from the first element alone, so the rotor rule applies only
        // when the list starts with a rotor part.
        if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR) {
            return IsAnyModuleInDamagedState(moduleList);
        }

        return IsAnyModuleCriticalOrAllInDamagedState(moduleList);
    }

    private bool IsAnyModuleCriticalOrAllInDamagedState( List<HelicopterModule> moduleList) {
        return moduleList.Exists(m => IsModuleDamaged(m)) || moduleList.FindAll(m => IsModuleHit(m)).Count == moduleList.Count;
    }

    private bool IsAnyModuleInDamagedState(
            List<HelicopterModule> moduleList) {
        return moduleList.Exists(m => IsModuleHit(m));
    }

    public bool IsModuleDamaged(HelicopterModule module) {
        return module != null && InCriticalGap(module.moduleType, module.Damage);
    }

    /// <summary>
    /// Second band or beyond: any part counts for rotor groups, while other groups need all parts
    /// there.
    /// </summary>
    public bool IsModuleDamaged(List<HelicopterModule> moduleList) {
        if (moduleList == null || moduleList.Count == 0) {
            return false;
        }

        if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR) {
            return IsAnyModuleInCriticalState(moduleList);
        }

        return IsAllModulesInCriticalState(moduleList);
    }

    private bool IsAllModulesInCriticalState( List<HelicopterModule> moduleList) {
        return moduleList.FindAll(m => IsModuleDamaged(m)).Count == moduleList.Count;
    }

    private bool IsAnyModuleInCriticalState( List<HelicopterModule> moduleList) {
        return moduleList.Exists(m => IsModuleDamaged(m));
    }

    private float GetStage1Percent(HelicopterModule.HelicopterModuleType type) {
        return stage1Table[type];
    }

    private float GetStage2Percent(HelicopterModule.HelicopterModuleType type) {
        return stage2Table[type];
    }

    private float GetCritPercent(HelicopterModule.HelicopterModuleType type) {
        return critStateTable[type];
    }

    /// <summary>
    /// Damage needed to reach critical from zero, for example 0.73 * 65 = 47.45 for hydraulics at a
    /// threshold of 65.
    /// </summary>
    private float GetDamageForCrit(HelicopterModule.HelicopterModuleType type) {
        return GetCritPercent(type) * moduleHealthDestroyed;
    }

    /// <summary>
    /// Half-open interval: with a threshold of 72 a tail sits here from 14.4 up to but not
    /// including 28.8, and InCriticalGap takes over at 28.8.
    /// </summary>
    private bool InDamageGap(HelicopterModule.HelicopterModuleType type, float dam) {
        return GetStage1Percent(type) * moduleHealthDestroyed <= dam && dam < GetStage2Percent(type) * moduleHealthDestroyed;
    }

    private bool InCriticalGap(HelicopterModule.HelicopterModuleType type, float dam) {
        return dam >= GetStage2Percent(type) * moduleHealthDestroyed;
    }

    private bool InCritState(HelicopterModule.HelicopterModuleType type, float dam) {
        return dam >= GetCritPercent(type) * moduleHealthDestroyed;
    }

    /// <summary>
    /// Returns true only if some part's damage was changed. Bullet-calibre hits go only to the
    /// parts on the collider whose instance ID matches, and an ID of 0 does nothing. Any other hit
    /// is treated as an explosion that can reach parts on several colliders.
    /// </summary>
    public bool ReceiveDamage(float damage, int colliderId, Vector3 damageIntersection, ExplosionData explosionData) {
        if (HitLocalDetector.IsBulletCalibre(explosionData)) {
             if (colliderId != 0) {
                // Stops at the first collider with a matching ID and returns that result, even if
                // no part on it was damaged.
                foreach (var collider in colliderToModule.Keys) {
                    if (collider.GetInstanceID() == colliderId) {
                        var anyDamaged = false;
                        foreach (var module in colliderToModule[collider]) {
                            // Every part on the collider gets its own chance at damage; the flag
                            // only records whether any of them took it.
                            var couldBeHit = ModuleCouldBeHit(module, damageIntersection, damage);
                            if (couldBeHit) {
                                anyDamaged = true;
                            }
                        }

                        return anyDamaged;
                    }
                }
            }
        } else {   
            lastExplosionDamagedModules.Clear(); 
            foreach (var collider in colliderToModule.Keys) {
                var dist = Vector3.Distance(collider.ClosestPointOnBounds(damageIntersection), damageIntersection);
                // A collider counts when the closest point of its bounds is strictly nearer than
                // DamageRadius; each part is added once even if several of its colliders qualify.
                if (dist < explosionData.DamageRadius) {
                    foreach (var module in colliderToModule[collider]) {
                        if (!lastExplosionDamagedModules.Contains(module)) {
                            lastExplosionDamagedModules.Add(module);
                        }
                    }
                }
            }

            if (lastExplosionDamagedModules.Count > 0) {
                // Sorts by distance from each part's collider centre to the blast point, so
                // mandatory crits go to the nearest parts first.
                lastExplosionDamagedModules.Sort((m1, m2) => Vector3.Distance(m1.ColliderCenterWorld, damageIntersection).CompareTo(Vector3.Distance(m2.ColliderCenterWorld, damageIntersection)));
                return ModuleCouldBeHitExplosion(lastExplosionDamagedModules, damageIntersection, explosionData);
            }
        }
        
        return false;
    }

    private bool ModuleCouldBeHitExplosion(List<HelicopterModule> modules, Vector3 damageIntersection, ExplosionData explosionData) {
        // Drops any part that has a strictly nearer part of the same type, which leaves the
        // nearest part of each type; parts tied at the same distance both stay.
        modules.RemoveAll(m => modules.Exists(m2 => m2.moduleType == m.moduleType && Vector3.Distance(m2.ColliderCenterWorld, damageIntersection)< Vector3.Distance(m.ColliderCenterWorld, damageIntersection)));
        if (modules.Count > 0) {
            var mandatoryCrit = 0;
            if (explosionData.DamageMandatoryCrit>0) {
                mandatoryCrit = explosionData.DamageMandatoryCrit;
            }
            var couldBeHitAny = false;
            // Mandatory mode skips the random roll. Each non-critical part, nearest first, takes
            // an amount equal to its crit level until the count runs out, so a count of 2 reaches
            // at most two parts.
            if (mandatoryCrit > 0) {
                foreach (var module in modules) {
                    if (!InCritState(module.moduleType, module.Damage)) {
                        AddDamageToModule(module, GetDamageForCrit(module.moduleType));
                        couldBeHitAny = true;
                        mandatoryCrit -= 1;
                        if (mandatoryCrit <= 0) {
                            break;
                        }
                    }
                }
            } else {
                // Each part gets the same hit probability: 0.5 when one or two parts remain, 0.25
                // with four, and 0.2 with five.
                var chance = System.Math.Min(0.5f, 1f / modules.Count);
                
                // With a DamagePercent of 50 and a threshold of 72, the full damage is 72 * 50 /
                // 100 = 36; otherwise the explosion's raw damage is used.
                var fullDmg = explosionData.DamagePercent > 0 ? moduleHealthDestroyed * explosionData.DamagePercent / 100
                        : explosionData.OriginalDamage;

                foreach (var module in modules) {
                    if (!InCritState(module.moduleType, module.Damage)) {
                        if (module.fullDamageFromCollider) {
                            // Nearest bounds distance over the part's live colliders. At least one
                            // collider put the part in the list from within DamageRadius, so the
                            // falloff below stays above zero for it.
                            var minDistanceToCollider = 1000f;
                            foreach (var collider in module.colliders) {
                                if (collider == null) {
                                    continue;
                                }
                                var colliderDistance = Vector3.Distance(collider.ClosestPointOnBounds(damageIntersection), damageIntersection);
                                if (colliderDistance< minDistanceToCollider) {
                                    minDistanceToCollider = colliderDistance;
                                }
                            }

                            var isNear = Random.Range(0f, 1f) < chance;
                            if (isNear) {
                                // Linear falloff to the nearest collider: with a full damage of
                                // 36, a radius of 5 and a distance of 2, this gives 36 * (1 - 2 /
                                // 5) = 21.6.
                                var damage = fullDmg * (1 - minDistanceToCollider / explosionData.DamageRadius);
                                AddDamageToModule(module, damage);
                                couldBeHitAny = true;
                            }
                        } else {
                            // Distance to the part's centre minus the blast radius, which is
                            // negative when the centre lies inside the blast.
                            var distanceFromModuleHeart = Vector3.Distance(damageIntersection, module.ModuleHeartWorld) - explosionData.DamageRadius;
                            var percent = 1f;
                            if (distanceFromModuleHeart <= module.partialDamageRadius) {
                                percent = 1;

                                var isNear = Random.Range(0f, 1f) < chance;
                                if (isNear) {
                                    var extraRadius = distanceFromModuleHeart- module.partialDamageRadius;
                                    // extraRadius is zero or less here, so damage is at least half
                                    // of fullDmg. A centre 6 away, a radius of 5 and a
                                    // partialDamageRadius of 3 give d = 1 and extra = -2, so the
                                    // damage is 36 * 1.4 / 2 = 25.2.
                                    var damage = fullDmg * (1 - extraRadius / (explosionData.DamageRadius)) / 2f;
                                    var damageResult = percent * damage;
                                    AddDamageToModule(module, damageResult);
                                    couldBeHitAny = true;
                                }
                            }
                        }
                    }
                }
            }

            return couldBeHitAny;
        }
        return false;
    }

    /// <summary>
    /// Bullet path: critical parts are skipped. A part not set to full collider damage is hit only
    /// if the impact is within partialDamageRadius of its centre, and any part that is hit takes
    /// the whole bullet damage.
    /// </summary>
    private bool ModuleCouldBeHit(HelicopterModule module, Vector3 damageIntersection, float damage) {
        if (InCritState(module.moduleType, module.Damage)) {
            return false;
        }
        if (!module.fullDamageFromCollider) {
            var distance = Vector3.Distance(damageIntersection, module.ModuleHeartWorld);
            
            if (distance > module.partialDamageRadius) {
                return false;
            }

            var percent = 1f;
            var damageResult = percent * damage;
            AddDamageToModule(module, damageResult);
            return true;
        }

        AddDamageToModule(module, damage);
        return true;
    }

    /// <summary>
    /// Checks a whole group's critical state by type; a type without a case logs an error and
    /// returns false.
    /// </summary>
    private bool IsModuleCritical(HelicopterModule.HelicopterModuleType moduType) {
        switch (moduType) {
            case HelicopterModule.HelicopterModuleType.ROTOR:
                return IsModuleCritical(rotor);
            case HelicopterModule.HelicopterModuleType.TAIL:
                return IsModuleCritical(tail);
            case HelicopterModule.HelicopterModuleType.ENGINE:
                return IsModuleCritical(engines);
            case HelicopterModule.HelicopterModuleType.FUEL:
                return IsModuleCritical(fuel);
            case HelicopterModule.HelicopterModuleType.HYDRAULICS:
                return IsModuleCritical(hydraulics);
        }

        Debug.LogError("HelicopterModuleSystem.IsModuleTypeInDamagedState unknown moduleType = "+ moduType);
        return false;
    }

    /// <summary>
    /// The group state is read before and after the damage, so a type is queued only when its group
    /// turns critical. For two engines, the first one reaching critical queues nothing, and ENGINE
    /// is queued when the second follows.
    /// </summary>
    private void AddDamageToModule(HelicopterModule module, float damage) {
        var stateBefore = IsModuleCritical(module.moduleType);
        module.AddDamage(damage);
        if (!stateBefore) {
            if (IsModuleCritical(module.moduleType)) {
                recentlyCriticalModule.Add(module.moduleType);
            }
        }
    }

    /// <summary>
    /// Repairs the first group with any damage in a fixed order: tail, hydraulics, rotor, fuel,
    /// then engines. Every part in that group is cleared, and at most one group is repaired per
    /// call.
    /// </summary>
    public void FixRandomModule() {
        if (tail != null && IsModuleHasDamage(tail)) {
            tail.WipeDamage();
        } else if (hydraulics != null && IsModuleHasDamage(hydraulics)) {
            hydraulics.WipeDamage();
        } else if (rotor != null && IsModuleHasDamage(rotor)) {
            rotor.ForEach(m => m.WipeDamage());
        } else if (fuel != null && IsModuleHasDamage(fuel)) {
            fuel.ForEach(m => m.WipeDamage());
        } else if (engines != null && IsModuleHasDamage(engines)) {
            engines.ForEach(m => m.WipeDamage());
        }
    }

    public bool HasRecentCriticalModules() {
        return recentlyCriticalModule.Count > 0;
    }

    /// <summary>
    /// Takes the oldest queued type; on an empty queue it logs an error and returns UNKNOWN, so
    /// check HasRecentCriticalModules first.
    /// </summary>
    public HelicopterModule.HelicopterModuleType GetRecentCritical() {
        if (recentlyCriticalModule.Count > 0) {
            var module = recentlyCriticalModule[0];
            recentlyCriticalModule.RemoveAt(0);
            return module;
        }
        Debug.LogError("HelicopterModuleSystem.GetRecentCritical no recent critical!");
        return HelicopterModule.HelicopterModuleType.UNKNOWN;
    }
}
