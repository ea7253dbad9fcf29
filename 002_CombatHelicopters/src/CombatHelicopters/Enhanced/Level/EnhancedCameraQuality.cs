/*
 * Applies graphics settings to a camera rig: the far clip distance comes from the render distance
 * setting, and antialiasing on the rig's post-process layer comes from the antialiasing setting.
 * Awake collects the child cameras and finds the main camera, OnEnable applies quality, and
 * LateUpdate keeps every other camera's field of view equal to the main camera's. The far clip
 * values are static, so all instances share them. SetupFarClip caches the base distance,
 * SetupQualityAll re-reads it and reapplies it to every active instance, and SetAdditionalFarClip
 * adds an extra length to every camera in the scene.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.Client;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace CombatHelicopters.Enhanced.Level
{
    [Skip, RequireComponent(typeof(Camera))]
    public sealed class EnhancedCameraQuality : MonoBehaviour
    {
        /// <summary>
        /// All cameras on this object and its children, gathered once in Awake; SetupQuality and
        /// LateUpdate only iterate this array, so cameras added later are not covered.
        /// </summary>
        public Camera[] Cameras { get; private set; }

        public PostProcessLayer PostProcessLayer { get; private set; }

        /// <summary>
        /// Camera passed to the scene's water reflection; if left empty in the inspector, Awake
        /// fills it with the first child camera that comes before the main camera.
        /// </summary>
        public Camera skyboxCamera;

        public Camera MainCamera { get; private set; }

        /// <summary>
        /// Base far clip distance shared by all instances; 700 holds only until SetupFarClip first
        /// reads the render distance setting.
        /// </summary>
        private static float _farClipPlane = 700f;
        /// <summary>
        /// Extra length set by SetAdditionalFarClip and added to the base in the viewing distance
        /// properties.
        /// </summary>
        private static float _additionalFarClip = 0f;

        private void Awake()
        {
            Cameras = GetComponentsInChildren<Camera>();
            PostProcessLayer = GetComponentInChildren<PostProcessLayer>();

            // The scan follows hierarchy order and stops at the first camera tagged MainCamera, so
            // only cameras before it can become skyboxCamera. Example: with children [A, Main, B]
            // and skyboxCamera unset, skyboxCamera becomes A, MainCamera becomes Main, and B is
            // never examined.
            foreach (Camera camera in Cameras)
            {
                if (camera.CompareTag("MainCamera"))
                {
                    MainCamera = camera;
                    return;
                }

                if (skyboxCamera == null)
                {
                    skyboxCamera = camera;
                    continue;
                }
            }

        }

        private void OnEnable()
        {
            SetupQuality();
        }

        /// <summary>
        /// Runs after every Update, so a field of view change made to the main camera this frame is
        /// copied to the other cameras before rendering; without a tagged main camera nothing is
        /// synced.
        /// </summary>
        private void LateUpdate()
        {
            if (MainCamera == null)
                return;

            for (int i = 0; i < Cameras.Length; i++)
            {
                Camera cam = Cameras[i];

                if (cam == MainCamera)
                    continue;

                cam.fieldOfView = MainCamera.fieldOfView;
            }
        }

        /// <summary>
        /// Set by SetupFarClip so that instances enabled later reuse the cached distance instead of
        /// reading the setting again; only SetupQualityAll forces a re-read.
        /// </summary>
        private static bool _hasCollectedFarClip;

        private void SetupQuality()
        {
            if (!_hasCollectedFarClip)
            {
                SetupFarClip();
            }

            foreach (var camera in Cameras)
            {
                // Assigns the base distance alone, without _additionalFarClip.
                camera.farClipPlane = _farClipPlane;
            }

            if (PostProcessLayer != null)
            {
                var antiAliasingOption = (GraphicsOptionOff5)GameSettings.GetGraphicSetting(GraphicsSettingsGroup.antialiasing);
                // Ultra is folded into High, so both select SMAA at High quality.
                if (antiAliasingOption == GraphicsOptionOff5.Ultra)
                {
                	antiAliasingOption = GraphicsOptionOff5.High;
                }
            
                switch (antiAliasingOption)
                {
                    case GraphicsOptionOff5.High:
                        PostProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        PostProcessLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.High;
                        break;
                    case GraphicsOptionOff5.Normal:
                        PostProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        PostProcessLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.Medium;
                        break;
                    case GraphicsOptionOff5.Low:
                        PostProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        PostProcessLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.Low;
                        break;
                    case GraphicsOptionOff5.Off:
                    // Off, and any value without its own case, turns antialiasing off.
                    default:
                        PostProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                        break;
                }
                
            }

            if (skyboxCamera != null)
            {
                // Only the first active AQUAS_Reflection found in the scene receives the camera.
                var waterReflection = FindObjectOfType<AQUAS_Reflection>();
                if (waterReflection != null)
                {
                    waterReflection.cam = skyboxCamera;
                }
            }
        }

        public static void SetupQualityAll()
        {
            // Re-reads render distance before updating the instances, because SetupQuality skips
            // the read once the static flag is set; a changed render distance setting takes effect
            // this way.
            SetupFarClip();
            
            foreach (EnhancedCameraQuality quality in FindObjectsOfType<EnhancedCameraQuality>())
            {
                quality.SetupQuality();
            }
        }

        private static void SetupFarClip()
        {
            var option = (GraphicsOption4)GameSettings.GetGraphicSetting(GraphicsSettingsGroup.render_distance);
            // Example: Normal gives 2300, while Low and any unlisted value both give 1730.
            switch (option)
            {
                case GraphicsOption4.Ultra:
                    _farClipPlane = 4700f;
                    break;
                case GraphicsOption4.High:
                    _farClipPlane = 3800f;
                    break;
                case GraphicsOption4.Normal:
                    _farClipPlane = 2300f;
                    break;
                case GraphicsOption4.Low:
                    _farClipPlane = 1730f;
                    break;
                default:
                    _farClipPlane = 1730f;
                    break;
            }
            _hasCollectedFarClip = true;
        }
        
        public static void SetAdditionalFarClip(float length)
        {
            _additionalFarClip = length;

            // Applies to every active camera in the scene, not only those under this component.
            // Example: High (3800) with a length of 500 gives 4300.
            foreach (Camera camera in FindObjectsOfType<Camera>())
            {
                camera.farClipPlane = _farClipPlane + _additionalFarClip;
            }
        }

        /// <summary>
        /// The short distance is a fixed 900 plus the extra length, while the full distance follows
        /// the render distance setting, for example 2300 + 0 at Normal.
        /// </summary>
        public static float MaximumViewingDistanceShort => 900f + _additionalFarClip;
        public static float MaximumViewingDistance => _farClipPlane + _additionalFarClip;
    }
}
