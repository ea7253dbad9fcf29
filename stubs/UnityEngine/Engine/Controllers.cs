// Stand-in for the Unity engine (CharacterController, WheelCollider): a character's capsule stands on and is stopped by solid
// colliders; a wheel finds the ground below it, holds its rigidbody up and drives, brakes and steers it.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An upright capsule that the game's script moves: it is pushed out of the solid colliders it enters.</summary>
    public class CharacterController : Collider
    {
        private float fallSpeed;

        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; private set; }

        public override Bounds bounds => WorldBounds(center, new Vector3(radius * 2f, height, radius * 2f));
        internal override float ProbeRadius { get { Capsule(center, radius, height, 1, out _, out _, out var r); return r; } }

        internal override float Distance(Vector3 p, out Vector3 normal)
        {
            Capsule(center, radius, height, 1, out var a, out var b, out var r);
            return Shapes.Segment(a, b, r, p, out normal);
        }

        internal override Vector3[] Probes()
        {
            Capsule(center, radius, height, 1, out var a, out var b, out _);
            return Shapes.SegmentProbes(a, b);
        }

        /// <summary>Moves at the given speed for this frame's time, falling with gravity until something holds it up; true when it stands.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            fallSpeed = (isGrounded ? 0f : fallSpeed) + Physics.gravity.y * Time.deltaTime;
            transform.position += new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime;
            isGrounded = Physics.PushOut(this);
            return isGrounded;
        }
    }

    /// <summary>
    /// A wheel under a rigidbody, hanging from its centre by the suspension. It is grounded when a solid collider (not of its own
    /// body) lies within the suspension and radius below; a grounded wheel holds the body up at half its suspension, pushes it
    /// along the wheel's heading (its forward turned by the steer angle) with motorTorque / radius, slows it with brakeTorque /
    /// radius, and its grip takes the body's sideways velocity. Steered wheels turn the body as a bicycle of twice their distance
    /// from the centre of mass; without steering, only uneven drive forces (as of tracks) turn it, and the grip damps that turn.
    /// </summary>
    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get; private set; }
        public bool isGrounded { get; private set; }
        public override Bounds bounds => WorldBounds(center, Vector3.one * radius * 2f);

        /// <summary>Run by the frame loop after each fixed step, body by body.</summary>
        internal static void DriveAll(float dt)
        {
            var bodies = Collider.all.OfType<WheelCollider>().Where(w => w.Live).GroupBy(w => w.attachedRigidbody).ToArray();
            var solids = bodies.Length > 0 ? Physics.Solids(Physics.DefaultRaycastLayers) : null;
            foreach (var wheels in bodies)
            {
                var body = wheels.Key;
                float lift = float.MinValue, yaw = 0f, twist = 0f, twists = 0f;
                var steered = 0;
                foreach (var w in wheels)
                {
                    var hit = default(RaycastHit);
                    w.isGrounded = body != null && !body.isKinematic
                        && Physics.SolidCast(solids, w.transform.TransformPoint(w.center), -w.transform.up, w.suspensionDistance + w.radius, body, out hit);
                    if (!w.isGrounded) { w.rpm = 0f; continue; }
                    lift = Math.Max(lift, w.suspensionDistance * 0.5f + w.radius - hit.distance);
                    var heading = Quaternion.AngleAxis(w.steerAngle, w.transform.up) * w.transform.forward;
                    var speed = Vector3.Dot(body.velocity, heading);
                    w.rpm = speed / (2f * Mathf.PI * w.radius) * 60f;
                    var push = heading * (w.motorTorque / w.radius);
                    var arm = w.transform.position - body.worldCenterOfMass;
                    var torque = Vector3.Dot(Vector3.Cross(arm, push), body.transform.up);
                    body.AddForce(push);
                    body.AddTorque(body.transform.up * torque);
                    twist += torque;
                    twists += Math.Abs(torque);
                    var brake = w.brakeTorque / w.radius / body.mass * dt;
                    body.velocity -= heading * Mathf.Clamp(speed, -brake, brake);
                    if (w.steerAngle == 0f) continue;
                    steered++;
                    var wheelbase = 2f * Math.Abs(Vector3.Dot(arm, body.transform.forward));
                    if (wheelbase > 0.01f) yaw += speed * Mathf.Tan(w.steerAngle * Mathf.Deg2Rad) / wheelbase;
                }
                if (lift == float.MinValue) continue;
                var up = body.transform.up;
                var v = body.velocity;
                if (lift >= 0f)
                {
                    body.transform.position += up * lift;
                    v -= up * Math.Min(Vector3.Dot(v, up), 0f);
                }
                body.velocity = v - body.transform.right * Vector3.Dot(v, body.transform.right);
                var turn = Vector3.Dot(body.angularVelocity, up);
                var driven = Math.Abs(twist) > 0.01f * twists;
                body.angularVelocity += up * ((steered > 0 ? yaw / steered : driven ? turn / (1f + 5f * dt) : 0f) - turn);
            }
        }
    }
}
