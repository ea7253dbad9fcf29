/*
 * Indexes a research tree so its items can be looked up and checked for purchase. ProcessTree runs
 * from the JSON or TechTree constructor, or can be called directly. It fills in default
 * prerequisites, registers every helicopter, variant, door gunner, flare set and paint scheme by
 * id, and registers every helicopter by model name. The lookup methods read those two maps, log an
 * error on a miss and return null or -1. IsResearchable combines the blocked marker, the point
 * budget and AreItemConditionsMet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace ServerCommon.DataClasses
{
    public class TechTreeManager
    {
        /// <summary>
        /// Every registered piece, keyed by Id. All id lookups share this map, and each ProcessTree
        /// call clears and refills it.
        /// </summary>
        private Dictionary<int, TechTreePiece> TreeItems = new Dictionary<int, TechTreePiece>();

        /// <summary>
        /// The tree most recently passed to ProcessTree; it stays null after the parameterless
        /// constructor until ProcessTree runs.
        /// </summary>
        public TechTree Tree { get; private set; }

        /// <summary>
        /// Leaves both maps empty, so lookups log errors and return null until ProcessTree is
        /// called.
        /// </summary>
        public TechTreeManager()
        {
        }

        public TechTreeManager(string jsonData)
        {
            ProcessTree(jsonData);
        }

        public TechTreeManager(TechTree tree)
        {
            ProcessTree(tree);
        }

        /// <summary>
        /// Helicopters keyed by Model. Its field initializer runs before any constructor body, so
        /// the constructors can call ProcessTree even though this field is declared below them.
        /// </summary>
        private Dictionary<string, TechTreeHelicopter> TreeHelicopters = new Dictionary<string, TechTreeHelicopter>();

        /// <summary>
        /// Deserializes the text with Newtonsoft and passes the result to the TechTree overload;
        /// because the method is virtual, a subclass can override how the text is handled.
        /// </summary>
        public virtual void ProcessTree(string jsonTree)
        {
            var treeData = JsonConvert.DeserializeObject<TechTree>(jsonTree);
            ProcessTree(treeData);
        }

        /// <summary>
        /// Rebuilds both maps from scratch and mutates the tree's pieces in place to fill in
        /// default conditions. Dictionary.Add throws on a duplicate id, on a duplicate model name
        /// and on a null model name. When that happens the walk stops, the maps are left partly
        /// filled, and Tree is already replaced.
        /// </summary>
        public void ProcessTree(TechTree tree)
        {

            Tree = tree;
            
            //Flush
            TreeItems.Clear();
            TreeHelicopters.Clear();

            // Running totals: helicopters of Nation 1 add to side1Cost, every other nation adds to
            // side2Cost, and paint schemes add to paintCost. These totals exist only within this
            // call.
            int side1Cost = 0;
            int side2Cost = 0;
            int paintCost = 0;

            Tree.NationalTrees.ForEach(nationalTree =>
                                       {
                                           nationalTree.TechTree.ForEach(leaf =>
                                                                         {
                                                                             if (leaf.Gunners == null)
                                                                             {
                                                                                 // Replaces a missing gunner list with an empty one,
                                                                                 // so after processing, Gunners is never null for
                                                                                 // these helicopters, unlike Variants.
                                                                                 leaf.Gunners = new List<TechTreeDoorgunnerVariant>();
                                                                             }
                                                                             
                                                                             //Setup Flares Condition
                                                                             if (leaf.Flares != null )
                                                                             {
                                                                                 if (leaf.Flares.Condition == null)
                                                                                 {
                                                                                     // Flares without a condition list require their own
                                                                                     // helicopter; for example, flares on helicopter 10
                                                                                     // get Condition [10]. Only a null list is replaced,
                                                                                     // so an empty list stays and means no prerequisite.
                                                                                     leaf.Flares.Condition = new List<int>
                                                                                                             {
                                                                                                                 leaf.Id
                                                                                                             };
                                                                                 }
                                                                             }
                                                                             
                                                                             if (leaf.PaintOptions != null)
                                                                             {
                                                                                 foreach (var po in leaf.PaintOptions)
                                                                                 {
                                                                                     if (po.Condition == null)
                                                                                     {
                                                                                         // Paint schemes get the same default: each one
                                                                                         // requires its helicopter unless it already has a
                                                                                         // list.
                                                                                         po.Condition = new List<int>
                                                                                                        {
                                                                                                            leaf.Id
                                                                                                        };
                                                                                     }
                                                                                 }
                                                                             }


                                                                             // The helicopter is registered before its parts, so
                                                                             // any variant, gunner, flare or paint scheme that
                                                                             // reuses its id makes Add throw.
                                                                             TreeItems.Add(leaf.Id, leaf);
                                                                             // priceStep1 is the helicopter's own cost, step 2
                                                                             // its variants, step 3 its flares and step 4 its
                                                                             // gunners; their sum is what this helicopter adds to
                                                                             // its side's total.
                                                                             int priceStep1 = leaf.Cost;
                                                                             int priceStep2 = 0;
                                                                             int priceStep3 = 0;
                                                                             int priceStep4 = 0;

                                                                             if (leaf.Variants != null && leaf.Variants.Count > 0)
                                                                             {
                                                                                 for (int variantIndex = 0, count = leaf.Variants.Count; variantIndex < count; variantIndex++)
                                                                                 {
                                                                                     TechTreeHelicopterVariant variant = leaf.Variants[variantIndex];
                                                                                     priceStep2 += variant.Cost;
                                                                                     if (variant.Condition == null)
                                                                                         variant.Condition = new List<int>(1);
                                                                                     // Unlike flares and paint schemes, a variant with an
                                                                                     // empty list is filled in as well.
                                                                                     if (variant.Condition.Count == 0)
                                                                                     {
                                                                                         // Variants without a prerequisite are chained in
                                                                                         // list order. For helicopter 10 with variants 11 and
                                                                                         // 12, variant 11 requires 10 and variant 12 requires
                                                                                         // 11.
                                                                                         int id = variantIndex == 0 ? leaf.Id : leaf.Variants[variantIndex - 1].Id;
                                                                                         variant.Condition.Add(id);
                                                                                     }

                                                                                     TreeItems.Add(variant.Id, variant);
                                                                                 }
                                                                             }

                                                                             if (leaf.Gunners != null && leaf.Gunners.Count > 0)
                                                                             {
                                                                                 foreach (var gunner in leaf.Gunners)
                                                                                 {
                                                                                     priceStep4 += gunner.Cost;
                                                                                     TreeItems.Add(gunner.Id, gunner);
                                                                                 }
                                                                             }
                                                                             if (leaf.Flares != null)
                                                                             {
                                                                                 priceStep3 += leaf.Flares.Cost;
                                                                                 TreeItems.Add(leaf.Flares.Id, leaf.Flares);
                                                                             }

                                                                             if (leaf.PaintOptions != null)
                                                                             {
                                                                                 foreach (var po in leaf.PaintOptions)
                                                                                 {
                                                                                     paintCost += po.Cost;
                                                                                     TreeItems.Add(po.Id, po);
                                                                                 }
                                                                             }

                                                                            // Any Nation value other than 1, including 0, counts
                                                                            // toward side2Cost.
                                                                            if (nationalTree.Nation == 1)
                                                                            {
                                                                                side1Cost += priceStep1 + priceStep2 + priceStep3 + priceStep4;
                                                                            }
                                                                            else
                                                                            {
                                                                                side2Cost += priceStep1 + priceStep2 + priceStep3 + priceStep4;
                                                                            }
                                                                            // This map feeds GetAllHelicopters and the name
                                                                            // overload of GetHelicopter.
                                                                            TreeHelicopters.Add(leaf.Model, leaf);
                                                                         });
                                       });
        }

        /// <summary>
        /// Returns the live map itself rather than a copy, so a caller's changes affect later name
        /// lookups and are discarded by the next ProcessTree.
        /// </summary>
        public Dictionary<string, TechTreeHelicopter> GetAllHelicopters()
        {
            return TreeHelicopters;
        }

        /// <summary>
        /// Logs an error and returns null for any id that ProcessTree did not register.
        /// </summary>
        public TechTreePiece GetTechItem(int id)
        {
            if (TreeItems.TryGetValue(id, out var item))
            {
                return item;
            }
            
            LogErrorFormat("TechTreeManager.GetTechItem({0}) ERROR: item not found!", id);
            return null;
        }

        /// <summary>
        /// Returns null for an unknown id, which GetTechItem logs, or for a piece of another type
        /// such as a variant, which logs its own error.
        /// </summary>
        public TechTreeHelicopter GetHelicopter(int id)
        {
            var item = GetTechItem(id);
            if (item != null)
            {
                if (item is ServerCommon.DataClasses.TechTreeHelicopter heli)
                {
                    return heli;
                }

                LogErrorFormat("TechTreeManager.GetHelicopter({0}) ERROR: item does not a helicopter!", id);
            }

            return null;
        }

        /// <summary>
        /// Looks up the name with the dictionary's default case-sensitive string comparison; a null
        /// name throws instead of returning null.
        /// </summary>
        [CanBeNull]
        public TechTreeHelicopter GetHelicopter([NotNull] string helicopterName)
        {
            if (helicopterName == null)
            {
                throw new ArgumentNullException(nameof(helicopterName));
            }
            
            if (TreeHelicopters.TryGetValue(helicopterName, out var item))
            {
                return item;
            }
            
            LogErrorFormat("TechTreeManager.GetHelicopter({0}) ERROR: item not found!", helicopterName);
            return null;
        }

        /// <summary>
        /// Returns null both when the id is unknown and when the piece has no condition list.
        /// </summary>
        public List<int> GetItemConditions(int id)
        {
            return GetTechItem(id)?.Condition;
        }

        /// <summary>
        /// Returns -1 for an unknown id, which is the same value that marks a blocked item, so the
        /// result alone cannot tell the two apart.
        /// </summary>
        public int GetItemCost(int id)
        {
            var item = GetTechItem(id);
            return item != null ? item.Cost : -1;
        }

        /// <summary>
        /// Returns TRUE if item is not available for research.
        /// </summary>
        public bool IsItemBlocked(int itemId)
        {
            // An unknown id counts as not blocked, because only a found item whose Cost is -1
            // returns true.
            var item = GetTechItem(itemId);
            return item != null && item.Cost == -1;
        }


        /// <summary>
        /// Returns null when the id does not belong to a helicopter.
        /// </summary>
        public string GetHelicopterName(int id)
        {
            var heli = GetHelicopter(id);
            return heli?.Model;
        }


        /// <summary>
        /// Matches each variant's Variant field, not its position in the list. If Variants holds
        /// pieces with Variant 1 and 2, variantIndex 2 returns the second piece and 0 returns null.
        /// </summary>
        public TechTreeHelicopterVariant GetHelicopterVariant(int helicopterID, int variantIndex)
        {
            var heli = GetHelicopter(helicopterID);
            if (heli != null && heli.Variants != null)
            {
                // Skipped if the helicopter has null Variants, since ProcessTree does not replace a
                // null list.
                for (int i = 0, count = heli.Variants.Count; i < count; i++)
                {
                    var variant = heli.Variants[i];
                    if (variant.Variant == variantIndex)
                    {
                        return variant;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Falls back to the helicopter itself when variantIndex equals its DefaultVariant. With
        /// DefaultVariant 0 and variants 1 and 2, index 0 returns the helicopter's id; any other
        /// miss logs a message and returns -1.
        /// </summary>
        public int GetVariantID(int helicopterID, int variantIndex)
        {
            var heli = GetHelicopterVariant(helicopterID, variantIndex);

            if (heli != null)
            {
                return heli.Id;
            }

            // GetHelicopter returns null if helicopterID is not a helicopter.
            var mainHeli = GetHelicopter(helicopterID);
            if (mainHeli != null && mainHeli.DefaultVariant == variantIndex)
            {
                return mainHeli.Id;
            }
            
            UnityEngine.Debug.Log($"no variant for heli='{helicopterID}' and variant='{variantIndex}'");
            return -1;
        }
        
        /// <summary>
        /// Uses the same lookup and fallback as GetVariantID but returns the cost, and returns -1
        /// without logging when nothing matches.
        /// </summary>
        public int GetVariantCost(int helicopterID, int variantIndex)
        {
            var heli = GetHelicopterVariant(helicopterID, variantIndex);

            if (heli != null)
            {
                return heli.Cost;
            }

            var mainHeli = GetHelicopter(helicopterID);
            if (mainHeli != null && mainHeli.DefaultVariant == variantIndex)
            {
                return mainHeli.Cost;
            }

            return -1;
        }

        /// <summary>
        /// Matches on the Gunner field, and List.Find gives null when no gunner matches.
        /// </summary>
        public TechTreeDoorgunnerVariant FindDoorgunner(int helicopterID, int gunner)
        {
            var block = GetHelicopter(helicopterID);
            if ( block != null && block.Gunners != null)
            {
                return block.Gunners.Find(g => g.Gunner == gunner);
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns null for an id that is not a helicopter and for a helicopter without flares.
        /// </summary>
        public TechTreeHelicopterFlares FindFlares(int helicopterID)
        {
            var block = GetHelicopter(helicopterID);
            if (block != null && block.Flares != null)
            {
                return block.Flares;
            }
            
            return null;
        }
        
        /// <summary>
        /// Does the same for a helicopter that is already resolved; a null helicopter gives null.
        /// </summary>
        public TechTreeHelicopterFlares FindFlares(TechTreeHelicopter helicopter)
        {
            if ( helicopter != null && helicopter.Flares != null)
            {
                return helicopter.Flares;
            }
            
            return null;
        }

        /// <summary>
        /// Returns TRUE if every item the ResearchItem depends on is researched or free (e.g. one upgrade depends on the previous one)
        /// </summary>
        public bool AreItemConditionsMet(TechTreePiece item, IEnumerable<int> researchedIDs)
        {
            // A null list means no prerequisites; an empty list also passes, because Exists finds
            // nothing in it.
            if (item.Condition == null)
            {
                return true;
            }
            
            // Exists searches for any prerequisite that is neither researched nor free, and the
            // result is negated. For Condition [10, 11] with {10} researched, the item is
            // available if item 11 costs 0 and not if it costs 500.
            return item.Condition.Exists(condition =>
                                         {
                                             //Found in researched
                                             if (researchedIDs.Contains(condition))
                                             {
                                                 return false;
                                             }

                                             //Free
                                             if (GetTechItem(condition).Cost == 0)
                                             {
                                                 return false;
                                             }

                                             return true;
                                         }) == false;
        }

        /// <summary>
        /// Returns TRUE if ResearchItem can be bought at any moment
        /// </summary>
        public bool IsResearchable(int id, int pointsAvailable, IEnumerable<int> researchedIDs)
        {
            // An unknown id gives null from GetTechItem, and the overload below treats null as not
            // researchable.
            var item = GetTechItem(id);
            return IsResearchable(item, pointsAvailable, researchedIDs);
        }

        /// <summary>
        /// Returns TRUE if ResearchItem can be bought at any moment
        /// </summary>
        public bool IsResearchable(TechTreePiece item, int pointsAvailable, IEnumerable<int> researchedIDs)
        {
            // The checks run in this order: missing item, blocked cost -1, over budget, then
            // prerequisites. For example, Cost 300 with 250 points fails before any prerequisite
            // is looked at.
            if (item == null)
            {
                return false;
            }

            //Not available
            if (item.Cost == -1)
            {
                return false;
            }
            
            //Not enough points
            if (item.Cost > pointsAvailable)
            {
                return false;
            }

            return AreItemConditionsMet(item, researchedIDs);
        }

        /// <summary>
        /// One wrapper around Unity's error log, used by the lookup failures in this class.
        /// </summary>
        private void LogErrorFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogErrorFormat(format, args);
        }
    }
}
