// Stand-in for the A* Pathfinding Project (AstarPath and Seeker in the global namespace, the rest in Pathfinding).
// Nothing builds a graph here, so a search finds no node and no path. The game's own files in
// 003_MissionAction/src/Pathfinding declare the delegates, enums and interfaces; this project holds only the
// types they and PathSeeker name.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>The scene's pathfinding component; it holds no graphs.</summary>
public class AstarPath : MonoBehaviour
{
    /// <summary>The node nearest to the position: none, as there are no graphs.</summary>
    public NNInfo GetNearest(Vector3 position) => default(NNInfo);
}

/// <summary>Asks for paths for the GameObject it is on.</summary>
public class Seeker : MonoBehaviour
{
    /// <summary>Searches from start to end and hands the result to the callback; with no graphs the path is empty.</summary>
    public void StartPath(Vector3 start, Vector3 end, Action<Path> callback)
    {
        callback?.Invoke(new Path());
    }
}

namespace Pathfinding
{
    /// <summary>A graph of nodes.</summary>
    public abstract class NavGraph { }

    /// <summary>A node of a graph.</summary>
    public abstract class GraphNode
    {
        public Int3 position;
    }

    /// <summary>The result of a nearest-node query.</summary>
    public struct NNInfo
    {
        public GraphNode node;
    }

    /// <summary>A path request and its result.</summary>
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    /// <summary>A change to the graphs inside some bounds.</summary>
    public class GraphUpdateObject { }

    /// <summary>What a linecast over a graph hit.</summary>
    public struct GraphHitInfo { }

    /// <summary>How far a scan has come.</summary>
    public struct Progress { }

    /// <summary>A position in whole thousandths of a world unit.</summary>
    public struct Int3
    {
        public int x;
        public int y;
        public int z;

        public static explicit operator Vector3(Int3 p) => new Vector3(p.x * 0.001f, p.y * 0.001f, p.z * 0.001f);
    }
}
