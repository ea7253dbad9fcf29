// Stand-in for the A* Pathfinding Project's core types (namespace Pathfinding). The game's own files in
// 003_MissionAction/src/Pathfinding only name these types (in delegates, interfaces and structs); no built file
// calls a member of them, and nothing builds a graph, so there is no search here to find a path.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>The scene's pathfinding component.</summary>
    public class AstarPath : MonoBehaviour { }

    /// <summary>A graph of nodes.</summary>
    public abstract class NavGraph { }

    /// <summary>A node of a graph.</summary>
    public abstract class GraphNode { }

    /// <summary>A path request and its result.</summary>
    public abstract class Path { }

    /// <summary>A change to the graphs inside some bounds.</summary>
    public class GraphUpdateObject { }

    /// <summary>What a linecast over a graph hit.</summary>
    public struct GraphHitInfo { }

    /// <summary>How far a scan has come.</summary>
    public struct Progress { }

    /// <summary>An integer position (graph coordinates).</summary>
    public struct Int3
    {
        public int x;
        public int y;
        public int z;
    }
}
