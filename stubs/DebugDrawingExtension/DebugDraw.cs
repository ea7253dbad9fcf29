// Stand-in for the DebugDrawingExtension asset's DebugDraw helpers: debug lines are not drawn.
using UnityEngine;

namespace DebugDrawingExtension
{
    public static class DebugDraw
    {
        /// <summary>Draws the box's edges in the editor; the stand-in draws nothing.</summary>
        public static void DrawDebugBounds(Bounds bounds, Color color) { }
    }
}
