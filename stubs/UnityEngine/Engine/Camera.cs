// Stand-in for the Unity engine (Camera): real perspective projection math; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? aspect_;

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// The camera always covers the whole screen here, while Unity's pixelWidth and pixelHeight
        /// follow the camera's viewport rect.
        /// </summary>
        private static int pixelWidth => Screen.width;
        private static int pixelHeight => Screen.height;
        public float aspect { get => aspect_ ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => aspect_ = value; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (local.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3(0.5f + 0.5f * local.x / (local.z * t * aspect), 0.5f + 0.5f * local.y / (local.z * t), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = transform.rotation * new Vector3((2f * position.x - 1f) * t * aspect, (2f * position.y - 1f) * t, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }
}
