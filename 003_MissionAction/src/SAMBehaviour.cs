/*
 * Flies a pooled guided missile that is mirrored across the network, steers toward its target, can
 * be decoyed by flares, and on detonation sends blast damage to nearby bodies. The launching
 * client calls AirLaunch or GroundLaunch; Start then times the flight, notifies the target and
 * broadcasts a launch table through PopulateMissileToNetwork. Other clients rebuild the same
 * missile from that table with NetworkLaunch. FixedUpdate turns and accelerates the body each
 * physics step and runs the proximity, base-immunity and lifetime checks. Detonation, flare decoys
 * and partial blinding are shared through numbered network messages; Explode runs once per launch
 * before the object is recycled and OnDisable resets it.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// A Rigidbody is required because all movement goes through MoveRotation and MovePosition.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SAMBehaviour : NetworkEntityBehaviour
{
    [Tooltip("Стартовая скорость")]
    public float startingSpeed = 100f;
    /// <summary>
    /// Until this many seconds after Start the missile is not steered; FixedUpdate turns it only
    /// after rotationStartTime.
    /// </summary>
    [Tooltip("Время старта (без поворачиваемости)")]
    public float startPeriod = 0.4f;
    [Tooltip("Крейсерская скорость")]
    public float finalSpeed = 300f;
    /// <summary>
    /// Speed moves toward finalSpeed by this much per second; for example, launch speed 10 reaches
    /// 300 after 2.9 s at 100.
    /// </summary>
    [Tooltip("Акселерация")]
    public float acceleration = 100f;
    [Tooltip("Угловая скорость")]
    public float angleSpeed = 180f;

    /// <summary>
    /// Flares closer than this decoy the missile fully; farther ones only slow its turning to
    /// partialBlindAngleSpeed.
    /// </summary>
    [Tooltip("Дистанция полного ослепления ракеты")]
    public float fullBlindDistance = 400f;
    [Tooltip("Угловая скорость при частичном ослеплении")]
    public float partialBlindAngleSpeed = 10f;

    [Tooltip("Время жизни ракеты")]
    public float lifetime = 10f;
    [Tooltip("Подрыв только при столкновении с чем-либо")]
    public bool detonateOnCollision = true;
    [Tooltip("Дистанция подрыва если столкновение отключено или если выпущены ловушки")]
    public float detonationDistance = 2f;

    [Space(10)]
    [Tooltip("Радиус сферы поражения осколками")]
    public float blastRadius = 10f;
    [Tooltip("Повреждение в центре сферы")]
    public float blastDamage = 20f;
    [Tooltip("Повреждение вертолету в % от жизней, в дальнем радиусе")]
    public float farPercentDamage = 25f;
    [Tooltip("Повреждение вертолету в % от жизней, в ближнем радиусе")]
    public float nearPercentDamage = 35f;
    [Tooltip("Тип взрыва")]
    public ExplosionData.ExplosionSource ExplosionType = ExplosionData.ExplosionSource.Missile;

    /// <summary>
    /// When set, CanBeIRCMSpooked is false and IRCMDeployed returns at once.
    /// </summary>
    [Tooltip("Радарная ли ракета (игнорирует ловушки)")]
    public bool isRadarSAM;
    [Tooltip("Обязательное число критов при попадании")]
    public int blastMandatoryCrits;

    [Space(10)]
    [Tooltip("Взрыв в воздухе")]
    public GameObject explosionPrefab;
    [Tooltip("Всплеск при столкновении с водой")]
    public GameObject waterExplosionPrefab;

    [Space(10)]
    [Tooltip("время, после которого запускается дымление")]
    public float timeTillSmoke;
    [Tooltip("эмиттеры, которые надо остановить при взрыве")]
    public ParticleEmitter[] emitters;
    [Tooltip("шурикены, которые надо остановить при взрыве")]
    public ParticleSystem[] shuriken;
    [Tooltip("тело ракеты, которое надо уничтожить при взрыве")]
    public GameObject body;
    /// <summary>
    /// Kept so OnDisable can stop a pending smoke start on a recycled missile.
    /// </summary>
    private Coroutine delayedSmoking;

    [SerializeField]
    private float LiveAfterExplosionTime = 5f;

    #region private data
    /// <summary>
    /// -1 is the value OnDisable sets; FixedUpdate checks the lifetime only when deathTime is not
    /// -1.
    /// </summary>
    private float deathTime = -1f;
    private float rotationStartTime = -1f;

    private Rigidbody rigidbody;

    /// <summary>
    /// Set by AirLaunch, GroundLaunch or NetworkLaunch, and NetworkLaunch also copies the ground
    /// flag from the table; Start uses them to decide whether this client broadcasts the launch.
    /// </summary>
    private bool launchedFromGround;
    private bool launchedFromAir;
    private bool launchedViaNetwork;

    /// <summary>
    /// A missfired missile ignores its target and heads for missfireTarget with a wobbling drift.
    /// </summary>
    private bool missfire;
    private Vector3 missfireTarget = Vector3.zero;

    private PossibleTarget target;
    private int targetTeam;
    private int ownerTrueId;

    private float launchSpeed = 10f;

    /// <summary>
    /// Ensures MissileUnlocked reaches the target at most once per launch, although several paths
    /// call InformTargetWeLostInterest.
    /// </summary>
    private bool alreadyInformedTargetWeLostInterest;

    /// <summary>
    /// ircmSpooked sends the missile toward ircmPos, while ircmBlinded only lowers its turn rate;
    /// both can also be set from network messages.
    /// </summary>
    private bool ircmBlinded;
    private bool ircmSpooked;
    private Vector3 ircmPos = Vector3.zero;

    private bool _IsExploded;
    private bool startedOnce = false;
    private float speed;
    #endregion

    /// <summary>
    /// Starts large so that the first distance measured within 20 units is stored instead of
    /// triggering detonation.
    /// </summary>
    private float previousDistanceToTarget = 10000f;

    private bool CanBeIRCMSpooked
    {
        get
        {
            return !isRadarSAM;
        }
    }

    /// <summary>
    /// The setter hides the body and stops smoke on explosion, and shows them again when OnEnable
    /// resets it.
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

            bool notExp = !_IsExploded;
            body.SetActive(notExp);
            TurnSmoke(notExp);
        }
    }

    /// <summary>
    /// Runs on every reuse of the pooled object. Unity calls Start only once per instance, so later
    /// launches rerun it through a coroutine.
    /// </summary>
    private void OnEnable()
    {
        IsExploded = false;
        PaintMaterials();

        if (startedOnce)
            StartCoroutine(RestartAfterLaunch());
    }

    private IEnumerator RestartAfterLaunch()
    {
        // Start reads fields set by the launch methods, so it runs one frame after enabling rather
        // than inside OnEnable.
        yield return null;
        Start();
    }

    /// <summary>
    /// Switches the missile's own trail particles to night materials; null arrays are skipped.
    /// </summary>
    private void PaintMaterials()
    {
        if (emitters != null)
        {
            for (int i = 0; i < emitters.Length; i++)
            {
                GunLoader.ChangeToNightMaterial(emitters[i].GetComponent<Renderer>());
            }
        }
        if (shuriken != null)
        {
            for (int i = 0; i < shuriken.Length; i++)
            {
                GunLoader.ChangeToNightMaterial(shuriken[i].GetComponent < Renderer>());
            }
        }
    }

    /// <summary>
    /// Walks the spawned explosion's hierarchy depth-first, repainting a ParticleSystem's renderer,
    /// or else a legacy ParticleRenderer, at each node.
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem exp = tr.GetComponent<ParticleSystem>();
        if (exp != null)
        {
            PaintMaterials(exp.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer rend = tr.GetComponent<ParticleRenderer>();
            if (rend != null)
            {
                PaintMaterials(rend);
            }
        }

        foreach (Transform t in tr)
        {
            PaintExplosionRecursively(t);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        startedOnce = true;
        // launchSpeed is whatever a launch method last set (10 initially), and the current
        // velocity is clamped to it.
        speed = launchSpeed;
        rigidbody.velocity = Vector3.ClampMagnitude(rigidbody.velocity, speed);
        // Lifetime and the steering delay are counted from this Start, so they restart on every
        // reuse.
        deathTime = Time.time + lifetime;
        rotationStartTime = Time.time + startPeriod;

        if (target != null)
        {
            InformTarget();
        }
        // A missfired missile tells the target it lost lock 0.4 s after locking on.
        if (missfire)
        {
            Invoke("InformTargetWeLostInterest", 0.4f);
        }
        // Only the launching side broadcasts: an air launch on this client, or a ground launch on
        // the leading client. Network copies never rebroadcast.
        if (!launchedViaNetwork)
        {
            if (launchedFromAir)
            {
                PopulateMissileToNetwork();
            }
            else if(Battlefield.IsLeading())
            {
                PopulateMissileToNetwork();
            }
        }

        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().Play();
        }

        if(timeTillSmoke > 0f)
        {
            TurnSmoke(false);
            delayedSmoking = StartCoroutine(StartSmokingIn(timeTillSmoke));
        }
    }

    IEnumerator StartSmokingIn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (!IsExploded)
        {
            TurnSmoke(true);
        }
    }

    /// <summary>
    /// On return to the pool, the network entity is discarded and every launch field is reset, so
    /// the next launch starts with no target, missfire or decoy state.
    /// </summary>
    private void OnDisable()
    {
        DiscardEntity();
        if(delayedSmoking != null)
        {
            StopCoroutine(delayedSmoking);
        }

        target = null;
        targetTeam = 0;
        ownerTrueId = 0;
        launchedFromGround = false;
        launchedFromAir = false;
        launchedViaNetwork = false;
        missfire = false;
        missfireTarget = Vector3.zero;
        alreadyInformedTargetWeLostInterest = false;
        ircmSpooked = false;
        ircmBlinded = false;
        speed = 0;
        rotationStartTime = -1;
        deathTime = -1;
        previousDistanceToTarget = 10000f;
    }

    /// <summary>
    /// missfireChance is a probability from 0 to 1; with 0.3, about three launches in ten missfire.
    /// The missfire point lies 2000 units ahead at a random height of 20 to 400.
    /// </summary>
    public void AirLaunch(PossibleTarget targ, int ownId, float missfireChance = 0f, float ownerLaunchSpeed = 10)
    {
        if (missfireChance > 0f)
        {
            float ranNum = UnityEngine.Random.Range(0f, 1f);
            if (missfireChance > ranNum)
            {
                missfire = true;
                missfireTarget = transform.position + transform.forward.normalized * 2000;
                missfireTarget.y = UnityEngine.Random.Range(20f, 400f);
            }
        }

        launchSpeed = ownerLaunchSpeed;
        speed = launchSpeed;

        launchedFromAir = true;
        ownerTrueId = PhotonStarter.Ref.ResolveHeliId(ownId);
        target = targ;
        // targ must not be null, since its team is read here.
        targetTeam = target.GetTeam();

        CreateNetworkEntity();
    }

    /// <summary>
    /// Works like AirLaunch for a ground launcher, except that the owner id is used as given and
    /// the missfire height ranges from 100 to 400.
    /// </summary>
    public void GroundLaunch(PossibleTarget targ, int trueOwnerId, float missfireChance = 0f, float groundLaunchSpeed = 10)
    {
        if (missfireChance > 0f)
        {
            float ranNum = UnityEngine.Random.Range(0f, 1f);
            if (missfireChance > ranNum)
            {
                missfire = true;
                missfireTarget = transform.position + transform.forward.normalized * 2000;
                missfireTarget.y = UnityEngine.Random.Range(100f, 400f);
            }
        }

        launchSpeed = groundLaunchSpeed;
        speed = launchSpeed;

        launchedFromGround = true;
        ownerTrueId = trueOwnerId;
        target = targ;
        targetTeam = target.GetTeam();

        CreateNetworkEntity();
    }

    /// <summary>
    /// Rebuilds a missile from the table sent by PopulateMissileToNetwork: "o" owner, "grnd" ground
    /// flag, "s" speed, "t"/"y" target id and type, "mf" missfire point, "neb" entity id. A missing
    /// "o" or "s" becomes 0, and a missing or zero "mf" means no missfire.
    /// </summary>
    public void NetworkLaunch(Hashtable info)
    {
        launchedViaNetwork = true;
        ownerTrueId = (int)(info["o"] ?? 0);
        launchedFromGround = (bool)info["grnd"];
        launchSpeed = (int)(info["s"] ?? 0);
        speed = launchSpeed;

        int targetid = (int)info["t"];
        int targettype = (int)info["y"];
        target = PossibleTarget.GetTarget(targettype, targetid);
        targetTeam = target.GetTeam();

        Vector3 mfTarg = (Vector3)(info["mf"] ?? Vector3.zero);
        if (mfTarg != Vector3.zero)
        {
            missfire = true;
            missfireTarget = mfTarg;
        }

        RegisterNetworkEntity((int)info["neb"]);

        // For air launches, the owner id must map to a PhotonRemoteHelicopter on this client,
        // because the result is cast and used directly.
        if (!launchedFromGround)
        {
            PhotonRemoteHelicopter me = (PhotonRemoteHelicopter)Battlefield.GetPhotonHelicopter(ownerTrueId);
            me.NetworkAirMissileDeploy();
        }
    }

    public void PopulateMissileToNetwork()
    {
        Hashtable info = new Hashtable();

        // The "(Clone)" suffix is removed so the sent name matches the prefab's name rather than
        // the instance's.
        string missileName = gameObject.name;
        missileName = missileName.Replace("(Clone)", string.Empty);
        info.Add("m", missileName);
        info.Add("p", transform.position);
        info.Add("r", transform.eulerAngles);
        // Speed is sent truncated to int, so 12.7 arrives as 12.
        info.Add("s", (int)launchSpeed);

        if (target != null)
        {
            info.Add("t", target.GetTargetId());
            info.Add("y", target.GetTargetType());
        }
        if (ownerTrueId != 0)
        {
            info.Add("o", ownerTrueId);
        }

        info.Add("grnd", launchedFromGround);
        info.Add("neb", GetNetworkEntityId());

        if (missfire)
        {
            info.Add("mf", missfireTarget);
        }

        PhotonStarter.Ref.SendSAMLaunch(info);
    }

    /// <summary>
    /// The keys match the senders below: 1 is detonation, 2 is the flare position and 3 is partial
    /// blindness. The flags checked here and in the procedures let each one take effect once.
    /// </summary>
    protected override void ReceiveNetworkMessage(Hashtable mes)
    {
        if (mes.ContainsKey(1) && ((bool)mes[1]) == true)
        {
            Explode(false);
        }
        if (mes.ContainsKey(2) && !ircmSpooked)
        {
            Vector3 pos = (Vector3)mes[2];
            IrcmSpookProcedure(pos);
        }
        if (mes.ContainsKey(3) && !ircmBlinded)
        {
            bool blindness = (bool)mes[3];
            IrcmPartiallyBlindedProcedure(blindness);
        }
    }

    protected void NetworkMissileDead()
    {
        Hashtable mes = new Hashtable();
        mes.Add(1, true);
        SendNetworkMessage(mes);
    }

    protected void NetworkMissileSpooked(Vector3 spookPosition)
    {
        Hashtable mes = new Hashtable();
        mes.Add(2, spookPosition);
        SendNetworkMessage(mes);
    }

    protected void NetworkMissilePartiallyBlinded()
    {
        Hashtable mes = new Hashtable();
        mes.Add(3, true);
        SendNetworkMessage(mes);
    }

    /// <summary>
    /// Sent with SendMessage, so targets without a MissileLocked method ignore it.
    /// </summary>
    private void InformTarget()
    {
        if (target != null)
        {
            target.gameObject.SendMessage("MissileLocked", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void InformTargetWeLostInterest()
    {
        if (alreadyInformedTargetWeLostInterest)
        {
            return;
        }
        alreadyInformedTargetWeLostInterest = true;

        if (target != null)
        {
            target.gameObject.SendMessage("MissileUnlocked", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// The chance of being decoyed is 0.6, or 0.8 within 300 units. A decoyed missile within
    /// fullBlindDistance follows the flare and tells other clients; farther away it only turns more
    /// slowly, and that message is sent only the first time.
    /// </summary>
    public void IRCMDeployed(Vector3 ircmLaunch)
    {
        if (!CanBeIRCMSpooked)
        {
            return;
        }

        if (!ircmSpooked)
        {
            float spookChance = 0.6f;
            float distToIrcm = Vector3.Distance(transform.position, ircmLaunch);
            if (distToIrcm < 300f)
            {
                spookChance = 0.8f;
            }

            float spookRandom = UnityEngine.Random.Range(0f, 1f);
            if (spookRandom < spookChance)
            {
                if (distToIrcm < fullBlindDistance)
                {
                    IrcmSpookProcedure(ircmLaunch);
                    NetworkMissileSpooked(ircmLaunch);
                }
                else
                {
                    if (!ircmBlinded)
                    {
                        NetworkMissilePartiallyBlinded();
                    }
                    IrcmPartiallyBlindedProcedure(true);
                }
            }
        }
    }

    private void IrcmSpookProcedure(Vector3 ircmLaunch)
    {
        if (!ircmSpooked)
        {
            ircmSpooked = true;
            // Aims 5000 units past the flare along the line from missile to flare, so after
            // passing the flare the missile keeps the same heading.
            ircmPos = ircmLaunch + (ircmLaunch - transform.position).normalized * 5000f;
            Invoke("InformTargetWeLostInterest", 0.1f);
        }
    }

    private void IrcmPartiallyBlindedProcedure(bool val)
    {
        if (ircmBlinded != val)
        {
            ircmBlinded = val;
        }
    }

    /// <summary>
    /// Does nothing after detonation; the body stays in place until it is recycled.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsExploded)
        {
            return;
        }

        Vector3 manMovement = Vector3.zero;

        if (Time.time > rotationStartTime)
        {
            Quaternion needRot;
            // Heading priority is the missfire point, then the decoy point, then the target's
            // centre. With no target, or a target not on layer 12, the current rotation is kept.
            if (missfire)
            {
                Vector3 toTarg = missfireTarget - transform.position;
                needRot = Quaternion.LookRotation(toTarg);
            }
            else if (ircmSpooked)
            {
                Vector3 toTarg = ircmPos - transform.position;
                needRot = Quaternion.LookRotation(toTarg);
            }
            else if ((target == null) ||
                     (target.gameObject.layer != 12))
            {
                needRot = rigidbody.rotation;
            }
            else
            {
                Vector3 toTarg = target.GetCenterPosition() - transform.position;
                needRot = Quaternion.LookRotation(toTarg);
            }

            // Partial blindness cuts the turn rate (10 against 180 degrees per second by default)
            // unless the missile is already following a flare.
            float angleSpeedNow = ircmSpooked ? 
                (angleSpeed) : (ircmBlinded ? (partialBlindAngleSpeed) : (angleSpeed));
            // RotateTowards caps each step; at 180 degrees per second and a 0.02 s step, the
            // missile turns at most 3.6 degrees.
            rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, needRot, angleSpeedNow * Time.fixedDeltaTime));

            if (missfire)
            {
                // PingPong divided by its period runs from 0 to 1, so the sideways drift spans -80
                // to 20 units per second and the vertical drift -35 to 35, giving an uneven
                // wobble.
                Vector3 rightShakeDir = transform.right * (100 * (Mathf.PingPong(Time.time, 0.8f) / 0.8f) - 80f);
                Vector3 upShakeDir = transform.up * (70 * (Mathf.PingPong(Time.time, 1.2f) / 1.2f) - 35f);
                manMovement = rightShakeDir + upShakeDir;
            }
        }

        speed = Mathf.MoveTowards(speed, finalSpeed, acceleration * Time.fixedDeltaTime);
        Vector3 totalMov = transform.forward * speed;
        if (missfire)
        {
            totalMov += manMovement;
        }
        rigidbody.MovePosition(rigidbody.position + totalMov * Time.fixedDeltaTime);

        // Proximity fuse, run only on the client that decides for this target. Within 20 units the
        // closest distance is tracked, and the missile detonates on the first step where that
        // distance grows, just after closest approach; the dead message is sent before Explode.
        if (ShouldDecideAboutMissile())
        {
            float tgtDist = Vector3.Distance(transform.position, target.GetCenterPosition());
            if (tgtDist < 20)
            {
                if (tgtDist > previousDistanceToTarget)
                {
                    NetworkMissileDead();
                    Explode(false);
                }
                else
                {
                    previousDistanceToTarget = tgtDist;
                }
            }
        }

        // A missile entering the protected base area of the target's team detonates there.
        if (BaseHelipad.IsInsideBaseImmunity(targetTeam, transform.position))
        {
            Explode(false);
        }

        if (deathTime != -1 &&
            deathTime < Time.time)
        {
            Explode(false);
        }
    }

    /// <summary>
    /// True when the target is of type 5 and its id is this client's actor, or of type 6 while this
    /// client is leading. Only that client triggers proximity and trigger detonations and
    /// broadcasts them.
    /// </summary>
    private bool ShouldDecideAboutMissile()
    {
        if (target != null)
        {
            if ((target.GetTargetType() == 5 && target.GetTargetId() == Battlefield.ActorId()) ||
                (target.GetTargetType() == 6 && Battlefield.IsLeading()))
            {
                return true;
            }
        }
        return false;
    }

	private void Update()
    {
        if (IsExploded)
        {
            return;
        }
    }

    /// <summary>
    /// Physical collisions detonate on any client and are also broadcast; water gives the splash
    /// effect.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (!IsExploded)
        {
            int layer = collision.gameObject.layer;
            NetworkMissileDead();
            Explode(layer == Layers.Water);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // A missile with a target ignores triggers on clients that do not decide for it and waits
        // for the network detonation; a missile without a target reacts on every client.
        if (target != null && !ShouldDecideAboutMissile())
        {
            return;
        }
        if (!IsExploded)
        {
            if (other.attachedRigidbody != null)
            {
                // Triggers belonging to the launching helicopter are ignored, so the missile does
                // not detonate on its owner.
                if (PhotonStarter.Ref.ResolveHeliId(other.attachedRigidbody.gameObject.GetInstanceID()) == ownerTrueId)
                {
                    return;
                }
            }
            int layer = other.gameObject.layer;
            NetworkMissileDead();
            Explode(layer == Layers.Water);
        }
    }

    /// <summary>
    /// Both arrays must be non-null here, since they are iterated without a check.
    /// </summary>
    private void TurnSmoke(bool val)
    {
        foreach (var em in emitters)
        {
            em.emit = val;
        }
        foreach (ParticleSystem em in shuriken)
        {
            em.enableEmission = val;
        }
    }

    /// <summary>
    /// Guarded by IsExploded, so the several detonation paths and network echoes run it once per
    /// launch. The order is: hide body and smoke, spawn the effect, stop the sound, release the
    /// target lock, deal damage, repaint, then schedule recycling.
    /// </summary>
    private void Explode(bool inwater)
    {
        if (!IsExploded)
        {
            IsExploded = true;

            GameObject prefab = inwater ? (waterExplosionPrefab) : (explosionPrefab);
            GameObject inst = prefab.Spawn(Helper.EffectsRoot, transform.position, Quaternion.identity);
            if (GetComponent<AudioSource>() != null)
            {
                GetComponent<AudioSource>().Stop();
            }

            InformTargetWeLostInterest();
            SendExplosionMessage();
            PaintExplosionRecursively(inst.transform);
            StartCoroutine(RecycleObject());
        }
    }

    /// <summary>
    /// The object stays for LiveAfterExplosionTime seconds (5 by default) after detonation before
    /// it returns to the pool.
    /// </summary>
    IEnumerator RecycleObject()
    {
        yield return new WaitForSeconds(LiveAfterExplosionTime);
        this.gameObject.Recycle();
    }

    private void SendExplosionMessage()
    {
        // Uses the fixed layer mask 4096, groups colliders by rigidbody and measures from each
        // body's nearest bounds, as in ProjectileExplosion but without a struck-collider case.
        Collider[] hitColliders = Physics.OverlapSphere(this.transform.position, blastRadius, 4096);
        List<GameObject> affectedObjects = new List<GameObject>(hitColliders.Length);

        for(int i=0; i < hitColliders.Length; i++)
        {
            Collider col = hitColliders[i];
            GameObject targetObj = col.gameObject;
            if (col.attachedRigidbody != null)
            {
                targetObj = col.attachedRigidbody.gameObject;
            }

            if (!affectedObjects.Contains(targetObj))
            {
                affectedObjects.Add((targetObj));
                Collider first = col;
                float firstDist = Vector3.Distance(first.ClosestPointOnBounds(transform.position), transform.position);

                for (int hk = 0, hc = hitColliders.Length; hk < hc; hk++)
                {
                    if (hitColliders[hk] == col)
                    {
                        continue; // Исключаем проверку самого объекта, тут ничего не поменяется
                    }
                    if (hitColliders[hk].attachedRigidbody != null && hitColliders[hk].attachedRigidbody.gameObject == targetObj)
                    {
                        float dist = Vector3.Distance(hitColliders[hk].ClosestPointOnBounds(transform.position), transform.position);
                        if (dist < firstDist)
                        {
                            firstDist = dist;
                            first = hitColliders[hk];
                        }
                    }
                }

                float dist2 = firstDist;

                // Damage never drops below 60% of blastDamage inside the sphere; radius 10, damage
                // 20 and distance 5 give 20 × (0.6 + 0.2) = 16.
                float damageDist = blastDamage * (0.6f + 0.4f * (1f - dist2 / blastRadius));

                // Percent damage switches from near to far at 0.62 of the radius, which is 6.2
                // units for radius 10; a body whose bounds contain the centre counts as a direct
                // hit.
                ExplosionData data = new ExplosionData
                {
                    Position = transform.position,
                    OriginalDamage = blastDamage,
                    DamageRadius = blastRadius,
                    Damage = (int)damageDist,
                    DamagePercent = (dist2 < (0.62f * blastRadius)) ? (nearPercentDamage) : (farPercentDamage),
                    OwnerID = ownerTrueId,
                    Source = ExplosionType,
                    ShotFromGround = launchedFromGround,
                    DirectHit = (dist2 == 0)
                };

                if(blastMandatoryCrits > 0)
                {
                    // Crits apply inside half the radius, which is 5 units for radius 10.
                    data.DamageMandatoryCrit = (dist2 < (0.5f * blastRadius)) ? (blastMandatoryCrits) : 0;
                }

                // Objects without a MissileBlastDamage receiver ignore the message.
                targetObj.SendMessage("MissileBlastDamage", data, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
