/*
 * Data shapes for a tech tree that TechTreeManager deserializes from JSON. Each nation holds a
 * list of helicopters, and each helicopter carries variants, door gunners, flares and paint
 * schemes that share TechTreePiece's id, cost and prerequisite list.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    public class TechTree : GameDataPiece
    {
        public List<int> StartingIds;
        public List<NationalTree> NationalTrees;
    }

    /// <summary>
    /// Represents a single national tech tree.
    /// </summary>
    public class NationalTree
    {
        public int Nation;
        public float[] GenerationsWidth;
        public List<TechTreeHelicopter> TechTree;
    }

    ///////////////////////////////////////////////////////////////////////
    /// Tech Tree Componants
    ///////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Base unit extended by all components in the tech tree to handle cost evaluation.
    /// </summary>
    public class TechTreePiece
    {
        /// <summary>
        /// Ids share one lookup table across every piece type and nation in TechTreeManager, so
        /// they must be unique. A Cost of -1 marks a blocked item, and Condition lists prerequisite
        /// ids.
        /// </summary>
        public int Id;
        public int Cost;
        public List<int> Condition;
    }

    public class TechTreeHelicopter : TechTreePiece
    {
        public int GenerationCondition;
        public string Model;
        public int DefaultVariant;

        public List<TechTreeHelicopterVariant> Variants;
        public TechTreeHelicopterFlares Flares;
        public List<TechTreeDoorgunnerVariant> Gunners;
        public List<TechTreePaintScheme> PaintOptions;

        public UnityEngine.Vector2[] Waypoints;
        public UnityEngine.Vector2 Position = new UnityEngine.Vector2();

        /// <summary>
        /// Kept out of JSON because it is derived: it is the first Condition id, or 0 when there is
        /// none.
        /// </summary>
        [JsonIgnore]
        public int ParentID
        {
            get
            {
                if(Condition != null && Condition.Count > 0)
                {
                    return Condition[0];
                }
                return 0;
            }
        }
    }

    public class TechTreeHelicopterVariant : TechTreePiece
    {
        /// <summary>
        /// TechTreeManager matches this value against the requested variant index, independent of
        /// the variant's position in the list.
        /// </summary>
        public int Variant; //which variant is this
    }

    public class TechTreeDoorgunnerVariant : TechTreePiece
    {
        public int Gunner; //which doorgunner is this (slot id)
    }

    public class TechTreeHelicopterFlares : TechTreePiece
    {
    }

    public class TechTreePaintScheme : TechTreePiece
    {
        public int PaintId;
        public int DLC;
        public bool Hidden;
    }
}
