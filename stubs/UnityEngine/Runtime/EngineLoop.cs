// Stand-in for the Unity engine (the player loop): MonoBehaviour messages, coroutines, Invoke and end-of-frame destruction, run frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop of the engine stand-in. The host (player/) and the tests drive it:
    /// register scene builders with <see cref="SceneManager.RegisterSceneBuilder"/>, load the first scene with
    /// <see cref="SceneManager.LoadScene(string)"/>, then call <see cref="RunFrames"/>. <see cref="Reset"/> clears all state between tests.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static MonoBehaviour[] ordered;
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        private static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        internal static int suspend;
        private static bool quitRequested, quitDone;

        /// <summary>Seconds of unscaled time each frame lasts (Time.deltaTime is this times Time.timeScale).</summary>
        private const float FrameDeltaTime = 0.02f;

        /// <summary>
        /// Runs <paramref name="frames"/> frames. Each frame: time advances; pending scene loads finish; Start runs for
        /// newly enabled scripts; per fixed step, FixedUpdate, the rigidbodies' step and WaitForFixedUpdate coroutines; Invoke calls;
        /// Update; coroutines waiting on null, WaitForSeconds, WaitUntil, another coroutine or an AsyncOperation; LateUpdate;
        /// OnGUI, once for each of the frame's GUI events (see <see cref="Event"/>);
        /// WaitForEndOfFrame coroutines; then the objects given to Destroy are destroyed. After Application.Quit the
        /// loop sends OnApplicationQuit and runs no more frames.
        /// </summary>
        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !quitDone; i++) RunFrame();
        }

        /// <summary>
        /// For tests: destroys every object (sending OnDisable/OnDestroy), and clears time, input, the registered scenes,
        /// coroutines, Invoke calls, GUI clicks, the quit state and unsaved PlayerPrefs; Random starts again from seed 0.
        /// Handlers added to SceneManager's and Application's events stay.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
            GameObject.all.Clear();
            behaviours.Clear();
            ordered = null;
            startQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            suspend = 0;
            Cloning.active = false;
            quitRequested = quitDone = false;
            Random.InitState(0);
            Time.Reset();
            Input.Reset();
            GUI.pending.Clear();
            SceneManager.Reset();
            PlayerPrefs.Reset();
        }

        /// <summary>
        /// Turns a GameObject into a prefab: it is kept out of the scenes (no messages, not found, not unloaded by a scene
        /// load) and Object.Instantiate copies it into the scene. Call it before adding the components, so that they get no Awake.
        /// </summary>
        public static GameObject MakePrefab(GameObject root)
        {
            bool before = root.activeInHierarchy;
            root.transform.SetParent(null);
            root.isPrefab = true;
            GameObject.all.Remove(root);
            ActiveChanged(root, before);
            return root;
        }

        internal static void RequestQuit() => quitRequested = true;

        private static void RunFrame()
        {
            // Every frame adds the same fixed 0.02 s of unscaled time, however long the frame
            // really took. In Unity a frame's length follows the real time that passed.
            Time.BeginFrame(FrameDeltaTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            RunStarts();
            while (Time.NextFixedStep())
            {
                RunStarts();
                Broadcast("FixedUpdate");
                Rigidbody.StepAll(Time.fixedDeltaTime);
                Physics.Step(Time.fixedDeltaTime);
                Resume(Wait.FixedUpdate);
            }
            Time.EndFixedSteps();
            RunInvokes();
            Broadcast("Update");
            Resume(Wait.NextFrame);
            Broadcast("LateUpdate");
            foreach (var _ in Event.Frame()) Broadcast("OnGUI");
            Resume(Wait.EndOfFrame);
            ProcessDestroyQueue();
            if (quitRequested && !quitDone)
            {
                quitDone = true;
                foreach (var mb in Ordered()) if (mb && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationQuit");
                PlayerPrefs.Save();
            }
        }

        // ---- activation ----

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            ordered = null;
            if (suspend == 0) AwakeAndEnable(mb);
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            if (suspend > 0 || before == go.activeInHierarchy) return;
            if (before) Deactivate(go);
            else Activate(go);
        }

        /// <summary>Sends Awake and OnEnable to the scripts of an object and its children that are active.</summary>
        internal static void Activate(GameObject root)
        {
            if (suspend > 0 || !root.activeInHierarchy) return;
            foreach (var go in root.Hierarchy().ToArray())
                if (go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) AwakeAndEnable(mb);
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
                if (!mb.started && !startQueue.Contains(mb)) startQueue.Add(mb);
            }
        }

        private static void Deactivate(GameObject root)
        {
            foreach (var go in root.Hierarchy().ToArray())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled) { if (suspend == 0 && mb.awoken) AwakeAndEnable(mb); }
            else Disable(mb);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay) =>
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + Math.Max(0f, delay)));

        private static void ProcessDestroyQueue()
        {
            while (true)
            {
                var due = destroyQueue.Where(p => p.Value <= Time.timeAsDouble + 1e-6).ToArray();
                if (due.Length == 0) return;
                destroyQueue.RemoveAll(p => p.Value <= Time.timeAsDouble + 1e-6);
                foreach (var p in due) if (p.Key) p.Key.DestroyNow();
            }
        }

        internal static void DestroyGameObject(GameObject root)
        {
            if (root.destroyed) return;
            if (root.activeInHierarchy) Deactivate(root);
            var all = root.Hierarchy().ToArray();
            foreach (var go in all)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            root.transform.Detach();
            foreach (var go in all)
            {
                go.destroyed = true;
                foreach (var c in go.components) Forget(c);
                GameObject.all.Remove(go);
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            Forget(c);
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            if (!(c is MonoBehaviour mb)) return;
            StopAllCoroutines(mb);
            CancelInvoke(mb, null);
            behaviours.Remove(mb);
            ordered = null;
        }

        // ---- messages ----

        private static MonoBehaviour[] Ordered()
        {
            if (ordered == null)
                ordered = behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ToArray();
            return ordered;
        }

        private static int ExecutionOrder(Type type)
        {
            if (!orderCache.TryGetValue(type, out var order))
                orderCache[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        private static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var batch = startQueue.OrderBy(b => ExecutionOrder(b.GetType())).ToArray();
                startQueue.Clear();
                foreach (var mb in batch)
                {
                    if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in Ordered())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled && Methods(mb.GetType(), message).Length > 0)
                    Call(mb, message);
        }

        /// <summary>The methods of that name a type declares or inherits, of any access, most derived first.</summary>
        private static MethodInfo[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition));
            return methodCache[(type, name)] = list.ToArray();
        }

        /// <summary>Calls a parameterless method by name (an IEnumerator one is started as a coroutine); false when there is none.</summary>
        internal static bool Call(Object target, string name)
        {
            var m = Methods(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return false;
            Invoke(target, m, null);
            return true;
        }

        private static void Invoke(Object target, MethodInfo m, object[] args)
        {
            object result;
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static void SendMessage(GameObject[] objects, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var go in objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    var methods = Methods(mb.GetType(), name);
                    var m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && Accepts(x.GetParameters()[0].ParameterType, value))
                            ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
                    if (m == null) continue;
                    received = true;
                    var p = m.GetParameters();
                    object arg = value ?? (p.Length == 1 && p[0].ParameterType.IsValueType ? Activator.CreateInstance(p[0].ParameterType) : null);
                    Invoke(mb, m, p.Length == 0 ? null : new[] { arg });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver && objects.Length > 0)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        private static bool Accepts(Type type, object value) => value == null || type.IsInstanceOfType(value);

        // ---- coroutines ----

        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Async }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                co.frame = Time.frameCount;
                co.waitOn = top.Current;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.wait = Wait.Seconds;
                        co.until = Time.timeAsDouble + w.seconds;
                        return;
                    case WaitForEndOfFrame _: co.wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.wait = Wait.FixedUpdate; return;
                    case Coroutine c when !c.done: co.wait = Wait.Routine; return;
                    case Coroutine _: continue;
                    case AsyncOperation a when !a.isDone: co.wait = Wait.Async; return;
                    case AsyncOperation _: continue;
                    case IEnumerator e:
                        co.stack.Push(e);
                        continue;
                    default: co.wait = Wait.NextFrame; return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (var waiting in coroutines.Where(c => c.wait == Wait.Routine && c.waitOn == co).ToArray())
                if (!waiting.done) Step(waiting);
        }

        private static void Resume(Wait phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner) { co.done = true; coroutines.Remove(co); continue; }
                bool ready;
                switch (co.wait)
                {
                    case Wait.NextFrame: ready = phase == Wait.NextFrame && co.frame < Time.frameCount; break;
                    case Wait.Seconds: ready = phase == Wait.NextFrame && co.frame < Time.frameCount && Time.timeAsDouble + 1e-6 >= co.until; break;
                    case Wait.EndOfFrame: ready = phase == Wait.EndOfFrame; break;
                    case Wait.FixedUpdate: ready = phase == Wait.FixedUpdate; break;
                    case Wait.Routine: ready = phase == Wait.NextFrame && ((Coroutine)co.waitOn).done; break;
                    case Wait.Async: ready = phase == Wait.NextFrame && ((AsyncOperation)co.waitOn).isDone; break;
                    default: ready = false; break;
                }
                if (ready) Step(co);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in coroutines.Where(c => c.owner == (Object)owner && match(c)).ToArray())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) => StopCoroutine(owner, c => true);

        // ---- Invoke ----

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public double time;
            public float rate;
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate) =>
            invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.timeAsDouble + Math.Max(0f, time), rate = rate });

        internal static void CancelInvoke(MonoBehaviour owner, string name) =>
            invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (name == null || e.name == name));

        internal static bool IsInvoking(MonoBehaviour owner, string name) =>
            invokes.Any(e => ReferenceEquals(e.owner, owner) && (name == null || e.name == name));

        private static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || e.time > Time.timeAsDouble + 1e-6) continue;
                if (!e.owner) { invokes.Remove(e); continue; }
                if (e.rate > 0) e.time += e.rate;
                else invokes.Remove(e);
                if (!Call(e.owner, e.name))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
            }
        }
    }
}
