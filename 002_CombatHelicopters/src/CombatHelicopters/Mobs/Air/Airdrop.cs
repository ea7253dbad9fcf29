/*
 * Drives a falling supply crate. ConstructDropRoute builds a route, and SetDropRoute uses it to
 * fix a random landing point near the drop position and a landing time. Each Update then moves the
 * crate down at the route's fall speed while steering it horizontally toward that point. The first
 * ground-layer collision ends the fall, unregisters the crate and destroys it three seconds later.
 * The crate is also a PossibleTarget placed at its drop object and owned by the route's team.
 * SetDropRoute and SetDropObject must both run before the first Update and before any position
 * query.
 */
using CombatHelicopters.Common;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace CombatHelicopters.Mobs.Air
{
    /// <summary>
    /// Serializable data for one drop; only Prepare sets LandingTime.
    /// </summary>
    [System.Serializable]
    public sealed class AirDropRoute
    {
        public Vector2 AirPosition2D;
        public float Altitude;
        public Vector2 LandPosition2D;
        public float AirtimeSeconds;
        public float DropSpeed;
        public int DropTeam;

        public float LandingTime { get; private set; }

        /// <summary>
        /// True once Prepare has stored a non-zero LandingTime.
        /// </summary>
        public bool Prepared => System.Math.Abs(LandingTime) > float.Epsilon;

        public void Prepare()
        {
            // The landing time counts from the moment Prepare runs: prepared at 40 s with 15 s of
            // airtime, the crate lands at 55 s.
            LandingTime = Time.time + AirtimeSeconds;
        }
    }

    public sealed class Airdrop : PossibleTarget
    {
        private AirdropObject _drop;
        private AirDropRoute _route;
        private Rigidbody _rigidbody;

        /// <summary>
        /// Set on the first ground contact. It stops Descend, makes IsDead true and keeps Touchdown
        /// from running twice.
        /// </summary>
        private bool _finished;

        #region Unity

        void Start()
        {
            PreparePhysics();
            Battlefield.RegisterAirdrop(this);
        }

        void Update()
        {
            if (!_finished)
            {
                Descend();
            }
        }

        #endregion Unity

        public void SetDropRoute(in AirDropRoute newDrop)
        {
            _route = newDrop;
            _route.Prepare();
        }

        public void SetDropObject(in AirdropObject dob)
        {
            _drop = dob;
        }

        private void PreparePhysics()
        {
            // The Rigidbody is added at Start without gravity, because Descend moves the crate
            // itself. Only yaw may rotate, and the drag values damp collision impulses.
            _rigidbody = gameObject.AddComponent<Rigidbody>();
            _rigidbody.useGravity = false;
            _rigidbody.isKinematic = false;
            _rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            _rigidbody.drag = 0.8f;
            _rigidbody.angularDrag = 0.8f;
            _rigidbody.mass = 1f;
        }

        private void Descend()
        {
            var dropSpeed = _route.DropSpeed;
            // Never less than one frame's time, so the divisions below stay finite once
            // LandingTime has passed.
            var remaining = Mathf.Max(_route.LandingTime - Time.time, Time.deltaTime);
            var position = transform.position;
            // Remaining offset over remaining time, so the crate reaches LandPosition2D at
            // LandingTime: 150 m off with 10 s left gives 15 m/s; once LandingTime has passed, the
            // rest of the offset is closed within the frame.
            var xd = (_route.LandPosition2D.x - position.x) / remaining;
            var zd = (_route.LandPosition2D.y - position.z) / remaining;

            // The fall speed is constant and does not follow LandingTime, so ground contact can
            // come before or after that time.
            var vSpeed = dropSpeed * Vector3.down;
            var hSpeed = zd * Vector3.forward + xd * Vector3.right;
            // Translates in world space, so the crate's own yaw does not bend its path.
            transform.Translate((vSpeed + hSpeed) * Time.deltaTime, Space.World);
        }

        private void OnCollisionEnter(Collision collision)
        {
            // ReSharper disable once UseIndexedProperty
            if (_finished || !Helper.GroundLayers.Contains(collision.gameObject.layer))
                return;

            _finished = true;
            Touchdown();
        }

        private void Touchdown()
        {
            Battlefield.UnregisterAirdrop(this);
            Destroy(gameObject, 3f);
        }

        #region PossibleTarget

        public override Vector3 GetCenterPosition()
        {
            // Both position queries report the drop object's transform rather than this crate's.
            return _drop.transform.position;
        }

        public override Vector3 GetCurrentPosition()
        {
            return _drop.transform.position;
        }

        public override bool IsDead()
        {
            return _finished;
        }

        public override EnhancedNationTeam GetTeam()
        {
            // DropTeam stores the team's integer value, which is cast back here.
            return (EnhancedNationTeam) _route.DropTeam;
        }

        #endregion PossibleTarget

        public static AirDropRoute ConstructDropRoute(in Vector2 dropPosition2D, in float altitude, in float landTime,
            in EnhancedNationTeam team)
        {
            // The landing point is up to 300 units off the drop point on each axis. A drop at
            // (1000, 500) can land anywhere from (700, 200) to (1300, 800).
            var landPosition2D = dropPosition2D + new Vector2(Random.Range(-300f, 300f), Random.Range(-300f, 300f));
            // DropSpeed is altitude / landTime, so 600 altitude over 40 s gives 15 units per
            // second, and landTime must be non-zero.
            Debug.Log($"new DropRoute with DropSpeed = {altitude / landTime}");
            return new AirDropRoute
            {
                AirPosition2D = dropPosition2D,
                Altitude = altitude,
                LandPosition2D = landPosition2D,
                AirtimeSeconds = landTime,
                DropSpeed = altitude / landTime,
                DropTeam = (int) team
            };
        }
    }
}
