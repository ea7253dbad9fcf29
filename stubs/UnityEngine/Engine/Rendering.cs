// Stand-in for the Unity engine (renderers, materials, textures, sprites, meshes, lights): values are held, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloatArray(string name, float[] values) { }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = -1;

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetOverrideTag(string tag, string val) => values["tag:" + tag] = val;
        public void SetTexture(int nameID, Texture value) => values["#" + nameID] = value;
        public void EnableKeyword(string keyword) => values["keyword:" + keyword] = true;
        public void DisableKeyword(string keyword) => values.Remove("keyword:" + keyword);
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT1 = 10 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;
        private readonly TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) =>
            pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void LoadRawTextureData(byte[] data)
        {
            // Other formats leave the pixels as they were, and data that is too short fills only
            // part of them; Unity would load those formats.
            if (format != TextureFormat.RGBA32) return;
            for (var i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        public void Apply() { }

        // No image decoder stands in: the bytes are not read, and the texture keeps its size.
        public bool LoadImage(byte[] data) => false;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Bounds bounds { get; private set; }

        // The pivot is a fraction of the rect; bounds are in world units around it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture,
            bounds = new Bounds(new Vector3((0.5f - pivot.x) * rect.width / pixelsPerUnit, (0.5f - pivot.y) * rect.height / pixelsPerUnit, 0f),
                new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f))
        };
    }

    public class MeshFilter : Component { }

    public enum MotionVectorGenerationMode { Camera }

    public class Renderer : Component
    {
        private Material[] materials_ = new Material[0];

        /// <summary>
        /// Always a zero-size box at the position here, unlike Unity, which gives the drawn mesh's
        /// world bounds.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public Material sharedMaterial { get => materials_.Length > 0 ? materials_[0] : null; set => materials_ = new[] { value }; }
        /// <summary>
        /// Unity's material getter makes a copy for this renderer; here it returns the shared
        /// material itself.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BuiltinShaderType { DepthNormals = 4 }
    public enum BuiltinShaderMode { Disabled, UseBuiltin, UseCustom }
    public enum BlendMode { One = 1, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }

    public static class GraphicsSettings
    {
        public static void SetShaderMode(BuiltinShaderType type, BuiltinShaderMode mode) { }
        public static void SetCustomShader(BuiltinShaderType type, Shader shader) { }
    }
}
