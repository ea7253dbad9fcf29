/*
 * Draws a tech tree from a list of TechTreeHelicopter entries: one pooled TreeNode per entry
 * placed at its Position, and straight connection bars from each node's parent through its
 * waypoints to the node. Nodes and connections are reused by index across refreshes, new ones
 * spawned as needed and surplus ones recycled from the end. Entries with Id 0 are skipped, and
 * ParentID 0 means a root with no incoming line. Clicking a node opens HelicopterWindow for its
 * ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServerCommon.DataClasses;

public class TreeView : MonoBehaviour
{
    [SerializeField]
    private TreeNode NodePrefab;

    [SerializeField]
    private RectTransform ConnectionPrefab;

    /// <summary>
    /// Size of a node cell; connection ends next to nodes are pulled back by half of it so lines
    /// stop at node edges rather than centers.
    /// </summary>
    [SerializeField]
    private Vector2 NodeSize = Vector2.zero;

    [SerializeField]
    private Transform NodesRoot;

    [SerializeField]
    private Transform ConnectionsRoot;

    [SerializeField]
    private HelicopterWindow HelicopterWindow;

    private List<TreeNode> Nodes = new List<TreeNode>();

    private List<RectTransform> Connections = new List<RectTransform>();

    private List<TechTreeHelicopter> TreeData;

    public void SetData(List<TechTreeHelicopter> data)
    {
        TreeData = data;
        // A null list hides the whole view instead of drawing.
        if(null == TreeData)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            RefreshTree();
        }
    }

    public void RefreshTree()
    {
        if(null == TreeData)
        {
            Debug.LogError("TreeView.RefreshTree ERROR: TreeData is null");
            return;
        }

        if(null == NodePrefab)
        {
            Debug.LogError("TreeView.RefreshTree ERROR: NodePrefab is null");
            return;
        }

        if(null == ConnectionPrefab)
        {
            Debug.LogError("TreeView.RefreshTree ERROR: ConnectionPrefab is null");
            return;
        }

        // currentIndex counts only drawn entries, so skipped ones leave no gaps in the pool.
        int currentIndex = 0;
        for(int i = 0, count = TreeData.N(); i < count; ++i)
        {
            TechTreeHelicopter data = TreeData[i];
            if(0 == data.Id)
            {
                Debug.LogErrorFormat("TreeView.RefreshTree node #{0} has empty ID - skip it!", i);
                continue;
            }

            TreeNode node = null;
            if(Nodes.Count <= currentIndex)
            {
                node = NodePrefab.Spawn(NodesRoot);
                node.name = string.Format("Node '{0}'", data.Id);
                node.gameObject.SetActive(true);
                Nodes.Add(node);
            }
            else
            {
                node = Nodes[currentIndex];
                node.name = string.Format("Node '{0}'", data.Id);
            }
            ++currentIndex;

            RefreshNode(data, node);
        }
        // Views past the last drawn entry are left over from a larger tree and are recycled.
        int prevNodesAmount = Nodes.Count;
        if(currentIndex < prevNodesAmount)
        {
            for(int i = currentIndex; i < prevNodesAmount; ++i)
            {
                Nodes.Last().Recycle();
                Nodes.RemoveLast();
            }
        }

        // Connections share one running index across all nodes, since each node can need several
        // bars.
        int connectionIndex = 0;
        for(int i = 0, count = TreeData.N(); i < count; ++i)
        {
            TechTreeHelicopter data = TreeData[i];
            if(0 == data.Id)
            {
                continue;
            }
            RefreshConnection(data, ref connectionIndex);
        }
        int prevConnectionsAmount = Connections.Count;
        if(connectionIndex < prevConnectionsAmount)
        {
            for(int i = connectionIndex; i < prevConnectionsAmount; ++i)
            {
                Connections.Last().Recycle();
                Connections.RemoveLast();
            }
        }
    }

    private void RefreshNode(TechTreeHelicopter nodeData, TreeNode nodeView)
    {
        RectTransform nodeRectTransform = nodeView.GetComponent<RectTransform>();

        Vector3 localPosition = nodeRectTransform.localPosition;
        localPosition.x = nodeData.Position.x;
        localPosition.y = nodeData.Position.y;
        nodeRectTransform.localPosition = localPosition;

        // An empty bureau ID makes TreeNode.Init hide the header.
        string bureauID = string.Empty;
        nodeView.Init(nodeData.Id, nodeData.Cost, OnCellClicked, bureauID);
    }

    /// <summary>
    /// Places the next pooled bar between two points. A first segment leaves the parent's edge: its
    /// start moves half a node toward the finish, vertically when the x positions differ by under
    /// 1, horizontally otherwise. A last segment likewise stops half a node short of the child.
    /// Inner ends are instead pushed outward by half the bar's thickness so bars overlap at
    /// waypoints. Example: parent (0,0), child (0,200), node size (100,80), no waypoints: start
    /// becomes (0,40), finish (0,160), giving a bar 120 long.
    /// </summary>
    private void SetConnection(Vector2 startPosition, Vector2 finishPosition, ref int index, bool firstConnection, bool lastConnection)
    {
        RectTransform rectTransform;
        if(Connections.Count <= index)
        {
            rectTransform = ConnectionPrefab.Spawn(ConnectionsRoot);
            rectTransform.gameObject.SetActive(true);
            rectTransform.name = string.Format("Connection '{0}'", index);
            Connections.Add(rectTransform);
        }
        else
        {
            rectTransform = Connections[index];
        }
        ++index;

        if(firstConnection)
        {
            if(Mathf.Abs(startPosition.x - finishPosition.x) < 1f)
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
            Vector2 sizeDelta = rectTransform.sizeDelta;
            Vector2 vector = startPosition - finishPosition;
            vector.Normalize();
            // vector points from finish back to start, so this extends the start end outward.
            startPosition += vector * (0.5f * sizeDelta.y);
        }

        if(lastConnection)
        {
            if(Mathf.Abs(startPosition.x - finishPosition.x) < 1f)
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
            Vector2 sizeDelta = rectTransform.sizeDelta;
            Vector2 vector = startPosition - finishPosition;
            vector.Normalize();
            finishPosition -= vector * (0.5f * sizeDelta.y);
        }

        ResizeConnection(rectTransform, startPosition, finishPosition);
    }

    /// <summary>
    /// Builds the chain parent, each waypoint, node, flagging only the first bar as leaving the
    /// parent and only the last as reaching the node; with no waypoints one bar is both.
    /// </summary>
    private void RefreshConnection(TechTreeHelicopter nodeData, ref int connectionIndex)
    {
        if(0 == nodeData.ParentID)
        {
            return;
        }

        TechTreeHelicopter parent = GetNodeByID(nodeData.ParentID);
        if(null == parent)
        {
            Debug.LogErrorFormat("TreeView.RefreshConnection ERROR parent with id='{0}' not found", nodeData.ParentID);
            return;
        }

        Vector2 startPosition = parent.Position;
        Vector2 finishPosition = Vector2.zero;

        bool isFirstLine = true;
        for(int i = 0, count = nodeData.Waypoints.N(); i < count; ++i)
        {
            finishPosition = nodeData.Waypoints[i];

            SetConnection(startPosition, finishPosition, ref connectionIndex, isFirstLine, false);
            isFirstLine = false;

            startPosition = finishPosition;
        }
        finishPosition = nodeData.Position;

        SetConnection(startPosition, finishPosition, ref connectionIndex, isFirstLine, true);
    }

    private void OnCellClicked(int helicopterID)
    {
        Debug.LogFormat("TreeView.OnCellClicked({0})", helicopterID);
        HelicopterWindow.OpenWithHelicopter(helicopterID);
    }

    private void ResizeConnection(RectTransform connectionTransform, Vector2 startPosition, Vector2 finishPosition)
    {
        Vector2 size = connectionTransform.sizeDelta;
        // The bar spans the segment length along its local x-axis, starts at startPosition and is
        // turned from the right direction onto the segment.
        size.x = Vector2.Distance(startPosition, finishPosition);
        connectionTransform.anchoredPosition = startPosition;
        connectionTransform.sizeDelta = size;
        connectionTransform.localRotation = Quaternion.FromToRotation(Vector2.right, finishPosition - startPosition);
    }

    /// <summary>
    /// Linear search over TreeData; logs and returns null when no entry has the ID.
    /// </summary>
    private TechTreeHelicopter GetNodeByID(int ID)
    {
        for(int i = 0, count = TreeData.N(); i < count; ++i)
        {
            TechTreeHelicopter item = TreeData[i];
            if(item.Id == ID)
            {
                return item;
            }
        }

        Debug.LogErrorFormat("TreeView.GetNodeByID({0})", ID);
        return null;
    }
}
