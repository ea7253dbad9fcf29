// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent keeps its listeners and calls them on Invoke; a prefab's copy takes its calls set on objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) listeners.Add(call); }

        protected void Remove(Delegate call) => listeners.RemoveAll(d => d.Equals(call));

        protected Delegate[] Calls => listeners.ToArray();

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>A prefab's copy takes the calls set on an object, each to that object's counterpart in the copy.</summary>
        internal void CopyCalls(UnityEventBase from, Func<Object, Object> counterpart)
        {
            foreach (var call in from.listeners)
                if (call.Target is Object target) listeners.Add(Delegate.CreateDelegate(call.GetType(), counterpart(target), call.Method));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction d in Calls) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Calls) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in Calls) d(arg0, arg1); }
    }
}
