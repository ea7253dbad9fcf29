/*
 * Flies an unguided rocket by moving its transform each frame: at full speed while the motor
 * burns, then slowing and sinking, optionally turned toward a ground target. A trigger hit or
 * entering an enemy base's immunity zone marks it dead and hands off to the base class's
 * StartExplosion. Recycling is scheduled on every enable through InvokeRecycle.
 */
using UnityEngine;

public class ProjectileCollision : ProjectileExplosion
{
    [Header("Время до уничтожения")]
    [SerializeField]
    private float DestroyTime = 10.0f;

    [Header("Эффекты работы двигателя - эмитеры старой системы")]
    public ParticleEmitter[] emitters;

    [Header("Эффекты работы двигателя - шурикены новой системы")]
    public ParticleSystem[] shuriken;

    [Header("НЕ ИСПОЛЬЗУЕТСЯ Эффекты трасера после отключения двигателя")]
    public ParticleSystem[] tracerEmitters;

    [Header("Тело ракеты - сразу удаляется при попадании")]
    public GameObject body;

    [Header("Скорость двигателя ракеты, только Z")]
    public Vector3 speed;

    [Header("Время работы двигателя")]
    public float burnoutTime = 0.6f;

    [Header("Потеря скорости в секунду после отработки двигателя")]
    public float speedDecrease = 15;
    
    [Header("Потеря высоты в секунду после отработки двигателя")]
    public float heightDecrease = 10; // метров в секунду

    private float burnTime = 0;
    private float CurrentSpeed;
    private bool _IsDead = false;
    private bool motorBurnt = false;
    private float heightLossSpeed = 0;
    private PossibleTarget groundTargetToLookAt = null;
    private float shortCheck = 0;

    /// <summary>
    /// Setting either value clears the ground target; true hides the body and stops motor and
    /// tracer emission, false restores them.
    /// </summary>
    private bool IsDead {
      get
      {
        return _IsDead;
      }
      set
      {
        groundTargetToLookAt = null;
        _IsDead = value;
        body.SetActive(!_IsDead);
        SwitchEffects(!_IsDead);
      }
    }
    
    /// <summary>
    /// Restarts the burn timer from now and schedules the recycle DestroyTime seconds ahead.
    /// </summary>
    void OnEnable() {
        burnTime = Time.time + burnoutTime;
        motorBurnt = false;
        heightLossSpeed = 0;

        CurrentSpeed = speed.z;

        IsDead = false;
        groundTargetToLookAt = null;

        PaintMaterials();
        InvokeRecycle(DestroyTime);
    }

    private void PaintMaterials()
    {
        if (emitters != null)
        {
            foreach (var emitter in emitters)
            {
                emitter.GetComponent<Renderer>().ChangeToNightMaterial();
            }
        }

        if (shuriken != null)
        {
            foreach (var fx in shuriken)
            {
                fx.GetComponent<Renderer>().ChangeToNightMaterial();
            }
        }
    }


    public void SetGroundTargetToPointAt(PossibleTarget newTargetToPointAt)
    {
        groundTargetToLookAt = newTargetToPointAt;
    }

    /// <summary>
    /// Translate works in local space, so the forward motion and the height loss follow the
    /// rocket's own axes.
    /// </summary>
    void Update()
    {
        if (!motorBurnt && Time.time > burnTime)
        {
            motorBurnt = true;
        }

        transform.Translate(Vector3.forward * CurrentSpeed * Time.deltaTime);

        if (motorBurnt)
        {
            // After burnout, speed drops by speedDecrease per second but never below 50, while
            // sink speed grows by heightDecrease per second: 1 s after burnout the rocket sinks at
            // 10 m/s.
            CurrentSpeed = Mathf.Max(50, CurrentSpeed - speedDecrease * Time.deltaTime);
            heightLossSpeed += heightDecrease * Time.deltaTime;
            transform.Translate(-Vector3.up * heightLossSpeed * Time.deltaTime);
        }

        // LookAt runs after the moves, so a ground target changes the heading used on the next
        // frame.
        if (groundTargetToLookAt != null)
        {
            transform.LookAt(groundTargetToLookAt.GetCenterPosition());
        }

        // The base check runs at most once every 0.2 s; a hit passes the Player layer to
        // StartExplosion.
        if (Time.time > shortCheck)
        {
            shortCheck = Time.time + 0.2f;

            if (!IsDead && BaseHelipad.IsInsideBaseImmunity(EnemyTeam, transform.position))
            {
                IsDead = true;
                CurrentSpeed = 0;
                StartExplosion((int)Layer.Player);
            }
        }

    }

    void OnTriggerEnter(Collider other)
    {
        if (IsDead)
            return;

        // Ignores the owner's own body; any other trigger, on any layer, detonates.
        if (Owner != null && other.attachedRigidbody != null && other.attachedRigidbody.gameObject == Owner)
            return;

        IsDead = true;
        CurrentSpeed = 0;
        StartExplosion(other.gameObject.layer, other);
    }

    protected void SwitchEffects(bool enabled)
    {
        SwitchMotorEffects(enabled);
        SwitchTracerEffects(enabled);
    }

    protected void SwitchMotorEffects(bool enabled)
    {
        foreach (ParticleEmitter emitter in emitters)
        {
            emitter.emit = enabled;
        }

        foreach (ParticleSystem fx in shuriken)
        {
            fx.enableEmission = enabled;
        }
    }

    protected void SwitchTracerEffects(bool enabled)
    {
        foreach (ParticleSystem emitter in tracerEmitters)
        {
            emitter.enableEmission = enabled;
        }
    }
}
