// Stand-in for the Unity engine: TEMP h2-owned types (Rect, Sprite, Texture, Material) until h2's land; plain values.
namespace UnityEngine
{
    // TEMP h2-owned
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 min => new Vector2(x, y);
        public Vector2 max => new Vector2(x + width, y + height);
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    // TEMP h2-owned
    public class Texture : Object { }
    // TEMP h2-owned
    public class Sprite : Object { }
    // TEMP h2-owned
    public class Material : Object { }
}
