/*
 * Splits a terrain into two renderers at runtime and applies the graphics settings to them. In
 * play mode, Awake adds a child Terrain on the GroundDetails layer that shares the same
 * TerrainData but draws only trees and foliage, while the original keeps the heightmap.
 * SetupQuality runs on every enable and from the static SetupQualityAll. It uses the tree drawing
 * setting to choose which of the two draws trees, writes tree, billboard, fade and detail values
 * to that one, and writes heightmap error and shadows to the original. The extra tree distance and
 * TerrainError are static, so every instance shares them.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.Level
{
    [Beebyte.Obfuscator.Skip]
    [RequireComponent(typeof(Terrain))]
    public sealed class EnhancedTerrainQuality : MonoBehaviour
    {
        /// <summary>
        /// Extra metres added to the billboard base distance before the tree-count scaling. Because
        /// it is static, one call to SetAdditionalTreeDistance affects every terrain.
        /// </summary>
        private static float _additionalTreeDistance;
        
        public Terrain Terrain { get; private set; }
        public Terrain TerrainDetails { get; private set; }
        
        /// <summary>
        /// Holds the heightmap pixel error of whichever terrain ran SetupQuality last.
        /// </summary>
        public static float TerrainError { get; private set; }

        private void Awake()
        {
            Terrain = GetComponent<Terrain>();
            // Outside play mode no child is created, so TerrainDetails stays null and SetupQuality
            // falls back to the original terrain.
            if (!Application.isPlaying)
                return;
            
            const string GroundDetailsLayerName = "GroundDetails";
            int layer = LayerMask.NameToLayer(GroundDetailsLayerName);
            
            GameObject detailsGo = new GameObject(Terrain.gameObject.name + " (Details)")
            {
                layer = layer
            };

            Transform thisTransform = transform;
            detailsGo.transform.position = thisTransform.position;
            detailsGo.transform.rotation = thisTransform.rotation;
            // The new object is still unparented, so its local scale equals its world scale.
            // SetParent then keeps the world transform by default, leaving the child aligned with
            // the parent.
            detailsGo.transform.localScale = thisTransform.lossyScale;
            detailsGo.transform.SetParent(thisTransform);

            TerrainDetails = detailsGo.AddComponent<Terrain>();
            // Sharing TerrainData means both renderers hold the same trees and details. The
            // child's heightmap is off, and its tree and detail settings start as copies of the
            // original's.
            TerrainDetails.terrainData = Terrain.terrainData;
            TerrainDetails.drawHeightmap = false;
            TerrainDetails.drawInstanced = true;
            TerrainDetails.heightmapPixelError = 200;
            TerrainDetails.basemapDistance = 2000;
            TerrainDetails.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            TerrainDetails.preserveTreePrototypeLayers = false;
            TerrainDetails.detailObjectDistance = Terrain.detailObjectDistance;
            TerrainDetails.detailObjectDensity = Terrain.detailObjectDensity;
            TerrainDetails.treeDistance = Terrain.treeDistance;
            TerrainDetails.treeBillboardDistance = Terrain.treeBillboardDistance;
            TerrainDetails.treeCrossFadeLength = Terrain.treeCrossFadeLength;
            TerrainDetails.treeMaximumFullLODCount = Terrain.treeMaximumFullLODCount;
            TerrainDetails.drawTreesAndFoliage = true; 
            // Trees start out on the child only, and SetupQuality may move them back to the
            // original.
            Terrain.drawTreesAndFoliage = false;
        }

        private void OnEnable()
        {
            SetupQuality();
        }

        private void Update()
        {
            
        }

        private void SetupQuality()
        {
            // The integer settings are cast to enums. Values that match no case fall to each
            // switch's default.
            CombatHelicopters.Client.GraphicsOptionOffOn treeDrawing = (Client.GraphicsOptionOffOn)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.trees_drawing_type);
            CombatHelicopters.Client.GraphicsOption5 treeDistance = (Client.GraphicsOption5)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.trees_distance);
            CombatHelicopters.Client.GraphicsOptionOff5 treeFadeDistance = (Client.GraphicsOptionOff5)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.trees_fade_distance);
            CombatHelicopters.Client.GraphicsOption4 detailsDensity = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.details_density);
            CombatHelicopters.Client.GraphicsOption4 detailsDistance = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.details_distance);
            CombatHelicopters.Client.GraphicsOption4 terrainQuality = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.terrain_quality);
            
            
            //  Terrain Holder
            
            Terrain terrain;
            // Only one terrain draws trees at a time. The one chosen here receives the tree and
            // detail values below.
            if (treeDrawing == Client.GraphicsOptionOffOn.On)
            {
                terrain = Terrain;
                Terrain.drawTreesAndFoliage = true;
                if (TerrainDetails != null)
                    TerrainDetails.enabled = false;
            }
            else
            {
                // Without a child, as outside play mode, the original has to draw trees itself.
                terrain = TerrainDetails == null ? Terrain : TerrainDetails;
                if (TerrainDetails != null)
                {
                    Terrain.drawTreesAndFoliage = false;
                    TerrainDetails.enabled = true;
                }
                else
                {
                    Terrain.drawTreesAndFoliage = true;
                }
            }

            if (terrain != null)
            {
                switch (treeDistance)
                {
                    case Client.GraphicsOption5.Ultra:
                        terrain.treeDistance = 5000f;
                        // Example on Ultra with no extra distance and 40000 trees: 220 × 20000 /
                        // 40000 gives a 110 m billboard distance.
                        terrain.treeBillboardDistance = GetTerrainTreeDistance(terrain, 220f + _additionalTreeDistance);
                        break;
                    case Client.GraphicsOption5.High:
                        terrain.treeDistance = 4800f;
                        terrain.treeBillboardDistance = GetTerrainTreeDistance(terrain, 180f + _additionalTreeDistance);
                        break;
                    case Client.GraphicsOption5.Normal:
                        terrain.treeDistance = 4100f;
                        terrain.treeBillboardDistance = GetTerrainTreeDistance(terrain, 110f + _additionalTreeDistance);
                        break;
                    case Client.GraphicsOption5.Low:
                        terrain.treeDistance = 3700f;
                        terrain.treeBillboardDistance = GetTerrainTreeDistance(terrain, 70f + _additionalTreeDistance);
                        break;
                    case Client.GraphicsOption5.Minimal:
                        // A billboard distance of 0 makes every tree within the 5000 m draw
                        // distance render as a billboard.
                        terrain.treeDistance = 5000f;
                        terrain.treeBillboardDistance = 0f;
                        break;
                    
                    default:
                        terrain.treeDistance = 5000f;
                        terrain.treeBillboardDistance = 0f;
                        break;
                }

                switch (treeFadeDistance)
                {
                    case Client.GraphicsOptionOff5.Ultra:
                        // The cross-fade length is derived from the billboard distance set just
                        // above, so this switch has to run after the tree distance switch.
                        terrain.treeCrossFadeLength = GetTerrainTreeFadeDistance(terrain, 70f);
                        break;
                    case Client.GraphicsOptionOff5.High:
                        terrain.treeCrossFadeLength = GetTerrainTreeFadeDistance(terrain, 40f);
                        break;
                    case Client.GraphicsOptionOff5.Normal:
                        terrain.treeCrossFadeLength = GetTerrainTreeFadeDistance(terrain, 25f);
                        break;
                    case Client.GraphicsOptionOff5.Low:
                        terrain.treeCrossFadeLength = GetTerrainTreeFadeDistance(terrain, 10f);
                        break;
                    case Client.GraphicsOptionOff5.Off:
                        terrain.treeCrossFadeLength = 0f;
                        break;
                    
                    default:
                        terrain.treeCrossFadeLength = 0f;
                        break;
                }

                // The AFS setup is given the chosen terrain's values with auto-sync turned off.
                // Its grass shader distance is sent again after the detail distance switch below.
                SetupAfs setupAfs = FindObjectOfType<SetupAfs>();
                if (setupAfs != null)
                {
                    setupAfs.AutoSyncToTerrain = false;
                    setupAfs.SyncedTerrain = null;
                    setupAfs.DetailDistanceForGrassShader = terrain.detailObjectDistance;
                    setupAfs.BillboardStart = terrain.treeBillboardDistance;
                    setupAfs.BillboardFadeLenght = terrain.treeCrossFadeLength;
                    setupAfs.BillboardFadeLenght = 30f;
                }

                terrain.treeCrossFadeLength = 30f;

                switch (detailsDensity)
                {
                    case Client.GraphicsOption4.Ultra:
                        terrain.detailObjectDensity = 0.95f;
                        break;
                    case Client.GraphicsOption4.High:
                        terrain.detailObjectDensity = 0.75f;
                        break;
                    case Client.GraphicsOption4.Normal:
                        terrain.detailObjectDensity = 0.55f;
                        break;
                    case Client.GraphicsOption4.Low:
                        terrain.detailObjectDensity = 0.35f;
                        break;
                    default:
                        terrain.detailObjectDensity = 0.35f;
                        break;
                }

                switch (detailsDistance)
                {
                    case Client.GraphicsOption4.Ultra:
                        terrain.detailObjectDistance = 620f;
                        break;
                    case Client.GraphicsOption4.High:
                        terrain.detailObjectDistance = 430f;
                        break;
                    case Client.GraphicsOption4.Normal:
                        terrain.detailObjectDistance = 270f;
                        break;
                    case Client.GraphicsOption4.Low:
                        terrain.detailObjectDistance = 130f;
                        break;
                    default:
                        terrain.detailObjectDistance = 130f;
                        break;
                }

                // Sent again because detailObjectDistance changed after the first hand-off.
                if (setupAfs != null)
                    setupAfs.DetailDistanceForGrassShader = terrain.detailObjectDistance;
            }

            // Heightmap error and shadows always go to the original terrain, the only one that
            // draws the heightmap.
            switch (terrainQuality)
            {
                case Client.GraphicsOption4.Ultra:
                    Terrain.heightmapPixelError = 4f;
                    Terrain.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    break;
                    
                case Client.GraphicsOption4.High:
                    Terrain.heightmapPixelError = 7f;
                    Terrain.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; 
                    break;
                    
                case Client.GraphicsOption4.Normal:
                    Terrain.heightmapPixelError = 10f;
                    Terrain.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; 
                    break;
                    
                case Client.GraphicsOption4.Low:
                    Terrain.heightmapPixelError = 15f;
                    Terrain.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    break;
                
                default:
                    Terrain.heightmapPixelError = 15f;
                    Terrain.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; 
                    break;
            }

            TerrainError = Terrain.heightmapPixelError;
        }

        private static float GetTerrainTreeDistance(in Terrain terrain, in float baseTreeDistance)
        {
            float trees = terrain.terrainData.treeInstanceCount;
            // The base is scaled inversely with tree count against 20000: 10000 trees doubles it
            // and 40000 halves it. The result is clamped to 50..250 m, so 180 × 2 = 360 becomes
            // 250. With no trees the division gives infinity, which clamps to 250 for a positive
            // base.
            float treeRatio = 20000f / trees;

            return Mathf.Clamp(baseTreeDistance * treeRatio, 50f, 250f);
        }

        private static float GetTerrainTreeFadeDistance(in Terrain terrain, float baseFadeDistance)
        {
            // Example: a billboard distance of 90 and a base of 40 give 60 + 26.7 ≈ 86.7 m.
            return (terrain.treeBillboardDistance / 1.5f) + (baseFadeDistance / 1.5f);
        }

        public static void SetupQualityAll()
        {
            EnhancedTerrainQuality[] all = FindObjectsOfType<EnhancedTerrainQuality>();
            foreach (EnhancedTerrainQuality quality in all)
            {
                quality.SetupQuality();
            }
        }

        /// <summary>
        /// Stores the static offset, then re-applies quality to every loaded EnhancedTerrainQuality
        /// at once.
        /// </summary>
        public static void SetAdditionalTreeDistance(float meters)
        {
            _additionalTreeDistance = meters;
            SetupQualityAll();
        }
    }
}
