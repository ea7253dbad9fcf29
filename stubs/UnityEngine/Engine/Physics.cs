// Stand-in for the Unity engine (physics): Rigidbody integrates velocity, forces and gravity each fixed step; colliders are plain shapes
// (box, sphere, capsule, a mesh as its bounds, terrain as a height) that the queries and the contact pass (Contacts.cs) find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        private static readonly List<Rigidbody> all = new List<Rigidbody>();
        private Vector3 force, torque;
        internal Vector3 angularVelocity;

        public Rigidbody() { all.Add(this); }

        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                default: velocity += f; break;
            }
        }

        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);

        /// <summary>
        /// Torque is divided by mass here, not by an inertia tensor as in Unity, so the spin a
        /// torque gives does not depend on the body's shape or size.
        /// </summary>
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: torque += t * mass; break;
                case ForceMode.Impulse: angularVelocity += t / mass; break;
                default: angularVelocity += t; break;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f,
            ForceMode mode = ForceMode.Force)
        {
            var dir = worldCenterOfMass - (explosionPosition - Vector3.up * upwardsModifier);
            var dist = dir.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            AddForce(dir.normalized * explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f), mode);
        }

        /// <summary>
        /// The body is placed at once and its velocity is left as it is; Unity applies MovePosition
        /// during the next physics step instead.
        /// </summary>
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion r) => rotation = r;

        /// <summary>One fixed step for every live rigidbody: forces and gravity change velocity, velocity moves the body.</summary>
        public static void StepAll(float dt)
        {
            all.RemoveAll(r => r.destroyed);
            foreach (var r in all.ToArray())
                if (r.gameObject != null && r.gameObject.activeInHierarchy) r.Step(dt);
        }

        private void Step(float dt)
        {
            if (isKinematic) { force = torque = Vector3.zero; return; }
            var v = velocity + force / mass * dt;
            if (useGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + drag * dt);
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            var w = angularVelocity + torque / mass * dt;
            w *= 1f / (1f + angularDrag * dt);
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            // The cap is fixed at 7 rad/s, Unity's default maxAngularVelocity, and this stub has
            // no maxAngularVelocity to change it.
            w = Vector3.ClampMagnitude(w, 7f);
            velocity = v;
            angularVelocity = w;
            force = torque = Vector3.zero;
            transform.position += v * dt;
            // The body turns about its transform position, not about centerOfMass as in Unity, so
            // a shifted centre of mass does not move it here.
            if (w.sqrMagnitude > 0f)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }

    public class PhysicMaterial : Object { }

    /// <summary>
    /// A collider is a shape given by its signed distance: negative inside, with the outward normal of the nearest surface point.
    /// Casts march along the ray by that distance; two shapes meet where a probe point of one (its corners, edge and face
    /// midpoints and centre, or the spheres along a capsule) lies inside the other.
    /// </summary>
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>Enabled, on an active object of a scene (not a prefab).</summary>
        internal bool Live => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        internal virtual float Distance(Vector3 p, out Vector3 normal)
        {
            normal = Vector3.up;
            return float.PositiveInfinity;
        }

        internal virtual Vector3[] Probes() => new Vector3[0];
        internal virtual float ProbeRadius => 0f;

        /// <summary>Where a sphere of that radius moving along the ray first touches the shape; a ray starting inside meets nothing.</summary>
        internal bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float radius, out RaycastHit hit)
        {
            hit = default;
            var t = 0f;
            for (var i = 0; i < 256 && t <= maxDistance; i++)
            {
                var d = Distance(origin + direction * t, out var n) - radius;
                if (i == 0 && d <= 0f) return false;
                if (d < 1e-3f)
                {
                    hit = new RaycastHit { point = origin + direction * t - n * (d + radius), normal = n, distance = t, collider = this };
                    return true;
                }
                t += d;
            }
            return false;
        }

        // World bounds of a local box, through the transform's rotation and scale.
        internal Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
        {
            var c = transform.TransformPoint(localCenter);
            var b = new Bounds(c, Vector3.zero);
            var e = Vector3.Scale(localSize * 0.5f, transform.lossyScale);
            for (var i = 0; i < 8; i++)
                b.Encapsulate(c + transform.rotation * new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
            return b;
        }

        internal Vector3 HalfExtents(Vector3 localSize) => Shapes.Abs(Vector3.Scale(localSize * 0.5f, transform.lossyScale));

        /// <summary>The world segment and radius of a capsule along local axis <paramref name="direction"/> (0 x, 1 y, 2 z).</summary>
        internal void Capsule(Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            var s = Shapes.Abs(transform.lossyScale);
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            var along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            r = radius * (direction == 0 ? Math.Max(s.y, s.z) : direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z));
            var half = transform.rotation * axis * Math.Max(height * 0.5f * along - r, 0f);
            var c = transform.TransformPoint(center);
            a = c - half;
            b = c + half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBounds(center, size);
        internal override float Distance(Vector3 p, out Vector3 normal) =>
            Shapes.Box(transform.TransformPoint(center), transform.rotation, HalfExtents(size), p, out normal);
        internal override Vector3[] Probes() => Shapes.BoxProbes(transform.TransformPoint(center), transform.rotation, HalfExtents(size));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * ProbeRadius * 2f);
        internal override float ProbeRadius => radius * Shapes.Max(Shapes.Abs(transform.lossyScale));
        internal override float Distance(Vector3 p, out Vector3 normal)
        {
            var c = transform.TransformPoint(center);
            return Shapes.Segment(c, c, ProbeRadius, p, out normal);
        }
        internal override Vector3[] Probes() => new[] { transform.TransformPoint(center) };
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds => WorldBounds(center, direction == 0 ? new Vector3(height, radius * 2f, radius * 2f)
            : direction == 2 ? new Vector3(radius * 2f, radius * 2f, height) : new Vector3(radius * 2f, height, radius * 2f));
        internal override float ProbeRadius { get { Capsule(center, radius, height, direction, out _, out _, out var r); return r; } }
        internal override float Distance(Vector3 p, out Vector3 normal)
        {
            Capsule(center, radius, height, direction, out var a, out var b, out var r);
            return Shapes.Segment(a, b, r, p, out normal);
        }
        internal override Vector3[] Probes()
        {
            Capsule(center, radius, height, direction, out var a, out var b, out _);
            return Shapes.SegmentProbes(a, b);
        }
    }

    /// <summary>A mesh of which only the local bounds are kept.</summary>
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    /// <summary>Collides as the box of its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        private Bounds Local => sharedMesh != null ? sharedMesh.bounds : default;
        public override Bounds bounds => WorldBounds(Local.center, Local.size);
        internal override float Distance(Vector3 p, out Vector3 normal) =>
            Shapes.Box(transform.TransformPoint(Local.center), transform.rotation, HalfExtents(Local.size), p, out normal);
        internal override Vector3[] Probes() => Shapes.BoxProbes(transform.TransformPoint(Local.center), transform.rotation, HalfExtents(Local.size));
    }

    /// <summary>The ground as a height: everything below the object's height is inside.</summary>
    public class TerrainCollider : Collider
    {
        public override Bounds bounds => new Bounds(transform.position, new Vector3(1e7f, 0f, 1e7f));
        internal override float Distance(Vector3 p, out Vector3 normal)
        {
            normal = Vector3.up;
            return p.y - transform.position.y;
        }
    }

    /// <summary>Signed distances, normals and probe points of the plain shapes.</summary>
    internal static class Shapes
    {
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal static float Max(Vector3 v) => Math.Max(v.x, Math.Max(v.y, v.z));

        internal static float Box(Vector3 c, Quaternion rotation, Vector3 h, Vector3 p, out Vector3 normal)
        {
            var q = Quaternion.Inverse(rotation) * (p - c);
            var o = new Vector3(Math.Max(Math.Abs(q.x) - h.x, 0f), Math.Max(Math.Abs(q.y) - h.y, 0f), Math.Max(Math.Abs(q.z) - h.z, 0f));
            if (o.sqrMagnitude > 0f)
            {
                normal = rotation * new Vector3(Math.Sign(q.x) * o.x, Math.Sign(q.y) * o.y, Math.Sign(q.z) * o.z).normalized;
                return o.magnitude;
            }
            // Inside: the nearest face.
            var dx = h.x - Math.Abs(q.x);
            var dy = h.y - Math.Abs(q.y);
            var dz = h.z - Math.Abs(q.z);
            if (dy <= dx && dy <= dz) { normal = rotation * new Vector3(0f, q.y < 0f ? -1f : 1f, 0f); return -dy; }
            if (dx <= dz) { normal = rotation * new Vector3(q.x < 0f ? -1f : 1f, 0f, 0f); return -dx; }
            normal = rotation * new Vector3(0f, 0f, q.z < 0f ? -1f : 1f);
            return -dz;
        }

        /// <summary>A capsule from a to b (a sphere when they are one point).</summary>
        internal static float Segment(Vector3 a, Vector3 b, float r, Vector3 p, out Vector3 normal)
        {
            var ab = b - a;
            var t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            var d = p - (a + ab * t);
            normal = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
            return d.magnitude - r;
        }

        internal static Vector3[] BoxProbes(Vector3 c, Quaternion rotation, Vector3 h)
        {
            var points = new Vector3[27];
            for (var i = 0; i < 27; i++)
                points[i] = c + rotation * new Vector3((i % 3 - 1) * h.x, (i / 3 % 3 - 1) * h.y, (i / 9 - 1) * h.z);
            return points;
        }

        internal static Vector3[] SegmentProbes(Vector3 a, Vector3 b)
        {
            var points = new Vector3[5];
            for (var i = 0; i < 5; i++) points[i] = Vector3.Lerp(a, b, i / 4f);
            return points;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
        public GameObject gameObject => collider == null ? null : collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>
    /// Queries over the live colliders whose layer is in the mask; as the engine's default, they hit triggers too.
    /// A sphere cast is exact; a capsule casts the spheres at its ends and middle, a box casts rays from its probe points.
    /// </summary>
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers) => Nearest(Hits(Live(layerMask), origin, direction, maxDistance, 0f), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Linecast(start, end, out _, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            var n = 0;
            foreach (var hit in Hits(Live(layerMask), origin, direction, maxDistance, radius))
            {
                if (n == results.Length) break;
                results[n++] = hit;
            }
            return n;
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var live = Live(layerMask);
            return Nearest(new[] { point1, (point1 + point2) * 0.5f, point2 }.SelectMany(p => Hits(live, p, direction, maxDistance, radius)), out hitInfo);
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var live = Live(layerMask);
            return Nearest(Shapes.BoxProbes(center, orientation, halfExtents).SelectMany(p => Hits(live, p, direction, maxDistance, 0f)), out hitInfo);
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers)
        {
            if (orientation.x == 0f && orientation.y == 0f && orientation.z == 0f && orientation.w == 0f) orientation = Quaternion.identity;
            var probes = Shapes.BoxProbes(center, orientation, halfExtents);
            return Live(layerMask).Select(s => s.collider).Any(c => probes.Any(p => c.Distance(p, out _) < 0f)
                || c.Probes().Any(p => Shapes.Box(center, orientation, halfExtents, p, out _) < c.ProbeRadius));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            Live(layerMask).Select(s => s.collider).Where(c => c.Distance(position, out _) <= radius).ToArray();

        /// <summary>The live solid (not trigger) colliders of the mask with their bounds, for many casts at one moment.</summary>
        internal static (Collider collider, Bounds bounds)[] Solids(int layerMask) => Live(layerMask).Where(s => !s.collider.isTrigger).ToArray();

        /// <summary>The nearest of those solids along the ray, not one of <paramref name="own"/>'s.</summary>
        internal static bool SolidCast((Collider collider, Bounds bounds)[] solids, Vector3 origin, Vector3 direction, float maxDistance, Rigidbody own,
            out RaycastHit hit) =>
            Nearest(Hits(solids, origin, direction, maxDistance, 0f).Where(h => own == null || !ReferenceEquals(h.collider.attachedRigidbody, own)), out hit);

        private static (Collider collider, Bounds bounds)[] Live(int layerMask)
        {
            Collider.all.RemoveAll(c => c.destroyed);
            return Collider.all.Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0).Select(c => (c, c.bounds)).ToArray();
        }

        private static IEnumerable<RaycastHit> Hits((Collider collider, Bounds bounds)[] colliders, Vector3 origin, Vector3 direction, float maxDistance, float radius)
        {
            direction = direction.normalized;
            if (direction == Vector3.zero) yield break;
            foreach (var (c, bounds) in colliders)
                if (Crosses(bounds, origin, direction, maxDistance, radius + 0.01f) && c.Cast(origin, direction, maxDistance, radius, out var hit))
                    yield return hit;
        }

        private static bool Nearest(IEnumerable<RaycastHit> hits, out RaycastHit nearest)
        {
            nearest = default;
            var found = false;
            foreach (var hit in hits)
                if (!found || hit.distance < nearest.distance) { nearest = hit; found = true; }
            return found;
        }

        /// <summary>Whether the ray meets the bounds grown by <paramref name="grow"/> within its length.</summary>
        private static bool Crosses(Bounds b, Vector3 o, Vector3 d, float max, float grow)
        {
            float lo = 0f, hi = max;
            var min = b.min - Vector3.one * grow;
            var top = b.max + Vector3.one * grow;
            return Slab(o.x, d.x, min.x, top.x, ref lo, ref hi) && Slab(o.y, d.y, min.y, top.y, ref lo, ref hi) && Slab(o.z, d.z, min.z, top.z, ref lo, ref hi);
        }

        private static bool Slab(float o, float d, float min, float max, ref float lo, ref float hi)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            var a = (min - o) / d;
            var b = (max - o) / d;
            lo = Math.Max(lo, Math.Min(a, b));
            hi = Math.Min(hi, Math.Max(a, b));
            return lo <= hi;
        }
    }
}
