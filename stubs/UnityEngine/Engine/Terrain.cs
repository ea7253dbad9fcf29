// Stand-in for the Unity engine (Terrain, TerrainData, WindZone): settings are held, no terrain is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class TerrainData : Object
    {
        public int treeInstanceCount { get; set; }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeCrossFadeLength { get; set; } = 5f;
        public int treeMaximumFullLODCount { get; set; } = 50;
        public bool drawTreesAndFoliage { get; set; } = true;
        public bool drawHeightmap { get; set; } = true;
        public bool drawInstanced { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public bool preserveTreePrototypeLayers { get; set; }
        public float heightmapPixelError { get; set; } = 5f;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.TwoSided;
    }

    public enum WindZoneMode { Directional, Spherical }

    public class WindZone : Component
    {
        public WindZoneMode mode { get; set; }
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float radius { get; set; } = 20f;
    }
}
