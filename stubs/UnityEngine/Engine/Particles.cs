// Stand-in for the Unity engine (particle systems and the legacy particle components): particles are emitted at the system's position
// and fly at their start speed along its forward (no spread, no shape), under the force over lifetime, for their lifetime, in world
// space; with collision on they die on the first solid collider they meet, which gets OnParticleCollision.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local }
    public enum ParticleSystemOverlapAction { Ignore, Kill }

    public class ParticleSystem : Component
    {
        private const int MaxParticles = 1000;
        private static readonly List<ParticleSystem> all = new List<ParticleSystem>();
        private readonly List<Particle> particles = new List<Particle>();
        internal readonly List<ParticleCollisionEvent> events = new List<ParticleCollisionEvent>();
        private float rate = 10f, speed = 5f, lifetime = 5f, due;
        private bool emitting = true, shapeOn = true, forceOn, playing = true;
        private float shapeAngle = 25f, forceY, forceZ;
        private ParticleSystemSimulationSpace forceSpace;
        private ParticleSystemOverlapAction inside, outside, enter, exit;
        private bool triggerOn;
        private float triggerRadiusScale = 1f;
        private readonly List<Component> triggerColliders = new List<Component>();

        // The collision module, as a prefab sets it.
        [SerializeField] private bool collides;
        [SerializeField] private LayerMask collidesWith = -1;

        public ParticleSystem() { all.Add(this); }

        public int particleCount => particles.Count;
        public bool enableEmission { get => emitting; set => emitting = value; }
        public float emissionRate { get => rate; set => rate = value; }
        public float startSpeed { get => speed; set => speed = value; }

        /// <summary>A system plays from the start (as with play on awake) until paused.</summary>
        public void Play() => playing = true;
        public void Pause() => playing = false;
        public void Clear() => particles.Clear();

        public void Emit(int count)
        {
            for (var i = 0; i < count && particles.Count < MaxParticles; i++)
                particles.Add(new Particle { position = transform.position, velocity = transform.forward * speed });
        }

        public int GetParticles(Particle[] buffer)
        {
            var n = System.Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        /// <summary>Run by the frame loop after each fixed step, for the systems of active objects that play.</summary>
        internal static void StepAll(float dt)
        {
            all.RemoveAll(p => p.destroyed);
            foreach (var ps in all.ToArray())
                if (!ps.destroyed && ps.gameObject.activeInHierarchy && ps.playing) ps.Step(dt);
        }

        private void Step(float dt)
        {
            events.Clear();
            if (emitting)
            {
                due += rate * dt;
                var n = (int)due;
                due -= n;
                Emit(n);
            }
            var force = forceOn ? transform.rotation * new Vector3(0f, forceY, forceZ) : Vector3.zero;
            var solids = collides && particles.Count > 0 ? Physics.Solids(collidesWith) : null;
            var kept = new List<Particle>();
            foreach (var p in particles)
            {
                var q = p;
                q.age += dt;
                if (q.age > lifetime) continue;
                q.velocity += force * dt;
                var next = q.position + q.velocity * dt;
                if (collides && Physics.SolidCast(solids, q.position, q.velocity, (next - q.position).magnitude, null, out var hit))
                {
                    events.Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal, colliderComponent = hit.collider });
                    continue;
                }
                q.position = next;
                kept.Add(q);
            }
            particles.Clear();
            particles.AddRange(kept);
            // Each object hit (a collider's rigidbody's object, or the collider's) and the hit colliders' objects get the message
            // with this system's object; this system's object gets it with each object hit.
            foreach (var hit in events.Select(e => Target(e.colliderComponent)).Distinct().ToArray())
            {
                var receivers = events.Where(e => Target(e.colliderComponent) == hit).Select(e => e.colliderComponent.gameObject).Prepend(hit).Distinct();
                foreach (var go in receivers.ToArray())
                    if (go) go.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
                if (!destroyed && hit) gameObject.SendMessage("OnParticleCollision", hit, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static GameObject Target(Component collider)
        {
            var body = ((Collider)collider).attachedRigidbody;
            return body != null ? body.gameObject : collider.gameObject;
        }

        public CollisionModule collision => new CollisionModule(this);
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public struct Particle
        {
            public Vector3 position { get; set; }
            internal Vector3 velocity;
            internal float age;
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startSpeedMultiplier { get => ps.speed; set => ps.speed = value; }
            public float startLifetimeMultiplier { get => ps.lifetime; set => ps.lifetime = value; }
            public MinMaxCurve startLifetime { get => ps.lifetime; set => ps.lifetime = value.constant; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emitting; set => ps.emitting = value; }
            public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value.constant; }
            public float rateOverTimeMultiplier { get => ps.rate; set => ps.rate = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Angle and enabled are stored, but they never shape emission here, while in Unity
            /// they set the cone that particles leave through.
            /// </summary>
            public bool enabled { get => ps.shapeOn; set => ps.shapeOn = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.forceOn; set => ps.forceOn = value; }
            /// <summary>
            /// There is no x multiplier here, unlike Unity; Step turns (0, y, z) by the system's
            /// rotation whatever space is set.
            /// </summary>
            public float yMultiplier { get => ps.forceY; set => ps.forceY = value; }
            public float zMultiplier { get => ps.forceZ; set => ps.forceZ = value; }
            public ParticleSystemSimulationSpace space { get => ps.forceSpace; set => ps.forceSpace = value; }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.collides; set => ps.collides = value; }
            public LayerMask collidesWith { get => ps.collidesWith; set => ps.collidesWith = value; }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem ps;
            internal TriggerModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Nothing reads these settings here, so no OnParticleTrigger message is ever sent;
            /// Unity sends it when particles meet the trigger colliders.
            /// </summary>
            public bool enabled { get => ps.triggerOn; set => ps.triggerOn = value; }
            public float radiusScale { get => ps.triggerRadiusScale; set => ps.triggerRadiusScale = value; }
            public void SetCollider(int index, Component collider)
            {
                while (ps.triggerColliders.Count <= index) ps.triggerColliders.Add(null);
                ps.triggerColliders[index] = collider;
            }
            public ParticleSystemOverlapAction inside { get => ps.inside; set => ps.inside = value; }
            public ParticleSystemOverlapAction outside { get => ps.outside; set => ps.outside = value; }
            public ParticleSystemOverlapAction enter { get => ps.enter; set => ps.enter = value; }
            public ParticleSystemOverlapAction exit { get => ps.exit; set => ps.exit = value; }
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Component colliderComponent { get; internal set; }
    }

    /// <summary>The collision events of a system's last step.</summary>
    public static class ParticlePhysicsExtensions
    {
        public static int GetSafeCollisionEventSize(this ParticleSystem ps) => ps.events.Count;

        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            collisionEvents.AddRange(ps.events.Where(e => Hits(e, go)));
            return collisionEvents.Count;
        }

        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, ParticleCollisionEvent[] collisionEvents)
        {
            var n = 0;
            foreach (var e in ps.events.Where(e => Hits(e, go)))
            {
                if (n == collisionEvents.Length) break;
                collisionEvents[n++] = e;
            }
            return n;
        }

        private static bool Hits(ParticleCollisionEvent e, GameObject go) =>
            e.colliderComponent && (e.colliderComponent.gameObject == go || ParticleSystem.Target(e.colliderComponent) == go);
    }

    public class ParticleSystemRenderer : Renderer { }

    // The legacy particle components.
    public class ParticleEmitter : Component
    {
        /// <summary>
        /// Setting emit here starts or stops nothing, and this component makes no particles.
        /// </summary>
        public bool emit { get; set; } = true;
    }

    public class ParticleRenderer : Renderer { }
}
