/*
 * Tracks damage to the local helicopter as hits counted against a maximum, alongside a per-module
 * damage model for engines, fuel, rotor, tail and hydraulics that Awake builds from the collision
 * model's children. Particle bullets and explosion messages both feed TakeDamage, which lets the
 * module model absorb collider-targeted hits, adds hits, reports to HUD, network and combat log,
 * and decides death by health or by a destroyed module. Physical collisions add hits as a fraction
 * of the maximum, chosen by layer, landing state and speed; once dead, they only trigger one-time
 * first-impact messages. Landing-module touch messages are counted to send LandingStarted, and a
 * repeating bounds check kills outside the kill bounds and raises warning-zone events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Expects a ModelBehaviour on the same GameObject and a "Body" child carrying EnhancedSoundWhenHit
/// and EnhancedLandingCenter; Awake dereferences all of them without null checks.
/// </summary>
public class HitLocalDetectorTrick : MonoBehaviour
{
    /// <summary>
    /// Written only by Awake and CheckMapBounds; readers see the current warning state, and the
    /// static events report its transitions.
    /// </summary>
    public bool IsInWarningBounds
    {
        get { return _IsInWarningBounds; }
        private set
        {
            // Comparing before assigning makes the enter and exit events fire once per transition,
            // even though CheckMapBounds writes this every half second.
            if (_IsInWarningBounds != value)
            {
                _IsInWarningBounds = value;

                if(value)
                    OnDangerZoneEntered?.Invoke();
                else
                    OnDangerZoneExited?.Invoke();
            }
        }
    }

    /// <summary>
    /// Holds modules grouped by type. Tail and hydraulics are single slots and the other types are
    /// lists. Every threshold is a fraction of moduleHealthDestroyed, so the same damage value can
    /// move a module between bands when Prepare changes that base.
    /// </summary>
    public class HelicopterModuleSystem
    {
        public List<HelicopterModule> engines = new List<HelicopterModule>();
        public List<HelicopterModule> fuel = new List<HelicopterModule>();
        public List<HelicopterModule> rotor = new List<HelicopterModule>();
        public HelicopterModule tail;
        public HelicopterModule hydraulics;
        /// <summary>
        /// One collider may carry several modules; ReceiveDamage then applies the same hit to each
        /// module in the list.
        /// </summary>
        public Dictionary<Collider, List<HelicopterModule>> colliderToModule = new Dictionary<Collider, List<HelicopterModule>>();
        
        /// <summary>
        /// Lower edge of the "hit" band checked by InDamageGap. With moduleHealthDestroyed 72, an
        /// engine enters it at 0.15 * 72 = 10.8 damage.
        /// </summary>
        public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage1Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>()
        {
            { HelicopterModule.HelicopterModuleType.ENGINE, 0.15f },
            { HelicopterModule.HelicopterModuleType.FUEL, 0.15f },
            { HelicopterModule.HelicopterModuleType.ROTOR, 0.15f },
            { HelicopterModule.HelicopterModuleType.TAIL, 0.2f },
            { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.2f }
        };
        
        /// <summary>
        /// Upper edge of the "hit" band and lower edge of the "damaged" band. With base 72, an
        /// engine moves on at 0.28 * 72 = 20.16, a tail at 28.8.
        /// </summary>
        public static Dictionary<HelicopterModule.HelicopterModuleType, float> stage2Table = new Dictionary<HelicopterModule.HelicopterModuleType, float>()
        {
            { HelicopterModule.HelicopterModuleType.ENGINE, 0.28f },
            { HelicopterModule.HelicopterModuleType.FUEL, 0.28f },
            { HelicopterModule.HelicopterModuleType.ROTOR, 0.30f },
            { HelicopterModule.HelicopterModuleType.TAIL, 0.40f },
            { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.36f }
        };
        
        /// <summary>
        /// Crit threshold. With base 72, an engine turns critical at 39.6 and a tail at 57.6;
        /// critical modules are skipped by every damage path below.
        /// </summary>
        public static Dictionary<HelicopterModule.HelicopterModuleType, float> critStateTable = new Dictionary<HelicopterModule.HelicopterModuleType, float>()
        {
            { HelicopterModule.HelicopterModuleType.ENGINE, 0.55f },
            { HelicopterModule.HelicopterModuleType.FUEL, 0.55f },
            { HelicopterModule.HelicopterModuleType.ROTOR, 0.6f },
            { HelicopterModule.HelicopterModuleType.TAIL, 0.8f },
            { HelicopterModule.HelicopterModuleType.HYDRAULICS, 0.73f }
        };

        /// <summary>
        /// Queue of module types whose whole group has just become critical. AddDamageToModule
        /// appends, GetRecentCritical removes from the front and Prepare clears it; a type can
        /// appear again if its group recovers and crosses the threshold once more.
        /// </summary>
        public List<HelicopterModule.HelicopterModuleType> recentlyCriticalModule = new List<HelicopterModule.HelicopterModuleType>();

        /// <summary>
        /// Damage at which a module counts as destroyed in HasDestroyedModules and the base that
        /// every table fraction multiplies; 75 holds only until Prepare sets 72, 65 or 58.
        /// </summary>
        private ObscuredFloat moduleHealthDestroyed = 75;

        private List<HelicopterModule> lastExplosionDamagedModules = new List<HelicopterModule>();
        
        /// <summary>
        /// Sorts a module into its type slot. A second tail or hydraulics module is logged and
        /// replaces the first, so the last one added is kept; unknown types are logged but their
        /// colliders are still indexed.
        /// </summary>
        public void AddModule(HelicopterModule module)
        {
            var moduleType = module.moduleType;
            switch (moduleType)
            {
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
                    if (tail != null) Debug.LogError($"HelicopterModuleSystem: duplicate module of type {module.moduleType} on module {module.name}");
                    tail = module;
                    break;
                case HelicopterModule.HelicopterModuleType.HYDRAULICS:
                    if (hydraulics != null) Debug.LogError($"HelicopterModuleSystem: duplicate module of type {module.moduleType} on module {module.name}");
                    hydraulics = module;
                    break;
                default:
                    Debug.LogError($"HelicopterModuleSystem: unknown module type on {module.name}");
                    break;
            }

            // Null colliders are skipped. A collider already present gets this module appended,
            // which builds the shared-collider lists that ReceiveDamage walks.
            foreach (var col in module.colliders)
            {
                if (col == null)
                {
                    continue;
                }
                if (colliderToModule.ContainsKey(col))
                {
                    colliderToModule[col].Add(module);
                }
                else
                {
                    var list = new List<HelicopterModule>();
                    list.Add(module);
                    colliderToModule.Add(col, list);
                }
            }
            
            // Re-sorted after every add, so the engines list stays ordered by ascending x of
            // ColliderCenterRelative, whatever order the hierarchy had.
            if(engines.Count > 1)
                engines.Sort((e1, e2)=>e1.ColliderCenterRelative.x.CompareTo(e2.ColliderCenterRelative.x));
        }

        /// <summary>
        /// Picks the destroyed threshold from the helicopter's maximum health and empties the
        /// recent-critical queue. Example: max 100 gives 72, max 70 gives 65 and max 40 gives 58,
        /// so a weaker airframe loses modules at lower damage.
        /// </summary>
        public void Prepare(float helicopterHP)
        {
            recentlyCriticalModule.Clear();
            if (helicopterHP >= 80f)
            {
                moduleHealthDestroyed = 72;
            }
            else if (helicopterHP >= 60f)
            {
                moduleHealthDestroyed = 65;
            }
            else
            {
                moduleHealthDestroyed = 58;
            }
        }

        /// <summary>
        /// A single destroyed part is enough for hydraulics, tail or any rotor blade, while engines
        /// and fuel need every module in the list destroyed. Empty lists and missing slots are
        /// passed over. The check compares raw Damage against moduleHealthDestroyed, not against
        /// the crit table.
        /// </summary>
        public bool HasDestroyedModules()
        {
            var result = false;
            
            if (!result && hydraulics != null && hydraulics.Damage >= moduleHealthDestroyed)
            {
                result = true;
            }
            
            if (!result && rotor.Count > 0 && rotor.Exists(em => em.Damage >= moduleHealthDestroyed))
            {
                result = true;
            }

            if (!result && tail != null && tail.Damage >= moduleHealthDestroyed)
            {
                result = true;
            }
            
            // Example with base 72: engines at 80 and 30 damage give one of two destroyed, so this
            // check does not trigger.
            if (!result && engines.Count > 0 && engines.FindAll(em => em.Damage >= moduleHealthDestroyed).Count == engines.Count)
            {
                result = true;
            }
            
            if (!result && fuel.Count > 0 && fuel.FindAll(em => em.Damage >= moduleHealthDestroyed).Count == fuel.Count)
            {
                result = true;
            }
            
            return result;
        }

        /// <summary>
        /// Counts groups rather than modules, so the result ranges from 0 to 5; list groups count
        /// only when every member is critical.
        /// </summary>
        public int GetAmountOfCritedModules()
        {
            var amountOfDamaged = 0;
            
            if (IsModuleCritical(hydraulics))
                amountOfDamaged++;
            
            if (IsModuleCritical(rotor))
                amountOfDamaged++;
            
            if (IsModuleCritical(tail))
                amountOfDamaged++;
            
            if (IsModuleCritical(engines))
                amountOfDamaged++;
            
            if (IsModuleCritical(fuel))
                amountOfDamaged++;

            return amountOfDamaged;
        }
        
        
        /// <summary>
        /// Strictly greater than the threshold; the default of 0 makes any positive damage count.
        /// </summary>
        public bool IsModuleHasDamage(HelicopterModule module, float amountOfDamage = 0)
        {
            return module != null && module.Damage > amountOfDamage;
        }
        
        public bool IsModuleHasDamage(List<HelicopterModule> moduleList, float amountOfDamage = 0)
        {
            return (moduleList != null && moduleList.Exists(m => m.Damage > amountOfDamage));
        }
        
        /// <summary>
        /// Compares the module's Damage against its type's crit fraction of moduleHealthDestroyed;
        /// a null module is never critical.
        /// </summary>
        public bool IsModuleCritical(HelicopterModule module, float amountOfDamage = 0)
        {
            return module != null && InCritState(module.moduleType, module.Damage);
        }
        
        /// <summary>
        /// A list group is critical only when the filtered count equals the list size, that is when
        /// every module in it is critical.
        /// </summary>
        public bool IsModuleCritical(List<HelicopterModule> moduleList)
        {
            return (moduleList != null && moduleList.FindAll(m => InCritState(m.moduleType, m.Damage)).Count == moduleList.Count);
        }
        
        /// <summary>
        /// True only inside the half-open band from stage1 up to stage2; a module past stage2 is
        /// "damaged" rather than "hit".
        /// </summary>
        public bool IsModuleHit(HelicopterModule module)
        {
            return module != null && InDamageGap(module.moduleType, module.Damage);
        }
        
        /// <summary>
        /// Rotor blades count as hit when any one is in the hit band. Other groups count when any
        /// member is past stage2, or when all members are in the hit band. Example for two engines:
        /// one past stage2 gives true; one in the band and one untouched gives false.
        /// </summary>
        public bool IsModuleHit(List<HelicopterModule> moduleList)
        {
            if (moduleList == null || moduleList.Count == 0)
            {
                return false;
            }

            var result = true;

            // The group type comes from the first element, which works because AddModule puts only
            // one type into each list.
            if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR)
            {
                result = IsAnyModuleInDamagedState(moduleList);
            }
            else
            {
                result = IsAnyModuleCriticalOrAllInDamagedState(moduleList);
            }
            
            return result;
        }
        
        private bool IsAnyModuleCriticalOrAllInDamagedState(List<HelicopterModule> moduleList)
        {
            return moduleList.Exists(m => IsModuleDamaged(m)) || moduleList.FindAll(m => IsModuleHit(m)).Count == moduleList.Count;
        }
        
        private bool IsAnyModuleInDamagedState(List<HelicopterModule> moduleList)
        {
            return moduleList.Exists(m => IsModuleHit(m));
        }
        
        /// <summary>
        /// Has no upper bound, so a critical module also counts as damaged.
        /// </summary>
        public bool IsModuleDamaged(HelicopterModule module)
        {
            return module != null && InCriticalGap(module.moduleType, module.Damage);
        }
        
        /// <summary>
        /// Rotor again needs only one blade, other groups need every member, which mirrors the
        /// split in the list form of IsModuleHit.
        /// </summary>
        public bool IsModuleDamaged(List<HelicopterModule> moduleList)
        {
            if (moduleList == null || moduleList.Count == 0)
            {
                return false;
            }

            var result = false;

            if (moduleList[0].moduleType == HelicopterModule.HelicopterModuleType.ROTOR)
            {
                result = IsAnyModuleInCriticalState(moduleList);
            }
            else
            {
                result = IsAllModulesInCriticalState(moduleList);
            }
            
            return result;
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
        
        /// <summary>
        /// Absolute damage that puts a module at the crit threshold, e.g. 0.8 * 72 = 57.6 for a
        /// tail. The explosion path adds this on top of existing damage.
        /// </summary>
        private float GetDamageForCrit(HelicopterModule.HelicopterModuleType type)
        {
            return GetCritPercent(type) * moduleHealthDestroyed;
        }

        /// <summary>
        /// Both edges scale with moduleHealthDestroyed. Example with base 65 for hydraulics: 13 up
        /// to but not including 23.4.
        /// </summary>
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
        /// Only hits that name a collider can reach modules; colliderId 0 returns false, so
        /// TakeDamage books the whole hit on the health path. Colliders are found by a linear scan
        /// over instance IDs.
        /// </summary>
        public bool ReceiveDamage(float damage, int colliderId, Vector3 damageIntersection, ExplosionData explosionData)
        {
            if (colliderId != 0)
            {
                foreach (var collider in colliderToModule.Keys)
                {
                    if (collider.GetInstanceID() == colliderId)
                    {
                        // Every module sharing the collider is tried, and the result is true if at
                        // least one took damage; the scan stops at the first matching collider.
                        var result = false;
                        foreach (var module in colliderToModule[collider])
                        {
                            if (ModuleCouldBeHit(module, damageIntersection, damage))
                                result = true;
                        }

                        return result;
                    }
                }
            }

            // too far or projectile
            return false;
        }

        /// <summary>
        /// The RemoveAll mutates the caller's list: a module is dropped whenever another of the
        /// same type lies strictly closer to the blast point, so each type keeps only its nearest
        /// module, or several if they are tied.
        /// </summary>
        private bool ModuleCouldBeHitExplosion(List<HelicopterModule> modules, Vector3 damageIntersection, ExplosionData explosionData)
        {
            // remove duplicated by distance
            modules.RemoveAll(m => modules.Exists(m2 => m2.moduleType == m.moduleType && Vector3.Distance(m2.ColliderCenterWorld, damageIntersection) < Vector3.Distance(m.ColliderCenterWorld, damageIntersection)));
            if (modules.Count > 0) 
            {
                // Mandatory crits override distance falloff: each non-critical module in list
                // order is pushed straight to its crit damage until the counter runs out.
                var damageMandatoryCritCounter = 0;
                if (explosionData.DamageMandatoryCrit > 0)
                {
                    damageMandatoryCritCounter = explosionData.DamageMandatoryCrit;
                }

                var result = false;

                if (damageMandatoryCritCounter > 0)
                {
                    foreach (var module in modules)
                    {
                        if (InCritState(module.moduleType, module.Damage))
                        {
                            continue;
                        }
                        AddDamageToModule(module, GetDamageForCrit(module.moduleType));
                        result = true;
                        damageMandatoryCritCounter--;
                        if (damageMandatoryCritCounter <= 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Chance that each module is damaged, capped at one half. One module gives
                    // 0.5, four modules give 0.25 each.
                    var randomHit = Math.Min(0.5f, 1f / modules.Count);
                    // A percent-based blast scales with moduleHealthDestroyed rather than with the
                    // projectile, e.g. 20 percent at base 72 gives 14.4; otherwise the blast's
                    // original damage is used.
                    var damage = explosionData.DamagePercent > 0 ? moduleHealthDestroyed * explosionData.DamagePercent / 100 : explosionData.OriginalDamage;
                    foreach (var module in modules)
                    {
                        if (InCritState(module.moduleType, module.Damage))
                        {
                            continue;
                        }
                        if (module.fullDamageFromCollider)
                        {
                            // Starts far out so the first collider always replaces it;
                            // ClosestPointOnBounds returns the point itself when the blast is
                            // inside the bounds, giving distance 0 and full damage.
                            var minDist = 1000f;
                            foreach (var col in module.colliders)
                            {
                                var dist = Vector3.Distance(col.ClosestPointOnBounds(damageIntersection), damageIntersection);
                                if (dist < minDist)
                                {
                                    minDist = dist;
                                }
                            }
                            if (Random.Range(0f, 1f) < randomHit)
                            {
                                // Linear falloff to the blast edge, e.g. damage 14.4, nearest
                                // bound 1 unit away and radius 4 give 14.4 * 0.75 = 10.8.
                                var finalDamage = damage * (1f - minDist / explosionData.DamageRadius);
                                AddDamageToModule(module, finalDamage);
                                result = true;
                            }
                        }
                        else
                        {
                            // Distance from the module heart to the blast's outer edge, so modules
                            // up to partialDamageRadius beyond that edge can still be reached.
                            var dist = Vector3.Distance(damageIntersection, module.ModuleHeartWorld) - explosionData.DamageRadius;
                            var distPercent = 1f;
                            if (dist <= module.partialDamageRadius)
                            {
                                distPercent = 1f;
                                if (Random.Range(0f, 1f) < randomHit)
                                {
                                    // edgeOffset is zero or negative inside the partial radius, so the
                                    // factor is 1 or more before halving. Example: edgeOffset = -2,
                                    // radius 8, damage 10 gives 10 * 1.25 / 2 = 6.25.
                                    var edgeOffset = dist - module.partialDamageRadius;
                                    var falloffDamage = damage * (1f - edgeOffset / explosionData.DamageRadius) / 2f;
                                    var finalDamage = distPercent * falloffDamage;
                                    AddDamageToModule(module, finalDamage);
                                    result = true;
                                }
                            }
                        }
                    }
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Returns false for a module already critical, which stops further damage to it.
        /// Full-collider modules take the whole hit. Others take it only when the impact lies
        /// within partialDamageRadius of the module heart, otherwise nothing.
        /// </summary>
        private bool ModuleCouldBeHit(HelicopterModule module, Vector3 damageIntersection, float damage)
        {
            if (InCritState(module.moduleType, module.Damage))
            {
                return false;
            }
            var distPercent = 1f;
            if (!module.fullDamageFromCollider)
            {
                if (Vector3.Distance(damageIntersection, module.ModuleHeartWorld) > module.partialDamageRadius)
                {
                    return false;
                }
                distPercent = 1f;
                var finalDamage = distPercent * damage;
                AddDamageToModule(module, finalDamage);
                return true;
            }

            AddDamageToModule(module, damage);
            return true;
        }

        /// <summary>
        /// Maps a type to its whole group so AddDamageToModule can compare group state before and
        /// after a hit; unknown types log and count as not critical.
        /// </summary>
        private bool IsModuleCritical(HelicopterModule.HelicopterModuleType moduleType)
        {
            switch (moduleType)
            {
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
                
                default:
                    Debug.LogError($"HelicopterModuleSystem.IsModuleTypeInDamagedState unknown moduleType = {moduleType}");
                    return false;
            }
        }

        /// <summary>
        /// Queues the type only when the group changes from not critical to critical. With two
        /// engines, the first engine going critical adds nothing and the second one adds ENGINE.
        /// </summary>
        private void AddDamageToModule(HelicopterModule module, float damage)
        {
            var wasModuleCriticalBefore = IsModuleCritical(module.moduleType);
            module.AddDamage(damage);
            if (!wasModuleCriticalBefore && IsModuleCritical(module.moduleType))
            {
                recentlyCriticalModule.Add(module.moduleType);
            }
        }

        /// <summary>
        /// Despite picking in a fixed order, not at random: tail, hydraulics, rotor, fuel, then
        /// engines. The first group with any damage has all its modules wiped, and at most one
        /// group changes per call.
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
                rotor.ForEach(m => m.WipeDamage());
            }
            else if (fuel != null && IsModuleHasDamage(fuel))
            {
                fuel.ForEach(m => m.WipeDamage());
            }
            else if (engines != null && IsModuleHasDamage(engines))
            {
                engines.ForEach(m => m.WipeDamage());
            }
        }

        /// <summary>
        /// Call this before GetRecentCritical, which logs an error and returns UNKNOWN on an empty
        /// queue.
        /// </summary>
        public bool HasRecentCriticalModules()
        {
            return recentlyCriticalModule.Count > 0;
        }

        /// <summary>
        /// Pops the oldest entry, so several groups going critical in one frame are reported in the
        /// order they crossed.
        /// </summary>
        public HelicopterModule.HelicopterModuleType GetRecentCritical()
        {
            if (recentlyCriticalModule.Count > 0)
            {
                var result = recentlyCriticalModule[0];
                recentlyCriticalModule.RemoveAt(0);
                return result;
            }
            else
            {
                Debug.LogError($"HelicopterModuleSystem.GetRecentCritical no recent critical!");
                return HelicopterModule.HelicopterModuleType.UNKNOWN;
            }
        }
    }

    /// <summary>
    /// Static, so subscribers hear every instance. The empty default delegates let callers invoke
    /// without null checks. OnTakeDamage passes amount, remaining health and maximum health.
    /// </summary>
    public static Action OnDangerZoneEntered = () => {};
    public static Action OnDangerZoneExited = () => {};
    public static Action<float, float, float> OnTakeDamage = (a, b, c) => { };
    public static Action<float> OnCollisionDamage = (a) => { };

    /// <summary>
    /// Serves as both the first delay and the repeat interval of the bounds check.
    /// </summary>
    private float BoundsCheckPeriod = 0.5f;

    /// <summary>
    /// Keyed by difficulty 1 to 4; any other difficulty makes the lookup in TakeDamage throw
    /// KeyNotFoundException while historic mode is on.
    /// </summary>
    private static readonly Dictionary<int, float> HistoricDamageCoef = new Dictionary<int, float> {
        {1, 0.30f},
        {2, 0.70f},
        {3, 1.00f},
        {4, 1.00f}
    };

    private bool _IsInWarningBounds;

    // state:
    private ObscuredFloat hits = 0;
    private ObscuredFloat hitsMax = 40;
    /// <summary>
    /// RepairTick overwrites this from hitsMax on every call.
    /// </summary>
    private float repairRate = 2.5f;

    private bool dead;
    // indicators:
    private EnhancedSoundWhenHit soundWhenHit;
    private Transform collisionModelHierarchy;
    private ModelBehaviour modelBeh;
    private HelicopterModuleSystem moduleSystem;
    private SmokeWhenHit swh;

    /// <summary>
    /// Time.time of the latest hit per source; hits without explosion data go under NotSpecified.
    /// </summary>
    private Dictionary<ExplosionData.ExplosionSource, float> lastTimeDamagedBy = new Dictionary<ExplosionData.ExplosionSource, float>();

    // achievements
    private Dictionary<int, float> damageDealers = new Dictionary<int, float>();

    private PhotonLocalHelicopter helicopter;
    private float lastTimeDamaged;

    /// <summary>
    /// Reused buffer for particle collision events, grown only when a particle system reports a
    /// larger safe size.
    /// </summary>
    ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];

    // collision Damage
    private float minimalDamageIgnoreInterval = 0.2f; // ignore multiple collisions with same object
    private int collisionCount;

    private float landingModuleDamageVelocity = 35f; // build-up is ignored

    /// <summary>
    /// The landing and ground values below are fractions of hitsMax; ProcessCollision multiplies
    /// the chosen value by hitsMax before adding it to hits.
    /// </summary>
    private float landingMaximumDamage = 0.15f;
    private float nextLandingModuleCollisionTime;
    private float landingMinimumDamage = 0.07f;
    private float nonLandingFullDamageVelocity = 30f; // build-up is ignored

    /// <summary>
    /// On the ground while landed, damage runs from 0.3 up to 0.6 of max health; while flying, from
    /// 0.02 up to 0.82.
    /// </summary>
    private float groundMinimalDamage = 0.02f;
    private float groundLandedMinimalDamage = 0.3f;
    private float groundMaximumDamage = 0.8f;
    private float nextNonLandingModuleCollisionTime;

    /// <summary>
    /// Obstacles that are neither ground nor airborne run from 0.4 up to 1.9 of max health, so a
    /// fast impact is lethal.
    /// </summary>
    private float objectFullDamageVelocity = 30f; // build-up is ignored
    private float objectMinimalDamage = 0.4f;
    private float objectMaximumDamage = 1.5f;
    /// <summary>
    /// One-shot flags for the first impact after death; water has its own flag so a splash still
    /// fires after a ground hit.
    /// </summary>
    private bool firstHitWhenDead;
    private bool firstHitWater;
    private float collisionCheckTimeout = 0.5f;
    /// <summary>
    /// A value of -1 means no OnCollisionStay timer is armed; OnCollisionExit resets to it.
    /// </summary>
    private float checkCollisionStayAfter = -1f;

    /// <summary>
    /// Default only; Awake replaces it with the value from EnhancedLandingCenter.
    /// </summary>
    private int touchesToLand = 2;

    /// <summary>
    /// Touch state per registered landing module; true while touching, counted against
    /// touchesToLand.
    /// </summary>
    private Dictionary<LandingModuleBehaviour, bool> landingModules = new Dictionary<LandingModuleBehaviour, bool>();
    /// <summary>
    /// Colliders that count as landing gear when ProcessCollision classifies ground contacts.
    /// </summary>
    private List<Collider> landingColliders = new List<Collider>();


    /// <summary>
    /// Order matters: SetMaxHealth runs while moduleSystem is still null and so skips Prepare, and
    /// InitializeModuleSystem then prepares with the hitsMax already set. CollisionModel is looked
    /// for directly under Body and otherwise under Body's first child.
    /// </summary>
    private void Awake()
    {
        soundWhenHit = transform.Find("Body").GetComponent<EnhancedSoundWhenHit>();
        modelBeh = GetComponent<ModelBehaviour>();
        SetMaxHealth((int)modelBeh.GetFlightPerformance().health);
        touchesToLand = transform.Find("Body").GetComponent<EnhancedLandingCenter>().TouchesToLand;
        if (transform.Find("Body").Find("CollisionModel") != null)
        {
            collisionModelHierarchy = transform.Find("Body").Find("CollisionModel");
        }
        else
        {
            collisionModelHierarchy = transform.Find("Body").GetChild(0).Find("CollisionModel");
        }
        swh = collisionModelHierarchy.GetComponent<SmokeWhenHit>();

        moduleSystem = InitializeModuleSystem(collisionModelHierarchy);
        Debug.Log("New module system initialized and should be redrawed");
        
        // Starts after 0.5 s and repeats every 0.5 s until CheckMapBounds cancels itself on death.
        InvokeRepeating(nameof(CheckMapBounds), BoundsCheckPeriod, BoundsCheckPeriod);
        // The backing field already defaults to false, so this assignment raises no exit event.
        IsInWarningBounds = false;
    }

    /// <summary>
    /// Scans only direct children of the collision model root; modules nested deeper are not
    /// registered.
    /// </summary>
    private HelicopterModuleSystem InitializeModuleSystem(Transform moduleHierarchyRoot)
    {
        var moduleSystem = new HelicopterModuleSystem();

        foreach (Transform child in moduleHierarchyRoot)
        {
            if (child.GetComponent<HelicopterModule>() != null)
            {
                var module = child.GetComponent<HelicopterModule>();
                moduleSystem.AddModule(module);
            }
        }
        
        // Depends on hitsMax having been set by SetMaxHealth earlier in Awake.
        moduleSystem.Prepare(hitsMax);
        
        return moduleSystem;
    }

    /// <summary>
    /// Re-preparing also clears the recent-critical queue, since the destroyed threshold may change
    /// with the new maximum.
    /// </summary>
    private void SetMaxHealth(int health)
    {
        this.hitsMax = (float)health;

        if(moduleSystem != null)
            moduleSystem.Prepare(hitsMax);
    }

    public void SetHelicopter(PhotonLocalHelicopter plh)
    {
        this.helicopter = plh;
    }

    // Returns percent of current helicopter health
    public float GetHealthPercent()
    {
        return 100 * (hitsMax - hits) / hitsMax;
    }

    /// <summary>
    /// Returns 0 for a source that has never dealt damage.
    /// </summary>
    public float GetLastTimeDamagedBy(ExplosionData.ExplosionSource type)
    {
        var result = 0f;
        lastTimeDamagedBy.TryGetValue(type, out result);
        return result;
    }

    public float GetLastTimeDamaged()
    {
        return lastTimeDamaged;
    }

    /// <summary>
    /// Removes hitsMax / 17 hits per call, clamped at zero, e.g. 40 / 17 = about 2.35. A draw above
    /// 0.25 (about three calls in four) also wipes one damaged module group. The caller controls
    /// the tick rate.
    /// </summary>
    public void RepairTick()
    {
        repairRate = hitsMax / 17f;

        var finalHits = hits - repairRate * 1f;
        hits = finalHits < 0 ? 0 : finalHits;
        if (Random.Range(0f, 1f) > 0.25f)
        {
            moduleSystem.FixRandomModule();
        }
        IngameHUD.Ref.SetHealthPercent(GetHealthPercent());
    }

    public HelicopterModuleSystem ModuleSystem
    {
        get
        {
            return moduleSystem;
        }
    }

    /// <summary>
    /// Returns the dealer's total before this hit, so the caller can tell whether this hit pushed
    /// the dealer past a threshold. It also timestamps the source and the last hit time.
    /// </summary>
    private float RecordDamage(float amount, int dealerId, bool shotFromGround = false, ExplosionData explosionData = null)
    {
        var prevDealerDamage = 0f;
        if (damageDealers.ContainsKey(dealerId))
        {
            prevDealerDamage = damageDealers[dealerId];
            damageDealers[dealerId] += amount;
        }
        else
        {
            damageDealers.Add(dealerId, amount);
        }
        var source = explosionData == null ? ExplosionData.ExplosionSource.NotSpecified : explosionData.Source;
        if (lastTimeDamagedBy.ContainsKey(source))
        {
            lastTimeDamagedBy[source] = Time.time;
        }
        else
        {
            lastTimeDamagedBy.Add(source, Time.time);
        }
        lastTimeDamaged = Time.time;
        return prevDealerDamage;
    }

    /// <summary>
    /// Picks the non-zero dealer other than the killer with the most damage, counting only dealers
    /// strictly above half of hitsMax; returns 0 when none qualifies. Example with hitsMax 40: 25
    /// damage qualifies, 15 does not.
    /// </summary>
    private int FindAssistDealer(int mainDealer)
    {
        var assistId = 0;
        var assistDamage = 0f;
        foreach (var dealerId in damageDealers.Keys)
        {
            if (mainDealer != dealerId && dealerId != 0)
            {
                var dealerDamage = damageDealers[dealerId];
                if (dealerDamage > 0.5f * hitsMax)
                {
                    if (dealerDamage > assistDamage)
                    {
                        assistId = dealerId;
                        assistDamage = dealerDamage;
                    }
                }
            }
        }

        return assistId;
    }
    
    /// <summary>
    /// Missing explosion data, or armor penetration at most 30, counts as a bullet hit.
    /// </summary>
    protected static bool IsBulletHit(ExplosionData explosionData)
    {
        return (explosionData == null || explosionData.ArmorPenetration <= 30f);
    }

    /// <summary>
    /// Scales the amount, offers it to the module system, adds hits along one of two paths, sends
    /// network and smoke reports, records the dealer, then checks for death and logs the kill.
    /// Outside the dead guard, OnTakeDamage is still raised for any positive amount.
    /// </summary>
    private void TakeDamage(float amount, int dealerId, Vector3 damageIntersection,  int colliderId = 0, bool shotFromGround = false, bool isDoorGunner = false, ExplosionData explosionData = null)
    {
        if (!dead)
        {
            // Amounts of 1 or below are not scaled. Example on difficulty 1: 10 becomes 3.
            var historicDifficulty = PlayerData.IsHistoric ? HistoricDamageCoef[PlayerData.HistoricSettings.Difficulty] : 1f;
            if (amount > 1f)
            {
                amount *= historicDifficulty;
            }

            // Captured before hits change so the ATGM check below sees the health before this hit.
            var healthPercentStart = GetHealthPercent();

            var moduleDamagedBefore = moduleSystem.ReceiveDamage(amount, colliderId, damageIntersection, explosionData);
            // When modules absorbed the hit, bullets add no hits at all, while explosions add
            // either a percent of hitsMax or half the amount, e.g. 20 becomes 10.
            if (moduleDamagedBefore)
            {
                if (!IsBulletHit(explosionData))
                {
                    if (explosionData != null && explosionData.DamagePercent > 0f)
                    {
                        var potentialDamagePercent = (((float)hitsMax * explosionData.DamagePercent) / 100f);
                        this.hits += potentialDamagePercent;
                    }
                    else
                    {
                        this.hits += (amount / 2);
                    }
                }
            }
            else
            {
                // Without module absorption, bullets add the full amount and explosions add either
                // the percent of hitsMax or 65 percent, e.g. 20 becomes 13.
                if (IsBulletHit(explosionData))
                {
                    this.hits += amount;
                }
                else
                {
                    if (explosionData != null && explosionData.DamagePercent > 0f)
                    {
                        var potentialDamagePercent = (((float)hitsMax * explosionData.DamagePercent) / 100f);
                        this.hits += potentialDamagePercent;
                    }
                    else
                    {
                        this.hits += 0.65f * amount;
                    }
                }
            }

            // Shots from ground turrets are not reported to the dealer.
            if (PhotonStarter.Ref != null && !shotFromGround)
                PhotonStarter.Ref.SendShotInfoToActor(dealerId);

            if (swh != null)
            {
                // Smoke gets damage as a percent of hitsMax, per collider when one is known and
                // globally otherwise; the rounded-up percent goes to the network with the result.
                int smokingStatus = 0;
                if (colliderId == 0)
                {
                    smokingStatus = swh.HitWith(100 * (amount / hitsMax));
                }
                else
                {
                    smokingStatus = swh.ColliderHitWith(colliderId, 100 * (amount / hitsMax));
                }
                
                if (PhotonStarter.Ref != null)
                    PhotonStarter.Ref.SendSmoking(smokingStatus, Mathf.CeilToInt(100 * (amount / hitsMax)));
            }

            var prevDamage = RecordDamage(amount, dealerId, shotFromGround, explosionData);
            // A strike fires only on the hit that moves a friendly dealer's total from at most
            // half of hitsMax to above it.
            if (PhotonStarter.Ref!=null && dealerId > 0)
            {
                if (PhotonStarter.Ref.IsFriendly(dealerId) && !shotFromGround && prevDamage <= hitsMax / 2 && damageDealers[dealerId] > hitsMax / 2)
                {
                    PhotonStarter.Ref.StrikeTeamkill(dealerId);
                }
            }

            // Module death counts only when modules absorbed this very hit, so module damage
            // already present cannot kill on a health-path hit.
            var deadByHealth = hits >= hitsMax;
            var deadByModulePopping = moduleDamagedBefore && moduleSystem.HasDestroyedModules();

            if (deadByHealth || deadByModulePopping)
            {
                Debug.Log($"HitDetector.TakeDamage result is death, isDeadByHits = {deadByHealth}, isDeadByModuleDestruction = {deadByModulePopping}");

                if (GameSettings.DebugModeBool)
                    Debug.Log(transform.name + " DEAD DEAD DEAD by damage from " + dealerId);

                dead = true;

                // record achievements
                if (PhotonStarter.Ref != null && dealerId > 0)
                {
                    if (PhotonStarter.Ref.IsFriendly(dealerId) && !shotFromGround && damageDealers[dealerId] > hitsMax / 2)
                    {
                        PhotonStarter.Ref.StrikeTeamkill(dealerId);
                    }
                }
                // The log events below depend on the health percent read before this hit, the
                // forward speed and the explosion source.
                if (explosionData != null)
                {
                    // Health percent runs from 0 to 100; the snipe needs more than 80 percent.
                    if (healthPercentStart > 80f)
                    {
                        if (explosionData.Source == ExplosionData.ExplosionSource.ATGM)
                        {
                            if (modelBeh.GetLastPosition().GetForwardSpeed() > 15f)
                            {
                                CombatLog.AddEvent(new CombatLog.SnipedByATGM(explosionData.OwnerID));
                            }
                        }
                    }
                    if (explosionData.Source == ExplosionData.ExplosionSource.ManpadMissile)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByManpad(explosionData.OwnerID));
                    }
                    if (shotFromGround && explosionData.Source == ExplosionData.ExplosionSource.Rocket)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByRPG(explosionData.OwnerID));
                    }
                    if (isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(explosionData.OwnerID));
                    }
                }
                else
                {
                    if (shotFromGround)
                    {
                        if (dealerId != 0)
                        {
                            CombatLog.AddEvent(new CombatLog.FraggedByAA(dealerId));
                        }                 
                    }
                    if (isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(dealerId));
                    }
                }

                // Ground shots are NonEssential except mortar; hits with no explosion data count
                // as Guns.
                var shotdownType = CombatLog.ShotdownType.NonEssential;
                if (explosionData != null)
                {
                    if (explosionData.ShotFromGround && explosionData.Source != ExplosionData.ExplosionSource.Mortar)
                    {
                        shotdownType = CombatLog.ShotdownType.NonEssential;
                    }    
                    else if (explosionData.Source == ExplosionData.ExplosionSource.Missile ||
                             explosionData.Source == ExplosionData.ExplosionSource.ATGM)
                    {
                        shotdownType = CombatLog.ShotdownType.MissileOrAtgm;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.Rocket ||
                             explosionData.Source == ExplosionData.ExplosionSource.Mortar)
                    {
                        shotdownType = CombatLog.ShotdownType.Rocket;
                        // A mortar kill credits the supplier too, when the supplier is not the
                        // killer and not friendly.
                        if (explosionData.Source == ExplosionData.ExplosionSource.Mortar &&
                            dealerId != explosionData.SupplierID && PhotonStarter.Ref != null && !PhotonStarter.Ref.IsFriendly(explosionData.SupplierID))
                        {
                            CombatLog.AddEvent(new CombatLog.MortarFragSupply(explosionData.SupplierID));
                        }
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRound ||
                             explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
                    {
                        shotdownType = CombatLog.ShotdownType.Guns;
                    }
                }
                else
                {
                    shotdownType = CombatLog.ShotdownType.Guns;
                }

                var kData = new KillerData
                {
                    KillerID = dealerId,
                    ShotFromGround = shotFromGround,
                    DoorGunner = isDoorGunner
                };

                // SendMessage uses its default options here, so Unity logs an error if nothing
                // receives "Killer", while "Dead" is broadcast with DontRequireReceiver.
                gameObject.SendMessage("Killer", kData);
                BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
                CombatLog.AddEvent(new CombatLog.Shotdown(dealerId, shotdownType));

                // The killer is excluded inside FindAssistDealer, and the check here excludes it
                // again.
                var assistDealer = FindAssistDealer(dealerId);

                if (assistDealer > 0 && assistDealer != dealerId)
                    CombatLog.AddEvent(new CombatLog.ShotdownAssist(assistDealer));
            }
        }

        // find current amount of health
        if (0f < amount)
        {
            // Clamped at zero for the listeners.
            var currentHealth = (hits < hitsMax ? hitsMax - hits : 0f);
            OnTakeDamage(amount, currentHealth, hitsMax);
        }
    }

    // Receipts
    private void MissileBlastDamage(ExplosionData data)
    {
        // Explosion entry point: ignored when dead or inside the team's base immunity zone.
        if (dead)
        {
            return;
        }
        if(BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }
        // Direct explosive-round hits skip the two-sided damage indicator that other blasts show.
        if (data.Source != ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
        {
            IngameHUD.Ref.ShowDamage(false);
            IngameHUD.Ref.ShowDamage(true);
        }
        
        if (data.Source == ExplosionData.ExplosionSource.ExplosiveRound)
        {
            if (soundWhenHit != null)
            {
                soundWhenHit.PlayByCaliber(data.ArmorPenetration);
            }
        }

        // Passed through unchanged; scaling happens inside TakeDamage.
        var calculatedDamage = data.Damage;

        TakeDamage(calculatedDamage, data.OwnerID, data.Position, data.ColliderInstanceID, data.ShotFromGround, data.IsDoorGunner, data);
        IngameHUD.Ref.SetHealthPercent(GetHealthPercent());
        
        // Radio chatter needs the blast to exceed a quarter of max health, e.g. more than 10 when
        // hitsMax is 40, and the helicopter to survive.
        if (!dead && data.Damage > 0 && data.Damage > 0.25f * hitsMax)
            JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(
                JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.GetActorId(),
                RadioChatterSystem.ChatterType.HELO_HEAVY_HIT);
    }

    private void OnParticleCollision(GameObject other)
    {
        // Bullet entry point, run when a particle system's collision hits this object; only the
        // first collision event of the call is applied as damage.
        if (dead)
            return;
        
        if(BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }

        var safeLength = other.GetComponent<ParticleSystem>().GetSafeCollisionEventSize();

        // The buffer grows to the safe size so GetCollisionEvents can write every event.
        if (collisionEvents.Length < safeLength)
            collisionEvents = new ParticleCollisionEvent[safeLength];

        // make damage only once
        var numCollisionEvents = other.GetComponent<ParticleSystem>().GetCollisionEvents(gameObject, collisionEvents);

        // check particle
        if (numCollisionEvents > 0)
        {
            var caliber = WeaponDamage.GetCaliber(other.name);

            if (soundWhenHit != null)
            {
                soundWhenHit.PlayByCaliber(caliber);
            }
            
            var delta = other.transform.position - Camera.main.transform.position;
            // True when the source lies nearer the camera's left direction, since its angle to the
            // right vector is then larger.
            var side = Vector3.Angle(Camera.main.transform.right, delta) > Vector3.Angle(-Camera.main.transform.right, delta) ? true : false;
            IngameHUD.Ref.ShowDamage(side);
            BattlefieldNotificationCenter.OnPlayerWasDamaged(other.transform);

            var damage = WeaponDamage.GetDamage(other.name);
            // Sound and indicator still play for weapons without damage; only the damage step is
            // skipped.
            if (damage == 0f)
            {
                return;
            }

            var dealer = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());

            var groundTurret = WeaponRegistry.IsGroundTurret(other.GetInstanceID());
            var isDoorGunner = WeaponRegistry.IsDoorGunner(other.GetInstanceID());

            // Intersection and collider come from the first event, which lets ReceiveDamage route
            // the hit to that collider's modules.
            TakeDamage(damage, dealer, collisionEvents[0].intersection, collisionEvents[0].colliderComponent.GetInstanceID(), groundTurret, isDoorGunner);
            IngameHUD.Ref.SetHealthPercent(GetHealthPercent());
            
            if (!dead)
                JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(
                    JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.GetActorId(),
                    RadioChatterSystem.ChatterType.HELO_SMALL_ARMS);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        var otherLayer = collision.gameObject.layer;

        // Ignore base collisions
        if (otherLayer == UnityConstants.Layers.Ammo && helicopter != null && BaseHelipad.IsInsideBaseImmunity(helicopter.GetTeam(), helicopter.GetCenterPosition())) 
            return;
        
        ProcessCollision(collision);
    }
    
    /// <summary>
    /// Alive: water adds a full hitsMax, and other layers add a speed-scaled fraction of hitsMax
    /// after a 0.2 s cooldown. Dead: only the first ground and first water impacts send messages.
    /// </summary>
    private void ProcessCollision(Collision collision)
    {
        var otherLayer = collision.gameObject.layer;

        if (!dead)
        {
            if (!PhotonLauncher.IsWater(otherLayer))
            {
                // Local speed built from strafe, vertical and forward movement, used beside the
                // physics relative velocity.
                Vector3 calcSpeedVector = new Vector3(
                    modelBeh.GetLastPosition().strafeSpeed,
                    modelBeh.GetLastPosition().verticalSpeed,
                    0) + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement);

                // The larger of the two speeds drives damage, so the model's own speed still
                // counts when the physics velocity is low.
                var realVelocity = Mathf.Max(collision.relativeVelocity.magnitude, calcSpeedVector.magnitude);
                
                var collisionDamage = 0f;
                bool hit = false;
                if (Helper.GroundLayers.Contains(otherLayer))
                {
                    bool isLanding = false;
                    // Landing only if every contact involves a landing collider; one other contact
                    // breaks out as false, and zero contacts also give false.
                    foreach (ContactPoint contact in collision.contacts)
                    {
                        if (landingColliders.Contains(contact.thisCollider) || landingColliders.Contains(contact.otherCollider))
                        {
                            isLanding = true;
                        }
                        else
                        {
                            isLanding = false;
                            break;
                        }
                    }
                    if (isLanding)
                    {
                        // Landing and non-landing contacts keep separate cooldowns, so one kind
                        // does not suppress the other.
                        if (Time.time > nextLandingModuleCollisionTime)
                        {
                            hit = true;
                            // all colliders have landing layer
                            nextLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;
                            if (modelBeh.GetLastPosition().landing)
                            {
                                collisionDamage = 0f;
                            }
                            else
                            {
                                if (modelBeh.InLandingCondition())
                                {
                                    collisionDamage = 0f;
                                }
                                else
                                {
                                    // if more than 35 m/s real - damaging by high collisions
                                    if (calcSpeedVector.magnitude > landingModuleDamageVelocity)
                                        collisionDamage = landingMaximumDamage;
                                    else if (calcSpeedVector.magnitude > landingModuleDamageVelocity / 2)
                                        collisionDamage = landingMinimumDamage;
                                    else
                                        collisionDamage = 0f;
                                }

                            }
                        }
                    }
                    else
                    {
                        if (Time.time > nextNonLandingModuleCollisionTime)
                        {
                            hit = true;
                            // скорость > 0 и на сообщение о соударении раз в x секунд
                            nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;
                            if (modelBeh.GetLastPosition().landing)
                            {
                                // Example with hitsMax 40 at speed 15: 0.3 + 0.3 * 0.5 = 0.45,
                                // i.e. 18 hits.
                                collisionDamage = groundLandedMinimalDamage +
                                                  groundLandedMinimalDamage *
                                                  Mathf.Min(realVelocity, nonLandingFullDamageVelocity) /
                                                  nonLandingFullDamageVelocity;
                            }
                            else
                            {
                                // Example at speed 30 or more: 0.02 + 0.8 = 0.82, i.e. 32.8 of 40.
                                collisionDamage = groundMinimalDamage + groundMaximumDamage *
                                    Mathf.Min(realVelocity, nonLandingFullDamageVelocity) /
                                    nonLandingFullDamageVelocity;
                            }
                        }
                    }
                }
                else if (otherLayer != UnityConstants.Layers.Airborne)
                {
                    if (Time.time > nextNonLandingModuleCollisionTime)
                    {
                        hit = true;
                        nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;
                        collisionDamage = objectMinimalDamage + objectMaximumDamage *
                            Mathf.Min(realVelocity, objectFullDamageVelocity) /
                            objectFullDamageVelocity;
                    }
                }

                if (hit)
                {
                    OnCollisionDamage(collisionDamage);
                    // The fraction becomes hits here, so the same impact costs more on a sturdier
                    // airframe.
                    this.hits += collisionDamage * hitsMax;
                }
            }
            else
            {
                // Water always adds a full hitsMax, which triggers the death check just below.
                this.hits += hitsMax;
            }

            IngameHUD.Ref.SetHealthPercent(GetHealthPercent());
            
            if (hits >= hitsMax)
            {
                Debug.Log($"HitDetector.ProcessCollision resulted in death, last collision with = {collision.gameObject.name}");
                CombatLog.AddEvent(new CombatLog.Crash());
                KillByCollision();
            }
        }
        else
        {
            if (GameSettings.DebugModeBool)
                Debug.Log($"collision with {collision.gameObject.name} layer {otherLayer}");

            // Water switches the whole hierarchy to the DeadHelicopter layer and also sets the
            // ground flag, so a later ground hit sends nothing.
            if (PhotonLauncher.IsWater(otherLayer))
            {
                if (!firstHitWater)
                {
                    firstHitWater = true;

                    firstHitWhenDead = true;
                    
                    SetLayerRecursively(gameObject, UnityConstants.Layers.DeadHelicopter);
                    
                    if (GameSettings.DebugModeBool)
                        Debug.Log("First hit water!");
                    BroadcastMessage("FirstHitWater", collision.contacts[0].point,
                        SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (!firstHitWhenDead)
                {
                    firstHitWhenDead = true;
                    if (GameSettings.DebugModeBool)
                        Debug.Log("First hit ground!");
                    BroadcastMessage("FirstHitGround", collision.contacts[0].point,
                        SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Death with KillerID -2, shared by crashes and the kill bounds; unlike TakeDamage, no
    /// Shotdown event is logged here.
    /// </summary>
    private void KillByCollision()
    {
        collisionCount = 2;
        if (GameSettings.DebugModeBool)
            Debug.Log(transform.name + " DEAD DEAD DEAD by collision");

        dead = true;
        
        KillerData kData = new KillerData();
        kData.KillerID = -2;
        
        gameObject.SendMessage("Killer", kData);
        BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The first stay call only arms the timer; after collisionCheckTimeout a continued contact is
    /// reprocessed every 0.5 s, and any exit disarms it.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        if (dead)
            return;
        if (checkCollisionStayAfter > 0f)
        {
            if (Time.time > checkCollisionStayAfter)
            {
                ProcessCollision(collisionInfo);
                checkCollisionStayAfter = Time.time + collisionCheckTimeout;
            }
        }
        else
        {
            checkCollisionStayAfter = Time.time + collisionCheckTimeout;
        }
    }
    
    private void OnCollisionExit(Collision collisionInfo)
    {
        checkCollisionStayAfter = -1f;
    }

    private float nextRandomTime = 0;

    /// <summary>
    /// Polls landing each physics step as well, so LandingStarted can fire when InLandingCondition
    /// becomes true after the gear has already touched.
    /// </summary>
    private void FixedUpdate()
    {
        if (dead)
            return;

        if (!lastLandingStatus)
        {
            var landTouches = 0;
            foreach (bool value in landingModules.Values)
            {
                if (value)
                    landTouches++;
            }

            // Also waits out relandingTimeout set by TakeoffStarted.
            if (landTouches >= touchesToLand && Time.time > relandingTimeout && modelBeh.InLandingCondition())
            {
                if (GameSettings.DebugModeBool)
                    Debug.Log("ALL LANDING TOUCHDOWN on check, LandingStarted, landing touches : " + landTouches);
                SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
                lastLandingStatus = true;
            }
        }

        if (Time.time > nextRandomTime)
        {
            // The ObscuredFloat keys for hits and hitsMax change at random intervals of 0.3 to 1.3
            // seconds.
            hits.RandomizeCryptoKey();
            hitsMax.RandomizeCryptoKey();
            nextRandomTime = Time.time + Random.Range(0.3f, 1.3f);
        }
    }

    /// <summary>
    /// True from LandingStarted until any landing module leaves or takeoff starts; it stops both
    /// landing checks from resending.
    /// </summary>
    bool lastLandingStatus = false;

    private float relandingTimeout;


    /// <summary>
    /// Message receiver. The indexer also adds modules that were never registered. LandingStarted
    /// fires here at once when the touch count and landing conditions are met.
    /// </summary>
    private void LandingTouched(LandingModuleBehaviour lmb)
    {
        if (dead)
            return;
        landingModules[lmb] = true;
        var landTouches = 0;
        foreach (bool value in landingModules.Values)
        {
            if (value)
                landTouches++;
        }
        if (landTouches >= touchesToLand && !lastLandingStatus && Time.time > relandingTimeout && modelBeh.InLandingCondition())
        {
            if(GameSettings.DebugModeBool)
                Debug.Log("ALL LANDING TOUCHDOWN LandingStarted, landing touches : " + landTouches);
            SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
            lastLandingStatus = true;
        }

        return;
    }

    /// <summary>
    /// Any one module leaving clears the landed state, even if enough others still touch.
    /// </summary>
    private void LandingLeft(LandingModuleBehaviour lmb)
    {
        landingModules[lmb] = false;
        lastLandingStatus = false;
    }

    /// <summary>
    /// Blocks relanding for notRelandIn seconds from now.
    /// </summary>
    private void TakeoffStarted(float notRelandIn)
    {
        relandingTimeout = Time.time + notRelandIn;
        lastLandingStatus = false;
    }

    /// <summary>
    /// Dictionary.Add throws if the same module registers twice.
    /// </summary>
    private void RegisterLandingModule(LandingModuleBehaviour lmb)
    {
        landingModules.Add(lmb, false);
    }

    private void RegisterLandingBaseCollider(Collider col)
    {
        landingColliders.Add(col);
    }

    /// <summary>
    /// Depth-first over all descendants.
    /// </summary>
    private void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
    
    /// <summary>
    /// Kill bounds are checked first; the warning state changes only while inside them, and the
    /// repeat cancels itself once dead.
    /// </summary>
    private void CheckMapBounds()
    {
        if (dead)
        {
            CancelInvoke(nameof(CheckMapBounds));
            return;
        }

        var position = transform.position;
        if (MapBound.IsOutsideKillBounds(position))
        {
            KillByCollision();
        }
        else
        {
            IsInWarningBounds = MapBound.Warning.IsOutside(position);
        }
    }
}
