/*
 * Holds compile-time integer constants for scene indices, layer numbers, single-bit layer masks
 * and sorting layer identifiers. The static classes have no methods and share no state, so callers
 * just read the values. Each mask is built from its layer index, so changing an index also updates
 * its mask.
 */
namespace UnityConstants {
    public static class Scenes {
        public const int Entry = 0;
        public const int DummyTerrain = 1;
    }
    /// <summary>
    /// Holds the same two values as Scenes.
    /// </summary>
    public static class ScenesEnabled {
        public const int Entry = 0;
        public const int DummyTerrain = 1;
    }

    /// <summary>
    /// Layer indices are not contiguous. Numbers such as 3, 6, 7, 25 to 27 and 30 have no constant
    /// here.
    /// </summary>
    public static class Layers {
        public const int Default = 0;
        public const int TransparentFX = 1;
        public const int Ignore_Raycast = 2;
        public const int Water = 4;
        public const int UI = 5;
        public const int Ground = 8;
        public const int NonDestructable = 9;
        public const int Destructable = 10;
        public const int GroundForces = 11;
        public const int Helicopters = 12;
        public const int DeadHelicopter = 13;
        public const int Airborne = 14;
        public const int _15 = 15;
        public const int Ammo = 16;
        public const int Boats = 17;
        public const int Suimono_Water = 18;
        public const int Suimono_Depth = 19;
        public const int OnlyHelicopters = 20;
        public const int OnlyVehicleObstacle = 21;
        public const int Helmet = 22;
        public const int Suimono_Screen = 23;
        public const int GhostHelicopter = 24;
        public const int PostProcessingGlobalLayer = 28;
        public const int PostProcessingHelmet = 29;
        public const int GroundDetails = 31;

        /// <summary>
        /// Each mask sets only the bit at its layer's index. For example, GroundMask is 1 &lt;&lt;
        /// 8 = 256 and HelicoptersMask is 1 &lt;&lt; 12 = 4096. OR-ing them gives 4352, a mask that
        /// matches both layers.
        /// </summary>
        public const int DefaultMask = (1 << Default);
        public const int TransparentFXMask = (1 << TransparentFX);
        public const int Ignore_RaycastMask = (1 << Ignore_Raycast);
        public const int WaterMask = (1 << Water);
        public const int UIMask = (1 << UI);
        public const int GroundMask = (1 << Ground);
        public const int NonDestructableMask = (1 << NonDestructable);
        public const int DestructableMask = (1 << Destructable);
        public const int GroundForcesMask = (1 << GroundForces);
        public const int HelicoptersMask = (1 << Helicopters);
        public const int DeadHelicopterMask = (1 << DeadHelicopter);
        public const int AirborneMask = (1 << Airborne);
        public const int _15Mask = (1 << _15);
        public const int AmmoMask = (1 << Ammo);
        public const int BoatsMask = (1 << Boats);
        public const int Suimono_WaterMask = (1 << Suimono_Water);
        public const int Suimono_DepthMask = (1 << Suimono_Depth);
        public const int OnlyHelicoptersMask = (1 << OnlyHelicopters);
        public const int OnlyVehicleObstacleMask = (1 << OnlyVehicleObstacle);
        public const int HelmetMask = (1 << Helmet);
        public const int Suimono_ScreenMask = (1 << Suimono_Screen);
        public const int GhostHelicopterMask = (1 << GhostHelicopter);
        public const int PostProcessingGlobalLayerMask = (1 << PostProcessingGlobalLayer);
        public const int PostProcessingHelmetMask = (1 << PostProcessingHelmet);
        /// <summary>
        /// Because bit 31 is the sign bit of an int, this mask equals int.MinValue and is negative,
        /// yet it is still a single-bit mask.
        /// </summary>
        public const int GroundDetailsMask = (1 << GroundDetails);
    }

    /// <summary>
    /// Default is 0, while the other entry is a fixed negative identifier. These values are
    /// therefore not consecutive indices.
    /// </summary>
    public static class SortingLayers {
        public const int Default = 0;
        public const int AboveCamera = -1808075731;
    }
}
