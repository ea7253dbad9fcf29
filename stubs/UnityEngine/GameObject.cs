// Stand-in for the Unity engine (GameObject, Component, Behaviour, ScriptableObject): plain bookkeeping of the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf_ = true;
        internal bool isPrefab;
        internal Scene scene_;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            scene_ = SceneManager.sceneForNewObjects;
            all.Add(this);
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which rejects a tag that is
        /// not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, which rejects values outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelf_;
        internal Scene scene => transform.root.gameObject.scene_;

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelf_ || destroyed) return false;
                var p = transform.parent;
                return p == null ? !isPrefab : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool before = activeInHierarchy;
            activeSelf_ = value;
            EngineLoop.ActiveChanged(this, before);
        }

        public Component AddComponent(Type type)
        {
            if (type.IsInstanceOfType(transform)) return transform;
            for (var t = type; !Cloning.active && t != null; t = t.BaseType)
                foreach (var a in t.GetCustomAttributesData().Where(a => a.AttributeType == typeof(RequireComponent)))
                    foreach (var arg in a.ConstructorArguments)
                        if (arg.Value is Type required && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform tr)
            {
                transform.MoveStateTo(tr);
                components[0] = tr;
                return tr;
            }
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in Hierarchy())
                if (includeInactive || go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponents<T>();
                if (c.Length > 0) return c[0];
            }
            return default;
        }

        /// <summary>This object and all below it, parents before children.</summary>
        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (Transform child in transform)
                foreach (var go in child.gameObject.Hierarchy())
                    yield return go;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var root in all.Where(g => g.transform.parent == null && g.name == first && g.activeInHierarchy))
                {
                    var found = path == first ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) =>
            EngineLoop.SendMessage(new[] { this }, methodName, value, options);

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) =>
            EngineLoop.SendMessage(Hierarchy().ToArray(), methodName, parameter, options);

        internal override void DestroyNow() => EngineLoop.DestroyGameObject(this);
    }

    public class Component : Object
    {
        private GameObject gameObject_;

        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }
        public Transform transform => gameObject_.transform;
        public string tag { get => gameObject_.tag; set => gameObject_.tag = value; }
        internal override string GetName() => gameObject_?.name;
        internal override void SetName(string value) => gameObject_.name = value;

        public T GetComponent<T>() => gameObject_.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject_.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject_.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject_.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject_.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject_.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject_.tag == t;

        public void SendMessage(string methodName, SendMessageOptions options) => gameObject_.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject_.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject_.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) =>
            gameObject_.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            var chain = new List<GameObject>();
            for (var t = transform; t != null; t = t.parent) chain.Add(t.gameObject);
            EngineLoop.SendMessage(chain.ToArray(), methodName, value, options);
        }

        internal override void DestroyNow() => EngineLoop.DestroyComponent(this);
    }

    public class Behaviour : Component
    {
        private bool enabled_ = true;

        /// <summary>Setting it on a MonoBehaviour of an active object calls OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (this is MonoBehaviour mb) EngineLoop.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled => enabled_ && gameObject != null && gameObject.activeInHierarchy;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            EngineLoop.Call(so, "Awake");
            EngineLoop.Call(so, "OnEnable");
            return so;
        }
    }
}
