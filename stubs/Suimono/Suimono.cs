// Stand-in for the Suimono water system (Suimono.Core): the settings the game writes are held; nothing is drawn.
using UnityEngine;

namespace Suimono.Core
{
    /// <summary>The scene's water module.</summary>
    public class SuimonoModule : MonoBehaviour
    {
        public bool enableTransparency = true;
        public float transRenderDistance = 100f;
        public int transResolution = 3;
        public bool enableReflections = true;
        public bool enableDynamicReflections = true;
    }

    /// <summary>One water surface.</summary>
    public class SuimonoObject : MonoBehaviour
    {
        public int typeIndex;
        public GameObject surfaceRenderer;
        public Renderer scaleRenderer;
        public bool enableFoam = true;
        public Color foamColor = Color.white;
        public float oceanScale = 2f;
        public float shorelineHeight;
        public float shorelineFreq;
        public float shorelineSpeed;
        public float shorelineNorm;
        public float heightFoamAmt;
        public float hFoamHeight;
        public float hFoamSpread;
        public float heightProjection = 1f;
        public int reflectResolution = 4;
        public int reflectFallback;
        public bool enableReflections = true;
        public bool enableDynamicReflections = true;
        public bool enableTess = true;
    }

    /// <summary>A water effect emitter.</summary>
    public class fx_EffectObject : MonoBehaviour { }
}
