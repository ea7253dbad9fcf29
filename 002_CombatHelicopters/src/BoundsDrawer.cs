using UnityEngine;
using Beebyte.Obfuscator;
using DebugDraw = DebugDrawingExtension.DebugDraw;

[SkipRename]
public class BoundsDrawer : MonoBehaviour
{
#if UNITY_EDITOR
    private void Update()
    {
        DebugDraw.DrawDebugBounds(MapBound.Kill.GetBounds(), Color.red);
        DebugDraw.DrawDebugBounds(MapBound.Warning.GetBounds(), Color.yellow);
        DebugDraw.DrawDebugBounds(MapBound.OffsetKill.GetBounds(), Color.cyan);
    }
#endif
}
