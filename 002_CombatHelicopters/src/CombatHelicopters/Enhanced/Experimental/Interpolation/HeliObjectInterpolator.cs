/*
 * Smooths a helicopter's transform between networked snapshots. AddSnapshot feeds snapshots, with
 * their time and server frame, into a HeliTransformInterpolator. Each Interpolate call shifts the
 * current interpolated state into the previous slot and samples a new one at Time.time. Apply then
 * blends the previous and current states by how far the frame is into the fixed step, and hands
 * the pose to OnApplyState, or to OnResetState when no apply handler is attached.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental.Interpolation
{
    public struct HeliSnapshot
    {
        public Vector3 Position{ get; set; }
        public Quaternion Rotation{ get; set; }
        public bool IsValid{ get ; set; }
    }

    public struct HeliState
    {
        public HeliSnapshot Snapshot { get; set; }
        public float Time { get; set; }
        public uint Frame { get; set; }
        public bool IsValid { get; set; }
    }

    public struct HeliResult
    {
        public HeliState Interpolated { get; set; }
        public HeliState Prev { get; set; }
        public HeliState Next { get; set; }
        public float Amount { get; set; }
    }

    public sealed class HeliTransformInterpolator : HeliBaseInterpolator
    {
        protected override void ResetState(
            ref HeliState result,
            ref HeliState from)
        {
            // Snapshot is a struct property, so it is copied out, edited and written back;
            // assigning result.Snapshot.Position directly would not compile.
            HeliSnapshot snap = result.Snapshot;
            snap.Position = from.Snapshot.Position;
            snap.Rotation = from.Snapshot.Rotation;
            result.Snapshot = snap;
        }

        protected override void InternalInterpolateState(
            float           t,
            ref HeliState from,
            ref HeliState to,
            ref HeliState result)
        {
            HeliSnapshot snap = result.Snapshot;
            // Unclamped blends extrapolate past the endpoints when t is outside 0 to 1.
            snap.Position = Vector3.LerpUnclamped(
                from.Snapshot.Position,
                to.Snapshot.Position,
                t);
            snap.Rotation = Quaternion.LerpUnclamped(
                from.Snapshot.Rotation,
                to.Snapshot.Rotation,
                t);
            result.Snapshot = snap;
        }
    }

    public sealed class HeliObjectInterpolator
    {
        public event HeliObjectApplyState OnApplyState;
        public event HeliObjectResetState OnResetState;

        private readonly HeliTransformInterpolator _interpolator;
        private          HeliState                 _currentState;
        private          HeliState                 _previousState;

        public HeliObjectInterpolator()
        {
            _interpolator = new HeliTransformInterpolator();
        }

        public void Interpolate()
        {
            // The previous state is handed back through Recycle only if it is valid, before the
            // current state overwrites it.
            if (_previousState.IsValid)
                _interpolator.Recycle(_previousState);

            _previousState = _currentState;

            // Only the interpolated state is kept; the whole result is recycled right after.
            HeliResult result = _interpolator.Interpolate(Time.time);
            _currentState = result.Interpolated;

            _interpolator.Recycle(result);
        }

        public void Apply()
        {
            // Blends the last and current interpolated states by FrameAlpha. If the result's
            // snapshot is invalid, nothing is applied or recycled.
            _interpolator.InterpolateState(FrameAlpha, ref _previousState, ref _currentState, out HeliState result);

            if (!result.Snapshot.IsValid)
                return;

            // OnApplyState takes precedence; OnResetState is only a fallback here, called with
            // false.
            if (OnApplyState != null)
                OnApplyState(result.Snapshot);
            else
                OnResetState?.Invoke(result.Snapshot, false);

            _interpolator.Recycle(result);
        }

        /// <summary>
        /// Share of the current fixed step already elapsed, clamped to 0..1. Example: fixedTime
        /// 1.00, fixedDeltaTime 0.02 and time 1.01 give 0.5.
        /// </summary>
        public static float FrameAlpha => Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AddSnapshot(HeliSnapshot snapshotData, uint serverFrame, bool reset = false) =>
            AddSnapshot(snapshotData, Time.time, serverFrame, reset);

        public void AddSnapshot(HeliSnapshot snapshotData, float time, uint serverFrame, bool reset = false)
        {
            // With reset set, the interpolator's Reset runs before the new state is added.
            if (reset)
                _interpolator.Reset();

            _interpolator.AddState(snapshotData, time, serverFrame);

            // If the interpolator holds no more than one state after adding, there is nothing to
            // blend between, so OnResetState gets the snapshot directly with true.
            if (_interpolator.States.Count > 1)
                return;

            OnResetState?.Invoke(snapshotData, true);
        }
    }
}
