// Stand-in for the Unity engine (the contact pass after each fixed step): trigger and collision messages, and solid colliders
// that stop rigidbodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics
    {
        /// <summary>Shapes this close count as touching, so that a body resting on the ground stays in contact.</summary>
        private const float Slop = 0.01f;

        /// <summary>A longer move between two passes is taken as a teleport (as when the game places an object), not swept.</summary>
        private const float MaxSweep = 100f;

        private sealed class Contact
        {
            public Collider a, b;
            public bool trigger;
            public Vector3 point, normal, velocity;
        }

        private static Dictionary<(int, int), Contact> touching = new Dictionary<(int, int), Contact>();
        private static readonly Dictionary<int, Vector3> lastCenter = new Dictionary<int, Vector3>();

        /// <summary>Run by the frame loop after the rigidbodies' fixed step: wheels, contacts, particles.</summary>
        internal static void Step(float dt)
        {
            Collider.all.RemoveAll(c => c.destroyed);
            WheelCollider.DriveAll(dt);
            ContactPass(dt);
            ParticleSystem.StepAll(dt);
        }

        /// <summary>
        /// Every collider moved by a Rigidbody or a CharacterController (a mover) is checked against the other live colliders,
        /// where it is now and, when it is not touching now, along its move since the last pass (up to MaxSweep). A pair with a trigger
        /// touches; a solid pair collides when one side has a non-kinematic Rigidbody, which is pushed out and loses the velocity
        /// into the other (with friction along it). Then Enter/Stay/Exit go to both sides' objects and their rigidbodies' objects.
        /// </summary>
        private static void ContactPass(float dt)
        {
            var live = Collider.all.Where(c => c.Live && !(c is WheelCollider)).ToArray();
            var body = live.ToDictionary(c => c.GetInstanceID(), c => c.attachedRigidbody);
            var box = live.ToDictionary(c => c.GetInstanceID(), c => c.bounds);
            var movers = live.Where(c => body[c.GetInstanceID()] != null || c is CharacterController).ToArray();
            var shift = movers.ToDictionary(c => c.GetInstanceID(),
                c => lastCenter.TryGetValue(c.GetInstanceID(), out var last) ? last - c.bounds.center : Vector3.zero);
            var order = live.Select((c, i) => (c, i)).ToDictionary(p => p.c.GetInstanceID(), p => p.i);
            var now = new Dictionary<(int, int), Contact>();
            var done = new HashSet<int>();
            foreach (var a in movers)
            {
                done.Add(a.GetInstanceID());
                var ra = body[a.GetInstanceID()];
                var back = shift[a.GetInstanceID()];
                var swept = a.bounds;
                swept.Encapsulate(swept.min + back);
                swept.Encapsulate(swept.max + back);
                foreach (var b in live)
                {
                    if (done.Contains(b.GetInstanceID())) continue;
                    var rb = body[b.GetInstanceID()];
                    if (ra != null && ReferenceEquals(ra, rb) || ra != null && !ra.detectCollisions || rb != null && !rb.detectCollisions) continue;
                    var trigger = a.isTrigger || b.isTrigger;
                    var dynA = ra != null && !ra.isKinematic;
                    var dynB = rb != null && !rb.isKinematic;
                    if (!trigger && !dynA && !dynB || !Near(swept, box[b.GetInstanceID()])) continue;
                    if (!Meet(a, b, back, out var at, out var depth, out var normal, out var point)) continue;
                    var va = dynA ? ra.velocity : -back / dt;
                    var vb = dynB ? rb.velocity : shift.TryGetValue(b.GetInstanceID(), out var bb) ? -bb / dt : Vector3.zero;
                    if (!trigger) Separate(dynA ? ra : null, dynB ? rb : null, at, normal, depth);
                    var key = order[a.GetInstanceID()] < order[b.GetInstanceID()] ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now[key] = new Contact { a = a, b = b, trigger = trigger, point = point, normal = normal, velocity = va - vb };
                }
            }
            lastCenter.Clear();
            foreach (var a in movers.Where(c => c.Live)) lastCenter[a.GetInstanceID()] = a.bounds.center;

            var before = touching;
            touching = now;
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key) && kv.Value.a.Live && kv.Value.b.Live) Send(kv.Value, "Exit", false);
            foreach (var kv in now)
                Send(kv.Value, before.TryGetValue(kv.Key, out var was) && was.trigger == kv.Value.trigger ? "Stay" : "Enter", true);
        }

        /// <summary>Pushes a collider's object out of the solid colliders it entered; true when one of them holds it up.</summary>
        internal static bool PushOut(Collider self)
        {
            var grounded = false;
            var own = self.attachedRigidbody;
            foreach (var other in Collider.all.ToArray())
            {
                if (ReferenceEquals(other, self) || !other.Live || other.isTrigger || own != null && ReferenceEquals(other.attachedRigidbody, own)
                    || !Near(self.bounds, other.bounds) || !Depth(self, other, Vector3.zero, out var depth, out var normal, out _)) continue;
                self.transform.position += normal * Math.Max(depth, 0f);
                grounded |= normal.y > 0.7f;
            }
            return grounded;
        }

        private static bool Near(Bounds a, Bounds b) =>
            a.min.x <= b.max.x + Slop && b.min.x <= a.max.x + Slop && a.min.y <= b.max.y + Slop && b.min.y <= a.max.y + Slop
            && a.min.z <= b.max.z + Slop && b.min.z <= a.max.z + Slop;

        /// <summary>
        /// Whether a touches b where it is now or, coming from <paramref name="back"/> away, met it on the way: its probes cast
        /// along the move, and <paramref name="at"/> is then the shift back to where they first met. Depth is how far a went in,
        /// the normal pushes a out of b.
        /// </summary>
        private static bool Meet(Collider a, Collider b, Vector3 back, out Vector3 at, out float depth, out Vector3 normal, out Vector3 point)
        {
            at = Vector3.zero;
            if (Depth(a, b, at, out depth, out normal, out point)) return true;
            var length = back.magnitude;
            if (length < 1e-4f || length > MaxSweep) return false;
            var first = float.MaxValue;
            foreach (var p in a.Probes())
                if (b.Cast(p + back, -back / length, length, a.ProbeRadius, out var hit) && hit.distance < first && Vector3.Dot(back, hit.normal) > 0f)
                {
                    first = hit.distance;
                    normal = hit.normal;
                    point = hit.point;
                }
            if (first == float.MaxValue) return false;
            at = back * (1f - first / length);
            depth = 0f;
            return true;
        }

        /// <summary>The deepest probe of either shape inside the other, with a shifted by <paramref name="at"/>.</summary>
        private static bool Depth(Collider a, Collider b, Vector3 at, out float depth, out Vector3 normal, out Vector3 point)
        {
            depth = -Slop;
            normal = Vector3.up;
            point = Vector3.zero;
            var found = false;
            foreach (var p in a.Probes())
            {
                var d = b.Distance(p + at, out var n) - a.ProbeRadius;
                if (-d > depth) { depth = -d; normal = n; point = p + at - n * (d + a.ProbeRadius); found = true; }
            }
            foreach (var p in b.Probes())
            {
                var d = a.Distance(p - at, out var n) - b.ProbeRadius;
                if (-d > depth) { depth = -d; normal = -n; point = p - n * b.ProbeRadius; found = true; }
            }
            return found;
        }

        /// <summary>Pushes the moving bodies apart (half each when both move) and takes the velocity that goes into the other.</summary>
        private static void Separate(Rigidbody ra, Rigidbody rb, Vector3 at, Vector3 normal, float depth)
        {
            var share = ra != null && rb != null ? 0.5f : 1f;
            if (ra != null)
            {
                ra.transform.position += at + normal * Math.Max(depth, 0f) * share;
                Stop(ra, normal);
            }
            if (rb != null)
            {
                rb.transform.position -= normal * Math.Max(depth, 0f) * share;
                Stop(rb, -normal);
            }
        }

        private static void Stop(Rigidbody r, Vector3 normal)
        {
            var into = Vector3.Dot(r.velocity, normal);
            if (into >= 0f) return;
            var along = r.velocity - normal * into;
            var friction = 0.6f * -into;
            r.velocity = along.magnitude > friction ? along - along.normalized * friction : Vector3.zero;
        }

        private static void Send(Contact c, string phase, bool contacts)
        {
            if (c.trigger)
            {
                Send(c.a, "OnTrigger" + phase, c.b);
                Send(c.b, "OnTrigger" + phase, c.a);
                return;
            }
            Send(c.a, "OnCollision" + phase, Collision(c.a, c.b, contacts, c.point, c.normal, -c.velocity));
            Send(c.b, "OnCollision" + phase, Collision(c.b, c.a, contacts, c.point, -c.normal, c.velocity));
        }

        private static Collision Collision(Collider self, Collider other, bool contacts, Vector3 point, Vector3 normal, Vector3 relativeVelocity) =>
            new Collision
            {
                collider = other,
                relativeVelocity = contacts ? relativeVelocity : Vector3.zero,
                contacts = contacts
                    ? new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } }
                    : new ContactPoint[0]
            };

        /// <summary>To the scripts on the collider's object and, when it is another, on its rigidbody's object.</summary>
        private static void Send(Collider self, string message, object arg)
        {
            if (self.destroyed) return;
            var go = self.gameObject;
            var r = self.attachedRigidbody;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (r != null && r.gameObject != go) r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
