using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental.Interpolation
{
    /// <summary>
    /// Buffers received states by server frame and blends the two that bracket a render time kept
    /// a short delay behind the newest arrival; past the newest state it extrapolates from the last two.
    /// </summary>
    public abstract class HeliBaseInterpolator
    {
        // How far behind the arrival times the interpolated time runs, and how many states are kept.
        private const float Delay = 0.1f;
        private const int MaxStates = 32;
        private const float MaxExtrapolation = 2f;

        public List<HeliState> States { get; } = new List<HeliState>();

        protected abstract void ResetState(ref HeliState result, ref HeliState from);

        protected abstract void InternalInterpolateState(float t, ref HeliState from, ref HeliState to, ref HeliState result);

        public void Reset() => States.Clear();

        public void AddState(HeliSnapshot snapshot, float time, uint frame)
        {
            HeliState state = new HeliState { Snapshot = snapshot, Time = time, Frame = frame, IsValid = true };
            int index = States.Count;
            while (index > 0 && States[index - 1].Frame > frame)
                index--;
            // A frame that is already buffered is replaced.
            if (index > 0 && States[index - 1].Frame == frame)
                States[index - 1] = state;
            else
                States.Insert(index, state);

            if (States.Count > MaxStates)
                States.RemoveAt(0);
        }

        public HeliResult Interpolate(float time)
        {
            HeliResult result = new HeliResult();
            if (States.Count == 0)
                return result;

            float renderTime = time - Delay;
            int next = 1;
            while (next < States.Count - 1 && States[next].Time < renderTime)
                next++;

            if (States.Count == 1)
            {
                HeliState only = States[0];
                result.Prev = only;
                result.Next = only;
                InterpolateState(0f, ref only, ref only, out HeliState single);
                result.Interpolated = single;
                return result;
            }

            // States older than the pair in use are no longer needed.
            if (next > 1)
                States.RemoveRange(0, next - 1);
            HeliState from = States[0];
            HeliState to = States[1];
            float span = to.Time - from.Time;
            float amount = span > 0f ? Mathf.Min((renderTime - from.Time) / span, MaxExtrapolation) : 1f;
            if (amount < 0f)
                amount = 0f;

            InterpolateState(amount, ref from, ref to, out HeliState interpolated);
            result.Prev = from;
            result.Next = to;
            result.Interpolated = interpolated;
            result.Amount = amount;
            return result;
        }

        /// <summary>
        /// Blends from into to by t; when only one of them is valid the result is that state.
        /// </summary>
        public void InterpolateState(float t, ref HeliState from, ref HeliState to, out HeliState result)
        {
            result = new HeliState
            {
                Snapshot = new HeliSnapshot { IsValid = from.IsValid || to.IsValid },
                Time = Mathf.LerpUnclamped(from.Time, to.Time, t),
                Frame = t < 0.5f ? from.Frame : to.Frame,
                IsValid = from.IsValid || to.IsValid
            };

            if (from.IsValid && to.IsValid)
                InternalInterpolateState(t, ref from, ref to, ref result);
            else if (from.IsValid)
                ResetState(ref result, ref from);
            else if (to.IsValid)
                ResetState(ref result, ref to);
        }

        // States are values, so a finished state or result holds nothing to hand back.
        public void Recycle(HeliState state)
        {
        }

        public void Recycle(HeliResult result)
        {
        }
    }
}
