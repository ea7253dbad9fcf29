/*
 * Flies a pooled guided missile that has a Rigidbody. OnEnable arms it, and SentBy and
 * TargetCoordinates give it an owner and an aim point. Each FixedUpdate then steers toward that
 * point with a turn rate that falls over time, accelerates toward cruise speed and moves the body
 * kinematically, with optional weave and climb. Checks in FixedUpdate, a collision or a proximity
 * trigger lead to Explode, which the IsExploded guard lets run once per flight. Explode spawns the
 * effect, notifies the owner through SendMessage, sends one damage message per object in the blast
 * sphere and recycles the object after a delay; OnDisable then clears the per-flight state for the
 * next use.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody))]
public class ATGMBehaviour : MonoBehaviour {
	[Tooltip("Стартовая скорость")]
	public float startingSpeed = 100;//скорость вылета
	[Tooltip("Крейсерская скорость")]
	public float finalSpeed = 300;//крейсерская скорость
	[Tooltip("Акселерация")]
	public float acceleration = 100;//м/сек^2
	[Tooltip("Угловая скорость")]
	public float angleSpeed = 180;//град/сек
	[Tooltip("Время на уменьшение угловой скорости")]
	public float angleSpeedDecreaseTime = 1.5f;//время на уменьшение скорости вращения до финальной
	[Tooltip("Финальная угловая скорость")]
	public float angleSpeedFinal = 10;//град/сек
	[Tooltip("Время жизни ракеты")]
	public float lifetime = 10;//время жизни ракеты
	/// <summary>
	/// Only read in OnTriggerEnter; when false, trigger overlaps are ignored and only real
	/// collisions or the FixedUpdate checks detonate.
	/// </summary>
	[Tooltip("Производить ли подрыв если рядом с враж вертолетом, для правлиьной работы должен присутствовать триггер")]
	public bool detonateWhenNear = true;


	[Space(10)]
	[Tooltip("Радиус сферы поражения осколками")]
	public float blastRadius = 10;//радиус взрыва
	[Tooltip("Повреждение в центре сферы")]
	public float blastDamage = 20;//повреждения в эпицентре

	[Tooltip("Уровни, объекты которых повреждать")]
	public LayerMask blastLayers;
	
	[Space(10)]
	public float horAmplitude = 15;//амплитуда следования по горизонтали
	public float horFrequency = 0.4f;//частота следования по горизонтали
	public float verAmplitude = 20;//амплитуда следования по вертикали
	public float verFrequency = 0.5f;//частота следования по вертикали

	/// <summary>
	/// Used only when makeAClimb is set: for climbTime seconds after launch, climbSpeed m/s along
	/// the missile's up axis is added to its velocity.
	/// </summary>
	public float climbTime = 3;//время на подъем
	public float climbSpeed = 10;//скорость набора высоты


	[Tooltip("Взрыв в воздухе")]
	[Space(10)]
	public GameObject explosionPrefab;//эффект взрыва в воздухе
	[Tooltip("Всплеск при столкновении с водой")]
	public GameObject waterExplosionPrefab;//эффект взрыва в воде
	[SerializeField]
	private float LiveAfterExplosionTime = 5f;
	
	[Space(10)]
	[Tooltip("эмиттеры, которые надо остановить при взрыве")]
	public ParticleEmitter[] emitters;//двигунок и прочое
	[Tooltip("шурикены, которые надо остановить при взрыве")]
	public ParticleSystem[] shuriken;
	[Tooltip("тело ракеты, которое надо уничтожить при взрыве")]
	public GameObject body;
	
	[Space(10)]
	public bool rotateInFlight;//вилять на лету
	public bool makeAClimb;//набрать высоту
	
	[Space(10)]
	[Tooltip("Через сколько секунд ограничивать сектор поворота")]
	public float steeringDropTime = 3;//время до перерасчета сектора поворота
	[Tooltip("Сектор поворота (в обе стороны)")]
	public float steeringSector = 60;//сектор поворота


	private float deathTime;//рассчитать время мгновенно, чтоб не суммировать с дельтатайм
	private float startTime;//рассчитать время мгновенно, чтоб не суммировать с дельтатайм
	private float timeToLimitDirection;
	/// <summary>
	/// Extra seconds of acceleration still to apply, drained in FixedUpdate; set by SentBy and
	/// zeroed in OnDisable.
	/// </summary>
	private float compensateFlightTime = 0;

	private Transform owner;
	private int ownerId;
	/// <summary>
	/// Set only when the local player owns the missile; otherwise it stays 0, and that is the team
	/// passed to the base immunity check.
	/// </summary>
	private int enemyTeam;


    private float ownerSpeed;
	private int randomATGMId = 0;
	/// <summary>
	/// Lets InformOwnerWeDead send at most one message per flight; cleared in OnDisable.
	/// </summary>
	private bool informed = false;

	/// <summary>
	/// Vector3.zero means no aim point, so FixedUpdate skips steering and the missile flies
	/// straight ahead.
	/// </summary>
	private Vector3 target = Vector3.zero;

    private float speed;

    private bool limitSteering = false;
    private float steerBase;


    /// <summary>
    /// Runs on every spawn from the pool, so all absolute times restart here. speed starts from
    /// ownerSpeed, which OnDisable resets to 0, so on a recycled missile the delay below assumes a
    /// standing start unless SentBy ran before enabling.
    /// </summary>
    void OnEnable() {
        IsExploded = false;
        speed = ownerSpeed;
        startTime = Time.time;
        deathTime = Time.time + lifetime;
        timeToLimitDirection = Time.time + steeringDropTime;

        // Игнорим коллизии на первом участке полета
        GetComponent<Rigidbody>().detectCollisions = false;
        // Пытаемся оценить сколько длится первый участок полета
        var disableDetectionOfCollisionTime = Mathf.Max(0.2f, speed > 20 ? 30 / (speed + acceleration / 3) : Mathf.Sqrt(30 / acceleration));
        // Worked numbers: from speed 0 with acceleration 100 the delay is sqrt(30/100), about 0.55
        // s; at speed 100 it is 30/(100+33.3), about 0.23 s; the result never drops below 0.2 s.
        Invoke("StartCollisionDetection", disableDetectionOfCollisionTime);

		// Swaps the engine effect renderers to night materials each time the missile is reused.
		PaintMaterials();

		if( GetComponent<AudioSource>() != null )
		{
			GetComponent<AudioSource>().Play();
		}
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

    /// <summary>
    /// Walks the spawned effect's whole hierarchy depth first and gives each node with a
    /// ParticleSystem, or otherwise a legacy ParticleRenderer, its night material.
    /// </summary>
    void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem ps = tr.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            PaintMaterials(ps.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer pr = tr.GetComponent<ParticleRenderer>();
            if (pr != null) 
            {
                PaintMaterials(pr);
            }
        }

        foreach (Transform t in tr)
        {
            PaintExplosionRecursively(t);
        }
    }

    void PaintMaterials(Renderer render)
    {
        render.ChangeToNightMaterial();
    }

    /// <summary>
    /// Cancels a pending collision enable so a reused missile does not receive the one from its
    /// last flight, and resets owner data so a later flight without SentBy has no owner, no target
    /// and team 0.
    /// </summary>
    void OnDisable()
    {
        // Отменяем Invoke если ракета разрушилась раньше
        CancelInvoke("StartCollisionDetection");

        compensateFlightTime = 0;
        owner = null;
        ownerId = -1;
        enemyTeam = 0;
        target = Vector3.zero;
        informed = false;
        limitSteering = false;
        steerBase = 0;
        ownerSpeed = 0;
    }

    void StartCollisionDetection()
    {
        GetComponent<Rigidbody>().detectCollisions = true;
    }

    /// <summary>
    /// Sets the owner, inherited speed and compensation time; targ must not be null. ownerId is the
    /// owner's instance id, and only when it resolves to the local player does the missile learn
    /// the enemy team and log a launch.
    /// </summary>
    public void SentBy(Transform targ, float startSpeedFromOwner = 0, float compensateTime = 0) {
        compensateFlightTime = compensateTime;
        owner = targ;
        ownerSpeed = startSpeedFromOwner;
        speed = ownerSpeed;

        ownerId = owner.gameObject.GetInstanceID();
        if (PhotonStarter.Ref.LocalPlayerId() == PhotonStarter.Ref.ResolveHeliId(ownerId))
        {
            enemyTeam = PlayerData.CurrentEnemyTeam;
            CombatLog.AddEvent(new CombatLog.ATGMLaunch());
        }
    }

    /// <summary>
    /// A later call retargets the missile, since FixedUpdate reads target on every step.
    /// </summary>
    public void TargetCoordinates(Vector3 pos) {
    	target = pos;
    }

    public void SetATGMId(int atgmId)
    {
        randomATGMId = atgmId;
    }

    public int GetATGMId()
    {
        return randomATGMId;
    }

    public Vector3 GetLastTargetCoordinates()
    {
        return target;
    }


    /// <summary>
    /// Only the first call per flight sends anything; collidedWithHeli picks ATGMhitHeli over
    /// ATGMisDead on the owner, and no receiver is required.
    /// </summary>
    private void InformOwnerWeDead(bool collidedWithHeli = false) {
    	if (informed) return;
    	informed = true;

    	if (owner != null) {
            if (collidedWithHeli)
                owner.gameObject.SendMessage("ATGMhitHeli", this, SendMessageOptions.DontRequireReceiver);
            else
    		owner.gameObject.SendMessage("ATGMisDead", this, SendMessageOptions.DontRequireReceiver);
    	}
    }

    /// <summary>
    /// Explodes with the air effect and no contact collider, so every object in the blast sphere
    /// gets distance-based damage.
    /// </summary>
    public void DeadFromNetwork()
    {

        Debug.Log("ATGM: our atgm exploded via network");
        Explode(false);
    }

	
	/// <summary>
	/// Order per step: lock the steering base, turn, accelerate, build velocity, sector check,
	/// move, base check, lifetime check. Explode only sets IsExploded, so the rest of the step
	/// still runs and the guard at the top stops the next step.
	/// </summary>
	void FixedUpdate() {
		if (IsExploded) return;

        var _myRigitbody = GetComponent<Rigidbody>();

        // Ограничение по синусу
        if (Time.time > timeToLimitDirection && !limitSteering) {
        	// Runs once per flight; steerBase is the yaw at that moment.
        	limitSteering = true;
        	steerBase = transform.eulerAngles.y;
        }

        // Рассчет угла для поворота
        if (target != Vector3.zero) {
            Vector3 forward = target - transform.position;
            Quaternion targetRotation = Quaternion.LookRotation(forward);
            // Turn rate falls linearly from angleSpeed to angleSpeedFinal over
            // angleSpeedDecreaseTime and then stays there: with 180, 10 and 1.5 s, at 0.75 s it is
            // 180 - 170 * 0.5 = 95 deg/s, about 1.9 degrees per 0.02 s step.
            float angleSpeedk = angleSpeed - (angleSpeed - angleSpeedFinal) * Mathf.Min(Time.time - startTime, angleSpeedDecreaseTime) / angleSpeedDecreaseTime;
            _myRigitbody.MoveRotation(Quaternion.RotateTowards(_myRigitbody.rotation, targetRotation, angleSpeedk * Time.fixedDeltaTime));
        } 

        // время полета
        float duration = Time.fixedDeltaTime;
        // Half a fixed step of compensation is drained per step and added to duration: with 0.1 s
        // and 0.02 s steps, each step accelerates as if 0.03 s had passed, for 10 steps. Only the
        // acceleration uses duration; the move still uses fixedDeltaTime, and MoveTowards never
        // overshoots finalSpeed.
        if (compensateFlightTime > 0) {
            float originalCompensate = compensateFlightTime;
            compensateFlightTime = Mathf.MoveTowards(compensateFlightTime, 0, Time.fixedDeltaTime / 2);
            float compensateTime = originalCompensate - compensateFlightTime;
            duration += compensateTime;
        }

        // рассчет текущей скорости
        speed = Mathf.MoveTowards(speed, finalSpeed, acceleration * duration);
		Vector3 direction = transform.forward * speed;
		
		// PingPong(t, f)/f is a triangle wave from 0 to 1 and back in 2f seconds. Multiplied by
		// the amplitude A, minus A/2, it swings from -A/2 to +A/2 and is added as sideways and
		// vertical velocity along the missile's own axes.
		if (rotateInFlight)
			direction += (
                         transform.right * (horAmplitude * (Mathf.PingPong(Time.time, horFrequency) / horFrequency) - horAmplitude / 2f) 
                         + transform.up *  (verAmplitude * (Mathf.PingPong(Time.time, verFrequency) / verFrequency) - verAmplitude / 2f)
                         );
        
		if (makeAClimb && Time.time - startTime < climbTime)
			direction += transform.up * climbSpeed;
		
        // Если плохо катит - подрываемся
        if (limitSteering) {
        	// DeltaAngle handles wrap-around: a base of 350 and a yaw of 20 give 30 degrees, not
        	// 330.
        	if (Mathf.Abs(Mathf.DeltaAngle(steerBase, transform.eulerAngles.y)) > steeringSector) {
        		Explode(false);
			}
		}
        
		// direction is a velocity, so scaling it by fixedDeltaTime gives the displacement for this
		// step.
		_myRigitbody.MovePosition(_myRigitbody.position + direction * Time.fixedDeltaTime);
		
		
		// Uses enemyTeam, which is 0 for missiles not owned by the local player.
		if( BaseHelipad.IsInsideBaseImmunity(enemyTeam, transform.position) )
		{
			Explode(false);
			return;
		}
		
		
		if(deathTime < Time.time)
		    Explode(false);
	}
	
    void OnCollisionEnter(Collision collision) {
		int layer = collision.gameObject.layer;

        // A hit on the Water layer chooses the splash effect; a hit on the Player layer tells the
        // owner ATGMhitHeli. The struck collider is passed on so its own distance is used for
        // damage.
        Explode(layer == (int)Layer.Water, layer == (int)Layer.Player, collision.collider);
    }

    /// <summary>
    /// Colliders without a Rigidbody are ignored. The owner's own helicopter never triggers a
    /// detonation, other Player layer bodies count as a heli hit, and Cargo bodies detonate without
    /// one.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!detonateWhenNear)
            return;

        if (other.attachedRigidbody != null)
        {
            if (other.attachedRigidbody.gameObject.layer == (int)Layer.Player)
            {
                if (other.attachedRigidbody.transform == owner)
                    return;

                Debug.Log("ATGM: trigger collision with another helo: " + other.attachedRigidbody.gameObject.name); 
                Explode(false, true, other);
            } 
            else if (other.attachedRigidbody.gameObject.layer == (int)Layer.Cargo )
            {
                Debug.Log("ATGM: trigger collision with cargo: " + other.attachedRigidbody.gameObject.name); 
                Explode(false, false, other);
            }
          
        }
    }

    private bool _IsExploded = false;

    /// <summary>
    /// The setter shows or hides the body and turns engine emission on or off; OnEnable sets it to
    /// false to restore a recycled missile.
    /// </summary>
    private bool IsExploded
    {
        get
        {
            return _IsExploded;
        }
        set
        {
            _IsExploded = value;
            
            var status = !_IsExploded;

            body.SetActive(status);
            
            foreach (var emitter in emitters)
            {
                emitter.emit = status;
            }

            foreach (var fx in shuriken)
            {
                fx.enableEmission = status;
            }
        }
    }

    /// <summary>
    /// Second and later calls return at once. Order: hide, spawn the effect, stop the sound, notify
    /// the owner, deal damage, log, paint the effect, schedule the recycle.
    /// </summary>
    void Explode(bool inwater, bool withheli = false, Collider contactCollider = null) {
        if (IsExploded)
		{
			return;
		}

        IsExploded = true;

		GameObject explosionObject = inwater ? waterExplosionPrefab : explosionPrefab;
		// The effect is parented to Helper.EffectsRoot and placed at the missile's position.
		GameObject effect = explosionObject.Spawn(Helper.EffectsRoot, transform.position);

        if (GetComponent<AudioSource>() != null)
		{
			GetComponent<AudioSource>().Stop();
		}

        InformOwnerWeDead(withheli);
        SendExplosionMessage(contactCollider);
        
        // log
        if (PhotonStarter.Ref.LocalPlayerId() == PhotonStarter.Ref.ResolveHeliId(ownerId))
        {
            CombatLog.AddEvent(new CombatLog.ATGMDone());
        }

        PaintExplosionRecursively(effect.transform);

        // The missile object stays active but hidden for LiveAfterExplosionTime seconds before
        // Recycle.
        StartCoroutine(RecycleObject());
    }


    private IEnumerator RecycleObject()
    {
        yield return new WaitForSeconds(LiveAfterExplosionTime);

        gameObject.Recycle();
    }

    /// <summary>
    /// Groups the colliders found within blastRadius by their Rigidbody's object, or by their own
    /// object when they have none, and sends each group one MissileBlastDamage message. Distance is
    /// measured from the blast centre to the nearest bounds point; it is 0 when the centre lies
    /// inside the bounds, and that marks a direct hit.
    /// </summary>
    private void SendExplosionMessage(Collider contactCollider = null) 
    {
        // Shadows the field, so messages carry the resolved heli id rather than the raw instance
        // id.
        int ownerId = PhotonStarter.Ref.ResolveHeliId(this.ownerId);
        
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, blastRadius, blastLayers.value);
        var alreadySendingRigitbodi = new System.Collections.Generic.List<GameObject>();

        for (int hitId = 0; hitId < hitColliders.Length; hitId++) 
        {
            GameObject go = hitColliders[hitId].gameObject;
            if (hitColliders[hitId].attachedRigidbody != null)
            	go = hitColliders[hitId].attachedRigidbody.gameObject;

            if (alreadySendingRigitbodi.Contains(go))
                continue;
            
            alreadySendingRigitbodi.Add(go);
            Collider c = hitColliders[hitId];
            float criticalDistance = Vector3.Distance(c.ClosestPointOnBounds(transform.position), transform.position);
            // The contact collider keeps its own distance; any other first-found collider is
            // replaced by the nearest collider of the same Rigidbody object.
            if(c != contactCollider)
            {
                float distance = criticalDistance;
                
                for( int i = 0, size = hitColliders.Length; i < size; i++)
                {
                    if(hitColliders[i] == hitColliders[hitId]) continue;          
                    if(hitColliders[i].attachedRigidbody != null && hitColliders[i].attachedRigidbody.gameObject == go)
                    {
                        float curDist = Vector3.Distance(hitColliders[i].ClosestPointOnBounds(transform.position), transform.position);
                        if(curDist < distance)
                        {
                            distance = curDist;
                            c = hitColliders[i];
                        }
                    }
                }
                criticalDistance = distance;
            }
            // Linear falloff, cast to int below: blastDamage 20, radius 10 and distance 4 give 20
            // * 0.6 = 12.
            float virtualDistance = blastDamage * (1 - criticalDistance / blastRadius);

            ExplosionData message = new ExplosionData()
            {
                Position = transform.position,
                OriginalDamage = blastDamage,
                DamageRadius = blastRadius,
                Damage = (int)virtualDistance,
                OwnerID = ownerId,
                Source = ExplosionData.ExplosionSource.ATGM,
                DirectHit = criticalDistance == 0
            };

            go.SendMessage("MissileBlastDamage", message, SendMessageOptions.DontRequireReceiver);
        }
		
    }
}
