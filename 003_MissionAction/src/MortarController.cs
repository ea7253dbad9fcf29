/*
 * Drives one mortar attached to a DynamicTurret. Shoot spends a round, turns the mortar toward the
 * target and starts a countdown; Update fires the muzzle effect when that countdown ends, then
 * runs a reload countdown that grows when the crew is injured or after a fast series of shots.
 * Ammo moves with the turret's synced data as a MortarData payload through the received and sent
 * hooks. MortarState wraps a controller and shows state changes to the player only after a random
 * pause, run as a coroutine on that controller. MortarStrikeData places one impact point per
 * mortar inside a circle, times its launch and impact, and sends each mortar as its position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//--------------------------------------------------

[RequireComponent(typeof(DynamicTurret))]
public class MortarController : ModernBehaviour
{
    private static float AimAngle = 60f; // degrees
    private static float AimAngleTan = Mathf.Tan(AimAngle * Mathf.Deg2Rad);

    [SerializeField]
    private int StartingAmmo = 20;
    private int _Ammo;
    /// <summary>
    /// Setting zero or less tells the turret its soldiers dropped to zero, which the log describes
    /// as destroying it. This includes the decrement in Shoot that spends the last round and a
    /// received payload holding 0.
    /// </summary>
    public int Ammo
    {
        get { return _Ammo; }
        private set
        {
            _Ammo = value;
            if (value <= 0)
            {
                Debug.Log("MORTAR: ammo is 0, destroying : " + DynamicTurret.ID());
                DynamicTurret.SoldiersDecreasedExternally(0);
            }
        }
    }

    /// <summary>
    /// With 2 of 3 soldiers inside this is true, which picks the injured ranges for launch delay
    /// and reload.
    /// </summary>
    public bool IsInjured { get { return DynamicTurret.GetSoldiersInside() < DynamicTurret.GetSoldierMax(); } }

    public string OwnerName { get; private set; }
    public int OwnerId { get; private set;}

    public ProjectileExplosion ExplosionPrefab;

    [SerializeField]
    private float MinHitDistance = 50f;
    [SerializeField]
    private float MaxHitDistance = 3000f;

    [Header("Скорость полета снаряда")]
    public float MissileVelocity = 200f;

    [Header("Время пуска снаряда после команды")]
    [SerializeField]
    private float MissileStartTimeMin = 1.0f;
    [SerializeField]
    private float MissileStartTimeMax = 2.0f;
    [SerializeField]
    private float InjuredMissileStartTimeMin = 2.0f;
    [SerializeField]
    private float InjuredMissileStartTimeMax = 3.0f;

    [Header("Максимальная серия выстрелов")]
    [SerializeField]
    private int StrikeSerie = 4;
    [SerializeField]
    private float StrikeSerieMaxPeriod = 7f;
    [SerializeField]
    private float StrikeSerieReload = 5f;

    [Header("Время перезарядки после выстрела")]
    [SerializeField]
    private float ReloadTimeMin = 1.0f;
    [SerializeField]
    private float ReloadTimeMax = 2.0f;
    [SerializeField]
    private float InjuredReloadTimeMin = 4.0f;
    [SerializeField]
    private float InjuredReloadTimeMax = 7.0f;

    [SerializeField]
    private GameObject ShootEffectPrefab;
    [SerializeField]
    /// <summary>
    /// Не хранит эффект на самом деле, используется для определения направления
    /// </summary>
    [Tooltip("Не хранит эффект на самом деле, используется для определения направления")]
    private Transform ShootEffectRoot;

    /// <summary>
    /// Times of recent shots. Each new shot first drops entries older than StrikeSerieMaxPeriod
    /// seconds.
    /// </summary>
    private List<float> LastStrikeSerie = new List<float>();

    /// <summary>
    /// These count down to zero. A positive value means IsShooting or IsReloading.
    /// </summary>
    private float CurrentShootTime;
    private float CurrentReloadTime;

    private DynamicTurret DynamicTurret;

    /// <summary>
    /// Holds the single pending visible-state change, so a new request can cancel the old one.
    /// </summary>
    private Coroutine CurrentStateRoutine = null;

    private void Awake()
    {
        DynamicTurret = GetComponent<DynamicTurret>();
        DynamicTurret.OnTurretDataRecieved += TurretDataRecieved;
        DynamicTurret.OnTurretDataSend += TurretDataSend;
    }

    /// <summary>
    /// Shooting is checked first, so reload only ticks after the shot. The shot fires on the frame
    /// the countdown crosses zero, because IsShooting is checked again after the decrement.
    /// </summary>
    private void Update()
    {
        if (IsShooting)
        {
            CurrentShootTime -= Time.deltaTime;
            if (!IsShooting)
            {
                var shootEffect = ShootEffectPrefab.Spawn(Helper.EffectsRoot, ShootEffectRoot.position, ShootEffectRoot.rotation);
                PaintExplosionRecursively(shootEffect.transform); // вспышка от выстрела нарисует и взрыв
                // The shot is recorded before CalculateReloadTime, so it counts toward the current
                // series.
                WeDidShoot(Time.time);
                CurrentReloadTime = CalculateReloadTime();
            }
        }
        else if (IsReloading)
        {
            CurrentReloadTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// The round is spent when the command is given, not when the delayed effect fires. A second
    /// call overwrites the running countdown.
    /// </summary>
    public void Shoot(float delay, Vector3 strikePosition)
    {
        if (Ammo <= 0)
        {
            Debug.LogError("Can't shoot with mortar " + transform.position + ", ammo is " + Ammo);
            return;
        }

        Ammo--;
        CurrentShootTime = delay;

        // Copies the mortar's own y into the target before LookAt, so the turn is a pure yaw.
        strikePosition.y = transform.position.y;
        transform.LookAt(strikePosition);
    }

    public bool IsShooting { get { return CurrentShootTime > 0f; } }
    public bool IsReloading { get { return CurrentReloadTime > 0f; } }

    #region MortarTargetHandling

    /// <param name="aimPoint"> лежит на плоскости Y = 0</param>
    public int CanReachTarget(Vector2 aimPoint)
    {
        // Uses horizontal distance only. With the defaults, 30 returns -1 (too close), 1000
        // returns 0 and 3500 returns 1 (too far).
        Vector2 thisPoint = transform.position.GetXZ();
        float distanceToAim = Vector2.Distance(thisPoint, aimPoint);
        if (distanceToAim < MinHitDistance)
            return -1;
        else if (distanceToAim > MaxHitDistance)
            return 1;
        else
            return 0;
    }

    /// <param name="currentAimPoint"> лежит на плоскости Y = 0</param>
    /// <returns> есть препятствия - true, иначе false</returns>
    public bool HasObstaclesTo(Vector2 currentAimPoint)
    {
        // Casts a ray from 2 m above the mortar against the terrain layers. Its direction is built
        // by FromXZ from the horizontal offset and distance × tan(60°), and its length is the
        // horizontal distance, so any terrain hit counts as an obstacle.
        Vector3 missileStart = transform.position;
        Vector2 direction = currentAimPoint - missileStart.GetXZ();
        float distance = direction.magnitude;

        var endPoint = direction.FromXZ(distance * AimAngleTan);

        // на высоте двух метров, чтобы не пересекать стандартные маунты миномета
        if (Physics.Raycast(missileStart + 2 * Vector3.up, endPoint, distance, Helper.TerrainLayers))
            return true;

        return false;
    }

    #endregion

    private void TurretDataRecieved(DynamicTurretData turretData)
    {
        // With no mortar payload in the turret data, the mortar starts with StartingAmmo.
        var mortarData = turretData.GetAdditionalData<MortarData>();
        if (mortarData != null)
        {
            Ammo = mortarData.Ammo;
        }
        else
        {
            Ammo = StartingAmmo;
        }
    }

    private void TurretDataSend(DynamicTurretData turretData)
    {
        MortarData mortarData = new MortarData
        {
            Ammo = Ammo
        };

        turretData.SetAdditionalData(mortarData);
    }

    /// <summary>
    /// A node with a ParticleSystem is painted through its Renderer; otherwise a legacy
    /// ParticleRenderer is used if there is one. Children are visited either way, so the whole
    /// effect hierarchy is covered.
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        var particleSystem = tr.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            PaintMaterials(particleSystem.GetComponent<Renderer>());
        }
        else
        {
            var particleRenderer = tr.GetComponent<ParticleRenderer>();
            if (particleRenderer != null)
                PaintMaterials(particleRenderer);
        }

        foreach (Transform subTransform in tr)
        {
            PaintExplosionRecursively(subTransform);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    /// <summary>
    /// The mortar's reaction delay, sampled afresh on each call. MortarStrikeData uses it as the
    /// launch pause.
    /// </summary>
    public float GetMissileStartTime()
    {
        return IsInjured ?
            UnityEngine.Random.Range(InjuredMissileStartTimeMin, InjuredMissileStartTimeMax) :
                UnityEngine.Random.Range(MissileStartTimeMin, MissileStartTimeMax);
    }

    private void WeDidShoot(float atTime)
    {
        // With a 7 s period and shots at 1, 3 and 5, a shot at 8 drops only times below 1, so 1
        // stays and the list becomes 1, 3, 5, 8.
        LastStrikeSerie.RemoveAll(s => s < atTime - StrikeSerieMaxPeriod);
        LastStrikeSerie.Add(atTime);
    }

    private float CalculateReloadTime()
    {
        var result = 0f;

        if (IsInjured)
            result = UnityEngine.Random.Range(InjuredReloadTimeMin, InjuredReloadTimeMax);
        else
            result = UnityEngine.Random.Range(ReloadTimeMin, ReloadTimeMax);

        // In that example the count reaches 4, which meets StrikeSerie, so StrikeSerieReload (5 s)
        // is added to the random reload.
        if (LastStrikeSerie.Count >= StrikeSerie)
            result += StrikeSerieReload;

        return result;
    }

    #region MortarStateChanges

    /// <summary>
    /// Stops any pending change first, so only the newest action runs, after pause seconds. A null
    /// action just waits and clears the handle.
    /// </summary>
    public void CallStateChange(System.Action action, float pause)
    {
        StopStateChange();
        CurrentStateRoutine = StartCoroutine(StateChangeRoutine(action, pause));
    }

    public void StopStateChange()
    {
        if (CurrentStateRoutine != null)
        {
            StopCoroutine(CurrentStateRoutine);
            CurrentStateRoutine = null;
        }
    }

    System.Collections.IEnumerator StateChangeRoutine(System.Action action, float pause)
    {
        yield return new WaitForSeconds(pause);
        if (action != null)
            action();
        // Clears the handle so a later StopStateChange does not target a finished coroutine.
        CurrentStateRoutine = null;
    }

    #endregion

    private void SoldierPositionOwnerUpdate(int ownerID)
    {
        OwnerName = CombatStatistics.GetName(ownerID);
        OwnerId = ownerID;
    }

}

[ProtoBuf.ProtoContract]
public class MortarData
{
    /// <summary>
    /// Protobuf field 1. The value is assigned through the Ammo setter on receive, so its zero
    /// check runs.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public int Ammo = 0;
}

//----------------------------------------------

public class MortarState
{
    /// <summary>
    /// Unknown, Taken, Inactive and OutOfReach mean the mortar is not ours. Every other state
    /// counts as ours in IsOursState.
    /// </summary>
    public enum State
    {
        Unknown, // при любом обновлении
        Taken, // её взял другой пользователь
        Ready,
        DeadZone,
        TooFar,
        Obstacle,
        Shooting,
        Reloading,
        OutOfReach,
        Inactive,
    }

    private State _VisibleState;

    /// <summary>
    /// Starts as an empty delegate, so Invoke needs no null check.
    /// </summary>
    public Action<State> OnVisibleStateChanged = delegate { };

    /// <summary> Видимое состояние не может меняться слишком часто, иначе игрок глазами не успеет уследить - читает </summary>
    public State VisibleState
    {
        get { return _VisibleState; }
        private set
        {
            // Fires the event only on a real change, so repeated sets of the same state stay
            // silent.
            if (_VisibleState != value)
            {
                _VisibleState = value;
                OnVisibleStateChanged.Invoke(value);
            }
        }
    }

    public float Distance; // уже выставлена автоподсчетом
    public bool Taken;

    public MortarController Mortar { get; private set; }
    public State RealState { get; private set; }

    /// <summary> Не обязательно Mortar.Ammo * Taken * (FreshnessTime > TimeNow)* ReadyToShoot и т.д. </summary>
    public bool IsVisiblyOurs { get { return IsOursState(VisibleState); } }
    public bool IsReallyOurs { get { return IsOursState(RealState); } }

    public MortarState(MortarController mortar)
    {
        Mortar = mortar;
        // Cancels any visible-state change already pending on this mortar's coroutine.
        Mortar.StopStateChange();
    }

    static bool IsOursState(State state)
    {
        return state != State.Unknown
                && state != State.Taken
                && state != State.Inactive
                && state != State.OutOfReach;
    }

    /// <summary>
    /// RealState changes at once. VisibleState follows after a random pause between min and max
    /// (0.5–1.5 s by default), unless immediately is set, which updates both and drops the pending
    /// change. Setting the same real state again does not restart the timer.
    /// </summary>
    public void SetState(State state, bool immediately = false, float minUpdateTime = 0.5f, float maxUpdateTime = 1.5f)
    {
        if (immediately)
        {
            Mortar.StopStateChange();
            RealState = VisibleState = state;
        }
        else if (RealState != state)
        {
            RealState = state;
            // The lambda captures this call's state, so the pause always shows the value requested
            // here.
            Mortar.CallStateChange(() => VisibleState = state, UnityEngine.Random.Range(minUpdateTime, maxUpdateTime));
        }
    }

    public void ResetState() { SetState(State.Unknown, immediately: true); }

    public void Clear() { Taken = false; }

    /// <summary>
    /// Requires both, so a mortar the player does not yet see as Ready cannot fire, and neither can
    /// one that only looks Ready.
    /// </summary>
    public bool CanShoot() { return VisibleState == State.Ready && RealState == State.Ready; }
}

//-------------------------------------

[ProtoBuf.ProtoContract]
public class MortarStrikeData
{
    [ProtoBuf.ProtoMember(1)]
    public MortarStrikePoint[] Strikes { get; private set;}
    [ProtoBuf.ProtoMember(2)]
    public int OwnerID = 0;

    public MortarStrikeData(List<MortarController> mortars, float damageRadius, Vector2 center, int ownerID)
    {
        GenerateStrikePoints(mortars, damageRadius, center);
        OwnerID = ownerID;
    }

    public MortarStrikeData() { }

    private void GenerateStrikePoints(List<MortarController> mortars, float damageRadius, Vector2 center)
    {
        int count = mortars.Count;
        Strikes = new MortarStrikePoint[count];

        for (int i = 0; i < count; i++)
        {
            var mortar = mortars[i];

            float angle = UnityEngine.Random.Range(0f, Mathf.Deg2Rad * 360f);
            // The square root spreads points evenly over the disc's area instead of bunching them
            // at the center: a draw of 0.25 gives half the radius.
            float distFromCenter = damageRadius * Mathf.Sqrt(UnityEngine.Random.Range(0f, 1f));

            Vector2 hitPoint = center + distFromCenter * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));

            const float input = 2000f;
            RaycastHit info;

            // Casts downward from a height of 1000 over 2000 units, so it reaches down to y =
            // -1000.
            if (Physics.Raycast(new Vector3(hitPoint.x, input / 2f, hitPoint.y), -Vector3.up, out info, input, Helper.ObstaclesLayers))
            {
                var pause = mortar.GetMissileStartTime();
                var distance = (mortar.transform.position - info.point).magnitude;
                // Example: 1000 m at 200 m/s is 5 s of flight, so a 1.5 s launch pause gives a
                // HitPause of 6.5 s.
                var missileFlight = distance / mortar.MissileVelocity;

                Strikes[i] = new MortarStrikePoint
                {
                    Mortar = mortar,
                    Point = (PBVector3)info.point,
                    CollisionLayer = info.collider.gameObject.layer,
                    LaunchPause = pause,
                    HitPause = pause + missileFlight,
                };
            }
            else
            {
                Debug.LogError("Couldn't raycast mortar strike in point " + hitPoint);
                // A miss still fills the slot with a default point so the array lines up with the
                // mortar list; it keeps its Mortar so that SerializeMortar can identify it.
                Strikes[i] = new MortarStrikePoint
                {
                    Mortar = mortar,
                };
            }
        }
    }

    [ProtoBuf.ProtoContract]
    public class MortarStrikePoint
    {
        [ProtoBuf.ProtoMember(1)]
        public PBVector3 Point = (PBVector3)Vector3.zero;
        [ProtoBuf.ProtoMember(2)]
        public int CollisionLayer = 8; // terrain
        [ProtoBuf.ProtoMember(3)]
        public float LaunchPause = 0f;
        [ProtoBuf.ProtoMember(4)]
        public float HitPause = 0f;

        [ProtoBuf.ProtoIgnore]
        public MortarController Mortar = null;

        /// <summary>
        /// The mortar's world position, sent in place of the controller reference, which protobuf
        /// ignores.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        private PBVector3 MortarID;

        public MortarStrikePoint() { }

        public void SerializeMortar()
        {
            MortarID = (PBVector3)Mortar.transform.position;
        }

        public void DeserializeMortar()
        {
            // Finds the controller again by the received position.
            Mortar = Singleton<MatchLogic>.Instance.MortarsController.GetMortar((Vector3)MortarID);
        }
    }

    private void SerializeIDs()
    {
        foreach (var strikePoint in Strikes)
            strikePoint.SerializeMortar();
    }

    private void DeserializeIDs()
    {
        foreach (var strikePoint in Strikes)
            strikePoint.DeserializeMortar();
    }

    public static byte[] Serialize(MortarStrikeData strikeObject)
    {
        // Needs every strike to have a Mortar set first.
        strikeObject.SerializeIDs();
        return MessageParser.Serialize(strikeObject);
    }

    /// <summary>
    /// Expects a byte array and re-links every strike to its local mortar after parsing.
    /// </summary>
    public static MortarStrikeData Deserialize(object bytesArray)
    {
        var result = MessageParser.Deserialize<MortarStrikeData>((byte[])bytesArray);
        result.DeserializeIDs();
        return result;
    }

    public override string ToString()
    {
        var count = Strikes.Length;
        // Shows the count and the first point, or NONE when the array is empty.
        return count.ToString() + " points, 1st = " + (count > 0 ? ((Vector3)Strikes[0].Point).ToString() : "NONE");
    }
}
