/*
 * Keeps a static registry of parking spots and the approach paths into them, built from child
 * transform trees in the scene. Each parking object registers at Start and walks its own
 * hierarchy. Every leaf becomes an entry point whose path runs from the leaf through each parent
 * up to the parking root. Static queries then find the entry closest to a position, return its
 * stored path, or measure the main entry path between two parkings. Because the tables are static,
 * they persist across objects until ClearExtensions empties them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Beebyte.Obfuscator.SkipRename]
public class VehicleParking : MonoBehaviour {
    public class PathToParking
    {
        public Vector3 parkingPosition;
        public Vector3 extensionPosition;
        public List<Vector3> path;
    }

    /// <summary>
    /// Maps each parking root position to the positions of its leaf entry points, in the order the
    /// depth-first walk reached them.
    /// </summary>
    private static Dictionary<Vector3, List<Vector3>> leafsByRoot = new Dictionary<Vector3, List<Vector3>>();

    /// <summary>
    /// Holds one record per leaf of every registered parking; FindPathToParking searches it
    /// linearly.
    /// </summary>
    private static List<PathToParking> paths = new List<PathToParking>();

    [Beebyte.Obfuscator.SkipRename]
    public bool tankPositionTeam1 = false;
    [Beebyte.Obfuscator.SkipRename]
    public bool tankPositionTeam2 = false;

    // Use this for initialization
    void Start() {
        Battlefield.RegisterVehicleFortifyPosition(this);
        // Add throws if another parking already registered at the same position. The key must
        // exist before the recursion, because the leaf branch indexes it.
        leafsByRoot.Add(transform.position, new List<Vector3>());
        RegisterExtensionRecursively(transform, transform);
    }

    private void RegisterExtensionRecursively(Transform node, Transform root)
    {
        if (node.childCount == 0)
        {
            Vector3 parkRoot = root.position;
            Vector3 extensionLeaf = node.position;
            List<Vector3> path = new List<Vector3>();
            Transform step = node;
            // Climbs from the leaf to the root, so the path lists points leaf-first, with the root
            // appended after the loop. For example, root R with child A and grandchild B gives [B,
            // A, R]. A parking with no children is its own leaf, with path [R].
            while (step != root)
            {
                path.Add(step.position);
                step = step.parent;
            }
            path.Add(parkRoot);
            paths.Add(new PathToParking() { parkingPosition = parkRoot, extensionPosition = extensionLeaf, path = path });
            
            leafsByRoot[parkRoot].Add(node.position);
            return;
        }
        foreach(Transform child in node)
        {
            RegisterExtensionRecursively(child, root);
        }
    }

    public static void ClearExtensions()
    {
        paths.Clear();
        leafsByRoot.Clear();
    }

    public static bool IsParkingPositionExist(Vector3 parking)
    {
        return leafsByRoot.ContainsKey(parking);
    }

    public static Vector3 ClosestExtensionToParking(Vector3 position, Vector3 parking)
    {
        float minDistance = float.MaxValue;
        // If the parking is unknown or has no leaves, Vector3.zero is returned.
        Vector3 nearest = Vector3.zero;
        if (leafsByRoot.TryGetValue(parking, out List<Vector3> leaves))
        {
            foreach (Vector3 leaf in leaves)
            {
                float leafDistance = Vector3.Distance(position, leaf);
                // Strict less-than keeps the earlier leaf when two leaves are equally close.
                if (leafDistance < minDistance)
                {
                    minDistance = leafDistance;
                    nearest = leaf;
                }
            }
        }
        return nearest;
    }

    // finds distance to other parking requested from current position 
    public static float GetParkingDistance(Vector3 positionFrom, Vector3 positionTo, float searchRadius)
    {
        foreach (KeyValuePair<Vector3, List<Vector3>> kvp in leafsByRoot)
        {
            Vector3 parkingRoot = kvp.Key;
            List<Vector3> parkingExtension = kvp.Value;
            // The last leaf reached in the depth-first walk is treated as the main entry.
            Vector3 parkingExtensionMainLeaf = parkingExtension[parkingExtension.Count - 1];

            // positionFrom should be very close to main extension leaf
            bool fromPointClose = Vector2.Distance(positionFrom.GetXZ(), parkingExtensionMainLeaf.GetXZ()) < 50;
            // Both tests use only horizontal XZ distance. The first parking in dictionary order
            // that passes both tests wins, and 0 is returned when none does.
            bool toPointClose = Vector2.Distance(positionTo.GetXZ(), parkingRoot.GetXZ()) < searchRadius;

            if (fromPointClose && toPointClose)
            {
                float length = 0;
                // Sums planar gaps between consecutive points of the stored path from the main leaf
                // up to the root. For example, points at x=0, 30 and 70 give 30+40=70.
                List<Vector3> mainPath = FindPathToParking(parkingRoot, parkingExtensionMainLeaf);
                for (int i = 1, j = mainPath.Count; i < j; i++)
                {
                    length += Vector2.Distance(mainPath[i].GetXZ(), mainPath[i - 1].GetXZ());

                }
                Debug.DrawLine(parkingExtensionMainLeaf + Vector3.up*100, 
                    parkingRoot + Vector3.up*100, 
                    Color.red, 30f);
                return length;
            }
        }
        return 0f;
    }

    public static List<Vector3> BuildPathToParking(Vector3 parking, Vector3 position)
    {
        Vector3 closestExtension = ClosestExtensionToParking(position, parking);
        // If the parking is unknown, the closest extension is Vector3.zero and the lookup normally
        // finds no path.
        return FindPathToParking(parking, closestExtension);
    }

    public static List<Vector3> FindPathToParking(Vector3 parking, Vector3 firstPoint)
    {
        // Unity's Vector3 == treats nearly equal vectors as equal. The stored list itself is
        // returned, so changing it changes the registry.
        PathToParking found = paths.Find(p => p.parkingPosition == parking && p.extensionPosition == firstPoint);
        if (found == null) { return null; }
        return found.path;
    }

    // draw them in editor!
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        DrawExtensionRecursive(this.transform, 1);
    }

    private void DrawExtensionRecursive(Transform tr, int depth)
    {
        if (tr.childCount > 0)
        {
            foreach (Transform child in tr)
            {
                Gizmos.DrawLine(tr.position, child.position);
                DrawExtensionRecursive(child, depth + 1);
            }
        }
        // The sphere radius shrinks with depth: 3 at the root, 1.5 at its children and 1 at
        // grandchildren.
        Gizmos.DrawWireSphere(tr.position, 3f / depth);
    }
}
