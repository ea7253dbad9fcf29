// Stand-in for Unity's standard-assets GlobalFog image effect (the older assets kept it in the global namespace, as the callers name it): settings only, nothing is drawn.
using UnityEngine;

public class GlobalFog : MonoBehaviour
{
    public float startDistance = 200f;
    public float globalDensity = 1f;
    public float heightScale = 100f;
    public float height;
    public Color globalFogColor = Color.grey;
}
