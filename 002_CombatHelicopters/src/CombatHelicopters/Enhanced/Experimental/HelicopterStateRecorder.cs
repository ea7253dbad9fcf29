/*
 * Keeps a short per-helicopter history of state snapshots keyed by server frame, and lets code
 * temporarily rewind helicopters to one of them. Every enabled recorder sits in the static
 * Recorders list, which the static methods walk. PreallocateSnapshotCollection must run before
 * PerformSnapshot or any lookup; after that, each PerformSnapshot reuses the oldest of the fixed
 * slots. Rewinding goes through the HelicopterStateManager added in Awake: it caches the live
 * state, applies a past snapshot, and later restores. This happens either around one callback in
 * RunPhysicTest, or across all recorders with RewindAll followed by RestoreAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Photon;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental
{
    public class HelicopterStateRecorder : MonoBehaviour
    {
        public const int SnapshotPerformInterval = 4;
        public const int SnapshotsCount = 6;

        /// <summary>
        /// Registered in OnEnable and removed in OnDisable, so the static methods skip disabled
        /// recorders.
        /// </summary>
        public static List<HelicopterStateRecorder> Recorders { get; } = new List<HelicopterStateRecorder>();

        /// <summary>
        /// Used by TryGetSnapshotInterpolated: a frame within this distance of a whole number is
        /// looked up exactly rather than blended.
        /// </summary>
        public float TimeErrorThreshold = 0.001f;

        private uint _performedSnapshotFrame = 0;
        public LinkedList<HelicopterStateSnapshot> Snapshots { get; private set; }
        public HelicopterStateManager StateManager { get; private set; }

        private void Awake()
        {
            StateManager = gameObject.AddComponent<HelicopterStateManager>();
        }

        private void OnEnable()
        {
            Recorders.Add(this);
        }

        private void OnDisable()
        {
            Recorders.Remove(this);
        }

        public void PreallocateSnapshotCollection()
        {
            // Creates exactly SnapshotsCount empty slots and discards any earlier history. The
            // count never changes afterwards, since PerformSnapshot moves a slot rather than
            // adding one.
            Snapshots = new LinkedList<HelicopterStateSnapshot>();

            for (int i = 0; i < SnapshotsCount; i++)
                Snapshots.AddLast(new HelicopterStateSnapshot());
        }

        public void PerformSnapshot()
        {
            if (ReferenceEquals(Snapshots, null))
                throw new NullReferenceException("Snapshots list is null. Is StateRecorder initialized?");

            // Takes the front slot, which is the oldest when frames increase, refills it and
            // appends it at the back. Example: after eight calls on six slots, only the snapshots
            // of the last six calls remain.
            HelicopterStateSnapshot snapshot = Snapshots.First.Value;
            Snapshots.RemoveFirst();

            // The frame tag comes from the last server frame received. Two calls before a new
            // server frame arrives therefore leave two slots with the same frame.
            snapshot.Frame = PhotonStarter.ReceivedServerFrame;
            snapshot.IsValid = true;
            StateManager.TakeSnapshot(ref snapshot);

            Snapshots.AddLast(snapshot);
        }

        public bool TryGetSnapshot(uint frame, out HelicopterStateSnapshot snapshot)
        {
            // Takes the first slot whose frame matches, so with duplicate frames the older one
            // wins. Success is read from that slot's IsValid flag.
            snapshot = Snapshots.FirstOrDefault(s => s.Frame == frame);

            return snapshot.IsValid;
        }

        public bool TryGetSnapshotInterpolated(uint frame, out HelicopterStateSnapshot snapshot)
        {
            snapshot = new HelicopterStateSnapshot();

            // Frames outside the range from the front slot's frame to the back slot's frame are
            // rejected at once; this relies on the slots being ordered by ascending frame.
            if (Snapshots.First.Value.Frame > frame || frame > Snapshots.Last.Value.Frame)
                return false;

            // Whole-frame requests, or a history of one slot, skip blending and use the exact
            // lookup.
            if (Mathf.Abs(Mathf.Round(frame) - frame) <= TimeErrorThreshold ||
                Snapshots.Count <= 1)
                return TryGetSnapshot(frame, out snapshot);

            // Otherwise the request is split into the floor frame and the frame after it. If only
            // one of the two exists, it is returned unblended; if neither exists, the lookup
            // fails.
            uint firstFrame = (uint) Mathf.FloorToInt(frame);
            uint secondFrame = firstFrame + 1;

            bool hasFirst = TryGetSnapshot(firstFrame, out HelicopterStateSnapshot snapshot1);
            bool hasSecond = TryGetSnapshot(secondFrame, out HelicopterStateSnapshot snapshot2);

            if (!hasFirst || !hasSecond)
            {
                if (hasFirst)
                {
                    snapshot = snapshot1;
                    return true;
                }

                if (hasSecond)
                {
                    snapshot = snapshot2;
                    return true;
                }

                return false;
            }

            // t is the fractional part of the frame. The result starts as a copy of the earlier
            // snapshot, is blended towards the later one by t, and is tagged with the later frame.
            float t = frame - Mathf.Floor(frame);
            snapshot = new HelicopterStateSnapshot
            {
                Frame = secondFrame,
                IsValid = true
            };
            snapshot.Get(snapshot1);
            snapshot.Lerp(snapshot2, t);

            return true;
        }

        public void RunPhysicTest(uint frame, [NotNull] Action perform)
        {
            if (ReferenceEquals(perform, null))
                throw new ArgumentNullException(nameof(perform));

            if (!TryGetSnapshotInterpolated(frame, out HelicopterStateSnapshot snapshot))
            {
                Debug.LogWarning($"Could not find snapshot at frame {frame} on gameObject {gameObject.name}.", this);
                return;
            }

            // The live state is cached, the past snapshot applied, and the live state restored
            // right after perform. The callback thus sees the helicopter at that frame, and the
            // game resumes from its live state. Nothing is cached or applied when the lookup
            // fails.
            StateManager.CacheSnapshot();
            StateManager.ApplySnapshot(snapshot);
            perform();
            StateManager.RestoreSnapshot();
        }

        public static void PerformSnapshotAll()
        {
            for (int i = 0; i < Recorders.Count; i++)
                Recorders[i].PerformSnapshot();
        }

        public static void RewindAll(uint frame)
        {
            for (int i = 0; i < Recorders.Count; i++)
            {
                HelicopterStateRecorder recorder = Recorders[i];
                if (!recorder.TryGetSnapshotInterpolated(frame, out HelicopterStateSnapshot snapshot))
                {
                    Debug.LogWarning($"Could not find snapshot at frame {frame} on gameObject {recorder.gameObject.name}.", recorder);
                    // The live state is cached even when the lookup fails, so the matching
                    // RestoreAll, which restores every recorder, has a cached state for each of
                    // them.
                    recorder.StateManager.CacheSnapshot();
                    continue;
                }

                recorder.StateManager.CacheSnapshot();
                recorder.StateManager.ApplySnapshot(snapshot);
            }
        }

        public static void RestoreAll()
        {
            // Meant to follow RewindAll; it restores every registered recorder.
            for (int i = 0; i < Recorders.Count; i++)
                Recorders[i].StateManager.RestoreSnapshot();
        }
    }
}
