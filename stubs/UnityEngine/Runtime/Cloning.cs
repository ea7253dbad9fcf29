// Stand-in for the Unity engine (the copying behind Object.Instantiate): field values are copied, references into the copied hierarchy are remapped; a prefab's event calls set on objects (as the inspector sets them) go to their counterparts in the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloning
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        internal static bool active;
        private static bool fromPrefab;

        /// <summary>Copies a GameObject, its children and their components; no message is sent yet.</summary>
        internal static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            EngineLoop.suspend++;
            active = true;
            fromPrefab = original.transform.root.gameObject.isPrefab;
            try
            {
                var root = CreateCopies(original, null, map);
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, pair.Value, map, 0);
                return root;
            }
            finally
            {
                EngineLoop.suspend--;
                active = false;
            }
        }

        private static GameObject CreateCopies(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            go.SetActive(original.activeSelf);
            map[original] = go;
            var ot = original.transform;
            if (ot.GetType() != typeof(Transform)) go.AddComponent(ot.GetType());
            CopyFields(ot, go.transform, map, 0);
            map[ot] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = ot.localPosition;
            go.transform.localRotation = ot.localRotation;
            go.transform.localScale = ot.localScale;
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (Transform child in ot) CreateCopies(child.gameObject, go.transform, map);
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
                f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map, depth + 1));
                    return copy;
            }
            var type = value.GetType();
            // A class not marked Serializable in a copied field ends up shared with the original
            // here. Unity does not copy such a field, so in Unity the copy keeps what its own
            // initializer gave.
            if (type.IsValueType || depth > 7 || !type.IsSerializable || value is Delegate) return value;
            var clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, clone, map, depth + 1);
            if (fromPrefab && value is Events.UnityEventBase calls) ((Events.UnityEventBase)clone).CopyCalls(calls, o => map.TryGetValue(o, out var m) ? m : o);
            return clone;
        }

        /// <summary>The fields that are copied: the serialized ones of the game's types, all writable ones of the stand-ins' types.</summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool standIn = t.Assembly == typeof(Object).Assembly;
                    // Of the generic collections the engine serializes only List<T>: a dictionary keeps the copy's own.
                    if (!standIn && f.FieldType.IsGenericType && f.FieldType.Namespace == "System.Collections.Generic"
                        && f.FieldType.GetGenericTypeDefinition() != typeof(List<>)) continue;
                    if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }
    }
}
