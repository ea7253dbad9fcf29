/*
 * Item types for the research tree. A base piece carries an id, a cost and prerequisite ids, and a
 * helicopter also owns its variants, flares, door gunners and paint schemes. TechTreeManager
 * indexes every piece by id and treats a cost of -1 as blocked and 0 as free.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ServerCommon.DataClasses
{
    public class TechTreePiece
    {
        public int Id;
        public int Cost;
        /// <summary>
        /// Ids that must each be researched or free before this piece can be researched; null means
        /// there are no prerequisites.
        /// </summary>
        public List<int> Condition; //ResearchItem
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
        
        public Vector2 Position; 
        public Vector2[] Waypoints; 

        /// <summary>
        /// The first prerequisite id, or 0 when there is none; JsonIgnore keeps this value out of
        /// serialized output.
        /// </summary>
        [JsonIgnore]
        public int ParentID
        {
            get
            {
                if (Condition != null && Condition.Count > 0)
                {
                    return Condition[0];
                }

                return 0;
            }
        }
    }
    
    public class TechTreeHelicopterVariant : TechTreePiece
    {
        public int Variant;
    }
    
    public class TechTreeDoorgunnerVariant : TechTreePiece
    {
        public int Gunner;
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
