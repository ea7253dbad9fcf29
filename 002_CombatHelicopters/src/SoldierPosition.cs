/*
 * Tracks one soldier point: soldiers inside, soldiers running toward it, its capacity, its team
 * and the capturing player. The point becomes neutral once nobody is inside or on the way. It
 * registers with Battlefield by world position and sends messages under that same position. Its
 * state can be copied to or from a hashtable through Info and SetupByInfo. Subclasses react to
 * population changes through the abstract hooks.
 */
using System;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using ExitGames.Client.Photon;
using UnityEngine;

/*
 * Любая точка, где могут находиться солдаты.
 */
[SkipRename]
public abstract class SoldierPosition : PossibleTarget
{
    /*
     * Количество солдат внутри
     */

    [SkipRename]
    [Header("Солдат внутри сейчас (изначально)")]
    // ReSharper disable once FieldCanBeMadeReadOnly.Local
    [SerializeField]
    protected int soldiersInside;

    /*
     * Количество солдат, бегущих к точке. NonNetwork
     */
    [SkipRename]
    [Header("Солдат бежит к точке")]
    [SerializeField]
    protected int soldiersRunning;

    //Для кого-то может быть чуть больше

    [SkipRename]
    [SerializeField]
    [Header("Солдат максимально")]
    protected int soldiersMax = 2;

    /*
     * Принадлежность: 0 - нейтральная
     */

    [Header("Команда принадлежности")]
    [SkipRename]
    [SerializeField]
    protected int team;

    /// <summary>
    /// Hashtable keys used by Info and read back by SetupByInfo.
    /// </summary>
    public static byte NETWORK_INSIDE = 1;
    public static byte NETWORK_TEAM = 2;
    public static byte NETWORK_CAPTURER = 3;

    [Space(10)]
    [SerializeField] private bool ClearOwnerOnNetural = true;

    /// <summary>
    /// Receives (new count, previous count). The default empty lambda lets SetSoldiersAmount invoke
    /// it without a null check.
    /// </summary>
    public Action<int, int> OnSoldierAmountChanged = (a, b) => { };

    /// <summary>
    /// Starts at -100 so that setting -1 in Awake counts as a change and is broadcast.
    /// </summary>
    private int _CapturingPlayedID = -100;

    public int CapturingPlayedID
    {
        get => _CapturingPlayedID;
        private set
        {
            // Only an actual change is broadcast, to this object and its children. Objects without
            // a receiver are ignored.
            if (_CapturingPlayedID != value)
            {
                _CapturingPlayedID = value;
                BroadcastMessage("SoldierPositionOwnerUpdate", value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Time of the last SoldierRunning call. UpdateTeamStatus uses it to time out runners.
    /// </summary>
    private float lastTimeRunning;

    private void Awake()
    {
        CapturingPlayedID = -1;
    }

    private void Start()
    {
        // Registration is delayed by 0.1 seconds, while PostStart runs at once, so subclass setup
        // happens before Battlefield knows the point.
        Invoke(nameof(RegisterPosition), 0.1f);
        PostStart();
    }

    /// <summary>
    /// The team always resets to 0. The owner is reset to -1 only when ClearOwnerOnNetural is set.
    /// </summary>
    private void SetNeturalPoint()
    {
        team = 0;

        if (ClearOwnerOnNetural)
        {
            CapturingPlayedID = -1;
        }
    }

    /// <summary>
    /// Refills the point to capacity for the given team. Only the leading actor reports the restore
    /// to Battlefield.
    /// </summary>
    public void RestorePosition(EnhancedNationTeam restoredTeam)
    {
        team = (int) restoredTeam;
        SetSoldiersAmount(soldiersMax);
        SoldierPopulationIncreased();
        if (IsLeading())
            Battlefield.LocalSoldierPositionRestored(transform.position, restoredTeam);
    }

    protected abstract void SoldierPopulationIncreased();
    protected abstract void SoldierPopulationDecreasedExternally();
    protected abstract void SoldierPopulationClear();
    protected abstract void PostStart();

    /// <summary>
    /// The first soldier into an empty point becomes its capturer, and later arrivals keep that
    /// owner. The team always follows the arriving warrior.
    /// </summary>
    public void SoldierArrived(WarriorController warrior)
    {
        team = (int) warrior.Team;

        if (soldiersInside == 0)
        {
            CapturingPlayedID = warrior.OwnerID;
        }

        soldiersRunning -= 1;

        if (soldiersRunning < 0)
        {
            Debug.LogError(
                $"SoldierArrived at {transform.position}: soldiersRunning is {soldiersRunning}");
            soldiersRunning = 0;
        }

        SetSoldiersAmount(soldiersInside + 1);
        SoldierPopulationIncreased();
    }

    /// <summary>
    /// The point is claimed for the runner's team and owner before he arrives. Running is capped at
    /// capacity only on the leading actor.
    /// </summary>
    public void SoldierRunning(EnhancedNationTeam runnerTeam, int ownerID)
    {
        soldiersRunning += 1;

        if (IsLeading() && soldiersRunning > GetSoldierMax())
        {
            Debug.LogError(
                $"SoldierPosition at {transform.position}: soldiersRunning is {soldiersRunning} max is {GetSoldierMax()}");
            soldiersRunning = GetSoldierMax();
        }

        lastTimeRunning = Time.time;
        SetOwner(ownerID, runnerTeam);
    }

    /// <summary>
    /// This can drop the point to neutral through UpdateTeamStatus.
    /// </summary>
    public void SoldierWhichWasRunningNowDead()
    {
        soldiersRunning -= 1;

        if (soldiersRunning < 0)
        {
            Debug.LogError(
                $"SoldierPosition at {transform.position}: soldiersRunning is {soldiersRunning}");
            soldiersRunning = 0;
        }

        UpdateTeamStatus();
    }

    /// <summary>
    /// Only decreases are applied. The count is reported to Battlefield after clamping.
    /// </summary>
    protected void SoldiersDecreasedLocally(int newAmount)
    {
        if (soldiersInside <= newAmount)
            return;

        SetSoldiersAmount(newAmount);

        Battlefield.LocalSoldierPositionDamaged(transform.position, soldiersInside);
    }

    /// <summary>
    /// A point already held by that team is left untouched, even if it is short of soldiers.
    /// </summary>
    public void RestoreSoldiersExternally(EnhancedNationTeam newteam)
    {
        if (team != (int) newteam)
            RestorePosition(newteam);
    }

    /// <summary>
    /// Unlike the local path, this calls the subclass hook and does not report to Battlefield.
    /// </summary>
    public void SoldiersDecreasedExternally(int newAmount)
    {
        if (newAmount >= soldiersInside)
            return;

        SetSoldiersAmount(newAmount);

        SoldierPopulationDecreasedExternally();
    }

    /// <summary>
    /// Out-of-range values are clamped to 0 through capacity. With capacity 2, a value of 5 becomes
    /// 2, and -1 becomes 0 after the error log.
    /// </summary>
    public void SetSoldiersAmount(int newAmount)
    {
        if (newAmount < 0)
        {
            Debug.LogError("SoldierDeadOnPosition at " + transform.position +
                           ": soldiersInside less then 0!");
        }

        var prev = soldiersInside;
        soldiersInside = Mathf.Clamp(newAmount, 0, GetSoldierMax());
        UpdateTeamStatus();
        OnSoldierAmountChanged.Invoke(soldiersInside, prev);
    }

    public void UpdateTeamStatus()
    {
        // Runners not confirmed within 60 seconds are treated as dead. Example: last run at t =
        // 100 and now t = 170 gives 70 > 60, so running resets to 0.
        if (soldiersRunning > 0 && Time.time - lastTimeRunning > 60f)
        {
            Debug.LogError(
                $"SoldierPosition {name} apparently soldier did not run in for {Time.time - lastTimeRunning}, considering him dead");
            soldiersRunning = 0;
        }

        if (soldiersInside == 0 && soldiersRunning == 0)
        {
            SetNeturalPoint();
        }
    }

    public void ClearStatus()
    {
        // The counts are zeroed directly, so OnSoldierAmountChanged does not fire.
        SetNeturalPoint();
        soldiersInside = 0;
        soldiersRunning = 0;
        SoldierPopulationClear();
    }

    public virtual bool InNeedOfSoldiers(EnhancedNationTeam soldierTeam, int warriorType)
    {
        if (AcceptTeam(soldierTeam) && HaveFreeSpace()
                                    && AcceptsSoldiersOfType(warriorType))
            return true;
        return false;
    }

    protected virtual bool AcceptsSoldiersOfType(int warriorType)
    {
        return warriorType == 0;
    }

    /// <summary>
    /// A neutral point accepts any team.
    /// </summary>
    protected virtual bool AcceptTeam(EnhancedNationTeam soldierTeam)
    {
        return team == 0 || team == (int) soldierTeam;
    }

    /// <summary>
    /// Runners reserve places. With capacity 2, one inside and one running gives 2 &lt; 2, which is
    /// false, so the point is full.
    /// </summary>
    public bool HaveFreeSpace()
    {
        return soldiersInside + soldiersRunning < GetSoldierMax();
    }

    public override EnhancedNationTeam GetTeam()
    {
        return (EnhancedNationTeam) team;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public override Vector3 GetCenterPosition()
    {
        return transform.position + new Vector3(0f, 1f, 0f);
    }

    public override Vector3 GetCurrentPosition()
    {
        return transform.position;
    }

    public bool IsDeadAndNoRunning()
    {
        return soldiersInside == 0 && soldiersRunning == 0;
    }

    /// <summary>
    /// Unlike IsDeadAndNoRunning, this ignores soldiers still running toward the point.
    /// </summary>
    public override bool IsDead()
    {
        return soldiersInside == 0;
    }

    public override int GetTargetType()
    {
        return TARGET_POSITION;
    }

    public bool IsOperational()
    {
        return soldiersInside > 0;
    }

    protected bool IsLeading()
    {
        return Battlefield.LeadingActor();
    }

    /// <summary>
    /// The world position identifies the point for Battlefield registration and messaging.
    /// </summary>
    public Vector3 ID()
    {
        return transform.position;
    }

    protected void SendMessage(Hashtable mes)
    {
        Battlefield.SendSoldierPositionMessage(transform.position, mes);
    }

    public void ReceiveMessage(Hashtable mes)
    {
        ReceiveExternalMessage(mes);
    }

    public void SetupByInfo(Hashtable info)
    {
        if (gameObject == null)
        {
            Debug.LogError(
                $"SoldierPosition gameObject is null ??? inside = {info[NETWORK_INSIDE]} player = {info[NETWORK_CAPTURER]} t = {info[NETWORK_TEAM]}");
            return;
        }

        // Values must be boxed ints under the three keys, as Info produces them. The inside count
        // is set without clamping or the change callback.
        soldiersInside = (int) info[NETWORK_INSIDE];
        SetOwner((int) info[NETWORK_CAPTURER], (EnhancedNationTeam) (int) info[NETWORK_TEAM]);
        SoldierPopulationIncreased();
    }

    /// <summary>
    /// Team and owner are overwritten unconditionally.
    /// </summary>
    public void SetOwner(int playerID, EnhancedNationTeam playerTeam)
    {
        team = (int) playerTeam;
        CapturingPlayedID = playerID;
    }

    public Hashtable Info()
    {
        var toret = new Hashtable();
        toret.Add(NETWORK_INSIDE, soldiersInside);
        toret.Add(NETWORK_TEAM, team);
        toret.Add(NETWORK_CAPTURER, CapturingPlayedID);
        return toret;
    }


    private void RegisterPosition()
    {
        Battlefield.RegisterSoldierPosition(transform.position, this);
    }

    public int GetSoldiersInside()
    {
        return soldiersInside;
    }

    /// <summary>
    /// All clamping and free-space checks go through this method rather than the field, so an
    /// override changes capacity everywhere.
    /// </summary>
    public virtual int GetSoldierMax()
    {
        return soldiersMax;
    }

    public virtual void ReEvaluate()
    {
    }

    /// <summary>
    /// ReceiveMessage forwards here. By default incoming messages are ignored.
    /// </summary>
    protected virtual void ReceiveExternalMessage(Hashtable mes)
    {
    }
}
