/*
 * Indexes a deserialized tech tree for lookup and research checks. ProcessTree replaces Tree,
 * clears both tables and walks every helicopter of every nation. It fills in missing
 * prerequisites, adds the helicopter with all its variants, gunners, flares and paints to an id
 * table, and adds the helicopter to a model-name table. The Get and Find methods read these tables
 * and log an error when an id or model is unknown. IsResearchable combines the blocked cost of -1,
 * the available points and AreItemConditionsMet. The parameterless constructor leaves both tables
 * empty and Tree null until ProcessTree is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    public class TechTreeManager
    {
        private Dictionary<int, TechTreePiece> TreeItems = new Dictionary<int, TechTreePiece>();
        private Dictionary<string, TechTreeHelicopter> TreeHelicopters = new Dictionary<string, TechTreeHelicopter>();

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

        public TechTree Tree { get; private set; }

        /// <summary>
        /// Process a raw json file into the tree structure
        /// </summary>
        /// <param name="jsonTree"></param>
        public virtual void ProcessTree(string jsonTree)
        {
            Debug.Log(jsonTree);
            TechTree t = JsonConvert.DeserializeObject<TechTree>(jsonTree);
            ProcessTree(t);
        }

        public void ProcessTree(TechTree tree)
        {
            // Tree is replaced and both tables are cleared before the walk, so a second call
            // rebuilds from scratch rather than merging.
            Tree = tree;

            TreeItems.Clear();
            TreeHelicopters.Clear();

            //in prep for needing to calculate the cost of a tech tree;
            int side1Cost = 0;
            int side2Cost = 0;
            int paintCost = 0;

            Tree.NationalTrees.ForEach(nationalTree =>
            {
                nationalTree.TechTree.ForEach(leaf =>
                {

                    // Defaulting Gunners to an empty list means FindDoorgunner and later code
                    // always get a list, not null, for each processed helicopter.
                    if (leaf.Gunners == null)
                    {
                        leaf.Gunners = new List<TechTreeDoorgunnerVariant>();
                    }

                    // Flares and paint schemes without a Condition get the helicopter's id as
                    // their only prerequisite, while an explicit list, even an empty one, is kept.
                    if (leaf.Flares != null && leaf.Flares.Condition == null)
                    {
                        leaf.Flares.Condition = new List<int>() { leaf.Id };
                    }

                    //patch condition from ID
                    if (leaf.PaintOptions != null)
                    {
                        foreach (var p in leaf.PaintOptions)
                        {
                            if (p.Condition == null)
                            {
                                p.Condition = new List<int>() { leaf.Id };
                            }
                        }
                    }

                    //append to the approperiate items list
                    TreeItems.Add(leaf.Id, leaf);

                    //add up the costs! (the top helicopter)
                    int helicopterCost = leaf.Cost;
                    int variantCost = 0;
                    int flaresCost = 0;
                    int doorgunnerCost = 0;

                    if (leaf.Variants != null && leaf.Variants.Count > 0)
                    {
                        for (int i = 0, c = leaf.Variants.Count; i < c; i++)
                        {
                            TechTreeHelicopterVariant variant = leaf.Variants[i];
                            variantCost += variant.Cost;

                            // A null or empty Condition chains the variant to its predecessor.
                            // With helicopter 100 and variants 101 and 102 lacking conditions, 101
                            // requires 100 and 102 requires 101, so variants unlock in list order.
                            if (variant.Condition == null)
                            {
                                variant.Condition = new List<int>(1); //we then assume that it needs its predisivo
                            }

                            if (variant.Condition.Count == 0)
                            {
                                int parentId = (i == 0) ? leaf.Id : leaf.Variants[i - 1].Id;
                                variant.Condition.Add(parentId);
                            }

                            // Dictionary.Add throws ArgumentException on a repeated key. Any id
                            // shared by two pieces anywhere in the tree, across nations, therefore
                            // aborts the walk and leaves the tables half filled.
                            TreeItems.Add(variant.Id, variant);
                        }
                    }

                    //then we start adding up the items!
                    if (leaf.Gunners != null && leaf.Gunners.Count > 0)
                    {
                        foreach (var gunner in leaf.Gunners)
                        {
                            doorgunnerCost += gunner.Cost;
                            TreeItems.Add(gunner.Id, gunner);
                        }
                    }

                    //and then the flares
                    if (leaf.Flares != null)
                    {
                        flaresCost += leaf.Flares.Cost;
                        TreeItems.Add(leaf.Flares.Id, leaf.Flares);
                    }

                    if (leaf.PaintOptions != null)
                    {
                        foreach (var paint in leaf.PaintOptions)
                        {
                            paintCost += paint.Cost;
                            TreeItems.Add(paint.Id, paint);
                        }
                    }

                    if (nationalTree.Nation == 1)
                    {
                        side1Cost += helicopterCost + variantCost + flaresCost + doorgunnerCost;
                    }
                    else
                    {
                        side2Cost += helicopterCost + variantCost + flaresCost + doorgunnerCost;
                    }

                    //append to the list of known helicopters, onclient this is a performance get.
                    TreeHelicopters.Add(leaf.Model, leaf);

                });
            });
         }

        /// <summary>
        /// Returns the live table itself, so changes made by the caller alter what
        /// GetHelicopter(string) finds.
        /// </summary>
        public Dictionary<string, TechTreeHelicopter> GetAllHelicopters()
        {
            return TreeHelicopters;
        }

        /// <summary>
        /// Gets a general tech tree item by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TechTreePiece GetTechItem(int id)
        {
            TechTreePiece item;
            // A missing id logs an error and returns null. Every id lookup below goes through
            // here, so an unknown id is logged from this method.
            if(TreeItems.TryGetValue(id, out item))
            {
                return item;
            }

            LogErrorFormat("TechTreeManager.GetTechItem({0}) ERROR: item not found!", id);
            return null;
        }

        /// <summary>
        /// Gets a tech tree helicopter by id, will error if the id does not point to a helicopter
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TechTreeHelicopter GetHelicopter(int id)
        {
            // An unknown id logs only the not-found error from GetTechItem. A known id that
            // belongs to a variant, gunner, flares or paint logs the not-a-helicopter error
            // instead.
            var item = GetTechItem(id);
            if (item != null)
            {
                var helicopter = item as TechTreeHelicopter;
                if (helicopter != null)
                {
                    return helicopter;
                }

                LogErrorFormat("TechTreeManager.GetHelicopter({0}) ERROR: item does not a helicopter!", id);
            }
            return null;
        }

        public TechTreeHelicopter GetHelicopter(string model)
        {
            TechTreeHelicopter helicopter;

            // Looks up by Model, the key TreeHelicopters was filled with, so model names must
            // match exactly.
            if(TreeHelicopters.TryGetValue(model, out helicopter))
            {
                return helicopter;
            }

            LogErrorFormat("TechTreeManager.GetHelicopter({0}) ERROR: item not found!", model);
            return null;
        }


        public List<int> GetItemConditions(int id)
        {
            TechTreePiece item = GetTechItem(id);
            if(item != null)
            {
                // Returns the stored list itself, including any defaults ProcessTree filled in, or
                // null for an unknown id.
                return item.Condition;
            }

            return null;
        }

        public int GetItemCost(int id)
        {
            TechTreePiece item = GetTechItem(id);
            if (item != null)
            {
                return item.Cost;
            }
            // This -1 is the same value IsItemBlocked treats as blocked, so an unknown id and a
            // blocked item return the same cost.
            return -1;
        }

        /// <summary>
        /// Wrapper to evaluate if an item is blocked, ie: unimplemented/not available.  A cost of -1 denotes status.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public bool IsItemBlocked(int itemId)
        {
            var item = GetTechItem(itemId);
            if (item != null)
            {
                return item.Cost == -1;
            }
            // An unknown id counts as not blocked here, unlike GetItemCost, which reports -1 for
            // it.
            return false;
        }

        public string GetHelicopterName(int id)
        {
            TechTreeHelicopter helicopter = GetHelicopter(id);
            if(helicopter != null)
            {
                return helicopter.Model;
            }
            return null;
        }

        public TechTreeHelicopterVariant GetHelicopterVariant(int helicopterID, int variantIndex)
        {
            TechTreeHelicopter helo = GetHelicopter(helicopterID);
            if (helo != null && helo.Variants != null)
            {
                // Matches the Variant field rather than the list position, so variant index 2 may
                // sit anywhere in Variants, and the first match wins.
                for (int i = 0, c = helo.Variants.Count; i < c; i++)
                {
                    TechTreeHelicopterVariant variant = helo.Variants[i];
                    if(variant.Variant == variantIndex)
                    {
                        return variant;
                    }
                }
            }
            return null;
        }

        public int GetVariantID(int helicopterID, int variantIndex)
        {
            var variant = GetHelicopterVariant(helicopterID, variantIndex);
            if(variant != null)
            {
                return variant.Id;
            }
            else
            {
                // The default variant has no entry of its own and is the helicopter itself. With
                // DefaultVariant 0 and entries for variants 1 and 2, index 0 returns the
                // helicopter's id and index 3 returns -1.
                var thley = GetHelicopter(helicopterID);
                if(thley != null && thley.DefaultVariant == variantIndex)
                {
                    return thley.Id;
                }
            }
            return -1;
        }

        public int GetVariantCost(int helicopterID, int variantIndex)
        {
            var variant = GetHelicopterVariant(helicopterID, variantIndex);
            if (variant != null)
            {
                return variant.Cost;
            }
            else
            {

                // Same fallback as GetVariantID: the default variant costs what the helicopter
                // costs.
                var thley = GetHelicopter(helicopterID);
                if (thley != null && thley.DefaultVariant == variantIndex)
                {
                    return thley.Cost;
                }
            }
            return -1;
        }

        public TechTreeDoorgunnerVariant FindDoorgunner(int helicopterID, int gunner)
        {
            var helo = GetHelicopter(helicopterID);
            if(helo != null )
            {
                if(helo.Gunners != null)
                {
                    // Matches the gunner slot number, and List.Find returns null when no gunner
                    // has that slot.
                    return helo.Gunners.Find(g => g.Gunner == gunner);
                }
            }

            return null;
        }

        public TechTreeHelicopterFlares FindFlares(int helicopterID)
        {
            var helo = GetHelicopter(helicopterID);
            if(helo != null)
            {
                if(helo.Flares != null)
                {
                    return helo.Flares;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the helicopter directly, so no lookup or error logging happens, and a null
        /// helicopter returns null.
        /// </summary>
        public TechTreeHelicopterFlares FindFlares(TechTreeHelicopter helicopter)
        {
            if (helicopter != null)
            {
                if (helicopter.Flares != null)
                {
                    return helicopter.Flares;
                }
            }

            return null;
        }

        //analyze research conditions
        public bool AreItemConditionsMet(TechTreePiece item, IEnumerable<int> researchedIDs)
        {
            //without conditions an item is always available
            if(item.Condition == null)
            {
                return true;
            }
            else 
            {
                //is our condition one of our researched items?
                return !item.Condition.Exists(
                    conditionItemId =>
                    {
                        // A condition counts as met when it has been researched or when its item
                        // costs 0. The item is available only when no condition is unmet, so every
                        // condition is required and an empty list passes. With Condition [100,
                        // 101] and only 100 researched, a free item 101 passes and a costed one
                        // fails.
                        if (researchedIDs.Contains(conditionItemId))
                        {
                            return false;
                        }

                        // Each condition id is looked up in TreeItems, so it must be a known id.
                        var conditionItem = GetTechItem(conditionItemId);
                        if (conditionItem.Cost == 0)
                        {
                            return false;
                        }

                        return true;
                    }
                );
            }
        }

        public bool IsResearchable(int id, int pointsAvailable, IEnumerable<int> researchedIDs)
        {
            // An unknown id logs from GetTechItem and then fails the null check below.
            return IsResearchable(GetTechItem(id), pointsAvailable, researchedIDs);
        }

        public bool IsResearchable(TechTreePiece item, int pointsAvailable, IEnumerable<int> researchedIDs)
        {
            // The checks run in order: null, then the blocked cost of -1, then cost above the
            // available points. Cost 300 with 250 points fails before any condition is examined,
            // while a cost equal to the points passes.
            if(item == null)
            {
                return false;
            }

            if(item.Cost == -1)
            {
                return false;
            }

            if(item.Cost > pointsAvailable)
            {
                return false;
            }

            bool conditions = AreItemConditionsMet(item, researchedIDs);
            return conditions;
        }

        private void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogErrorFormat(format, args);
        }
    }
}
