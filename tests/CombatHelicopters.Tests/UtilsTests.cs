using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void RecycledInstanceIsSpawnedAgain()
    {
        var prefab = new GameObject("Prefab");
        var parent = new GameObject("Parent").transform;

        GameObject first = prefab.Spawn(parent, new Vector3(1f, 2f, 3f));
        Assert.NotSame(prefab, first);
        Assert.Same(parent, first.transform.parent);
        Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.localPosition);

        first.Recycle();
        Assert.False(first.activeSelf);

        GameObject second = prefab.Spawn(parent);
        Assert.Same(first, second);
        Assert.True(second.activeSelf);
    }

    [Fact]
    public void GroundPlaneHelpersIgnoreHeight()
    {
        Assert.Equal(5f, new Vector3(0f, 10f, 0f).Distance2DXZ(new Vector3(3f, -7f, 4f)), 4);
        Assert.Equal(90f, VectorExtensions.CircleAngle(new Vector2(0f, 1f), new Vector2(1f, 0f)), 3);
        Assert.Equal(270f, VectorExtensions.CircleAngle(new Vector2(0f, 1f), new Vector2(-1f, 0f)), 3);
    }

    [Fact]
    public void ArrayIndexWrapsAround()
    {
        Assert.Equal(0, 3.ToArrayIndex(3));
        Assert.Equal(2, (-1).ToArrayIndex(3));
    }
}
