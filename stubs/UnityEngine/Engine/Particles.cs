// Stand-in for the Unity engine (particle systems and the legacy particle components): settings are held, no particle is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local }
    public enum ParticleSystemOverlapAction { Ignore, Kill }

    public class ParticleSystem : Component
    {
        private float rate = 10f, speed = 5f, lifetime = 5f;
        private bool emitting = true, shapeOn = true, forceOn;
        private float shapeAngle = 25f, forceY, forceZ;
        private ParticleSystemSimulationSpace forceSpace;
        private ParticleSystemOverlapAction inside, outside, enter, exit;
        private bool triggerOn;
        private float triggerRadiusScale = 1f;
        private readonly List<Component> triggerColliders = new List<Component>();

        public int particleCount => 0;
        public bool enableEmission { get => emitting; set => emitting = value; }
        public float emissionRate { get => rate; set => rate = value; }
        public float startSpeed { get => speed; set => speed = value; }

        public void Play() { }
        public void Pause() { }
        public void Clear() { }
        public void Emit(int count) { }
        public int GetParticles(Particle[] particles) => 0;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public struct Particle
        {
            public Vector3 position { get; set; }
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
            public bool enabled { get => ps.shapeOn; set => ps.shapeOn = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.forceOn; set => ps.forceOn = value; }
            public float yMultiplier { get => ps.forceY; set => ps.forceY = value; }
            public float zMultiplier { get => ps.forceZ; set => ps.forceZ = value; }
            public ParticleSystemSimulationSpace space { get => ps.forceSpace; set => ps.forceSpace = value; }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem ps;
            internal TriggerModule(ParticleSystem ps) { this.ps = ps; }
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

    /// <summary>No particle collides: there are never collision events.</summary>
    public static class ParticlePhysicsExtensions
    {
        public static int GetSafeCollisionEventSize(this ParticleSystem ps) => 0;
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, ParticleCollisionEvent[] collisionEvents) => 0;
    }

    public class ParticleSystemRenderer : Renderer { }

    // The legacy particle components.
    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
    }

    public class ParticleRenderer : Renderer { }
}
