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
        /// <summary>
        /// pooled holds, per prefab, the deactivated instances waiting for reuse. prefabOf maps
        /// each instance Spawn created to its prefab, and Recycle uses it to find the right stack.
        /// </summary>
        private static readonly Dictionary<GameObject, Stack<GameObject>> pooled = new Dictionary<GameObject, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

        public static void CreatePool(this GameObject prefab)
        {
            // A null prefab gets no pool, so Spawn needs a non-null prefab.
            if (prefab != null && !pooled.ContainsKey(prefab))
            {
                pooled.Add(prefab, new Stack<GameObject>());
            }
        }

        public static GameObject Spawn(this GameObject prefab) => Spawn(prefab, null);

        /// <summary>
        /// Overloads without a position or rotation take the prefab's own local values.
        /// </summary>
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
            GameObject instance = null;
            // A pooled instance that Unity has since destroyed compares equal to null and is
            // skipped. If none survives, a new one is made.
            while (instance == null && stack.Count > 0)
            {
                instance = stack.Pop();
            }
            if (instance == null)
            {
                instance = Object.Instantiate(prefab);
                // Only instances created here are recorded, which is how Recycle tells pool
                // instances from foreign objects.
                prefabOf[instance] = prefab;
            }
            Transform t = instance.transform;
            // worldPositionStays is false, so the position and rotation below are local to the
            // parent. With a null parent, the instance sits at the scene root and local equals
            // world.
            t.SetParent(parent, false);
            t.localPosition = position;
            t.localRotation = rotation;
            instance.SetActive(true);
            return instance;
        }

        public static T Spawn<T>(this T prefab, in Transform parent) where T : Component =>
            Spawn(prefab.gameObject, parent).GetComponent<T>();

        public static T Spawn<T>(this T prefab, in Transform parent, in Vector3 position) where T : Component =>
            Spawn(prefab.gameObject, parent, position).GetComponent<T>();

        public static T Spawn<T>(this T prefab, in Transform parent, in Vector3 position, in Quaternion rotation) where T : Component =>
            Spawn(prefab.gameObject, parent, position, rotation).GetComponent<T>();

        public static void Recycle(this GameObject instance)
        {
            // An object Spawn never made, or whose prefab has no pool, is destroyed instead of
            // kept.
            if (instance != null && prefabOf.TryGetValue(instance, out GameObject prefab) && pooled.ContainsKey(prefab))
            {
                instance.SetActive(false);
                // Recycling the same instance twice must not push it twice. Otherwise two later
                // Spawns would hand out one object.
                if (!pooled[prefab].Contains(instance))
                {
                    pooled[prefab].Push(instance);
                }
            }
            else if (instance != null)
            {
                Object.Destroy(instance);
            }
        }

        public static void Recycle<T>(this T instance) where T : Component
        {
            if (instance != null)
            {
                Recycle(instance.gameObject);
            }
        }
    }
}
