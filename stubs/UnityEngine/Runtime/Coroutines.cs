// Stand-in for the Unity engine (Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, CustomYieldInstruction, AsyncOperation): the frame loop reads them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal EngineLoop.Wait wait;
        internal object waitOn;
        internal double until;
        internal int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForFixedUpdate { }

    /// <summary>A yield the coroutine keeps waiting on, frame by frame, while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>An operation that finishes in a later frame; a coroutine yielding it waits until isDone.</summary>
    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        public float progress { get; private set; }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}
