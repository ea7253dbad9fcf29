/*
 * Runs team mortar turrets and area strikes for helicopter players. Soldiers arriving at a spot
 * are grouped by position. The host spawns a mortar once a group is complete or has waited long
 * enough, and spawn and destroy events keep the mortar lists current. Same-team helicopters that
 * select the strike slot become users: each one gets a distance-sorted list of team mortars, and
 * mortars are dealt out round-robin, with states computed for the local user against the aim
 * point. An aim coroutine grows or shrinks DamageRadius from aim speed, and strikes spawn timed
 * explosions, either from mortars, whose data is also sent over the network, or from generated
 * area patterns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MortarsController : ModernBehaviour
{
    /// <summary>
    /// Indexed by the MASSIVE_STRIKE_* constants; SpawnMassiveStrike falls back to element 0 when
    /// the list is shorter than the requested index.
    /// </summary>
    [Header("Префабы для артиллерийских и авиаударов")]
    public List<ProjectileExplosion> MassiveStrikePrefabs;

    /// <summary>
    /// Each event starts as an empty lambda, so it can be invoked without a null check even when
    /// nothing is subscribed.
    /// </summary>
    public System.Action OnMortarsUpdated = () => { };

    public System.Action OnMassiveStrikeUpdated = () => { };

    /// <summary>
    /// Raised only from the DamageRadius setter, and only when the value actually changes.
    /// </summary>
    public System.Action<float> OnDamageRadiusChanged = (a) => { };

    /// <summary>
    /// The local helicopter while it has the strike slot selected; set in AddPlayer and cleared in
    /// RemovePlayer.
    /// </summary>
    private PhotonHelicopterBase OurUser;
    /// <summary>
    /// Gates the periodic UpdateMortars call; only a forced update runs while this is false.
    /// </summary>
    private bool IsUsingNow;
    /// <summary>
    /// Number of soldiers that make a complete mortar crew, read once in Awake.
    /// </summary>
    private int RequiredAmount;

    /// <summary>
    /// These values index MassiveStrikePrefabs; the MLRS pattern also uses MASSIVE_STRIKE_ARTY_155.
    /// </summary>
    public const int MASSIVE_STRIKE_ARTY_155 = 0;
    public const int MASSIVE_STRIKE_NAPALM = 1;
    public const int MASSIVE_STRIKE_PHOSPHORUS = 2;
    public const int MASSIVE_STRIKE_BOMB500 = 3;

    [Header("Время \"запроса\" обновления состояния мортир")]
    [SerializeField]
    private float MortarsUpdatePeriod = 1f;

    [Header("Время обновления прицела (изменение радиуса)")]
    [SerializeField]
    private float AimUpdatePeriod = 0.2f;

    [Header("Время проверки спавна турели с одним солдатом")]
    [SerializeField]
    private float MortarSpawnCheckPeriod = 10f;

    [SerializeField]
    private float MortarForcedSpawnWaitTime = 10f;

    [Header("Максимальное расстояние доступности мортиры")]
    [SerializeField]
    private float MortarsRadioReachDistance = 2000f;

    [Header("Максимальное количество мортир на человека")]
    [SerializeField]
    private int MaximumMortarsPerPlayer = 6;

    [Header("Размеры зоны поражения")]
    [SerializeField]
    private float MaxRadius = 150f;
    [SerializeField]
    private float MinRadius = 20f;

    [Header("Влияние скорости движения прицела")]
    [SerializeField]
    [Tooltip("Максимальная скорость сдвига без увеличения радиуса, м/с")]
    private float MinimumAimSpeed = 20f;
    [SerializeField]
    [Tooltip("Скорость сдвига, при котором скорость увеличения радиуса максимально")]
    private float MaximumAimSpeed = 200f;

    [Header("Скорость изменения радиуса")]
    [SerializeField]
    [Tooltip("Уменьшение радиуса при отсутствии движения, м/с")]
    private float RadiusDecreaseSpeed = 20f;
    [SerializeField]
    [Tooltip("Минимальное увеличение радиуса, м/с")]
    private float RadiusIncreaseMinSpeed = 10f;
    [SerializeField]
    [Tooltip("Максимальное увеличение радиуса, м/с")]
    private float RadiusIncreaseMaxSpeed = 50f;

    [Header("Время до начала уменьшения радиуса")]
    [SerializeField]
    private float TimeBeforeDecreaseStarts = 2f;

    [SerializeField]
    private float MinimumTimeBeforeDecrease = 0.2f;

    [Header("Время \"получения\" информации по рации")]
    [SerializeField]
    private float RadioDefaultRefreshMin = 0.5f;
    [SerializeField]
    private float RadioDefaultRefreshMax = 1.5f;

    [SerializeField]
    private float RadioShootRefreshMin = 0.1f;
    [SerializeField]
    private float RadioShootRefreshMax = 0.3f;
    
    /// <summary>
    /// Every spawned mortar of any team; only GetMortar searches it.
    /// </summary>
    private List<MortarController> AllMostars = new List<MortarController>(40);
    /// <summary>
    /// Only the local team's mortars, each wrapped in a MortarState; its order gives the column
    /// order of the distance matrix.
    /// </summary>
    public List<MortarState> TeamMortars = new List<MortarState>(20);

    /// <summary>
    /// Same-team helicopters that have the strike slot selected; list order decides who picks first
    /// in each round-robin pass.
    /// </summary>
    private List<PhotonHelicopterBase> CurrentUsers = new List<PhotonHelicopterBase>();
    /// <summary>
    /// Keyed by the exact position reported on arrival; an entry is removed only when TurretSpawned
    /// receives the same key.
    /// </summary>
    private Dictionary<Vector3, DynamicTurretsManager.ArrivedSoldierData> ArrivedSoldiers = new Dictionary<Vector3, DynamicTurretsManager.ArrivedSoldierData>();

    /// <summary>
    /// XZ point of CameraAim.FarAim, refreshed only while AimUpdateCoroutine runs.
    /// </summary>
    private Vector2 CurrentAimPoint = Vector2.zero;

    private float _DamageRadius;
    public float DamageRadius
    {
        get
        {
            return _DamageRadius;
        }
        set
        {
            // The equality check keeps repeated assignments of the same clamped value, such as
            // sitting at MaxRadius, from raising the event every tick.
            if (_DamageRadius != value)
            {
                _DamageRadius = value;
                OnDamageRadiusChanged(_DamageRadius);
            }
        }
    }

    private Coroutine AimUpdateRoutine;
    /// <summary>
    /// Time.time before which the radius may not shrink; movement can only push it later.
    /// </summary>
    private float DecreaseStartTime;

    private DynamicTurretsManager TurretsManager;
    public Vector2 StrikeAimPoint
    {
        get
        {
            return CurrentAimPoint;
        }
    }

    /// <summary>
    /// Awake runs before OnEnable, so TurretsManager is set before OnEnable subscribes to its
    /// events.
    /// </summary>
    private void Awake()
    {
        RequiredAmount = HelicopterLoader.Ref.GetWarriorsInPrefabAmount((int)DynamicTurretsManager.TurretType.Mortar);
        TurretsManager = MatchLogic.Instance.DynamicTurretsManager;
    }

    private void OnEnable()
    {
        // Each subscription here is matched by an unsubscribe in OnDisable so handlers are not
        // added twice across enable cycles.
        MortarHandler.OnSoldierArrived += SoldierArrived;
        TurretsManager.OnTurretSpawned += TurretSpawned;
        TurretsManager.OnTurretDestroyed += TurretDestroyed;
        PhotonHelicopterBase.OnWeaponSwitched += HelicopterWeaponSwitched;

        StartCoroutine(MortarsUpdateRoutine());
        StartCoroutine(SpawnSingleTurretsRoutine());
    }

    private void OnDisable()
    {
        MortarHandler.OnSoldierArrived -= SoldierArrived;
        TurretsManager.OnTurretSpawned -= TurretSpawned;
        TurretsManager.OnTurretDestroyed -= TurretDestroyed;
        PhotonHelicopterBase.OnWeaponSwitched -= HelicopterWeaponSwitched;
    }

    /// <summary>
    /// Groups soldiers by arrival position; for example, three soldiers reporting the same Vector3
    /// share one ArrivedSoldierData and its first arrival's CreationDate.
    /// </summary>
    private void SoldierArrived(MortarHandler soldier, Vector3 position)
    {
        DynamicTurretsManager.ArrivedSoldierData arrivedSoldierData;
        if (!ArrivedSoldiers.TryGetValue(position, out arrivedSoldierData))
        {
            arrivedSoldierData = new DynamicTurretsManager.ArrivedSoldierData();
            ArrivedSoldiers.Add(position, arrivedSoldierData);
        }
        arrivedSoldierData.Soldiers.Add(soldier);

        // Checking right away lets a complete group spawn without waiting for the periodic pass.
        CallTurretSpawnIfNeeded(arrivedSoldierData);
    }

    private void CallTurretSpawnIfNeeded(DynamicTurretsManager.ArrivedSoldierData soldierData)
    {
        // Only the lowest actor id spawns, so exactly one client decides per group.
        if (IsHost)
        {
            // Spawns when the count equals RequiredAmount or the group is older than the wait; for
            // example, with a 10 s wait, a two-soldier group created at 12:00:00 qualifies on the
            // first periodic check after 12:00:10.
            if (soldierData.Soldiers.Count == RequiredAmount || soldierData.CreationDate.AddSeconds(MortarForcedSpawnWaitTime) < DateTime.Now)
            {
                // The spawn position comes from the first soldier's WarriorController destination,
                // not from the dictionary key.
                Vector3 position = soldierData.Soldiers.First().GetComponent<WarriorController>().destination;
                CallTurretSpawn(position, soldierData);
            }
        }
    }

    private void CallTurretSpawn(Vector3 position, DynamicTurretsManager.ArrivedSoldierData soldierData)
    {
        TurretsManager.SpawnTurretLocal(position, soldierData, DynamicTurretsManager.TurretType.Mortar);
    }

    /// <summary>
    /// Mortars of every team go into AllMostars, but only the local team's mortars get a
    /// MortarState for distribution.
    /// </summary>
    private void TurretSpawned(DynamicTurret turret, Vector3 soldiersDestination)
    {
        if (turret.TurretType == DynamicTurretsManager.TurretType.Mortar)
        {
            MortarController mortar = turret.GetComponent<MortarController>();
            AllMostars.Add(mortar);
            if (turret.GetTeam() == PlayerData.CurrentTeam)
            {
                TeamMortars.Add(new MortarState(mortar));
            }

            // A missing key is only logged; nothing else depends on the result.
            if (!ArrivedSoldiers.Remove(soldiersDestination))
            {
                Debug.LogWarning("Couldn't find key to remove from ArrivedSoldiers for turret " + turret.transform.position);
            }
        }
    }

    /// <summary>
    /// Removes the mortar from both lists; the TeamMortars entry is matched by MortarController
    /// reference.
    /// </summary>
    private void TurretDestroyed(DynamicTurret turret)
    {
        if (turret.TurretType == DynamicTurretsManager.TurretType.Mortar)
        {
            MortarController mortar = turret.GetComponent<MortarController>();
            AllMostars.Remove(mortar);
            var mortarSearch = TeamMortars.Find(a => a.Mortar == mortar);
            if (mortarSearch != null)
            {
                TeamMortars.Remove(mortarSearch);
            }
        }
    }

    /// <summary>
    /// Reused buffer; copying the values first lets ArrivedSoldiers change during the spawn pass
    /// without breaking enumeration.
    /// </summary>
    private List<DynamicTurretsManager.ArrivedSoldierData> TempSoldiersList = new List<DynamicTurretsManager.ArrivedSoldierData>();
    private IEnumerator SpawnSingleTurretsRoutine()
    {
        WaitForSeconds pause = new WaitForSeconds(MortarSpawnCheckPeriod);

        while (true)
        {
            TempSoldiersList.Clear();
            foreach (var soldiers in ArrivedSoldiers)
            {
                TempSoldiersList.Add(soldiers.Value);
            }

            foreach (var soldiers in TempSoldiersList)
            {
                CallTurretSpawnIfNeeded(soldiers);
            }

            yield return pause;
        }
    }

    /// <summary>
    /// Any same-team helicopter is registered once; only the local helicopter resets states, runs
    /// an immediate update and starts aim tracking.
    /// </summary>
    private void AddPlayer(PhotonHelicopterBase heli)
    {
        if ((heli.GetTeam() == PlayerData.CurrentTeam) && !CurrentUsers.Contains(heli))
        {
            CurrentUsers.Add(heli);
        }

        // Order matters: states are reset before UpdateMortars so stale Taken or state data from
        // an earlier session is not shown.
        if (heli is PhotonLocalHelicopter)
        {
            IsUsingNow = true;
            OurUser = heli;
            ClearMortarStates();
            UpdateMortars();
            StartAimChecking();
        }
    }

    /// <summary>
    /// The local user leaving forces one last update, since IsUsingNow is already false and a
    /// normal update would return early.
    /// </summary>
    private void RemovePlayer(PhotonHelicopterBase heli)
    {
        if ((heli.GetTeam() == PlayerData.CurrentTeam) && CurrentUsers.Contains(heli))
        {
            CurrentUsers.Remove(heli);
        }

        if (heli == OurUser)
        {
            IsUsingNow = false;
            OurUser = null;
            UpdateMortars(true);
            StopAimChecking();
        }
    }

    /// <summary>
    /// Selecting the Strike slot joins the users; switching to any other weapon leaves.
    /// </summary>
    private void HelicopterWeaponSwitched(PhotonHelicopterBase helicopter, int weaponID)
    {
        if (weaponID == (int)SquadFeatures.AbilitySlot.Strike)
        {
            AddPlayer(helicopter);
        }
        else
        {
            RemovePlayer(helicopter);
        }
    }

    /// <summary>
    /// Rebuilds every team mortar's state: clear, drop dead users, measure distances, distribute,
    /// then notify listeners.
    /// </summary>
    private void UpdateMortars(bool forceUpdate = false)
    {
        if (!IsUsingNow && !forceUpdate)
            return;

        PrepareDistribution();

        int helicoptersCount = CurrentUsers.Count;
        // -1 when the local helicopter is not in CurrentUsers; UpdateOurDistances then skips
        // copying distances.
        int ourIndex = CurrentUsers.IndexOf(OurUser);
        int mortarsCount = TeamMortars.Count;
        // With no users or no mortars, states stay cleared but OnMortarsUpdated still fires.
        if ((helicoptersCount > 0) && (mortarsCount > 0))
        {
            var distances = CreateDistancesMatrix(helicoptersCount, mortarsCount);
            UpdateOurDistances(distances, mortarsCount, ourIndex);
            DistributeMortars(distances, helicoptersCount, ourIndex, mortarsCount);
        }

        OnMortarsUpdated();
    }

    /// <summary>
    /// Clears every Taken flag so distribution starts fresh, then drops null or dead helicopters.
    /// </summary>
    private void PrepareDistribution()
    {
        foreach (var mortar in TeamMortars)
        {
            mortar.Clear();
        }

        // Iterating backward keeps RemoveAt from shifting entries that have not been checked yet.
        for (var heliIndex = CurrentUsers.Count - 1; heliIndex >= 0; heliIndex--)
        {
            var heli = CurrentUsers[heliIndex];
            if ((heli == null) || heli.IsDead())
            {
                CurrentUsers.RemoveAt(heliIndex);
            }
        }
    }

    /// <summary>
    /// Builds one row per user and one column per mortar, then sorts each row by distance; for
    /// example, mortars at 300, 80 and 150 m from user 0 become row 0 ordered 80, 150, 300.
    /// </summary>
    private List<MortarDistance[]> CreateDistancesMatrix(int usersCount, int mortarsCount)
    {
        var distances = new List<MortarDistance[]>(usersCount);
        for (int i = 0; i < usersCount; i++)
        {
            distances.Add(new MortarDistance[mortarsCount]);
        }
        for (int j = 0; j < mortarsCount; j++)
        {
            var mortarState = TeamMortars[j];
            var mortarPos = mortarState.Mortar.transform.position;

            for (var i = 0; i < usersCount; i++)
            {
                // MortarDistance is a struct, so its fields are set through the array element
                // itself.
                distances[i][j].MortarState = mortarState;
                // Distance2DXZ ignores height, so altitude does not affect which mortar is
                // nearest.
                distances[i][j].Distance = CurrentUsers[i].transform.position.Distance2DXZ(mortarPos);
            }
        }

        Comparison<MortarDistance> distanceComparison = (a, b) => a.Distance.CompareTo(b.Distance);
        for (int i = 0; i < usersCount; i++)
        {
            Array.Sort<MortarDistance>(distances[i], distanceComparison);
        }
        return distances;
    }

    /// <summary>
    /// Copies the local user's distances into each MortarState, where UpdateMortarState compares
    /// them with MortarsRadioReachDistance.
    /// </summary>
    private void UpdateOurDistances(List<MortarDistance[]> distances, int mortarsCount, int ourIndex)
    {
        if (ourIndex != -1)
        {
            var ourMortars = distances[ourIndex];
            for (int i = 0; i < mortarsCount; i++)
            {
                ourMortars[i].UpdateOurDistance();
            }
        }
    }

    //Все это делать надо аккуратно.
    //TeamMortars в принципе могут меняться и удаляться со временем, и их кэш (например, словарь по Photon ID) 
    //также необходимо обновлять и контролировать. Та же проблема с Photon ID 
    //И это все проще через ссылку сделать. Со словарем может возникнуть путаница если кто-то попробует удалить его из TeamMortars
    //а забыл о словаре.
    private void DistributeMortars(List<MortarDistance[]> distances, int usersCount, int ourIndex, int mortarsCount)
    {
        // distributedCounter[i] is where user i resumes scanning its sorted row, so already-taken
        // mortars are not rechecked.
        int[] distributedCounter = new int[usersCount];
        int distributedMortars = 0;
        // Mortars beyond this cap still get assigned, but isActive is false for them.
        int mortarsToDistribute = Mathf.Min(mortarsCount, usersCount * MaximumMortarsPerPlayer);

        // Round-robin: in each pass every user takes its nearest untaken mortar. With 2 users, 3
        // mortars and a cap of 1 per player, user 0 and user 1 each get an active mortar, then
        // user 0 takes the third as Inactive.
        while (distributedMortars < mortarsCount)
        {
            for (int i = 0; i < usersCount; i++)
            {
                var heliDistance = distances[i];

                for (int ultimateCounter = distributedCounter[i]; ultimateCounter < mortarsCount; ultimateCounter++)
                {
                    var mortarState = heliDistance[ultimateCounter].MortarState;
                    if (!mortarState.Taken)
                    {
                        distributedMortars++;
                        distributedCounter[i] = ultimateCounter + 1;

                        mortarState.Taken = true;
                        // Mortars taken by other users get only the Taken state; detailed checks
                        // run only for the local user's share.
                        bool isOurs = i == ourIndex;
                        bool isActive = distributedMortars <= mortarsToDistribute;
                        UpdateMortarState(mortarState, isActive, isOurs);
                        break;
                    }
                }

                // Stops mid-pass once every mortar has an owner, so later users in that pass take
                // nothing.
                if (distributedMortars == mortarsCount)
                    break;
            }
        }
    }

    /// <summary>
    /// Chooses a state in order: Inactive beyond the cap, Taken for others, then, for the local
    /// user, OutOfReach, TooClose or TooFar, Obstacle, Shooting, Reloading and Ready.
    /// </summary>
    private void UpdateMortarState(MortarState mortarState, bool isActive, bool isOurs)
    {
        bool isOutOfReach = false;
        MortarState.State state = MortarState.State.Taken;
        float refreshMin = RadioDefaultRefreshMin;
        float refreshMax = RadioDefaultRefreshMax;

        if (isActive)
        {
            if (isOurs)
            {
                bool distanceReachable = mortarState.Distance <= MortarsRadioReachDistance;
                if (distanceReachable)
                {
                    // 0 means the aim point is in range; a negative result maps to TooClose and a
                    // positive one to TooFar.
                    int reachResult = mortarState.Mortar.CanReachTarget(CurrentAimPoint);
                    if (reachResult == 0)
                    {
                        if (mortarState.Mortar.HasObstaclesTo(CurrentAimPoint))
                        {
                            state = MortarState.State.Obstacle;
                        }
                        else if (mortarState.Mortar.IsShooting)
                        {
                            state = MortarState.State.Shooting;
                            refreshMin = RadioShootRefreshMin;
                            refreshMax = RadioShootRefreshMax;
                        }
                        else if (mortarState.Mortar.IsReloading)
                        {
                            state = MortarState.State.Reloading;
                            refreshMin = RadioShootRefreshMin;
                            refreshMax = RadioShootRefreshMax;
                        }
                        else
                        {
                            state = MortarState.State.Ready;
                        }
                    }
                    else
                    {
                        state = reachResult < 0 ? MortarState.State.TooClose : MortarState.State.TooFar;
                    }
                }
                else
                {
                    state = MortarState.State.OutOfReach;
                    isOutOfReach = true;
                }
            }
        }
        else
        {
            state = MortarState.State.Inactive;
        }

        mortarState.SetState(state, isOutOfReach, refreshMin, refreshMax);
    }

    /// <summary>
    /// Resets every team mortar's stored state before the local user starts using them.
    /// </summary>
    private void ClearMortarStates()
    {
        foreach (var mortarState in TeamMortars)
        {
            mortarState.ResetState();
        }
    }

    /// <summary>
    /// Pairs a MortarState with one user's distance to it; the struct is sorted per user without
    /// changing the shared MortarState.
    /// </summary>
    private struct MortarDistance
    {
        public MortarState MortarState;
        public float Distance;

        public void UpdateOurDistance()
        {
            MortarState.Distance = Distance;
        }
    }

    /// <summary>
    /// Waits before the first update; AddPlayer already runs an immediate update when use begins.
    /// </summary>
    private IEnumerator MortarsUpdateRoutine()
    {
        WaitForSeconds pause = new WaitForSeconds(MortarsUpdatePeriod);

        while (true)
        {
            yield return pause;
            UpdateMortars();
        }
    }

    /// <summary>
    /// The radius resets to MaxRadius before the coroutine restarts, and stopping first keeps two
    /// aim coroutines from running at once.
    /// </summary>
    private void StartAimChecking()
    {
        DamageRadius = MaxRadius;
        StopAimChecking();
        AimUpdateRoutine = StartCoroutine(AimUpdateCoroutine());
    }

    private void StopAimChecking()
    {
        if (AimUpdateRoutine != null)
        {
            StopCoroutine(AimUpdateRoutine);
            AimUpdateRoutine = null;
        }
    }

    /// <summary>
    /// Each tick turns aim movement into speed. With the defaults, 22 m in 0.2 s is 110 m/s, giving
    /// factor 0.5, growth of 30 m/s and +6 m, with shrinking delayed at least 1 s. A still aim past
    /// DecreaseStartTime shrinks 4 m per tick, clamped to 20–150.
    /// </summary>
    private IEnumerator AimUpdateCoroutine()
    {
        WaitForSeconds routinePause = new WaitForSeconds(AimUpdatePeriod);

        float currentTime = Time.time;
        CurrentAimPoint = CameraAim.FarAim.GetXZ();
        // Aiming starts at MaxRadius and holds it for TimeBeforeDecreaseStarts before any
        // shrinking.
        DecreaseStartTime = Time.time + TimeBeforeDecreaseStarts;
		while (true)
        {
            float timePassed = Time.time - currentTime;
            currentTime = Time.time;

            Vector2 previousAim = CurrentAimPoint;
            CurrentAimPoint = CameraAim.FarAim.GetXZ();

            float currentRadius = DamageRadius;
            float aimMoveSpeed = (CurrentAimPoint - previousAim).magnitude / timePassed;

            float speedFactor = Mathf.Clamp01((aimMoveSpeed - MinimumAimSpeed) / (MaximumAimSpeed - MinimumAimSpeed));
            if (speedFactor > 0)
            {
                float radiusIncrement = RadiusIncreaseMinSpeed + (RadiusIncreaseMaxSpeed - RadiusIncreaseMinSpeed) * speedFactor;
                currentRadius += radiusIncrement * timePassed;
                float minTime = Mathf.Max(MinimumTimeBeforeDecrease, TimeBeforeDecreaseStarts * speedFactor);
                // Max keeps an already later start time, so a short movement cannot shorten a
                // longer delay.
                DecreaseStartTime = Mathf.Max(DecreaseStartTime, Time.time + minTime);
            }
            else if (DecreaseStartTime <= Time.time)
            {
                currentRadius -= RadiusDecreaseSpeed * timePassed;
            }

            DamageRadius = Mathf.Clamp(currentRadius, MinRadius, MaxRadius);

            yield return routinePause;
        }
    }

    /// <summary>
    /// Requires the local user; refreshes states first so CanShoot reflects the current aim, then
    /// sends the strike before processing it locally.
    /// </summary>
    public void ShootMortarsLocal()
    {
        if (OurUser == null)
        {
            Debug.LogError("Can't shoot mortars - weapon not selected");
            return;
        }

        UpdateMortars();
        List<MortarController> availibleMortars = GetAvailibleMortars();
        if (availibleMortars.Count > 0)
        {
            int ownerID = PhotonStarter.Ref.LocalPlayerId();
            MortarStrikeData strikeData = new MortarStrikeData(availibleMortars, DamageRadius, CurrentAimPoint, ownerID);
            PhotonStarter.Ref.SendMortarStrike(strikeData);
            ProcessMortarsStrike(strikeData);

            // A second refresh lets the fired mortars report their new shooting state right away.
            UpdateMortars();
        }
        else
        {
            Debug.Log("No mortars are ready - can't shoot");
        }
    }

    /// <summary>
    /// Entry point for strikes received from other clients; processes them without sending again.
    /// </summary>
    public void ShootMortarsNetwork(MortarStrikeData strikeData)
    {
        ProcessMortarsStrike(strikeData);
    }

    /// <summary>
    /// Fires every mortar with its launch pause first, then schedules each explosion; a missing
    /// owner helicopter leaves the explosions without an owner.
    /// </summary>
    private void ProcessMortarsStrike(MortarStrikeData mortarStrikeData)
    {
        Debug.Log("Mortar shooting: " + mortarStrikeData);
        foreach (var data in mortarStrikeData.Strikes)
        {
            float launchTime = data.LaunchPause;
            data.Mortar.Shoot(launchTime, data.Point);
        }

        // Get photon helicopter
        PhotonHelicopterBase photonHelicopter = PhotonStarter.Ref.GetHelicopterByID(mortarStrikeData.OwnerID);
        var ownerObject = (photonHelicopter) ? photonHelicopter.gameObject : null;

        foreach (var data in mortarStrikeData.Strikes)
        {
            StartCoroutine(SpawnStrike(data, ownerObject));
        }
    }

    /// <summary>
    /// The prefab is read before the wait, and the explosion spawns after HitPause at the strike
    /// point.
    /// </summary>
    private IEnumerator SpawnStrike(MortarStrikeData.MortarStrikePoint strike, GameObject ownerObject)
    {
        ProjectileExplosion strikePrefab = strike.Mortar.ExplosionPrefab;

        yield return new WaitForSeconds(strike.HitPause);

        ProjectileExplosion explosion = strikePrefab.Spawn(Helper.EffectsRoot, strike.Point);
        if (ownerObject != null)
        {
            // Falls back to 0 as the fire id when the mortar is gone.
            int fireID = (strike.Mortar != null) ? strike.Mortar.OwnerId : 0;
            explosion.ReceiveOwner(ownerObject, true, fireID);
        }
        explosion.StartExplosion(strike.CollisionLayer, null);
    }

    /// <summary>
    /// Collects the mortars whose MortarState reports CanShoot, in TeamMortars order.
    /// </summary>
    private List<MortarController> GetAvailibleMortars()
    {
        List<MortarController> mortars = new List<MortarController>(TeamMortars.Count);

        foreach (var data in TeamMortars)
        {
            if (data.CanShoot())
            {
                mortars.Add(data.Mortar);
            }
        }

        return mortars;
    }

    /// <summary>
    /// One area strike: a prefab index plus timed ground points; the static builders differ in
    /// radius, start delay, spacing and type.
    /// </summary>
    public class MassiveStrikeData
    {
        public int strikeType;
        public List<MassiveStrikePoint> strikePoints;

        /// <summary>
        /// Scatters points around the aim: with 6 shots the sector is 120°, the angle advances by a
        /// random 12°–240° per shot, and each point lies 0.5–50 m out.
        /// </summary>
        public static MassiveStrikeData PerformArtilleryStrike(Vector2 position, int amount)
        {
            MassiveStrikeData result = new MassiveStrikeData();

            result.strikeType = MASSIVE_STRIKE_ARTY_155;

            float maxrange = 50;
            float timeToStart = 9f;
            float timeBetweenStrikes = 0.5f;

            float sectorangle = 360.0f / (amount / 2.0f);
            float rotationangle = UnityEngine.Random.Range(0, sectorangle);
            float currentRotationAngle = rotationangle;

            result.strikePoints = new List<MassiveStrikePoint>();

            float nextStrike = Time.time + timeToStart;
            for (int i = 0; i < amount; i++)
            {
                float r = UnityEngine.Random.Range(0.01f * maxrange, maxrange);

                Vector3 localStrikePos = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f) * Vector3.forward * r
                    + Vector3.up * 1001f;

                RaycastHit ray;
                Vector3 strikePos = new Vector3(position.x, 0.0f, position.y) + localStrikePos;
                Vector3 strikeDest = strikePos - Vector3.up * 2000;
                // Casts 2000 m down from 1001 m above the point to find the ground; a miss is
                // logged and that shot is skipped, so fewer points than amount may be returned.
                if (Physics.Linecast(strikePos, strikeDest, out ray, Helper.GroundLayers))
                {
                    result.strikePoints.Add(new MassiveStrikePoint
                    {
                        explosionPosition = ray.point,
                        explosionTime = nextStrike,
                        collisionLayer = ray.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformArtilleryStrike cant find strike position for strike position " + position);
                }

                currentRotationAngle += UnityEngine.Random.Range(0.1f * sectorangle, 2.0f * sectorangle);
                // Adds 0.5 s between shots and an extra 3 s after every third, so six shots land
                // at +9, 9.5, 10, 13.5, 14 and 14.5 s.
                nextStrike += ((((i + 1) != 1) && ((i + 1) % 3 == 0)) ? 3.0f : 0.0f) + timeBetweenStrikes;
            }

            return result;
        }

        /// <summary>
        /// Same scatter as artillery with an 80 m radius, a 15 s start and a steady 0.4 s spacing;
        /// 12 shots give a 60° sector.
        /// </summary>
        public static MassiveStrikeData PerformMLRSStrike(Vector2 position, int amount)
        {
            MassiveStrikeData result = new MassiveStrikeData();

            result.strikeType = MASSIVE_STRIKE_ARTY_155;

            float maxrange = 80;
            float timeToStart = 15f;
            float timeBetweenStrikes = 0.4f;

            float sectorangle = 360.0f / (amount / 2.0f);
            float rotationangle = UnityEngine.Random.Range(0, sectorangle);
            float currentRotationAngle = rotationangle;

            result.strikePoints = new List<MassiveStrikePoint>();

            float nextStrike = Time.time + timeToStart;
            for (int i = 0; i < amount; i++)
            {
                float r = UnityEngine.Random.Range(0.01f * maxrange, maxrange);

                Vector3 localStrikePos = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f) * Vector3.forward * r
                    + Vector3.up * 1001f;

                RaycastHit ray;
                Vector3 strikePos = new Vector3(position.x, 0.0f, position.y) + localStrikePos;
                Vector3 strikeDest = strikePos - Vector3.up * 2000;
                if (Physics.Linecast(strikePos, strikeDest, out ray, Helper.GroundLayers))
                {
                    result.strikePoints.Add(new MassiveStrikePoint
                    {
                        explosionPosition = ray.point,
                        explosionTime = nextStrike,
                        collisionLayer = ray.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position " + position);
                }

                currentRotationAngle += UnityEngine.Random.Range(0.1f * sectorangle, 2.0f * sectorangle);
                nextStrike += timeBetweenStrikes;
            }

            return result;
        }

        /// <summary>
        /// A 100 m radius with a random 0.12–0.4 s spacing; 4 shots give a 180° sector.
        /// </summary>
        public static MassiveStrikeData PerformBombStrike(Vector2 position, int amount)
        {
            MassiveStrikeData result = new MassiveStrikeData();

            result.strikeType = MASSIVE_STRIKE_BOMB500;

            float maxrange = 100;
            float timeToStart = 15f;
            float timeBetweenStrikes = 0.4f;

            float sectorangle = 360.0f / (amount / 2.0f);
            float rotationangle = UnityEngine.Random.Range(0, sectorangle);
            float currentRotationAngle = rotationangle;

            result.strikePoints = new List<MassiveStrikePoint>();

            float nextStrike = Time.time + timeToStart;
            for (int i = 0; i < amount; i++)
            {
                float r = UnityEngine.Random.Range(0.01f * maxrange, maxrange);

                Vector3 localStrikePos = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f) * Vector3.forward * r
                   + Vector3.up * 1001f;

                RaycastHit ray;
                Vector3 strikePos = new Vector3(position.x, 0.0f, position.y) + localStrikePos;
                Vector3 strikeDest = strikePos - Vector3.up * 2000;
                if (Physics.Linecast(strikePos, strikeDest, out ray, Helper.GroundLayers))
                {
                    result.strikePoints.Add(new MassiveStrikePoint
                    {
                        explosionPosition = ray.point,
                        explosionTime = nextStrike,
                        collisionLayer = ray.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position " + position);
                }

                currentRotationAngle += UnityEngine.Random.Range(0.1f * sectorangle, 2.0f * sectorangle);
                nextStrike += UnityEngine.Random.Range(0.3f * timeBetweenStrikes, timeBetweenStrikes);
            }

            return result;
        }

        /// <summary>
        /// The napalm pattern uses a 70 m radius with the same random spacing as the bomb pattern.
        /// </summary>
        public static MassiveStrikeData PerformNapalmStrike(Vector2 position, int amount)
        {
            MassiveStrikeData result = new MassiveStrikeData();

            result.strikeType = MASSIVE_STRIKE_NAPALM;

            float maxrange = 70;
            float timeToStart = 15f;
            float timeBetweenStrikes = 0.4f;

            float sectorangle = 360.0f / (amount / 2.0f);
            float rotationangle = UnityEngine.Random.Range(0, sectorangle);
            float currentRotationAngle = rotationangle;

            result.strikePoints = new List<MassiveStrikePoint>();

            float nextStrike = Time.time + timeToStart;
            for (int i = 0; i < amount; i++)
            {
                float r = UnityEngine.Random.Range(0.01f * maxrange, maxrange);

                Vector3 localStrikePos = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f) * Vector3.forward * r
                    + Vector3.up * 1001f;

                RaycastHit ray;
                Vector3 strikePos = new Vector3(position.x, 0.0f, position.y) + localStrikePos;
                Vector3 strikeDest = strikePos - Vector3.up * 2000;
                if (Physics.Linecast(strikePos, strikeDest, out ray, Helper.GroundLayers))
                {
                    result.strikePoints.Add(new MassiveStrikePoint
                    {
                        explosionPosition = ray.point,
                        explosionTime = nextStrike,
                        collisionLayer = ray.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position " + position);
                }

                currentRotationAngle += UnityEngine.Random.Range(0.1f * sectorangle, 2.0f * sectorangle);
                nextStrike += UnityEngine.Random.Range(0.3f * timeBetweenStrikes, timeBetweenStrikes);
            }

            return result;
        }

        /// <summary>
        /// Identical to the napalm pattern except for the phosphorus prefab index.
        /// </summary>
        public static MassiveStrikeData PerformNapalmPhosphorusStrike(Vector2 position, int amount)
        {
            MassiveStrikeData result = new MassiveStrikeData();

            result.strikeType = MASSIVE_STRIKE_PHOSPHORUS;

            float maxrange = 70;
            float timeToStart = 15f;
            float timeBetweenStrikes = 0.4f;

            float sectorangle = 360.0f / (amount / 2.0f);
            float rotationangle = UnityEngine.Random.Range(0, sectorangle);
            float currentRotationAngle = rotationangle;

            result.strikePoints = new List<MassiveStrikePoint>();

            float nextStrike = Time.time + timeToStart;
            for (int i = 0; i < amount; i++)
            {
                float r = UnityEngine.Random.Range(0.01f * maxrange, maxrange);

                Vector3 localStrikePos = Quaternion.Euler(0.0f, currentRotationAngle, 0.0f) * Vector3.forward * r
                    + Vector3.up * 1001f;

                RaycastHit ray;
                Vector3 strikePos = new Vector3(position.x, 0.0f, position.y) + localStrikePos;
                Vector3 strikeDest = strikePos - Vector3.up * 2000;
                if (Physics.Linecast(strikePos, strikeDest, out ray, Helper.GroundLayers))
                {
                    result.strikePoints.Add(new MassiveStrikePoint
                    {
                        explosionPosition = ray.point,
                        explosionTime = nextStrike,
                        collisionLayer = ray.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position " + position);
                }

                currentRotationAngle += UnityEngine.Random.Range(0.1f * sectorangle, 2.0f * sectorangle);
                nextStrike += UnityEngine.Random.Range(0.3f * timeBetweenStrikes, timeBetweenStrikes);
            }

            return result;
        }
    }

    /// <summary>
    /// Times are absolute Time.time values; SpawnMassiveStrike converts them back into waits.
    /// </summary>
    public class MassiveStrikePoint
    {
        public Vector3 explosionPosition;
        public float explosionTime;
        public int collisionLayer;

        public MassiveStrikePoint() { }
        public MassiveStrikePoint(Vector3 where, float when, int layer)
        {
            explosionPosition = where;
            explosionTime = when;
            collisionLayer = layer;
        }
    }

    /// <summary>
    /// Maps the ability to a strike builder; None is logged as an error and unknown values do
    /// nothing.
    /// </summary>
    public void LaunchStrike(SquadFeatures.StrikeAbility strikeType)
    {
        switch (strikeType)
        {
            case SquadFeatures.StrikeAbility.None:
                Debug.LogError("LaunchStrike: Trying to launch None strike!");
                break;
            case SquadFeatures.StrikeAbility.ArtyStrike:
                Launch155mmStrike();
                break;
            case SquadFeatures.StrikeAbility.GradStrike:
                LaunchGradStrike();
                break;
            case SquadFeatures.StrikeAbility.BombStrike:
                LaunchBombStrike();
                break;
            case SquadFeatures.StrikeAbility.NapalmStrike:
                LaunchNapalmStrike();
                break;
            case SquadFeatures.StrikeAbility.NapalmPhosphorusStrike:
                LaunchNapalmPhosphorusStrike();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// This path sends nothing through PhotonStarter; it only schedules explosions on this client
    /// at CurrentAimPoint.
    /// </summary>
    public void LaunchGradStrike()
    {
        MassiveStrikeData massiveStrikeData = MassiveStrikeData.PerformMLRSStrike(CurrentAimPoint, 12);
        ProcessMassiveStrike(massiveStrikeData);
    }

    public void Launch155mmStrike()
    {
        MassiveStrikeData massiveStrikeData = MassiveStrikeData.PerformArtilleryStrike(CurrentAimPoint, 6);
        ProcessMassiveStrike(massiveStrikeData);
    }

    public void LaunchBombStrike()
    {
        MassiveStrikeData massiveStrikeData = MassiveStrikeData.PerformBombStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(massiveStrikeData);
    }

    public void LaunchNapalmStrike()
    {
        MassiveStrikeData massiveStrikeData = MassiveStrikeData.PerformNapalmStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(massiveStrikeData);
    }

    public void LaunchNapalmPhosphorusStrike()
    {
        MassiveStrikeData massiveStrikeData = MassiveStrikeData.PerformNapalmPhosphorusStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(massiveStrikeData);
    }

    /// <summary>
    /// Runs the strike as a coroutine so each point can wait for its time.
    /// </summary>
    private void ProcessMassiveStrike(MassiveStrikeData massiveStrike)
    {
        StartCoroutine(SpawnMassiveStrike(massiveStrike));
    }

    /// <summary>
    /// Consumes points from the front of the list; the builders add times in ascending order, and
    /// an already passed time gives a non-positive wait.
    /// </summary>
    private IEnumerator SpawnMassiveStrike(MassiveStrikeData massiveStrike)
    {
        ProjectileExplosion strikePrefab;
        if (MassiveStrikePrefabs.Count <= massiveStrike.strikeType)
        {
            strikePrefab = MassiveStrikePrefabs[0];
        }
        else
        {
            strikePrefab = MassiveStrikePrefabs[massiveStrike.strikeType];
        }

        Debug.Log("Spawning massive strike of type " + massiveStrike.strikeType + " total " + massiveStrike.strikePoints.Count + " strikepooints");
        while(massiveStrike.strikePoints.Count > 0)
        {
            var nextStrike = massiveStrike.strikePoints.First();
            Debug.Log("Next strike in " + (nextStrike.explosionTime - Time.time));

            yield return new WaitForSeconds(nextStrike.explosionTime - Time.time);
            Debug.Log("Spawning strike!");
            ProjectileExplosion explosion = strikePrefab.Spawn(Helper.EffectsRoot, nextStrike.explosionPosition);
            // Massive-strike explosions get no ReceiveOwner call, unlike mortar strikes.
            explosion.StartExplosion(nextStrike.collisionLayer, null);

            massiveStrike.strikePoints.Remove(nextStrike);
        }
        Debug.Log("Massive strike done!");
    }

    /// <summary>
    /// Finds a mortar by position using Unity's Vector3 equality, which allows a tiny tolerance; it
    /// returns null with a warning when nothing matches.
    /// </summary>
    public MortarController GetMortar(Vector3 turretPosition)
    {
        foreach(MortarController mortar in AllMostars)
        {
            if(mortar.transform.position == turretPosition)
            {
                return mortar;
            }
        }

        Debug.LogWarning("Couldn't find mortar on position: " + turretPosition);
        return null;
    }

    /// <summary>
    /// The client with the lowest actor id acts as host for turret spawning.
    /// </summary>
    private bool IsHost
    {
        get
        {
            return PhotonStarter.Ref.IsLowestActorId();
        }
    }
}
