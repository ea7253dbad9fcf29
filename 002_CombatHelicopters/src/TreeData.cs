/*
 * Describes a serialized tech tree whose nodes carry positions, waypoints, a parent ID, and
 * per-helicopter price and modification data. GetNodeByID scans the nodes in order and returns the
 * first with that ID, or null.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class TreeData
{
	[Serializable]
	public class Data
	{
		public string BureauID;

		public string HelicopterName;

		public int Price;

        public Modification[] Modifications;
	}

    [Serializable]
    public class Modification
	{
		public int Price;
        public int ID = -1;
        public int VariantID = -1;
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

	[CanBeNull]
	public Node GetNodeByID(int ID)
	{
        for (int i = 0; i < Nodes.N(); i++)
		{
			if (ID == Nodes[i].ID)
            {
                return Nodes[i];
			}
		}
		return null;
	}
}
