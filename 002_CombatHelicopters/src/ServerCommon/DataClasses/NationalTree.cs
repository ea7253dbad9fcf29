/*
 * One nation's helicopter research tree, with a layout width for each generation.
 */
using System.Collections.Generic;

namespace ServerCommon.DataClasses
{
    public class NationalTree
    {
        public int Nation;
        public float[] GenerationsWidth;
        public List<TechTreeHelicopter> TechTree;
    }
}
