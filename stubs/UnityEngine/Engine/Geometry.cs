// Stand-in for the Unity engine (Vector4, Rect, Bounds, Ray, LayerMask): real arithmetic.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector4(float x, float y) : this(x, y, 0f, 0f) { }
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        /// <summary>
        /// With a negative width these give the smaller and the larger edge, while Unity's xMin is
        /// always x and its xMax is x + width.
        /// </summary>
        public float xMin => Math.Min(x, x + width);
        public float xMax => Math.Max(x, x + width);
        public float yMin => Math.Min(y, y + height);
        public float yMax => Math.Max(y, y + height);
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);
    }

    public struct Ray
    {
        private Vector3 direction_;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; direction_ = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => direction_; set => direction_ = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction_ * distance;
    }

    [Serializable]
    public struct LayerMask
    {
        // The game's own layer table (UnityConstants.Layers).
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            [0] = "Default", [1] = "TransparentFX", [2] = "Ignore Raycast", [4] = "Water", [5] = "UI", [8] = "Ground",
            [9] = "NonDestructable", [10] = "Destructable", [11] = "GroundForces", [12] = "Helicopters",
            [13] = "DeadHelicopter", [14] = "Airborne", [15] = "15", [16] = "Ammo", [17] = "Boats", [18] = "Suimono_Water",
            [19] = "Suimono_Depth", [20] = "OnlyHelicopters", [21] = "OnlyVehicleObstacle", [22] = "Helmet",
            [23] = "Suimono_Screen", [24] = "GhostHelicopter", [28] = "PostProcessingGlobalLayer",
            [29] = "PostProcessingHelmet", [31] = "GroundDetails"
        };

        private int mask;
        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        public static int NameToLayer(string layerName)
        {
            foreach (var kv in names)
                if (kv.Value == layerName) return kv.Key;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            var m = 0;
            foreach (var n in layerNames)
            {
                var l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}
