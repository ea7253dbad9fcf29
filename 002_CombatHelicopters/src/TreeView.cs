/*
 * Lays out the helicopter tech tree from a list of TechTreeHelicopter records. Each record gets
 * one pooled TreeNode, placed from its data, and a chain of pooled line segments running from its
 * parent through its waypoints to the node. RefreshTree reuses existing node and connection
 * objects by index, spawns more when needed and recycles the surplus from the end, so the views
 * stay in step with the data across refreshes. Clicking a node opens HelicopterWindow for that
 * helicopter.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using JetBrains.Annotations;
using ServerCommon.DataClasses;
using UnityEngine;

public class TreeView : MonoBehaviour
{
	[SerializeField]
	private TreeNode NodePrefab;

	[SerializeField]
	private RectTransform ConnectionPrefab;

	[SerializeField]
	private Transform NodesRoot;

	[SerializeField]
	private Transform ConnectionsRoot;

	[SerializeField]
	private Vector2 NodeSize = Vector2.zero;

	[SerializeField]
	private HelicopterWindow HelicopterWindow;
	
	/// <summary>
	/// This stays null until SetData is called, and RefreshTree refuses to run without it.
	/// </summary>
	private List<TechTreeHelicopter> TreeData = null;

	private List<TreeNode> Nodes = new List<TreeNode>();

	private List<RectTransform> Connections = new List<RectTransform>();
	
	public void SetData(List<TechTreeHelicopter> data)
	{
		TreeData = data;
		// A null list hides the whole view rather than clearing its nodes.
		if (null == TreeData)
		{
			gameObject.SetActive(false);
			return;
		}
		
		gameObject.SetActive(true);
		
		RefreshTree();
	}

	public void RefreshTree()
	{
		if (null == TreeData)
		{
			Debug.LogError("TreeView.RefreshTree ERROR: TreeData is null");
			return;
		}

		if (null == NodePrefab)
		{
			Debug.LogError("TreeView.RefreshTree ERROR: NodePrefab is null");
			return;
		}

		if (null == ConnectionPrefab)
		{
			Debug.LogError("TreeView.RefreshTree ERROR: ConnectionPrefab is null");
			return;
		}

		int nodeIndex = 0;
		for (int i = 0, count = TreeData.Count; i < count; i++)
		{
			var nodeData = TreeData[i];

			// An Id of 0 marks an invalid record. Skipping it without advancing nodeIndex keeps
			// the Nodes list dense, so the number of views matches the number of valid records.
			if (0 == nodeData.Id)
			{
				Debug.LogErrorFormat("TreeView.RefreshTree node #{0} has empty ID - skip it!", i);
				continue;
			}

			TreeNode treeNode = null;
			if (Nodes.Count <= nodeIndex)
			{
				treeNode = NodePrefab.Spawn(NodesRoot);
				treeNode.name = $"Node '{nodeData.Id}'";
				treeNode.gameObject.SetActive(true);
				Nodes.Add(treeNode);
			}
			else
			{
				treeNode = Nodes[nodeIndex];
				treeNode.name = $"Node '{nodeData.Id}'";
			}
			nodeIndex++;

			RefreshNode(nodeData, treeNode);
		}

		var nodesCount = Nodes.Count;
		// Removes the nodes left over from an earlier, longer tree, one for each surplus slot,
		// always taking them from the end.
		if (nodeIndex < nodesCount)
		{
			for (var i = nodeIndex; i < nodesCount; i++)
			{
				Nodes.Last().Recycle();
				Nodes.RemoveLast();
			}
		}

		// Connections get their own counter, because one record yields one segment per waypoint
		// plus one more.
		var connectionIndex = 0;
		for (int i = 0, count = TreeData.Count; i < count; i++)
		{
			var nodeData = TreeData[i];
			if (0 == nodeData.Id)
			{
				continue;
			}

			RefreshConnection(nodeData, ref connectionIndex);
		}

		var connectionsCount = Connections.Count;
		if (connectionIndex < connectionsCount)
		{
			for (var i = connectionIndex; i < connectionsCount; i++)
			{
				Connections.Last().Recycle();
				Connections.RemoveLast();
			}
		}
	}

	private void RefreshNode([NotNull] TechTreeHelicopter nodeData, [NotNull] TreeNode nodeView)
	{
		var nodeTransform = nodeView.GetComponent<RectTransform>();
		var nodeViewPosition = nodeTransform.localPosition;
		nodeViewPosition.x = nodeData.Position.x;
		nodeViewPosition.y = nodeData.Position.y;
		nodeTransform.localPosition = nodeViewPosition;

		// This is always empty, so every node's bureau header is hidden.
		var bureauID = string.Empty;
		nodeView.Init(nodeData.Id, nodeData.Cost, OnCellClicked, bureauID);
	}

	/// <summary>
	/// Places one segment from startPosition to finishPosition. The first segment is pulled in from
	/// the parent's center to its edge, and the last from the child's center to its edge. The pull
	/// runs along y when the x values differ by less than 1, and along x otherwise. Inner ends are
	/// pushed half the line thickness past the waypoint, so adjoining segments overlap at the
	/// corner.
	/// </summary>
	private void SetConnection(Vector2 startPosition, Vector2 finishPosition, ref int index, bool firstConnection, bool lastConnection)
	{
		RectTransform connection;
		if (Connections.Count <= index)
		{
			connection = ConnectionPrefab.Spawn(ConnectionsRoot);
			connection.gameObject.SetActive(true);
			connection.name = $"Connection '{index}'";

			Connections.Add(connection);
		}
		else
		{
			connection = Connections[index];
		}

		index++;

		// Example: with the parent at (0,0), the child at (0,200), no waypoints and NodeSize.y of
		// 80, start moves to (0,40) and finish to (0,160), giving a segment 120 long.
		if (firstConnection)
		{
			if (Mathf.Abs(startPosition.x - finishPosition.x) < 1.0f)
			{
				startPosition.y += Mathf.Sign(finishPosition.y - startPosition.y) * 0.5f * NodeSize.y;
			}
			else
			{
				startPosition.x += Mathf.Sign(finishPosition.x - startPosition.x) * 0.5f * NodeSize.x;
			}

		}
		else
		{
			var connectionSize = connection.sizeDelta;
			var deltaOffset = startPosition - finishPosition;
			deltaOffset.Normalize();
			startPosition += deltaOffset * (0.5f * connectionSize.y);
		}

		if (lastConnection)
		{

			if (Mathf.Abs(startPosition.x - finishPosition.x) < 1.0f)
			{
				finishPosition.y -= Mathf.Sign(finishPosition.y - startPosition.y) * 0.5f * NodeSize.y;
			}
			else
			{
				finishPosition.x -= Mathf.Sign(finishPosition.x - startPosition.x) * 0.5f * NodeSize.x;
			}

		}
		else
		{
			var connectionSize = connection.sizeDelta;
			var deltaOffset = startPosition - finishPosition;
			deltaOffset.Normalize();
			finishPosition -= deltaOffset * (0.5f * connectionSize.y);
		}

		ResizeConnection(connection, startPosition, finishPosition);
	}

	private void RefreshConnection([NotNull] TechTreeHelicopter nodeData, ref int connectionIndex)
	{
		// A ParentID of 0 marks a root, which draws no connection.
		if (nodeData.ParentID == 0)
		{
			return;
		}

		var parentNodeData = GetNodeByID(nodeData.ParentID);
		if (null == parentNodeData)
		{
			Debug.LogErrorFormat("TreeView.RefreshConnection ERROR parent with id='{0}' not found", nodeData.ParentID);
			return;
		}

		// The path runs from the parent, through each waypoint in order, to this node, and every
		// hop is one segment.
		var finishNodePosition = parentNodeData.Position;

		var firstConnection = true;
		for (int i = 0, count = nodeData.Waypoints.N(); i < count; i++)
		{
			var startNodePosition = nodeData.Waypoints[i];
			SetConnection(finishNodePosition, startNodePosition, ref connectionIndex, firstConnection, false);
			firstConnection = false;

			finishNodePosition = startNodePosition;
		}

		SetConnection(finishNodePosition, nodeData.Position, ref connectionIndex, firstConnection, true);
	}

	public void OnCellClicked(int helicopterID)
	{
		Debug.LogFormat("TreeView.OnCellClicked({0})", helicopterID);
		HelicopterWindow.OpenWithHelicopter(helicopterID);
	}

	private void ResizeConnection(RectTransform connectionTransform, Vector2 startPosition, Vector2 finishPosition)
	{
		// Sets the width to the segment length, places the anchored position at the start and
		// rotates the local x axis to point at the finish.
		var viewSize = connectionTransform.sizeDelta;
		viewSize.x = Vector2.Distance(startPosition, finishPosition);
		connectionTransform.anchoredPosition = startPosition;
		connectionTransform.sizeDelta = viewSize;
		connectionTransform.localRotation = Quaternion.FromToRotation(Vector2.right, finishPosition - startPosition);
	}

	[CanBeNull]
	private TechTreeHelicopter GetNodeByID([NonNegativeValue]in int identity)
	{
		for (int i = 0, count = TreeData.Count; i < count; i++)
		{
			var nodeData = TreeData[i];
			if (nodeData.Id == identity)
			{
				return nodeData;
			}
		}

		// A miss is logged here and again in RefreshConnection.
		Debug.LogErrorFormat("TreeView.GetNodeByID({0})", identity);

		return null;
	}
}
