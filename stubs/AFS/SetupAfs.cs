// Stand-in for the foliage shader asset's setup component (global namespace, as the callers name it): settings are held; nothing is drawn.
using UnityEngine;

public class SetupAfs : MonoBehaviour
{
    public bool AutoSyncToTerrain;
    public Terrain SyncedTerrain;
    public float DetailDistanceForGrassShader;
    public float BillboardStart;
    public float BillboardFadeLenght;
}
