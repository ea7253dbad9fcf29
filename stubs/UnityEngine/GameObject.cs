// Stand-in for the Unity engine (GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf_ = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
            foreach (var t in types) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelf_;

        public bool activeInHierarchy =>
            activeSelf_ && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf_ = value;

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) =>
            components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public bool CompareTag(string t) => tag == t;

        public static GameObject Find(string name) =>
            all.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name);

        internal override void OnDestroyRequested()
        {
            base.OnDestroyRequested();
            foreach (var c in components) c.destroyed = true;
            foreach (Transform child in transform) child.gameObject.OnDestroyRequested();
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        private GameObject gameObject_;

        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }
        public Transform transform => gameObject_.transform;
        public string tag { get => gameObject_.tag; set => gameObject_.tag = value; }
        public new string name { get => gameObject_.name; set => gameObject_.name = value; }

        public T GetComponent<T>() => gameObject_.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject_.GetComponent(type);
        public T[] GetComponents<T>() => gameObject_.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject_.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            gameObject_.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject_.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject_.CompareTag(t);

        internal override void OnDestroyRequested()
        {
            base.OnDestroyRequested();
            gameObject_?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
