using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.HeliborneCommon.Utils
{
    /// <summary>
    /// Instance pools kept per prefab. Spawn reuses a recycled instance of the prefab or makes a new
    /// one and places it under the parent at a local position and rotation; Recycle deactivates a
    /// spawned instance and keeps it for the next Spawn, and destroys an object no pool made.
    /// </summary>
    public static class ObjectPoolExtensions
    {
        private static readonly Dictionary<GameObject, Stack<GameObject>> pooled = new Dictionary<GameObject, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

        public static void CreatePool(this GameObject prefab)
        {
            if (prefab != null && !pooled.ContainsKey(prefab))
            {
                pooled.Add(prefab, new Stack<GameObject>());
            }
        }

        public static GameObject Spawn(this GameObject prefab) => Spawn(prefab, null);

        public static GameObject Spawn(this GameObject prefab, in Transform parent) =>
            Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation);

        public static GameObject Spawn(this GameObject prefab, in Transform parent, in Vector3 position) =>
            Spawn(prefab, parent, position, prefab.transform.localRotation);

        public static GameObject Spawn(this GameObject prefab, in Vector3 position) =>
            Spawn(prefab, null, position, prefab.transform.localRotation);

        public static GameObject Spawn(this GameObject prefab, in Vector3 position, in Quaternion rotation) =>
            Spawn(prefab, null, position, rotation);

        public static GameObject Spawn(this GameObject prefab, in Transform parent, in Vector3 position, in Quaternion rotation)
        {
            CreatePool(prefab);
            Stack<GameObject> stack = pooled[prefab];
            GameObject obj = null;
            while (obj == null && stack.Count > 0)
            {
                obj = stack.Pop();
            }
            if (obj == null)
            {
                obj = Object.Instantiate(prefab);
                prefabOf[obj] = prefab;
            }
            Transform t = obj.transform;
            t.SetParent(parent, false);
            t.localPosition = position;
            t.localRotation = rotation;
            obj.SetActive(true);
            return obj;
        }

        public static T Spawn<T>(this T prefab, in Transform parent) where T : Component =>
            Spawn(prefab.gameObject, parent).GetComponent<T>();

        public static T Spawn<T>(this T prefab, in Transform parent, in Vector3 position) where T : Component =>
            Spawn(prefab.gameObject, parent, position).GetComponent<T>();

        public static T Spawn<T>(this T prefab, in Transform parent, in Vector3 position, in Quaternion rotation) where T : Component =>
            Spawn(prefab.gameObject, parent, position, rotation).GetComponent<T>();

        public static void Recycle(this GameObject obj)
        {
            if (obj != null && prefabOf.TryGetValue(obj, out GameObject prefab) && pooled.ContainsKey(prefab))
            {
                obj.SetActive(false);
                if (!pooled[prefab].Contains(obj))
                {
                    pooled[prefab].Push(obj);
                }
            }
            else if (obj != null)
            {
                Object.Destroy(obj);
            }
        }

        public static void Recycle<T>(this T obj) where T : Component
        {
            if (obj != null)
            {
                Recycle(obj.gameObject);
            }
        }
    }
}
