using System.Collections.Generic;
using UnityEngine;

#if !SKIP_OBFUSCATING
[Beebyte.Obfuscator.Skip]
#endif
public class PathMap : MonoBehaviour
{
    // map of all the points from all the paths in game, stored as <pathName, pointsList>
    private static Dictionary<string, List<Vector3>> pathmap = new Dictionary<string, List<Vector3>>();

    // list of manually added path anchors (common points between paths and pathshoulders)
    private static List<Vector3> routeAnchors = new List<Vector3>();
    
    public List<Transform> additionalPathMaps;
    
	void Start()
    {
        routeAnchors.Clear();
        pathmap.Clear();

        // loop through all the different named paths, adding to the collection of paths

        foreach (Transform key in transform)
        {
            Pathshoulder shoulder = key.GetComponent<Pathshoulder>();
            WayBuilder wayBuilder = key.GetComponent<WayBuilder>();

            if(shoulder == null && wayBuilder == null)
            {
                continue;
            }

            List<Vector3> points = new List<Vector3>();

            // loop through points on path and add to points list, also finding anchors

            foreach (Transform point in key)
            {
                points.Add(point.position);

                if (point.name.StartsWith("Anchor"))
                    routeAnchors.Add(point.position);
            }

            // add path's points to collection of paths

            pathmap.Add(key.name, points);
        }

        if (additionalPathMaps != null && additionalPathMaps.Count > 0)
        {
            foreach (Transform map in additionalPathMaps)
            {
                foreach (Transform key in map)
                {
                    Pathshoulder shoulder = key.GetComponent<Pathshoulder>();

                    if (shoulder == null)
                    {
                        continue;
                    }

                    List<Vector3> points = new List<Vector3>();

                    // loop through points on path and add to points list, also finding anchors

                    foreach (Transform point in key)
                    {
                        points.Add(point.position);

                        if (point.name.StartsWith("Anchor"))
                            routeAnchors.Add(point.position);
                    }

                    // add path's points to collection of paths
                    if (pathmap.ContainsKey(key.name))
                    {
                        Debug.LogErrorFormat("PathMap already contains path {0}", key.name);
                        continue;
                    }
                    
                    pathmap.Add(key.name, points);
                }
            }
        }
    }

    public static bool IsPathAnchor(Vector3 point)
    {
        if (routeAnchors.Contains(point))
            return true;

        return false;
    }

    public static float GetPathLength(string name)
    {
        List<Vector3> points = GetPath(name);
        if (points == null)
            return 0;

        float ret = 0;

        for (int i = 1, c = points.Count; i < c; ++i)
        {
            ret += Vector2.Distance(points[i].GetXZ(), points[i - 1].GetXZ());
        }

        return ret;
    }

    public static List<Vector3> GetPath(string name)
    {
        return pathmap.ContainsKey(name) ? pathmap[name] : null;
    }

    public static List<Vector3> GetPath(LandingZone lzStart, LandingZone lzEnd)
    {
        // Try to find path in direct direction

        foreach (KeyValuePair<string, List<Vector3>> kvp in pathmap)
        {
            List<Vector3> point = kvp.Value;

            if (lzStart.IsRoutePointClose(point[0]) && lzEnd.IsRoutePointClose(point[point.Count-1]))
            {
                return point;
            }
        }

        // Path not found on direct direction, try reverse

        foreach (KeyValuePair<string, List<Vector3>> kvp in pathmap)
        {
            List<Vector3> point = kvp.Value;

            if (lzStart.IsRoutePointClose(point[point.Count - 1]) && lzEnd.IsRoutePointClose(point[0]))
            {
                List<Vector3> newpoints = new List<Vector3>();
                for (int i = point.Count; i > 0; i--)
                {
                    newpoints.Add(point[i-1]);
                }
                return newpoints;
            }
        }

        // Didn't find the path... should be corrected in the AI itself.
        Debug.LogError("PathMap.GetPath cant find path between " + lzStart.GetName() + " and " + lzEnd.GetName());

        return null;
    }
}
