/*
 * Serializable layout data for a helicopter tree: column widths, a background index, and nodes
 * that each hold a position, waypoints, a parent ID and purchase data. An ID of -1 marks an unset
 * node or modification.
 */
using System;
using ServerCommon.DataClasses;
using UnityEngine;

[Serializable]
public class HelicoptersTreeData
{
    public float[] GenerationsWidth;

    public int BackgroundIndex;

    public TreeData TreeData;
}

[Serializable]
public class TreeData
{
    [Serializable]
    public class Modification
    {
        public int Price;

        public int ID = -1;

        public int VariantID = -1;
    }

    [Serializable]
    public class Data
    {
        public string BureauID;

        public string HelicopterName;

        public int Price;

        public Modification[] Modifications;
    }

    [Serializable]
    public class Node
    {
        public int ID = -1;

        public Vector2[] Waypoints;

        public Vector2 Position = Vector2.zero;

        public int ParentID = -1;

        public Data Data;
    }

    public Node[] Nodes;

    /// <summary>
    /// Linear search returning the first node with the given ID, or null when none matches.
    /// </summary>
    public Node GetNodeByID(int ID)
    {
        for(int i = 0, count = Nodes.N(); i < count; ++i)
        {
            if(ID == Nodes[i].ID)
            {
                return Nodes[i];
            }
        }
        return null;
    }
}
