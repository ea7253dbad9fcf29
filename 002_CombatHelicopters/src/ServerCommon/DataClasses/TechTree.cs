/*
 * Game data holding the starting item ids and each nation's research tree.
 */
using System.Collections.Generic;

namespace ServerCommon.DataClasses
{
    public class TechTree : GameDataPiece
    {
        public List<int> StartingIds;
        public List<NationalTree> NationalTrees;
    }
}
