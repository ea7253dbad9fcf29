using UnityEngine;

namespace DebugDrawingExtension
{
    /// <summary>
    /// Draws the edges of a box as debug lines.
    /// </summary>
    public static class DebugDraw
    {
        public static void DrawDebugBounds(Bounds bounds, Color color)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3[] c =
            {
                new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z),
                new Vector3(max.x, min.y, max.z), new Vector3(min.x, min.y, max.z),
                new Vector3(min.x, max.y, min.z), new Vector3(max.x, max.y, min.z),
                new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z)
            };
            for (int i = 0; i < 4; i++)
            {
                Debug.DrawLine(c[i], c[(i + 1) % 4], color);
                Debug.DrawLine(c[i + 4], c[(i + 1) % 4 + 4], color);
                Debug.DrawLine(c[i], c[i + 4], color);
            }
        }
    }
}
