/*
 * Tracks every mortar turret on the field and spawns new ones. On the host, a turret is placed
 * once enough soldiers have gathered at a spot or once a group has waited long enough. For the
 * local player's team, it hands mortars out among the team's helicopters that have the mortar
 * weapon selected, so each pilot gets the nearest free ones up to a per-player cap. For the local
 * pilot it also works out each mortar's firing state and grows or shrinks the aim's damage radius.
 * It fires mortar strikes, sending them over the network and replaying strikes received from
 * others. It also schedules the larger timed artillery, rocket, bomb and napalm strikes around the
 * aim point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;

public class MortarsController : ModernBehaviour
{
    /// <summary>
    /// Raised after each pass of UpdateMortars, even when nothing could be handed out; listeners
    /// then read TeamMortars.
    /// </summary>
    public event Action OnMortarsUpdated = () => { };
    /// <summary>
    /// Unlike the other two, this is a plain public delegate field, so outside code may assign it
    /// as well as subscribe to it; it is never invoked here.
    /// </summary>
    public Action OnMassiveStrikeUpdated = () => { };
    /// <summary>
    /// Raised by the DamageRadius setter, and only when the value actually changes.
    /// </summary>
    public event Action<float> OnDamageRadiusChanged = a => { };

    /// <summary>
    /// Indexes into MassiveStrikePrefabs, chosen by the strike generators below; SpawnMassiveStrike
    /// falls back to index 0 when an index has no prefab.
    /// </summary>
    public const int MASSIVE_STRIKE_ARTY_155 = 0;
    public const int MASSIVE_STRIKE_NAPALM = 1;
    public const int MASSIVE_STRIKE_PHOSPHORUS = 2;
    public const int MASSIVE_STRIKE_BOMB500 = 3;

    [Header("Время \"запроса\" обновления состояния мортир")]
    [SerializeField] private float MortarsUpdatePeriod = 1f;
    [Header("Время обновления прицела (изменение радиуса)")]
    [SerializeField] private float AimUpdatePeriod = 0.2f;
    [Header("Время проверки спавна турели с одним солдатом")]
    [SerializeField] private float MortarSpawnCheckPeriod = 10f;
    /// <summary>
    /// Seconds after a soldier group's CreationDate when the host spawns a mortar even though fewer
    /// than RequiredAmount soldiers arrived.
    /// </summary>
    [SerializeField] private float MortarForcedSpawnWaitTime = 10f;
    [Header("Максимальное расстояние доступности мортиры")]
    [SerializeField] private float MortarsRadioReachDistance = 2000f;
    [Header("Максимальное количество мортир на человека")]
    [SerializeField] private int MaximumMortarsPerPlayer = 6;
    [Header("Префабы для артиллерийских и авиаударов")]
    public List<ProjectileExplosion> MassiveStrikePrefabs;

    [Header("Размеры зоны поражения")]
    [SerializeField] private float MaxRadius = 150f;
    [SerializeField] private float MinRadius = 20f;
    
    [Header("Влияние скорости движения прицела")]
    [SerializeField, Tooltip("Максимальная скорость сдвига без увеличения радиуса, м/с")] private float MinimumAimSpeed = 20f;
    [SerializeField, Tooltip("Скорость сдвига, при котором скорость увеличения радиуса максимально")] private float MaximumAimSpeed = 200f;
    
    [Header("Скорость изменения радиуса")]
    [SerializeField, Tooltip("Уменьшение радиуса при отсутствии движения, м/с")] private float RadiusDecreaseSpeed = 20f;
    [SerializeField, Tooltip("Минимальное увеличение радиуса, м/с")] private float RadiusIncreaseMinSpeed = 10f;
    [SerializeField, Tooltip("Максимальное увеличение радиуса, м/с")] private float RadiusIncreaseMaxSpeed = 50f;
    [Header("Время до начала уменьшения радиуса")]
    [SerializeField] private float TimeBeforeDecreaseStarts = 2f;
    [SerializeField] private float MinimumTimeBeforeDecrease = 0.2f;
    
    [Header("Время \"получения\" информации по рации")]
    [SerializeField] private float RadioDefaultRefreshMin = .5f;
    [SerializeField] private float RadioDefaultRefreshMax = 1.5f;
    [SerializeField] private float RadioShootRefreshMin = 0.1f;
    [SerializeField] private float RadioShootRefreshMax = .3f;

    /// <summary>
    /// Controllers of mortars from every team, used by GetMortar; TeamMortars holds only the local
    /// team's mortars.
    /// </summary>
    private List<MortarController> AllMostars = new List<MortarController>(40);
    public List<MortarState> TeamMortars = new List<MortarState>(20);
    /// <summary>
    /// Helicopters of the local team that currently have the mortar weapon selected; dead or
    /// destroyed entries are pruned in PrepareDistribution.
    /// </summary>
    private List<PhotonHelicopterBase> CurrentUsers = new List<PhotonHelicopterBase>();
    /// <summary>
    /// The local helicopter while it has mortars selected, otherwise null; its index in
    /// CurrentUsers marks which hand-outs count as ours.
    /// </summary>
    private PhotonHelicopterBase OurUser = null;
    private bool IsUsingNow = false;

    /// <summary>
    /// Soldier groups waiting for a turret, keyed by the exact arrival position; an entry is
    /// removed when the matching turret spawns.
    /// </summary>
    private Dictionary<Vector3, DynamicTurretsManager.ArrivedSoldierData> ArrivedSoldiers = new Dictionary<Vector3, DynamicTurretsManager.ArrivedSoldierData>();
    private List<DynamicTurretsManager.ArrivedSoldierData> TempSoldiersList = new List<DynamicTurretsManager.ArrivedSoldierData>();
    /// <summary>
    /// Aim point on the ground plane, taken from CameraAim.FarAim as (x, z); the target for reach
    /// checks, mortar strikes and massive strikes.
    /// </summary>
    private Vector2 CurrentAimPoint = Vector2.zero;
    private float _DamageRadius;
    public float DamageRadius
    {
        get => _DamageRadius;
        set
        {
            if (_DamageRadius != value)
            {
                _DamageRadius = value;
                OnDamageRadiusChanged(_DamageRadius);
            }
        }
    }

    /// <summary>
    /// How many mortar soldiers the helicopter prefab carries; a group of exactly this many makes
    /// the host spawn a turret at once.
    /// </summary>
    int RequiredAmount;
    private Coroutine AimUpdateRoutine = null;

    /// <summary>
    /// Time.time at which the radius may start shrinking again; only moved later while the aim is
    /// moving fast.
    /// </summary>
    private float DecreaseStartTime;
    private DynamicTurretsManager TurretsManager;

    public Vector2 StrikeAimPoint => CurrentAimPoint;

    private void Awake()
    {
        // Awake caches both singletons, and OnEnable relies on TurretsManager to subscribe, so it
        // must already be set when the component is enabled.
        RequiredAmount = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount((int) WarriorTypes_Deprecated.Mortar);
        TurretsManager = JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager;
    }

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so enabling the component
        // again does not double the handlers.
        MortarHandler.OnSoldierArrived += SoldierArrived;
        TurretsManager.OnTurretSpawned += TurretSpawned;
        TurretsManager.OnTurretDestroyed += TurretDestroyed;
        PhotonHelicopterBase.OnWeaponSwitched += HelicopterWeaponSwitched;
        // Both loops run until they are stopped from outside, and OnDisable does not stop them.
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
    
    private void SoldierArrived(MortarHandler soldier, Vector3 position)
    {
        // Soldiers who report the same position go into the same group; a slightly different
        // position starts a separate group.
        if (!ArrivedSoldiers.TryGetValue(position, out var data))
        {
            data = new DynamicTurretsManager.ArrivedSoldierData();
            ArrivedSoldiers.Add(position, data);
        }
        
        data.Soldiers.Add(soldier);
        // Checked on each arrival so that a full group spawns at once, without waiting for the
        // periodic check.
        CallTurretSpawnIfNeeded(data);
    }

    private void CallTurretSpawnIfNeeded(DynamicTurretsManager.ArrivedSoldierData soldierData)
    {
        // Only the client with the lowest actor id spawns turrets; the other clients just keep
        // groups until TurretSpawned removes them.
        if (!IsHost) return;
        // Example with the defaults: if RequiredAmount is 3, a third soldier spawns the turret at
        // once, while a group of 2 waits until CreationDate plus 10 s has passed and then spawns
        // when SpawnSingleTurretsRoutine next checks it.
        if (soldierData.Soldiers.Count == RequiredAmount || soldierData.CreationDate.AddSeconds(MortarForcedSpawnWaitTime) < DateTime.Now)
        {
            // The turret goes at the first soldier's WarriorController destination, not at the
            // dictionary key.
            Vector3 position = soldierData.Soldiers.First().GetComponent<WarriorController>().destination;
            CallTurretSpawn(position, soldierData);
        }
    }

    private void CallTurretSpawn(Vector3 position, DynamicTurretsManager.ArrivedSoldierData soldierData)
    {
        TurretsManager.SpawnTurretLocal(position, soldierData, DynamicTurretsManager.TurretType.Mortar);
    }
    
    private void TurretSpawned(DynamicTurret turret, Vector3 soldiersDestination)
    {
        // TurretSpawned and TurretDestroyed see every dynamic turret, so other turret types are
        // filtered out here.
        if (turret.TurretType != DynamicTurretsManager.TurretType.Mortar) return;
        var mortarController = turret.GetComponent<MortarController>();
        AllMostars.Add(mortarController);
        
        // Only the local team's mortars get a MortarState, so only they take part in distribution
        // and firing.
        if (turret.GetTeam() == PlayerData.CurrentTeam) TeamMortars.Add(new MortarState(mortarController));
        // Removing by the soldiers' destination frees the group entry, and a later arrival at that
        // spot then starts a fresh group.
        if (!ArrivedSoldiers.Remove(soldiersDestination))
        {
            Debug.LogWarning($"Couldn't find key to remove from ArrivedSoldiers for turret {turret.transform.position}");
        }
    }
    
    private void TurretDestroyed(DynamicTurret turret)
    {
        // A mortar of another team is removed from AllMostars only; Find returns null for it, so
        // TeamMortars is left unchanged.
        if (turret.TurretType != DynamicTurretsManager.TurretType.Mortar) return;
        var mortar = turret.GetComponent<MortarController>();
        AllMostars.Remove(mortar);
        var mortarState = TeamMortars.Find(a => a.Mortar == mortar);
        if (mortarState != null) TeamMortars.Remove(mortarState);
    }

    private IEnumerator SpawnSingleTurretsRoutine()
    {
        // With the default 10 s period, a group that never fills up spawns on the first check
        // after its wait time ends, so it may wait nearly twice MortarForcedSpawnWaitTime.
        WaitForSeconds pause = new WaitForSeconds(MortarSpawnCheckPeriod);
        while (true)
        {
            //Копируем в отдельный список, так как в CallTurretSpawnIfNeeded в основном словаре могут меняться элементы
            TempSoldiersList.Clear();
            foreach (var soldierData in ArrivedSoldiers)
            {
                TempSoldiersList.Add(soldierData.Value);
            }
            
            // Iterating the copy lets a spawn remove its group from ArrivedSoldiers during the
            // loop without breaking enumeration of the dictionary.
            foreach (var soldierData in TempSoldiersList)
            {
                CallTurretSpawnIfNeeded(soldierData);
            }
            yield return pause;
        }
    }

    private void AddPlayer(PhotonHelicopterBase heli)
    {
        // Teammates are added only once, whatever their weapon events.
        if (heli.GetTeam() == PlayerData.CurrentTeam && !CurrentUsers.Contains(heli))
        {
            CurrentUsers.Add(heli);
        }
        // The local helicopter is handled whatever team check passed above; it clears the previous
        // states, recomputes at once and restarts the aim radius from MaxRadius.
        if (heli is PhotonLocalHelicopter)
        {
            IsUsingNow = true;
            OurUser = heli;
            ClearMortarStates();
            UpdateMortars();
            StartAimChecking();
        }
    }

    private void RemovePlayer(PhotonHelicopterBase heli)
    {
        if (heli.GetTeam() == PlayerData.CurrentTeam && CurrentUsers.Contains(heli))
        {
            CurrentUsers.Remove(heli);
        }

        // When the local pilot switches away, the forced update below recomputes every state with
        // no own index, so the team's mortars end up Taken or Inactive and listeners are notified.
        if (heli == OurUser)
        {
            IsUsingNow = false;
            OurUser = null;
            UpdateMortars(true);
            StopAimChecking();
        }
    }

    private void HelicopterWeaponSwitched(PhotonHelicopterBase helicopter, int weaponID)
    {
        // Any weapon other than the mortar counts as leaving, so switching between two other
        // weapons calls RemovePlayer again, which does nothing for a helicopter not in the list.
        if (weaponID == PhotonLauncher.WEAPON_MORTAR) AddPlayer(helicopter);
        else RemovePlayer(helicopter);
    }

    private void UpdateMortars(bool forceUpdate = false)
    {
        // The periodic routine runs all the time, but it recomputes only while the local pilot has
        // mortars selected, unless the call forces it.
        if (!IsUsingNow && !forceUpdate) return;

        //Создаём для каждого игрока ссылки для получения расстояний
        PrepareDistribution();
        int UsersCount = CurrentUsers.Count;
        //Индекс нашего вертолёта в списке пользователей
        int OurUserIndex = CurrentUsers.IndexOf(OurUser);
        int MortarsCount = TeamMortars.Count;
        // With no users or no mortars, the states stay cleared by PrepareDistribution and
        // listeners are still notified below.
        if (UsersCount > 0 && MortarsCount > 0)
        {
            //Создаём список ссылок для распределения мортир
            var distances = CreateDistancesMatrix(UsersCount, MortarsCount);
            UpdateOurDistances(distances, MortarsCount, OurUserIndex);
            
            DistributeMortars(distances, UsersCount, OurUserIndex, MortarsCount);
        }

        OnMortarsUpdated();
    }

    private void PrepareDistribution()
    {
        //Обнуляем мортиры команды
        foreach (var mortarState in TeamMortars)
            mortarState.Clear();
        
        //Удаляем ссылки на убитых игроков
        for (int i = CurrentUsers.Count - 1; i >= 0 ; i--)
        {
            var user = CurrentUsers[i];
            // The null check also catches destroyed Unity objects, since their equality with null
            // holds.
            if (user == null || user.IsDead())
            {
                CurrentUsers.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Row entries for the distance matrix; MortarState is a shared reference, so marking it Taken
    /// through one player's row is visible in all rows.
    /// </summary>
    private struct MortarDistance
    {
        public MortarState MortarState;
        public float Distance;
        
        /// <summary>
        /// Copies this row's distance into the shared state; only the local user's row does this,
        /// so MortarState.Distance is always our own distance.
        /// </summary>
        public void UpdateOurDistance() => MortarState.Distance = Distance;
    }

    /// <summary>
    /// Builds one row per user, each row holding all mortars sorted nearest first for that user;
    /// for example, two users and three mortars give two rows of three, each in that user's own
    /// order.
    /// </summary>
    private List<MortarDistance[]> CreateDistancesMatrix(int usersCount, int mortarsCount)
    {
        List<MortarDistance[]> distances = new List<MortarDistance[]>(usersCount);
        for (int i = 0; i < usersCount; i++)
        {
            distances.Add(new MortarDistance[mortarsCount]);
        }
        
        //Задаём точное расстояние для каждого игрока
        for (int j = 0; j < mortarsCount; j++)
        {
            var mortarState = TeamMortars[j];
            var mortarPoint = mortarState.Mortar.transform.position;
            for (int i = 0; i < usersCount; i++)
            {
                distances[i][j].MortarState = mortarState;
                // Distance2DXZ is called from the user's position to the mortar's position.
                distances[i][j].Distance = CurrentUsers[i].transform.position.Distance2DXZ(mortarPoint);
            }
        }
        
        //Отсортируем дистанции для каждого игрока
        Comparison<MortarDistance> comparison = (a, b) => a.Distance.CompareTo(b.Distance);
        for (int i = 0; i < usersCount; i++)
        {
            // Sorting is done per row; after it, column j no longer means the same mortar in
            // different rows.
            Array.Sort(distances[i], comparison);
        }
        
        return distances;
    }

    /// <summary>
    /// Runs over our row after sorting, so every team mortar gets our distance, which
    /// UpdateMortarState compares with MortarsRadioReachDistance.
    /// </summary>
    private void UpdateOurDistances(List<MortarDistance[]> distances, int mortarsCount, int ourIndex)
    {
        //Обновим наши дистанции
        if (ourIndex != -1)
        {
            var ourDistances = distances[ourIndex];
            for (int i = 0; i < mortarsCount; i++)
            {
                ourDistances[i].UpdateOurDistance();
            }
        }
    }

    /// <summary>
    /// Hands out mortars round-robin: in each round every user in list order takes its nearest
    /// untaken mortar. Example: users A and B, A's order m1, m2, m3, B's order m1, m3, m2. A takes
    /// m1, B skips taken m1 and takes m3, then A takes m2. The loop ends only when every mortar is
    /// taken.
    /// </summary>
    private void DistributeMortars(List<MortarDistance[]> distances, int usersCount, int ourIndex, int mortarsCount)
    {
        //Храним для каждого игрока информацию о том, какая мортира по очереди будет взята
        int[] distributionIndexes = new int[usersCount];

        int distributed = 0;
        // Example: 2 users with a cap of 6 and 15 mortars give 12; the 13th to 15th hand-outs are
        // still marked taken but become Inactive.
        int maxDistributed = Mathf.Min(mortarsCount, usersCount * MaximumMortarsPerPlayer);
        // Ends because each round at least the first user finds a free mortar while any remain:
        // every row lists all mortars.
        while (distributed < mortarsCount)
        {
            for (int userIndex = 0; userIndex < usersCount; userIndex++)
            {
                var userDistances = distances[userIndex];
                // Starting from the saved index skips entries this user already took or passed;
                // anything passed was already taken, and taken mortars are never freed within one
                // distribution.
                for (int j = distributionIndexes[userIndex]; j < mortarsCount; j++)
                {
                    MortarState mortarState = userDistances[j].MortarState;
                    if (!mortarState.Taken)
                    {
                        distributed++;
                        distributionIndexes[userIndex] = j + 1;
                        mortarState.Taken = true;
                        bool isOurs = userIndex == ourIndex;
                        bool isActive = distributed <= maxDistributed;
                        UpdateMortarState(mortarState, isActive, isOurs);
                        break;
                    }
                }
                // Stops partway through a round once all are handed out, so later users in that
                // round take nothing.
                if (distributed == mortarsCount) break;
            }
        }
    }

    /// <summary>
    /// Works out one mortar's state from its hand-out. Inactive beyond the cap. Taken when it
    /// belongs to another user. For our mortars, the checks run in this order: radio reach, then
    /// target reach, then obstacles, then shooting or reloading.
    /// </summary>
    private void UpdateMortarState(MortarState mortarState, bool isActive, bool isOurs)
    {
        bool outOfReach = false;
        MortarState.State state = MortarState.State.Taken;
        float minRefreshTime = RadioDefaultRefreshMin;
        float maxRefreshTime = RadioDefaultRefreshMax;
        // Active mortars of other users keep the Taken state and the default refresh window.
        if (isActive)
        {
            //Полчаем данные по рации - только о наших мортирах в зоне досягаемости
            if (isOurs)
            {
                if(mortarState.Distance <= MortarsRadioReachDistance)
                {
                    // CanReachTarget returns 0 when the aim point is in range; a negative value
                    // means too close and a positive one too far.
                    int reachable = mortarState.Mortar.CanReachTarget(CurrentAimPoint);
                    if (reachable == 0)
                    {
                        if (mortarState.Mortar.HasObstaclesTo(CurrentAimPoint))
                        {
                            state = MortarState.State.Obstacle;
                        }
                        else
                        {
                            if (mortarState.Mortar.IsShooting)
                            {
                                state = MortarState.State.Shooting;
                                minRefreshTime = RadioShootRefreshMin;
                                maxRefreshTime = RadioShootRefreshMax;
                            }
                            else if (mortarState.Mortar.IsReloading)
                            {
                                state = MortarState.State.Reloading;
                                minRefreshTime = RadioShootRefreshMin;
                                maxRefreshTime = RadioShootRefreshMax;
                            }
                            else
                            {
                                state = MortarState.State.Ready;
                            }
                        }
                    }
                    else
                    {
                        state = reachable < 0 ? MortarState.State.TooClose : MortarState.State.TooFar;
                    }
                }
                else
                {
                    // Only this case sets the outOfReach flag passed to SetState.
                    state = MortarState.State.OutOfReach;
                    outOfReach = true;
                }
            }
        }
        else
        {
            state = MortarState.State.Inactive;
        }
        mortarState.SetState(state, outOfReach, minRefreshTime, maxRefreshTime);
    }

    /// <summary>
    /// Called when the local pilot selects mortars, before the first UpdateMortars, so states start
    /// fresh rather than carrying over from the last session.
    /// </summary>
    private void ClearMortarStates()
    {
        foreach (var mortarState in TeamMortars)
        {
            mortarState.ResetState();
        }
    }

    private IEnumerator MortarsUpdateRoutine()
    {
        WaitForSeconds pause = new WaitForSeconds(MortarsUpdatePeriod);
        while (true)
        {
            // Waits first, so the first periodic update comes one period after enabling; AddPlayer
            // updates right away anyway.
            yield return pause;
            UpdateMortars();
        }
    }

    private void StartAimChecking()
    {
        // Resets the radius before the old coroutine is stopped, so listeners see MaxRadius as
        // soon as aiming starts.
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
    /// Every AimUpdatePeriod, moves the radius with aim speed. Example with the defaults: the aim
    /// moves 22 m in 0.2 s, which is 110 m/s, giving a factor of (110-20)/180 = 0.5. The growth
    /// speed is then 10 + 40*0.5 = 30 m/s, so the radius grows 6 m. Shrinking is delayed by at
    /// least max(0.2, 2*0.5) = 1 s.
    /// </summary>
    private IEnumerator AimUpdateCoroutine()
    {
        WaitForSeconds routinePause = new WaitForSeconds(AimUpdatePeriod);

        float currentTime = Time.time;
        CurrentAimPoint = CameraAim.FarAim.GetXZ();
        DecreaseStartTime = Time.time + TimeBeforeDecreaseStarts;
        while (true)
        {
            // Uses the real time since the last pass rather than AimUpdatePeriod, since
            // WaitForSeconds may resume a little late.
            float timeDelta = Time.time - currentTime;
            currentTime = Time.time;
            var lastAim = CurrentAimPoint;
            CurrentAimPoint = CameraAim.FarAim.GetXZ();
            float newRadius = DamageRadius;
            // The speed factor is the horizontal aim speed in m/s mapped from [MinimumAimSpeed,
            // MaximumAimSpeed] to [0, 1].
            float moveSpeedPositivity = Mathf.Clamp01(((CurrentAimPoint - lastAim).magnitude / timeDelta - MinimumAimSpeed) /
                                                      (MaximumAimSpeed - MinimumAimSpeed));
            if (moveSpeedPositivity > 0)
            {
                //Увеличиваем радиус
                float radiusDelta = RadiusIncreaseMinSpeed + (RadiusIncreaseMaxSpeed - RadiusIncreaseMinSpeed) * moveSpeedPositivity;
                newRadius += radiusDelta * timeDelta;
                // Pushes shrinking back by the factor's share of TimeBeforeDecreaseStarts but
                // never brings an existing later start time forward.
                float startTimeDelta =
                    Mathf.Max(MinimumTimeBeforeDecrease, TimeBeforeDecreaseStarts * moveSpeedPositivity);
                DecreaseStartTime = Mathf.Max(DecreaseStartTime, Time.time + startTimeDelta);
            }
            else
            {
                //Пришло время радиусу уменьшаться
                if (DecreaseStartTime <= Time.time)
                {
                    newRadius -= RadiusDecreaseSpeed * timeDelta;
                }
            }

            // Going through the property raises OnDamageRadiusChanged only when the clamped value
            // differs.
            DamageRadius = Mathf.Clamp(newRadius, MinRadius, MaxRadius);
            yield return routinePause;
        }
    }

    /// <summary>
    /// Fires every ready team mortar at the aim point for the local pilot: states are refreshed,
    /// the ready ones are gathered, the strike is sent to others and played locally, and states are
    /// refreshed again.
    /// </summary>
    public void ShootMortarsLocal()
    {
        if (OurUser == null)
        {
            Debug.LogError("Can't shoot mortars - weapon not selected");
            return;
        }
        
        // Refreshing first makes the ready set use the current aim point and firing states.
        UpdateMortars();

        List<MortarController> mortars = GetAvailibleMortars();
        if (mortars.Count > 0)
        {
            MortarStrikeData mortarsShootData =
                new MortarStrikeData(mortars, DamageRadius, CurrentAimPoint, PhotonStarter.Ref.LocalPlayerId());
            
            // The strike data is sent to other clients before the local mortars start firing; the
            // same data reaches them through ShootMortarsNetwork.
            PhotonStarter.Ref.SendMortarStrike(mortarsShootData);
            ProcessMortarsStrike(mortarsShootData);
            
            // Refreshing after firing lets listeners see the mortars as shooting.
            UpdateMortars();
        }
        else
        {
            Debug.Log("No mortars are ready - can't shoot");
        }
    }

    /// <summary>
    /// Entry point for strikes received from other clients; it plays the same firing and explosions
    /// as the local shot.
    /// </summary>
    public void ShootMortarsNetwork(MortarStrikeData strikeData)
    {
        ProcessMortarsStrike(strikeData);
    }
    
    /// <summary>
    /// Each mortar starts its firing after its own LaunchPause, and each explosion is scheduled
    /// separately by SpawnStrike. The owner is looked up by id and may be missing, in which case
    /// explosions spawn without an owner.
    /// </summary>
    private void ProcessMortarsStrike(MortarStrikeData mortarStrikeData)
    {
        Debug.Log("Mortar shooting: " +mortarStrikeData);
        foreach (var strikePoint in mortarStrikeData.Strikes)
        {
            float pauseTime = strikePoint.LaunchPause;
            strikePoint.Mortar.Shoot(pauseTime, strikePoint.Point);
        }
        
        PhotonHelicopterBase ownerHelicopter = PhotonStarter.Ref.GetHelicopterByID(mortarStrikeData.OwnerID);
        var ownerObject = (ownerHelicopter != null) ? ownerHelicopter.gameObject : null;
        foreach (var strike in mortarStrikeData.Strikes)
        {
            StartCoroutine(SpawnStrike(strike, ownerObject));
        }
    }

    /// <summary>
    /// Waits HitPause seconds, then spawns the mortar's explosion prefab at the strike point under
    /// Helper.EffectsRoot and starts it on the strike's collision layer.
    /// </summary>
    private IEnumerator SpawnStrike(MortarStrikeData.MortarStrikePoint strike, GameObject ownerObject)
    {
        //Берём префаб страйка с мортиры
        var strikePrefab = strike.Mortar.ExplosionPrefab;
        
        yield return new WaitForSeconds(strike.HitPause);
        
        ProjectileExplosion explosion = strikePrefab.Spawn(Helper.EffectsRoot, strike.Point);
        if (ownerObject != null)
        {
            // The mortar may have been destroyed during the wait; the owner id then falls back to
            // 0.
            int ownerId = strike.Mortar != null ? strike.Mortar.OwnerId : 0;
            explosion.ReceiveOwner(ownerObject, true, ownerId);
        }

        explosion.StartExplosion(strike.CollisionLayer, null);
    }

    //Возвращает мортиры, готовые к выстрелу, после обновления состояния (на всякий случай и для синхронизации мортирами, за которыми мы не управляем)
    private List<MortarController> GetAvailibleMortars()
    {
        // Only mortars whose current state allows firing are returned; an empty list makes
        // ShootMortarsLocal log and fire nothing.
        var mortarControllers = new List<MortarController>(TeamMortars.Count);
        foreach (var mortarState in TeamMortars)
        {
            if (mortarState.CanShoot())
            {
                mortarControllers.Add(mortarState.Mortar);
            }
        }
        return mortarControllers;
    }

    /// <summary>
    /// The client with the lowest actor id is treated as host and is the only one that spawns
    /// turrets.
    /// </summary>
    private bool IsHost => PhotonStarter.Ref.IsLowestActorId();

    /// <summary>
    /// Chooses the massive strike generator for the ability; None logs an error and any value not
    /// listed does nothing.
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
        }
    }
    
    public void LaunchGradStrike()
    {
        // Every massive strike is built around CurrentAimPoint at call time and only spawned
        // locally; nothing here sends it over the network.
        MassiveStrikeData stirkeData = MassiveStrikeData.PerformMLRSStrike(CurrentAimPoint, 12);
        ProcessMassiveStrike(stirkeData);
    }
    
    public void Launch155mmStrike()
    {
        MassiveStrikeData strikeData = MassiveStrikeData.PerformArtilleryStrike(CurrentAimPoint, 6);
        ProcessMassiveStrike(strikeData);
    }

    public void LaunchBombStrike()
    {
        MassiveStrikeData strikeData = MassiveStrikeData.PerformBombStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(strikeData);
    }

    public void LaunchNapalmStrike()
    {
        MassiveStrikeData strikeData = MassiveStrikeData.PerformNapalmStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(strikeData);
    }

    public void LaunchNapalmPhosphorusStrike()
    {
        MassiveStrikeData strikeData = MassiveStrikeData.PerformNapalmPhosphorusStrike(CurrentAimPoint, 4);
        ProcessMassiveStrike(strikeData);
    }

    private void ProcessMassiveStrike(MassiveStrikeData massiveStrike)
    {
        StartCoroutine(SpawnMassiveStrike(massiveStrike));
    }

    private IEnumerator SpawnMassiveStrike(MassiveStrikeData massiveStrike)
    {
        // Picks the prefab by strikeType, falling back to the first prefab when the index is past
        // the end of the list.
        var strikePrefab = MassiveStrikePrefabs.Count <= massiveStrike.strikeType ? MassiveStrikePrefabs[0] : MassiveStrikePrefabs[massiveStrike.strikeType];
        Debug.Log("Spawning massive strike of type "+massiveStrike.strikeType+" total "+massiveStrike.strikePoints.Count+" strikepooints");
        // Points are taken in list order; each generator adds them with times that never decrease,
        // so the explosions go off in order.
        while (massiveStrike.strikePoints.Count > 0)
        {
            var nextStrike = massiveStrike.strikePoints.First();
            Debug.Log("Next strike in "+(nextStrike.explosionTime- Time.time));
            // Waits until the point's absolute explosion time, measured against Time.time now.
            yield return new WaitForSeconds(nextStrike.explosionTime - Time.time);
            Debug.Log("Spawning strike!");
            strikePrefab.Spawn(Helper.EffectsRoot, nextStrike.explosionPosition).StartExplosion(nextStrike.collisionLayer, null);
            // Removing the handled point makes the next one first, and the loop ends once the list
            // is empty.
            massiveStrike.strikePoints.Remove(nextStrike);
        }
        Debug.Log("Massive strike done!");
    }

    /// <summary>
    /// A generated massive strike: a prefab index plus a list of ground points with absolute
    /// Time.time explosion times. Each generator spreads the points by stepping an angle around the
    /// aim point at random distances, then casts down to find the ground.
    /// </summary>
    public class MassiveStrikeData
    {
        public int strikeType;
        public List<MassiveStrikePoint> strikePoints;

        public static MassiveStrikeData PerformArtilleryStrike(Vector2 position, int amount) {
            var massiveStrikeData = new MassiveStrikeData();
            massiveStrikeData.strikeType = MASSIVE_STRIKE_ARTY_155; //Arty

            var radius = 50f; 
            var pauseToExplode = 9f; //Задержка, чтобы всё долетело
            var explosionDelta = 0.5f;

            //Для артиллерии угол между подлётами должен быть поменьше - поэтому делим на 2
            float minimumAngle = 360 / (amount / 2.0f);
        
            // The first point's direction is random within one minimum angle.
            float angle = UnityEngine.Random.Range(0, minimumAngle);
            massiveStrikeData.strikePoints = new List<MassiveStrikePoint>();
            float time = Time.time + pauseToExplode;
            for (int i = 0; i < amount; i++)
            {
                // Each point lies between 1% and 100% of the radius from the aim point, 0.5 m to
                // 50 m here.
                var length = UnityEngine.Random.Range(radius * 0.01f, radius);
                // The cast starts 1001 m above the ground plane at the offset and goes 2000 m
                // down, so it can find ground between about 1001 m above and 999 m below that
                // plane.
                UnityEngine.Vector3 strikeOffset = Quaternion.Euler(0, angle, 0) * UnityEngine.Vector3.forward * length +
                                                   UnityEngine.Vector3.up * 1001f;

                UnityEngine.Vector3 endPostion = new UnityEngine.Vector3(position.x, 0, position.y) + strikeOffset;
                UnityEngine.RaycastHit hit;
                // Only ground layers are hit; a point that finds nothing is logged and skipped,
                // but its time still advances, so a gap appears in the timing.
                if (UnityEngine.Physics.Linecast(endPostion,
                    endPostion - UnityEngine.Vector3.up * 2000, out hit, (int) Helper.GroundLayers))
                {
                    massiveStrikeData.strikePoints.Add(new MassiveStrikePoint()
                    {
                        explosionPosition = hit.point,
                        explosionTime = time,
                        collisionLayer = hit.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformArtilleryStrike cant find strike position for strike position "+position);
                }

                angle += UnityEngine.Random.Range(0.1f, 2.0f) * minimumAngle;
                // Adds 0.5 s after each shell, plus 3 s after every third. Example for 6 shells
                // from start time t: t, t+0.5, t+1, t+4.5, t+5, t+5.5.
                time += ((i + 1) != 1 && (i + 1)%3==0 ? 3 : 0) + explosionDelta;
            }

            return massiveStrikeData;
        }

        public static MassiveStrikeData PerformMLRSStrike(Vector2 position, int amount) {
            var massiveStrikeData = new MassiveStrikeData();
            // Uses the same prefab index as MASSIVE_STRIKE_ARTY_155.
            massiveStrikeData.strikeType = 0; //Grad

            var radius = 80f;
            var pauseToExplode = 15f; //Задержка, чтобы всё долетело
            var pauseBeforeNext = 0.4f;

            //Для микимуса угол между подлётами должен быть поменьше - поэтому делим на 2
            float minimumAngle = 360 / (amount / 2.0f);
        
            float angle = UnityEngine.Random.Range(0, minimumAngle);
            massiveStrikeData.strikePoints = new List<MassiveStrikePoint>();
            float time = Time.time + pauseToExplode;
            for (int i = 0; i < amount; i++)
            {
                var length = UnityEngine.Random.Range(radius * 0.01f, radius);
                UnityEngine.Vector3 strikeOffset = Quaternion.Euler(0, angle, 0) * UnityEngine.Vector3.forward * length +
                                                   UnityEngine.Vector3.up * 1001f;

                UnityEngine.Vector3 endPostion = new UnityEngine.Vector3(position.x, 0, position.y) + strikeOffset;
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Linecast(endPostion,
                    endPostion - UnityEngine.Vector3.up * 2000, out hit, (int) Helper.GroundLayers))
                {
                    massiveStrikeData.strikePoints.Add(new MassiveStrikePoint()
                    {
                        explosionPosition = hit.point,
                        explosionTime = time,
                        collisionLayer = hit.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position "+position);
                }

                angle += UnityEngine.Random.Range(0.1f, 2.0f) * minimumAngle;
                // Example: 12 rockets 0.4 s apart land over 4.4 s, starting 15 s after the call.
                time += pauseBeforeNext;
            }

            return massiveStrikeData;
        }

        public static MassiveStrikeData PerformBombStrike(Vector2 position, int amount) {
            var massiveStrikeData = new MassiveStrikeData();
            massiveStrikeData.strikeType = MASSIVE_STRIKE_BOMB500;
            var radius = 100f;
            var pauseToExplode = 15f; //Задержка, чтобы всё долетело
            var pauseBeforeNext = 0.4f;
            // The gap between bombs is random in [minDelta * pauseBeforeNext, pauseBeforeNext],
            // which is 0.12 s to 0.4 s.
            var minDelta = 0.3f;

            //Для микимуса угол между подлётами должен быть поменьше - поэтому делим на 2
            float minimumAngle = 360 / (amount / 2.0f);
        
            float angle = UnityEngine.Random.Range(0, minimumAngle);
            massiveStrikeData.strikePoints = new List<MassiveStrikePoint>();
            float time = Time.time + pauseToExplode;
            for (int i = 0; i < amount; i++)
            {
                var length = UnityEngine.Random.Range(radius * 0.01f, radius);
                UnityEngine.Vector3 strikeOffset = Quaternion.Euler(0, angle, 0) * UnityEngine.Vector3.forward * length +
                                                   UnityEngine.Vector3.up * 1001f;

                UnityEngine.Vector3 endPostion = new UnityEngine.Vector3(position.x, 0, position.y) + strikeOffset;
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Linecast(endPostion,
                    endPostion - UnityEngine.Vector3.up * 2000, out hit, (int) Helper.GroundLayers))
                {
                    massiveStrikeData.strikePoints.Add(new MassiveStrikePoint()
                    {
                        explosionPosition = hit.point,
                        explosionTime = time,
                        collisionLayer = hit.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position "+position);
                }

                angle += UnityEngine.Random.Range(0.1f, 2.0f) * minimumAngle;
                // With 4 bombs, the three random gaps spread the explosions over 0.36 s to 1.2 s
                // after the first.
                time += UnityEngine.Random.Range(minDelta*pauseBeforeNext, pauseBeforeNext);
            }

            return massiveStrikeData;
        }

        public static MassiveStrikeData PerformNapalmStrike(Vector2 position, int amount) {
            var massiveStrikeData = new MassiveStrikeData();
            // Same layout and timing as the bomb strike, with a 70 m radius instead of 100 m and
            // the napalm prefab index.
            massiveStrikeData.strikeType = MASSIVE_STRIKE_NAPALM;
            var radius = 70f;
            var pauseToExplode = 15f; //Задержка, чтобы всё долетело
            var pauseBeforeNext = 0.4f;
            var minDelta = 0.3f;

            //Для микимуса угол между подлётами должен быть поменьше - поэтому делим на 2
            float minimumAngle = 360 / (amount / 2.0f);
        
            float angle = UnityEngine.Random.Range(0, minimumAngle);
            massiveStrikeData.strikePoints = new List<MassiveStrikePoint>();
            float time = Time.time + pauseToExplode;
            for (int i = 0; i < amount; i++)
            {
                var length = UnityEngine.Random.Range(radius * 0.01f, radius);
                UnityEngine.Vector3 strikeOffset = Quaternion.Euler(0, angle, 0) * UnityEngine.Vector3.forward * length +
                                                   UnityEngine.Vector3.up * 1001f;

                UnityEngine.Vector3 endPostion = new UnityEngine.Vector3(position.x, 0, position.y) + strikeOffset;
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Linecast(endPostion,
                    endPostion - UnityEngine.Vector3.up * 2000, out hit, (int) Helper.GroundLayers))
                {
                    massiveStrikeData.strikePoints.Add(new MassiveStrikePoint()
                    {
                        explosionPosition = hit.point,
                        explosionTime = time,
                        collisionLayer = hit.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position "+position);
                }

                angle += UnityEngine.Random.Range(0.1f, 2.0f) * minimumAngle;
                time += UnityEngine.Random.Range(minDelta*pauseBeforeNext, pauseBeforeNext);
            }

            return massiveStrikeData;
        }
        
        public static MassiveStrikeData PerformNapalmPhosphorusStrike(Vector2 position, int amount) {
            var massiveStrikeData = new MassiveStrikeData();
            // Same as PerformNapalmStrike apart from the prefab index.
            massiveStrikeData.strikeType = MASSIVE_STRIKE_PHOSPHORUS;
            var radius = 70f;
            var pauseToExplode = 15f; //Задержка, чтобы всё долетело
            var pauseBeforeNext = 0.4f;
            var minDelta = 0.3f;

            //Для микимуса угол между подлётами должен быть поменьше - поэтому делим на 2
            float minimumAngle = 360 / (amount / 2.0f);
        
            float angle = UnityEngine.Random.Range(0, minimumAngle);
            massiveStrikeData.strikePoints = new List<MassiveStrikePoint>();
            float time = Time.time + pauseToExplode;
            for (int i = 0; i < amount; i++)
            {
                var length = UnityEngine.Random.Range(radius * 0.01f, radius);
                UnityEngine.Vector3 strikeOffset = Quaternion.Euler(0, angle, 0) * UnityEngine.Vector3.forward * length +
                                                   UnityEngine.Vector3.up * 1001f;

                UnityEngine.Vector3 endPostion = new UnityEngine.Vector3(position.x, 0, position.y) + strikeOffset;
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Linecast(endPostion,
                    endPostion - UnityEngine.Vector3.up * 2000, out hit, (int) Helper.GroundLayers))
                {
                    massiveStrikeData.strikePoints.Add(new MassiveStrikePoint()
                    {
                        explosionPosition = hit.point,
                        explosionTime = time,
                        collisionLayer = hit.collider.gameObject.layer
                    });
                }
                else
                {
                    Debug.LogError("PerformMLRSStrike cant find strike position for strike position "+position);
                }

                angle += UnityEngine.Random.Range(0.1f, 2.0f) * minimumAngle;
                time += UnityEngine.Random.Range(minDelta*pauseBeforeNext, pauseBeforeNext);
            }

            return massiveStrikeData;
        }
    }

    /// <summary>
    /// One scheduled explosion: the ground hit point, the absolute Time.time to explode at, and the
    /// collider's layer passed to StartExplosion.
    /// </summary>
    public class MassiveStrikePoint
    {
        public Vector3 explosionPosition;
        public float explosionTime;
        public int collisionLayer;

        public MassiveStrikePoint()
        {
        }

        public MassiveStrikePoint(Vector3 where, float when, int layer)
        {
            this.explosionPosition = where;
            this.explosionTime = when;
            this.collisionLayer = layer;
        }
    }

    /// <summary>
    /// Linear search over mortars of all teams by exact position equality; it logs a warning and
    /// returns null when nothing matches.
    /// </summary>
    public MortarController GetMortar(Vector3 turretPosition)
    {
        foreach (var mortar in AllMostars)
        {
            if (mortar.transform.position == turretPosition) return mortar;
        }
        
        Debug.LogWarning($"Couldn't find mortar on position: {turretPosition}");
        
        return null;
    }
}
