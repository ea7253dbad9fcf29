// Stand-in for the Unity engine (UnityEngine.SceneManagement): a scene is what a builder the host registered creates; loading one destroys what DontDestroyOnLoad did not keep.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        public int handle { get; }

        internal Scene(int handle, string name, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return GameObject.all.Where(g => g.transform.parent == null && g.scene == self).ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        private sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        private static readonly List<string> buildScenes = new List<string>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<Pending> pending = new List<Pending>();
        private static readonly List<Scene> loaded = new List<Scene>();
        private static int nextHandle = 3;
        private static Scene active = Untitled();
        private static Scene? building;

        internal static Scene dontDestroyOnLoadScene { get; } = new Scene(2, "DontDestroyOnLoad", -1);
        internal static Scene sceneForNewObjects => building ?? active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => loaded.Add(active);

        private static Scene Untitled() => new Scene(1, "", -1);

        /// <summary>
        /// Registers the scene <paramref name="name"/> (its build index is the order of registration). Loading it runs
        /// <paramref name="build"/>, which creates the scene's objects: they get Awake/OnEnable only after it returns,
        /// as when a scene's objects are read from disk; then activeSceneChanged (Single mode) and sceneLoaded are raised.
        /// </summary>
        public static void RegisterSceneBuilder(string name, Action build)
        {
            if (!builders.ContainsKey(name)) buildScenes.Add(name);
            builders[name] = build;
        }

        /// <summary>A scene path ("Assets/Scenes/Lobby.unity") names the scene "Lobby".</summary>
        private static string SceneName(string nameOrPath) =>
            nameOrPath != null && nameOrPath.EndsWith(".unity") ? Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;

        internal static bool IsRegistered(string name) => builders.ContainsKey(SceneName(name) ?? "");

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.transform.root.gameObject.scene_ = scene;

        /// <summary>Loads the scene (by name, scene path or build index) at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => Queue(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        private static AsyncOperation Queue(string nameOrPath, LoadSceneMode mode)
        {
            var name = SceneName(nameOrPath);
            if (name == null || !builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + nameOrPath + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var p = new Pending { name = name, mode = mode, operation = new AsyncOperation() };
            pending.Add(p);
            return p.operation;
        }

        /// <summary>Finishes the loads asked for before this frame, in order.</summary>
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var p = pending[0];
                pending.RemoveAt(0);
                Load(p.name, p.mode);
                p.operation.Complete();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            var scene = new Scene(nextHandle++, name, buildScenes.IndexOf(name));
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.all.Where(g => g.transform.parent == null && g.scene_ != dontDestroyOnLoadScene).ToArray())
                    go.DestroyNow();
                loaded.Clear();
            }
            loaded.Add(scene);
            int before = GameObject.all.Count;
            EngineLoop.suspend++;
            building = scene;
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                building = null;
                EngineLoop.suspend--;
            }
            foreach (var root in GameObject.all.Skip(before).Where(g => g.transform.parent == null).ToArray()) EngineLoop.Activate(root);
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                Raise(activeSceneChanged, old, scene);
            }
            Raise(sceneLoaded, scene, mode);
        }

        /// <summary>Calls each handler; one that throws is logged, as the engine does, and the others still run.</summary>
        private static void Raise<T1, T2>(Action<T1, T2> handlers, T1 a, T2 b)
        {
            if (handlers == null) return;
            foreach (Action<T1, T2> h in handlers.GetInvocationList())
            {
                try { h(a, b); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset()
        {
            buildScenes.Clear();
            builders.Clear();
            pending.Clear();
            loaded.Clear();
            active = Untitled();
            loaded.Add(active);
        }
    }
}
