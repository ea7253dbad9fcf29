/*
 * Picks one step from each inspector array by the level of the graphic setting named
 * graphicSetting, and applies it to the Terrain on this object; Ref lets other code reach the
 * latest instance to add extra tree distance.
 */
using Beebyte.Obfuscator;
using UnityEngine;

/// <summary>
/// This script sets the Terrain detail density, tree distance and tree cross-fade length from the graphic setting
/// </summary>
[Skip]
public class TerrainQualityScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins.
    /// </summary>
    public static TerrainQualityScript Ref;
    [Header("Ступени параметра Detail Density")]
    public float[] detailDensity;

    [Header("Ступени параметра Tree Distance")]
    public float[] treeDistance;

    [Header("Ступени параметра Fade Length")]
    public float[] fadeLength;

    private float additionalTreeDistance;

    [Header("Привязано к графической настройке")]
    public string graphicSetting = "details";

    private void Awake()
    {
        Ref = this;
    }

    // Use this for initialization
    private void Start()
    {
        SetupQuality();
        var terrain = GetComponent<Terrain>();
    }

    /// <summary>
    /// Replaces rather than adds to the earlier extra, e.g. a 500 m step with 200 gives 700, and a
    /// later call with 100 gives 600.
    /// </summary>
    public void AddAditionalTreeDistance(float meters)
    {
        additionalTreeDistance = meters;
        SetupQuality();
    }

    public void SetupQuality()
    {
        // The returned level indexes all three arrays, so each needs an entry for every level.
        int idx = GameSettings.GetGraphicSetting(graphicSetting, PhotonLauncher.Ref.IsHangar);
        Terrain terrain = GetComponent<Terrain>();
        // Each terrain property is written only when its value changes.
        if (terrain.detailObjectDensity != detailDensity[idx])
        {
            terrain.detailObjectDensity = detailDensity[idx];
        }
        if (terrain.treeDistance != treeDistance[idx] + additionalTreeDistance)
        {
            terrain.treeDistance = treeDistance[idx] + additionalTreeDistance;
        }
        if (terrain.treeCrossFadeLength != fadeLength[idx])
        {
            terrain.treeCrossFadeLength = fadeLength[idx];
        }
    }
}
