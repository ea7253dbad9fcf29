/*
 * Records and restores the world position and rotation of one Transform as value snapshots.
 * TakeSnapshot stamps a snapshot with PhotonStarter.ServerFrame and marks it valid, and
 * CacheSnapshot holds one. RestoreSnapshot writes the held snapshot back onto SnapshotTarget and
 * then empties the cache, so each cached snapshot can be restored once.
 */
using CombatHelicopters.Photon;
using System;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental
{
    /// <summary>
    /// The default value has IsValid false, which the manager treats as having no snapshot.
    /// </summary>
    public struct HelicopterStateSnapshot
    {
        public uint Frame;
        public Vector3 Position;
        public Quaternion Orientation;
        public bool IsValid;

        /// <summary>
        /// Copies only position and orientation; Frame and IsValid keep their current values.
        /// </summary>
        public void Get(HelicopterStateSnapshot snapshot)
        {
            Position = snapshot.Position;
            Orientation = snapshot.Orientation;
        }

        /// <summary>
        /// Blends this state toward the given one: t 0 keeps the current values, t 1 takes the
        /// other's, and t 0.5 lands halfway between them.
        /// </summary>
        public void Lerp(HelicopterStateSnapshot snapshot, float t)
        {
            Position = Vector3.Lerp(Position, snapshot.Position, t);
            Orientation = Quaternion.Lerp(Orientation, snapshot.Orientation, t);
        }
    }

    public class HelicopterStateManager : MonoBehaviour
    {
        public Transform SnapshotTarget;
        private HelicopterStateSnapshot _cachedState;

        public HelicopterStateSnapshot TakeSnapshot()
        {
            if (SnapshotTarget == null)
                throw new NullReferenceException("SnapshotTarget is missing. Unable to take snapshot.");

            var snapshot = new HelicopterStateSnapshot
            {
                Frame = PhotonStarter.ServerFrame,
                IsValid = true
            };

            TakeSnapshot(ref snapshot);

            return snapshot;
        }

        /// <summary>
        /// Fills only position and rotation, leaving Frame and IsValid as the caller set them.
        /// </summary>
        public void TakeSnapshot(ref HelicopterStateSnapshot snapshot)
        {
            if (SnapshotTarget == null)
                throw new NullReferenceException("SnapshotTarget is missing. Unable to take snapshot.");

            snapshot.Position = SnapshotTarget.position;
            snapshot.Orientation = SnapshotTarget.rotation;
        }

        public void CacheSnapshot()
        {
            CacheSnapshot(TakeSnapshot());
        }

        public void CacheSnapshot(HelicopterStateSnapshot snapshot)
        {
            if (!snapshot.IsValid)
                throw new ArgumentException("Received snapshot is not valid.", nameof(snapshot));

            _cachedState = snapshot;
        }

        public void ApplySnapshot(HelicopterStateSnapshot snapshot)
        {
            if (!snapshot.IsValid)
                throw new ArgumentException("Received snapshot is not valid.", nameof(snapshot));

            var target = SnapshotTarget;

            target.position = snapshot.Position;
            target.rotation = snapshot.Orientation;
        }

        public void RestoreSnapshot()
        {
            if (!_cachedState.IsValid)
                throw new InvalidOperationException("No valid snapshot to restore to.");

            if (SnapshotTarget == null)
                throw new NullReferenceException("SnapshotTarget is missing. Unable to restore snapshot.");

            ApplySnapshot(_cachedState);

            // Resetting to default clears IsValid, so a second restore without a new CacheSnapshot
            // throws.
            _cachedState = default;
        }
    }
}
