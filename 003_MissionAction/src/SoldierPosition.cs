/*
 * Tracks a capturable position's soldiers inside, soldiers on their way, owning team and capturing
 * player, and syncs them through Battlefield. A soldier announces itself with SoldierRunning, then
 * ends with SoldierArrived or SoldierWhichWasRunningNowDead. Count changes go through
 * SetSoldiersAmount, which clamps and calls UpdateTeamStatus, and the point turns neutral once
 * nobody is inside or running. State travels as a hashtable built by Info and applied by
 * SetupByInfo, and subclasses react through abstract population hooks.
 */
using UnityEngine;
using System.Collections;
using Beebyte.Obfuscator;

[SkipRename]
public abstract class SoldierPosition : PossibleTarget
{
    
    [SkipRename]
    [Header("Солдат внутри сейчас (изначально)")]
    [SerializeField]
    protected int soldiersInside  ;


    [SkipRename]
    [Header("Солдат бежит к точке")]
    [SerializeField]
    protected int soldiersRunning;

    /// <summary>
    /// Hashtable key that Info and SetupByInfo use for soldiersInside.
    /// </summary>
    public static byte NETWORK_INSIDE = 1;

    [Header("Команда принадлежности")]
    [SkipRename]
    [SerializeField]
    protected int team ;
    public static byte NETWORK_TEAM = 2;
    public static byte NETWORK_CAPTURER = 3;
    [SkipRename]
    [Header("Солдат максимально")]
    [SerializeField]
    protected int soldiersMax = 2;

    [Space(10.0f)]
    [SerializeField]
    private bool ClearOwnerOnNetural = true;

    protected abstract void SoldierPopulationIncreased();
    protected abstract void SoldierPopulationDecreasedExternally();
    protected abstract void SoldierPopulationClear();
    protected abstract void PostStart();
    /// <summary>
    /// Called with (new amount, old amount) after each SetSoldiersAmount; the empty default lambda
    /// lets it be invoked without a null check.
    /// </summary>
    public System.Action<int, int> OnSoldierAmountChanged = (a, b) => { };
    
    
    
    /// <summary>
    /// Time of the last SoldierRunning call; UpdateTeamStatus drops runners once 60 seconds pass
    /// with no new one.
    /// </summary>
    private float lastTimeRunning;

    /// <summary>
    /// Starting at -100 makes the -1 set in Awake pass the change check, so that first assignment
    /// broadcasts.
    /// </summary>
    private int _CapturingPlayedID = -100;
    public int CapturingPlayedID
    {
        get { return _CapturingPlayedID; }
        private set
        {
            if (_CapturingPlayedID != value)
            {
                _CapturingPlayedID = value;
                // Sent to this object and its children only when the ID actually changes.
                BroadcastMessage("SoldierPositionOwnerUpdate", value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void Awake()
    {
        CapturingPlayedID = -1;
    }
    void Start()
    {
        // Registration by world position is delayed by 0.1 seconds, while PostStart runs at once,
        // before registration.
        Invoke("RegisterPosition", 0.1f);
        PostStart();
    }
    
    void SetNeturalPoint()
    {
        team = 0;
        if(ClearOwnerOnNetural)
            CapturingPlayedID = -1;
    }
    /// <summary>
    /// Refills the position to its maximum for team t; only the leading actor reports the restore
    /// to Battlefield.
    /// </summary>
    public void RestorePosition(int t)
    {
        team = t;
        SetSoldiersAmount(soldiersMax);
        SoldierPopulationIncreased();
        // send message
        if (IsLeading())
            Battlefield.LocalSoldierPositionRestored(transform.position, team);
    }

    public void SoldierArrived(WarriorController warrior)
    {
        team = warrior.team;
        // The first soldier into an empty position becomes its capturing player; later arrivals
        // keep the owner but still set the team.
        if(soldiersInside == 0)
        	CapturingPlayedID = warrior.OwnerID;
        soldiersRunning--;
        // A negative count means an arrival with no matching SoldierRunning; it is logged and
        // reset to 0.
        if(soldiersRunning < 0){
            Debug.LogError("SoldierArrived at "+ transform.position + ": soldiersRunning is " + soldiersRunning);
            soldiersRunning = 0;
        }
        
        
        
        SetSoldiersAmount(soldiersInside + 1);        
        SoldierPopulationIncreased();
    }

    public void SoldierRunning(int t, int ownerID)
    {
        soldiersRunning ++;
        // Only the leading actor caps the number of runners at the maximum; other actors keep the
        // count as reported.
        if(IsLeading() && soldiersRunning > GetSoldierMax())
        {
            Debug.LogError("SoldierPosition at "+ transform.position + ": soldiersRunning is " + soldiersRunning + " max is " + GetSoldierMax());
            soldiersRunning = GetSoldierMax();            
        }        
        lastTimeRunning = Time.time;
        SetOwner(ownerID, t);
    }
    public void SoldierWhichWasRunningNowDead()
    {
        soldiersRunning--;
        if(soldiersRunning < 0)
        {
           Debug.LogError("SoldierPosition at "+ transform.position + ": soldiersRunning is " + soldiersRunning);
           soldiersRunning = 0;
        }
            
        UpdateTeamStatus();
    }

    protected void SoldiersDecreasedLocally(int newAmount)
    {
        // Only reductions apply, and the clamped count is reported, e.g. 2 inside and newAmount 1
        // reports 1.
        if(soldiersInside > newAmount)
        {
            SetSoldiersAmount(newAmount);
            Battlefield.LocalSoldierPositionDamaged(transform.position, soldiersInside);
        }
    }
    public void RestoreSoldiersExternally(int newteam)
    {
        if(team != newteam)
        {
            RestorePosition(newteam);
        }
    }

    public void SoldiersDecreasedExternally(int newAmount)
    {
        // Unlike SoldiersDecreasedLocally, this does not report to Battlefield; it runs the
        // external-decrease hook instead.
        if(newAmount < soldiersInside)
        {
            SetSoldiersAmount(newAmount);        
        
            SoldierPopulationDecreasedExternally();
        }
    }
    public void SetSoldiersAmount(int newAmount)
    {
        if(newAmount < 0)
        {
            Debug.LogError("SoldierDeadOnPosition at "  + transform.position + ": soldiersInside less then 0!" );
        }
        
        int oldA = soldiersInside;
        // Negative values are logged and clamped to 0; values above GetSoldierMax are clamped
        // silently, e.g. 5 with a max of 2 becomes 2.
        soldiersInside =Mathf.Clamp(newAmount,0 ,GetSoldierMax());
        UpdateTeamStatus();
        OnSoldierAmountChanged(soldiersInside, oldA);
        
    }

    public void UpdateTeamStatus()
    {
        // A runner that is not renewed within 60 seconds is treated as lost, so the position
        // cannot stay reserved forever.
        if(soldiersRunning > 0 && Time.time - lastTimeRunning > 60.0f)
        {
            Debug.LogError("SoldierPosition " + name + " apparently soldier did not run in for " + (Time.time - lastTimeRunning) +", considering him dead");
            soldiersRunning = 0;
        }
        
        if(soldiersInside == 0 && soldiersRunning == 0)
                SetNeturalPoint();
        
            
    }

    public void ClearStatus()
    {
        SetNeturalPoint();
        soldiersInside = 0;
        soldiersRunning = 0;
        SoldierPopulationClear();
    }

    public virtual bool InNeedOfSoldiers(int soldierTeam, int warriorType)
    {
        // All three checks must pass: the team is neutral or matching, there is room counting
        // runners, and the soldier type is accepted (by default only infantry).
        if(AcceptTeam(soldierTeam) && HaveFreeSpace() && AcceptsSoldiersOfType(warriorType))
            return true;
        return false;
    }

    protected virtual bool AcceptsSoldiersOfType(int warriorType)
    {
        return warriorType == (int)WarriorController.WarriorType.INFANTRY;
    }

    protected virtual bool AcceptTeam(int soldierTeam)
    {
        return team == 0 || team == soldierTeam;
    }

    public bool HaveFreeSpace()
    {
        // Runners count against the maximum, e.g. a max of 2 with 1 inside and 1 running has no
        // free space.
        return soldiersInside + soldiersRunning < GetSoldierMax();
    }

    //
    // PossibleTarget implementation
    //

    public override int GetTeam()
    {
        return team;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
	
	public override Vector3 GetCenterPosition()
	{
		return transform.position + new Vector3(0, 1.0f, 0);
	}
	
    public override Vector3 GetCurrentPosition()
    {
        return transform.position;
    }
    
    public bool IsDeadAndNoRunning()
    {
        return (soldiersInside == 0 && soldiersRunning == 0);
    }
    
    // is target dead
    public override  bool IsDead()
    {
        // Only soldiers inside count here; IsDeadAndNoRunning also requires that no one is
        // running.
        return soldiersInside == 0;
    }
  


    public override int GetTargetType()
    {
        return (int)PossibleTarget.TargetType.POSITION;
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
    /// The world position is the identifier used for registration and messages.
    /// </summary>
    public Vector3 ID()
    {
        return transform.position;
    }


    protected void SendMessage(ExitGames.Client.Photon.Hashtable mes)
    {
        Battlefield.SendSoldierPositionMessage(transform.position, mes);
    }
    public void ReceiveMessage(ExitGames.Client.Photon.Hashtable mes)
    {
        ReceiveExternalMessage(mes);
    }

    public void SetupByInfo(ExitGames.Client.Photon.Hashtable info)
    {
        if (this.gameObject == null)
        {
            Debug.LogError("SoldierPosition gameObject is null ??? inside = " + ((int)info["i"]) +
                " player = " + ((int)info["p"]) +
                " t = " + ((int)info["t"])
                );
            return;
        }
        // The count is set directly, so it is not clamped and neither UpdateTeamStatus nor
        // OnSoldierAmountChanged runs; team and owner come from the same hashtable.
        soldiersInside = (int)info[NETWORK_INSIDE];
        SetOwner((int)info[NETWORK_CAPTURER], (int)info[NETWORK_TEAM]);
        

        SoldierPopulationIncreased();
    }

    public void SetOwner(int playerID, int playerTeam)
    {
        team = playerTeam;
        CapturingPlayedID = playerID;
        
    }

    public ExitGames.Client.Photon.Hashtable Info()
    {
        ExitGames.Client.Photon.Hashtable info = new ExitGames.Client.Photon.Hashtable();
        info.Add(NETWORK_INSIDE, soldiersInside);
        info.Add(NETWORK_TEAM, team);
        info.Add(NETWORK_CAPTURER, CapturingPlayedID);
        return info;
    }

    private void RegisterPosition()
    {
        Battlefield.RegisterSoldierPosition(transform.position , this);
    }

    public int GetSoldiersInside()
    {
        return soldiersInside;
    }

    public virtual  int GetSoldierMax()
    {
        return this.soldiersMax;
    }

    public virtual void ReEvaluate()
    {
    }

    /// <summary>
    /// Receives each hashtable passed to ReceiveMessage; the base version does nothing.
    /// </summary>
    protected virtual void ReceiveExternalMessage(ExitGames.Client.Photon.Hashtable mes)
    {
    }
}
