/*
 * Runs a cooperative sandbox mode on top of MissionMaster, in which objectives ("missions") and
 * random battlefield events are picked from the current state of landing zones and unit spawns.
 * Start maps difficulty levels to DifficultySetting entries and then waits briefly for the leading
 * client. That client seeds zone ownership, defenses and posts, and schedules the first mission.
 * Update runs every two seconds: every client refreshes the task HUD. Only the leading client
 * judges deadlines and completion, removes finished missions, broadcasts the counts, launches
 * replacements through a delayed coroutine and fires events from timers and queued counters. Other
 * clients mirror this through ReceiveNetworkMessage, which dispatches on the message's "t" key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The static Instance is assigned in Start, so it points at whichever SandboxMissionMaster started
/// most recently.
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class SandboxMissionMaster : MissionMaster {

    #region Constants
    #endregion Constants

    #region Fields

    /// <summary>
    /// Delay in seconds before every mission launch this class schedules. While that delay runs,
    /// IsMissionBeingLaunched reports true, and Update's top-up launch is held back.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat missionLaunchTimeout = 15f;

    /// <summary>
    /// Start picks entries out of this array by their difficulty enum with List.Find. Only the
    /// first entry per enum value is used, and a missing value yields null.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public DifficultySetting[] difficultySettings;

    [Beebyte.Obfuscator.SkipRename]
    public bool isInsurgencyScenario;

    public static SandboxMissionMaster Instance = null;

    /// <summary>
    /// Keyed by PlayerData.SandboxSettings.Difficulty values 1 to 4. Keys 3 and 4 both hold the
    /// Hard entry, so difficulty 4 differs from 3 only through the per-difficulty branches in this
    /// class.
    /// </summary>
    private Dictionary<int, DifficultySetting> DifficultySettingsDict = new Dictionary<int, DifficultySetting>();

    /// <summary>
    /// Fallback returned by Setting for difficulty values outside the dictionary. The Setting
    /// setter writes here, but Start later overwrites it with the Medium entry.
    /// </summary>
    private DifficultySetting mediumDifficultySetting;

    #region Fields for regular Update

    /// <summary>
    /// Starts at 0, so the first queued event can fire on the first pass after initialization.
    /// After that, queued events drain at most once every 15 seconds.
    /// </summary>
    private float nextPlannedEvent;
    /// <summary>
    /// Kept at -1 until TryInitializeSandbox finishes, which pushes it to 70 seconds after
    /// initialization. The first timed negative event comes then.
    /// </summary>
    private float nextNegativeEvent = -1f;
    /// <summary>
    /// The whole Update body runs only once per missionCheckInterval, so this 1-second timer has
    /// always expired by the next pass. Tasks therefore refresh on every two-second pass.
    /// </summary>
    private float nextTaskUpdate = 1f;
    private float nextMissionCheck = 1f;
    private float missionCheckInterval = 2f;

    #endregion Fields for regular Update

    /// <summary>
    /// Stays null until Start runs. Update returns early while it is null.
    /// </summary>
    protected List<SandboxMission> currentMissions = null;

    /// <summary>
    /// Set when the initialization coroutine ends, whether or not this client was leading. It gates
    /// mission top-ups and events in Update.
    /// </summary>
    protected bool sandboxInitialized = false;

    /// <summary>
    /// Holds completed missions only, and AddSuccessfulMissionToHistory trims it to the five most
    /// recent.
    /// </summary>
    protected List<SandboxMission> missionHistory = new List<SandboxMission>(); // history of missions

    /// <summary>
    /// These lists hold mission unique ids. On non-leading clients a "count" message replaces them
    /// wholesale, so local additions are overwritten by the leader's lists.
    /// </summary>
    protected List<int> missionsCompleted = new List<int>();
    protected List<int> missionsFailed = new List<int>();

    /// <summary>
    /// Set to true for the whole wait inside CallMissionLaunchAfter.
    /// </summary>
    private bool preparingToCallMission = false;

    /// <summary>
    /// Counters filled by AddEventRequest and drained one per 15-second tick in Update. Negative
    /// events are drained before positive ones.
    /// </summary>
    private int positiveEventsPlanned = 0;
    private int negativeEventsPlanned = 0;

    [Beebyte.Obfuscator.SkipRename]
    public TankAttackComposition TankAttackCompositionForTeam1;
    [Beebyte.Obfuscator.SkipRename]
    public TankAttackComposition TankAttackCompositionForTeam2;

    [Beebyte.Obfuscator.SkipRename]
    public List<UnityEngine.GameObject> EnemyArtilleryWhenTeam1;
    [Beebyte.Obfuscator.SkipRename]
    public List<UnityEngine.GameObject> EnemyArtilleryWhenTeam2;

    #endregion Fields

    #region Properties

    // simple sandbox: amount of missions to WIN by objectives
    // -1 if difficulty allows win only by max time
    public int MissionsToWin {
        // Without sandbox settings this returns -1. Any value of 0 or less makes
        // IsSandboxCouldBeWonByAmount false, so objectives can't decide a win.
        get {
            if (PlayerData.SandboxSettings != null) {
                return PlayerData.SandboxSettings.TotalTasks;
            }
            return -1;
        }
    }

    // simple sandbox: amount of missions to complete concurrently
    public int MissionsConcurrent {
        // Number of missions Update tries to keep running at once. It falls back to 2 without
        // settings.
        get {
            if (PlayerData.SandboxSettings != null) {
                return PlayerData.SandboxSettings.ConcurrentTasks;
            }
            return 2; // on default settings, 2 missions are possible concurrently, which is the desired value to relate to
        }
    }

    /// <summary>
    /// Failed-mission threshold by difficulty: 2 gives 10, 3 gives 5, 4 gives 3. Difficulty 1, any
    /// other value or missing settings give -1, which disables losing by failed objectives.
    /// </summary>
    public int MissionsToLose {
        get {
            if (PlayerData.SandboxSettings != null) {
                if (PlayerData.SandboxSettings.Difficulty == 2) {
                    return 10;
                } else if (PlayerData.SandboxSettings.Difficulty == 3) {
                    return 5;
                } else if (PlayerData.SandboxSettings.Difficulty == 4) {
                    return 3;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Difficulties 1 to 4 resolve through the dictionary built in Start. Any other difficulty
    /// value returns mediumDifficultySetting.
    /// </summary>
    public override DifficultySetting Setting {
        get {
            return DifficultySettingsDict.ContainsKey(PlayerData.SandboxSettings.Difficulty) ? DifficultySettingsDict[PlayerData.SandboxSettings.Difficulty] : mediumDifficultySetting;
        }
        // The setter only replaces the fallback entry. The per-difficulty entries in
        // DifficultySettingsDict stay as they are.
        set {
            mediumDifficultySetting = value;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// False whenever MissionsToLose is -1, that is on difficulty 1 or without settings.
    /// </summary>
    public bool IsSandboxCouldBeLostByAmount() {
        return MissionsToLose > 0;
    }
    
    /// <summary>
    /// Example: at difficulty 3 the threshold is 5, so the fifth failed mission id makes this true.
    /// </summary>
    public bool IsSandboxLostByObjectives() {
        if (IsSandboxCouldBeLostByAmount()) {
            if (missionsFailed.Count >= MissionsToLose) {
                return true;
            }
        }
        return false;
    }

    public bool IsSandboxCouldBeWonByAmount() {
        return MissionsToWin > 0;
    }

    // is the simple sandbox won already by completed objectives?
    public bool IsSandboxWonByObjectives() {
        if (IsSandboxCouldBeWonByAmount()) {
            if (missionsCompleted.Count >= MissionsToWin) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For the player's team this is the objective win. For any other team it counts as a win once
    /// the player side has lost by failed objectives.
    /// </summary>
    public bool IsTeamWonByObjectives(int team) {
        if (PlayerTeam == team) {
            return IsSandboxWonByObjectives();
        } else {
            return IsSandboxLostByObjectives();
        }
    }

    /// <summary>
    /// The base rule allows early non-objective wins; derived classes may override it.
    /// </summary>
    public virtual bool IsEarlyNonObjectiveWinAllowed() {
        return true;
    }

    /// <summary>
    /// Lower bound, in minutes, of a mission's random deadline, read in PerformLaunchMissions.
    /// Difficulty 1 and unknown values use 5 minutes.
    /// </summary>
    protected virtual float MinimumObjectiveTime() {

        if (PlayerData.SandboxSettings.Difficulty == 2) {
            return 3.5f;
        } else if (PlayerData.SandboxSettings.Difficulty == 3) {
            return 2f;
        } else if (PlayerData.SandboxSettings.Difficulty == 4) {
            return 1.5f;
        }

        return 5f;
    }

    /// <summary>
    /// Upper bound, in minutes, for the same roll. Example: difficulty 4 rolls between 1.5 and 2.5
    /// minutes, so between 90 and 150 seconds.
    /// </summary>
    protected virtual float MaximumObjectiveTime() {

        if (PlayerData.SandboxSettings.Difficulty == 2) {
            return 7f;
        } else if (PlayerData.SandboxSettings.Difficulty == 3) {
            return 4.5f;
        } else if (PlayerData.SandboxSettings.Difficulty == 4) {
            return 2.5f;
        }

        return 8f;
    }

    /// <summary>
    /// Order matters here. currentMissions is created first so Update stops skipping its body, and
    /// the dictionary must exist before Setting is read. If no Medium entry exists, Start returns
    /// before spawns are parsed and before the initialization coroutine starts, so
    /// sandboxInitialized stays false and no missions or events are launched.
    /// </summary>
    void Start() {
        Instance = this;

        currentMissions = new List<SandboxMission>();

        var settings = new List<DifficultySetting>(difficultySettings);

        DifficultySettingsDict.Clear();
        // Find yields null when the array lacks that difficulty, and the null is stored under the
        // key. The Clear above keeps Dictionary.Add from throwing on keys left from an earlier
        // Start.
        DifficultySettingsDict.Add(1, settings.Find(s => s.difficulty == SandboxMissionDifficulty.Easy));
        DifficultySettingsDict.Add(2, settings.Find(s => s.difficulty == SandboxMissionDifficulty.Medium));
        DifficultySettingsDict.Add(3, settings.Find(s => s.difficulty == SandboxMissionDifficulty.Hard));
        // Difficulty 4 reuses the Hard entry. The harsher values for 4 come from the branches on
        // Difficulty in this class.
        DifficultySettingsDict.Add(4, settings.Find(s => s.difficulty == SandboxMissionDifficulty.Hard));

        Debug.Log("SandboxMissionMaster: Initialized " + DifficultySettingsDict.Count + " difficulties");

        mediumDifficultySetting = new List<DifficultySetting>(difficultySettings).Find(s => s.difficulty == SandboxMissionDifficulty.Medium);
        
        if (mediumDifficultySetting == null) {
            Debug.LogError("SandboxMissionMaster: cant find medium difficulty setting for this sandbox!");
            return;
        }

        ParseUnitSpawns();

        // Six tries at 0.4 seconds each wait up to 2.4 seconds for this client to become the
        // leading one.
        StartCoroutine(TryInitializeSandbox(6));
    }

    /// <summary>
    /// The loop polls leadership and stops early once this client leads. Only the leading client
    /// builds the initial battlefield. sandboxInitialized is set on both paths, so a client that
    /// becomes leading later can still launch missions and events from Update.
    /// </summary>
    protected IEnumerator TryInitializeSandbox(int tries) {
        for (int i = 0; i < tries; i++) {
            yield return new WaitForSeconds(0.4f);
            if (Battlefield.IsLeading()) {
                break;
            }
        }

        if (Battlefield.IsLeading()) {
            InitializeSandbox();
        } else {
            Debug.Log("Sandbox: all checks are out, not initializing");
        }
        sandboxInitialized = true;
        // The first timed negative event comes 70 seconds after this point. Later intervals come
        // from Update's difficulty table.
        nextNegativeEvent = Time.time + 70f;
    }

    /// <summary>
    /// The leading client drives all mission outcomes. Other clients only refresh the HUD and
    /// regular conditions, and they learn outcomes from "done" and "fail" messages.
    /// </summary>
    void Update() {
        if (Time.time < nextMissionCheck) {
            return;
        }
        nextMissionCheck = Time.time + missionCheckInterval;

        if (currentMissions == null) { // if currentMissions null (on client who didnt receive first mission list, then dont do anything
            return;
        }

        if (Time.time > nextTaskUpdate) { // update mission tasks for all clients every 1 sec
            nextTaskUpdate = Time.time + 1f;
            UpdateMissionTasks();
        }

        // Non-leading clients refresh their conditions but never decide completion or failure.
        // That decision arrives through the network.
        if (!Battlefield.IsLeading()) {
            foreach(var mission in currentMissions) {
                if (mission.CheckCompletionRegulary) {
                    mission.RegularConditionRefresh(this);
                }
            }
            return; // anything else can only be done on leading client
        }

        // Finished missions are collected and removed after the loop. Removing them from
        // currentMissions inside the foreach would invalidate the enumerator.
        List<SandboxMission> finished = new List<SandboxMission>();
        foreach(var mission in currentMissions) {
            // This is checked on every pass. MissionDelayedStart performs the start only once
            // because it tests IsDelayedStartPerformed.
            if (mission.IsDelayedStartTime()) {
                MissionDelayedStart(mission);
            }
            // A reached deadline takes priority: the mission is judged once and skips the regular
            // check below.
            if (mission.IsDeadlineReached()) {
                // evaluate mission completion
                // mission wins if it was completed at the time deadline
                if (mission.IsCompleted(this)) {
                    MissionCompleted(mission);
                } else {
                    MissionFailed(mission);
                }
                finished.Add(mission);
                continue;
            }

            // Completion is tested before failure, so a mission meeting both in the same pass
            // counts as completed.
            if (mission.CheckCompletionRegulary) {
                mission.RegularConditionRefresh(this);
                // check mission completion if mission has this option
                if (mission.IsCompleted(this)) {
                    MissionCompleted(mission);
                    finished.Add(mission);
                    continue;
                }
                if (mission.IsFailedAlready(this)) {
                    MissionFailed(mission);
                    finished.Add(mission);
                    continue;
                }
            }
        }

        // remove finished missions and check if we won/lost
        if (currentMissions.RemoveAll(m => finished.Contains(m))>0) {
            Debug.Log("SandboxMissionmaster mission finished, amount of missions left " + currentMissions.Count);
            // Clients replace their completed and failed lists with these arrays.
            SendMissionCountToNetwork();
            UpdateMissionTasks();
        }

        // launch new missions (by single launches)
        if (sandboxInitialized && !IsMissionBeingLaunched() && currentMissions.Count < MissionsConcurrent) {
            LaunchMissions(missionLaunchTimeout, 1);
        }

        // plan positive and negative events
        if (sandboxInitialized) {
            // Negative-event interval in minutes, converted to seconds: difficulty 1 gives 420, 2
            // gives 210, 3 gives 60 and 4 gives 39.
            if (Time.time > nextNegativeEvent) {
                float negativeEventSeconds = 7f;
                if (PlayerData.SandboxSettings.Difficulty == 2) {
                    negativeEventSeconds = 3.5f;
                } else if (PlayerData.SandboxSettings.Difficulty == 3) {
                    negativeEventSeconds = 1f;
                } else if (PlayerData.SandboxSettings.Difficulty == 4) {
                    negativeEventSeconds = 0.65f;
                }
                negativeEventSeconds *= 60f;

                nextNegativeEvent = Time.time + negativeEventSeconds;
                LaunchEvents(false, 1);
            }

            // Events queued by the After hooks are released one per 15-second tick. Queued
            // negative events fully drain before any positive one fires.
            if (Time.time > nextPlannedEvent) {
                nextPlannedEvent = Time.time + 15f;
                if (negativeEventsPlanned > 0) {
                    LaunchEvents(false, 1); negativeEventsPlanned--;
                } else if (positiveEventsPlanned > 0) {
                    LaunchEvents(true, 1); positiveEventsPlanned--;
                }
            }
        }
    }

    // called on leading client on delayed start activation
    protected void MissionDelayedStart(SandboxMission mission) {
        // This guard keeps a mission's delayed start from running or being broadcast twice.
        // Clients apply the broadcast through MissionDelayedStartFromNetwork.
        if (!mission.IsDelayedStartPerformed()) {
            mission.PerformDelayedStart(this);
            Battlefield.SendSandboxMessage(mission.DelayedStartForNetwork());
        }
    }

    /// <summary>
    /// The oldest entries are dropped until five remain. The check below logs an error if the
    /// mission just added isn't the last entry.
    /// </summary>
    protected void AddSuccessfulMissionToHistory(SandboxMission mission) {
        missionHistory.Add(mission);
        while (missionHistory.Count > 5) {
            missionHistory.RemoveFirst();
        }
        if (missionHistory.Last() != mission) {
            Debug.LogErrorFormat("MissionCompleted missionHistory.First() != {0} last mission", mission.ToString());
        }
    }

    /// <summary>
    /// Leader-side completion handler. It cleans up, broadcasts "done", records the id and updates
    /// history, log and HUD. The caller in Update removes the mission from currentMissions
    /// afterwards.
    /// </summary>
    protected void MissionCompleted(SandboxMission mission) {
        mission.CleanUp(this);

        Battlefield.SendSandboxMessage(mission.DoneForNetwork());
        missionsCompleted.Add(mission.UniqueId);

        AddSuccessfulMissionToHistory(mission);

        CombatLog.AddEvent(new CombatLog.CooperativeTaskDone());

        Debug.Log("SandboxMissionMaster.MissionCompleted " + mission.ToString() + " total completed missions = " + missionsCompleted.Count + " is it a win? = " + IsSandboxWonByObjectives());
        TaskHUD.UpdateTaskComplete(mission.UniqueId);
        // MissionType 15 is cast to MissionExfilUnderFire so its signal smoke near "around" can be
        // removed. The cast throws if another class reports type 15.
        if (mission.MissionType == 15) {
            var op = (MissionMaster.MissionExfilUnderFire)mission;
            SignalSmokeEntity.RemoveSmokeAround(op.around);
        }
        AfterMissionCompleted(mission);

    }

    /// <summary>
    /// Leader-side failure handler, mirroring MissionCompleted: clean up, broadcast "fail", record
    /// the id, update the HUD, then run the AfterMissionFailed hook.
    /// </summary>
    protected void MissionFailed(SandboxMission mission) {
        mission.CleanUp(this);
        Battlefield.SendSandboxMessage(mission.FailedForNetwork());
        missionsFailed.Add(mission.UniqueId);

        Debug.Log("SandboxMissionMaster.MissionFailed " + mission.ToString() + " total failed missions = " + missionsFailed.Count + " is it a loss? = " + IsSandboxLostByObjectives());
        TaskHUD.UpdateTaskFailed(mission.UniqueId);
        if (mission.MissionType == 15) {
            var op = (MissionMaster.MissionExfilUnderFire)mission;
            SignalSmokeEntity.RemoveSmokeAround(op.around);
        }
        // For types 15 and 14, only the number of infantry still waiting for evacuation is logged,
        // through the matching casts.
        if (mission.MissionType == 15 || mission.MissionType == 14) { // exfil and evac both failed
            int total = 0;
            if (mission.MissionType == 15) {
                total = ((MissionMaster.MissionExfilUnderFire)mission).infantryToEvac.Count;
            }

            if (mission.MissionType == 14) {
                total = ((MissionMaster.MissionEvacCasualties)mission).infantryToEvac.Count;
            }

            Debug.LogFormat("Evac mission of type {0} failed, total infantry to rescue left = {1}", mission.MissionType, total);

        }
        AfterMissionFailed(mission);
    }

    /// <summary>
    /// Schedules a replacement launch and rolls for a queued positive event. The chance by
    /// difficulty is 30%, 20%, 10% or 5%, with difficulty 1 and unknown values at 30%. Exceptions
    /// are caught and logged so they can't escape into Update's mission loop.
    /// </summary>
    protected virtual void AfterMissionCompleted(SandboxMission mission) {
        try {
            LaunchMissions(missionLaunchTimeout, 1);

            float baseChance = 0.3f;
            if (PlayerData.SandboxSettings.Difficulty == 2) {
                baseChance = 0.2f;
            } else if (PlayerData.SandboxSettings.Difficulty == 3) {
                baseChance = 0.1f;
            } else if (PlayerData.SandboxSettings.Difficulty == 4) {
                baseChance = 0.05f;
            }

            if (UnityEngine.Random.Range(0f, 1f) < baseChance) {
                AddEventRequest(true, 1);
            }
        } catch(System.Exception e) {
            Debug.LogError("AfterMissionCompleted caught: " + e.ToString());
        }
    }

    /// <summary>
    /// Schedules a replacement launch and queues negative events. Difficulty 1 gets one roll at
    /// 50%. Difficulty 2 gets one or two rolls at 75%, difficulty 3 two or three sure events, and
    /// difficulty 4 two to four sure events.
    /// </summary>
    protected virtual void AfterMissionFailed(SandboxMission mission) {
        try {
            LaunchMissions(missionLaunchTimeout, 1);

            int minEventAmount = 1;
            int maxEventAmount = 1;
            float perEventChanceToTrigger = 0.5f;
            if (PlayerData.SandboxSettings.Difficulty == 2) {
                perEventChanceToTrigger = 0.75f;
                minEventAmount = 1;
                maxEventAmount = 2;
            } else if (PlayerData.SandboxSettings.Difficulty == 3) {
                perEventChanceToTrigger = 1f;
                minEventAmount = 2;
                maxEventAmount = 3;
            } else if (PlayerData.SandboxSettings.Difficulty == 4) {
                perEventChanceToTrigger = 1f;
                minEventAmount = 2;
                maxEventAmount = 4;
            }

            // The integer overload of Random.Range excludes its upper bound, hence the +1. For
            // example, a range of 2 to 4 yields 2, 3 or 4.
            int eventsToTrigger = UnityEngine.Random.Range(minEventAmount, maxEventAmount + 1);
            for (int i = 0, l = eventsToTrigger; i < l; i++) {
                if ((UnityEngine.Random.Range(0f, 1f) <= perEventChanceToTrigger)) {
                    AddEventRequest(false, 1);
                }
            }
        } catch (System.Exception e) {
            Debug.LogError("AfterMissionFailed caught: " + e.ToString());
        }
    }
    #endregion Methods

    #region Network

    /// <summary>
    /// Messages use "t" for the message type and "u" for a mission's unique id. "new" unpacks a
    /// mission. "done", "fail" and "delayed" look up a running mission by id. "event" and "count"
    /// pass the whole table on. Unknown types only log an error.
    /// </summary>
    public void ReceiveNetworkMessage(Hashtable message) {
        string type = (string)message["t"];
        if (type == "new") {
            SandboxMission mission = SandboxMission.UnpackNetworkMission(message, this);
            MissionLaunchFromNetwork(mission);
        }
        else if (type == "done") {
            int uniqueId = (int)message["u"];            
            // An id missing from currentMissions, for example a mission this client never
            // received, only logs an error and leaves state unchanged.
            SandboxMission mission = currentMissions.Find(m => {
                return m.UniqueId == uniqueId;
            });
            if (mission != null) {
                MissionCompletedFromNetwork(mission);
            } else {
                Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " done, but we cant find it in mission list!");
            }
        } else if (type == "fail") {
            int uniqueId = (int)message["u"];            
            SandboxMission mission = currentMissions.Find(m => {
                return m.UniqueId == uniqueId;
            });
            if (mission != null) {
                MissionFailedFromNetwork(mission);
            } else {
                Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " fail, but we cant find it in mission list!");
            }
        } else if (type == "event") {
            EventMessageFromNetwork(message);
        } else if (type == "count") {
            MissionCountFromNetwork(message);
        } else if (type == "delayed") {
            int uniqueId = (int)message["u"];
            SandboxMission mission = currentMissions.Find(m => {
                return m.UniqueId == uniqueId;
            });
            if (mission != null) {
                MissionDelayedStartFromNetwork(mission, message);
            } else {
                Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " delayed start, but we cant find it in mission list!");
            }
        } else {
            Debug.LogError("SandboxMissionMaster.ReceiveNetworkMessage unknown type '" + type + "'");
        }
    }

    /// <summary>
    /// Hands the leader's delayed-start data to the mission so clients reproduce the start without
    /// calling PerformDelayedStart themselves.
    /// </summary>
    protected void MissionDelayedStartFromNetwork(SandboxMission mission, Hashtable data) {
        mission.DelayedStartPerformedOverNetwork(data);
    }

    /// <summary>
    /// Each list is replaced only if its key is present. The int[] casts match the arrays built by
    /// GetMissionCountForNetwork.
    /// </summary>
    public void MissionCountFromNetwork(Hashtable hash) {
        if (hash.ContainsKey("co")) {
            missionsCompleted = new List<int>((int[])hash["co"]);
            Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: got new completed list from network, length = " + missionsCompleted.Count);
        }

        if (hash.ContainsKey("fa")) {
            missionsFailed = new List<int>((int[])hash["fa"]);
            Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: got new failed list from network, length = " + missionsFailed.Count);
        }
        
        Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: after receiving mission count from network, we won? = " + IsSandboxWonByObjectives() + " we lost? = " + IsSandboxLostByObjectives());
        UpdateMissionTasks();
    }

    /// <summary>
    /// The "t" value "count" makes ReceiveNetworkMessage route this table to
    /// MissionCountFromNetwork on the receiving side.
    /// </summary>
    public Hashtable GetMissionCountForNetwork() {
        var hash = new Hashtable();
        hash.Add("t", "count");
        hash.Add("co", missionsCompleted.ToArray());
        hash.Add("fa", missionsFailed.ToArray());
        return hash;
    }

    protected void SendMissionCountToNetwork() {
        Battlefield.SendSandboxMessage(GetMissionCountForNetwork());
    }

    /// <summary>
    /// Client-side counterpart of PerformLaunchMissions: the mission is appended as received, with
    /// no deadline roll or Prepare call here.
    /// </summary>
    public void MissionLaunchFromNetwork(SandboxMission mission) {
        Debug.Log("SandboxMissionMaster.MissionLaunchFromNetwork " + mission.ToString());
        currentMissions.Add(mission);
        SandboxMission.SetLastMissionId(mission.UniqueId);
        UpdateMissionTasks();
    }

    /// <summary>
    /// Unlike MissionCompleted, this neither broadcasts nor calls AfterMissionCompleted, so no
    /// launch or event request starts on clients. It removes the mission itself because Update's
    /// leader branch doesn't run here.
    /// </summary>
    public void MissionCompletedFromNetwork(SandboxMission mission) {
        mission.CleanUp(this);
        Debug.Log("SandboxMissionMaster.MissionCompletedFromNetwork " + mission.ToString());
        currentMissions.Remove(mission);
        missionsCompleted.Add(mission.UniqueId);
        CombatLog.AddEvent(new CombatLog.CooperativeTaskDone());
        TaskHUD.UpdateTaskComplete(mission.UniqueId);
        AddSuccessfulMissionToHistory(mission);
        UpdateMissionTasks();
    }

    /// <summary>
    /// Client-side failure mirror: it updates the list, ids and HUD, and removes exfil smoke for
    /// type 15, without the leader's follow-up launches or events.
    /// </summary>
    public void MissionFailedFromNetwork(SandboxMission mission) {
        mission.CleanUp(this);
        Debug.Log("SandboxMissionMaster.MissionFailedFromNetwork " + mission.ToString());
        currentMissions.Remove(mission);
        missionsFailed.Add(mission.UniqueId);
        TaskHUD.UpdateTaskFailed(mission.UniqueId);
        UpdateMissionTasks();
        
        if (mission.MissionType == 15) {
            var op = (MissionMaster.MissionExfilUnderFire)mission;
            SignalSmokeEntity.RemoveSmokeAround(op.around);
        }
    }

    /// <summary>
    /// Clients only show the decoded text in chat. The event itself was executed on the leading
    /// client.
    /// </summary>
    public void EventMessageFromNetwork(Hashtable message) {
        string eventText = SandboxEvent.DecodeNetworkMessage(message);
        Debug.Log("SandboxMissionMaster.EventMessageFromNetwork decoded: '" + eventText + "'");
        IngameHUD.Ref.GameChat.AddMessage(Localization.Get("Sandbox.Intel"), eventText, true, false, false);
    }

    // networking function: packs list of current missions into network message
    public List<Hashtable> GetAllMissionsForNetwork() {
        var toReturn = new List<Hashtable>();
        foreach (var mission in currentMissions) {
            toReturn.Add(mission.PrepareForNetwork());
        }
        return toReturn;
    }

    /// <summary>
    /// Waits 0.3 seconds and then announces the mission. The membership check keeps a mission that
    /// finished during the wait from being announced.
    /// </summary>
    IEnumerator WaitAndNetworkMission(SandboxMission mission) {
        yield return new WaitForSeconds(0.3f);
        if (currentMissions.Contains(mission)) {
            Battlefield.SendSandboxMessage(mission.PrepareForNetwork());
        }
    }

    /// <summary>
    /// Events are sent after the same 0.3-second wait, with no further check.
    /// </summary>
    IEnumerator WaitAndNetworkEvent(Hashtable message) {
        yield return new WaitForSeconds(0.3f);
        Battlefield.SendSandboxMessage(message);
    }

    #endregion Network

    #region Early stage of sandbox initialization

    /// <summary>
    /// Each call starts its own coroutine. All of them share preparingToCallMission, so the first
    /// to finish clears the flag even if another is still waiting.
    /// </summary>
    protected void LaunchMissions(float inTime, int amount) {
        StartCoroutine(CallMissionLaunchAfter(inTime, amount));
    }

    protected bool IsMissionBeingLaunched() {
        return preparingToCallMission;
    }

    /// <summary>
    /// The flag covers only the wait and the synchronous launch after it, so IsMissionBeingLaunched
    /// is true for exactly afterSeconds.
    /// </summary>
    IEnumerator CallMissionLaunchAfter(float afterSeconds, int amountOfMissions) {
        preparingToCallMission = true;
        yield return new WaitForSeconds(afterSeconds);
        PerformLaunchMissions(amountOfMissions);
        preparingToCallMission = false;
    }

    /// <summary>
    /// Candidates are randomized before the concurrency check. When the limit is already reached,
    /// they are discarded and an error is logged. Otherwise every returned mission is added. All
    /// shown callers ask for one.
    /// </summary>
    void PerformLaunchMissions(int amount) {
        var missions = RandomizeMissions(amount);

        if (currentMissions.Count >= MissionsConcurrent) {
            Debug.LogError("SandboxMissionMaster.LaunchMissions cant launch " + amount + " missions, we already have " + currentMissions.Count + " going");
            return;
        }

        float missionMinimumTime = MinimumObjectiveTime();
        float missionAddedTime = MaximumObjectiveTime();

        foreach(var mission in missions) {
            // Minutes times 60 gives seconds. Example at difficulty 2: a roll of 5 minutes gives
            // 300 seconds, which is 390 with AdditionalTimer 2 and 210 with AdditionalTimer 1.
            float waitMinutes = UnityEngine.Random.Range(missionMinimumTime, missionAddedTime) * 60.0f;
            // AdditionalTimer 1 shortens by 90 seconds, 2 lengthens by 90 and 3 by 180, each
            // floored at 60 seconds. Any other value keeps the roll. Example: a 120-second roll
            // with timer 1 becomes max(30, 60), which is 60.
            switch (PlayerData.SandboxSettings.AdditionalTimer) {
                case 1:
                    waitMinutes = Mathf.Max(waitMinutes - 90f, 60f);
                    break;
                case 2:
                    waitMinutes = Mathf.Max(waitMinutes + 90f, 60f);
                    break;
                case 3:
                    waitMinutes = Mathf.Max(waitMinutes + 180f, 60f);
                    break;
            }
            mission.SetDeadline(waitMinutes);

            // Prepare runs after SetDeadline, and the log line reads the deadline as seconds
            // remaining from now.
            mission.Prepare(this);
            Debug.LogFormat("SandboxMissionMaster mission {0} launched, deadline in {1}, sandbox difficulty = {2}", mission.ToString(), (float)mission.deadline - Time.time, PlayerData.SandboxSettings.Difficulty);

            currentMissions.Add(mission);
            // The mission is broadcast 0.3 seconds later through WaitAndNetworkMission rather than
            // immediately.
            StartCoroutine(WaitAndNetworkMission(mission));

            Singleton<RadioChatterSystem>.Instance.RequestBattlefieldChatter("hq", RadioChatterSystem.ChatterType.TASK_NEW);
        }
        UpdateMissionTasks();
    }

    /// <summary>
    /// Runs on every client. The first pass gathers map grid positions from missions that show a
    /// grid. The second pass pushes each mission's text, deadline and grid label to TaskHUD. The
    /// map zones and the win/loss counter are then rebuilt from the current lists.
    /// </summary>
    protected void UpdateMissionTasks() {
        var gridPositions = new List<Vector3>();
        foreach(var mission in currentMissions) {
            if (mission.ShouldShowGridMap()) {
                List<Vector3> missionGridPositions = mission.GetMapGridPositions();
                if (missionGridPositions != null && missionGridPositions.Count > 0) {
                    gridPositions.AddRange(missionGridPositions);
                }
            }
        }
        
        foreach(var mission in currentMissions) {
            int uniqueId = mission.UniqueId;
            string task = mission.GetTaskString();
            float deadline = (float)mission.deadline;
            string gridText = mission.GetMapGridText();
            TaskHUD.UpdateTask(uniqueId, task, deadline, 0, gridText);
        }

        MapTaskZones.BuildTaskGrid(gridPositions);
        // The thresholds are passed as they are, so -1 reaches the points HUD when winning or
        // losing by amount is disabled.
        PointsHUD.UpdateTaskCounter(missionsCompleted.Count, MissionsToWin, missionsFailed.Count, MissionsToLose);
    }


    #endregion Early sandbox initialization

    #region Late stage of sandbox initialization


    /// <summary>
    /// Events are only queued here. Update's 15-second tick launches them one at a time.
    /// </summary>
    protected void AddEventRequest(bool positive, int amount) {
        if (positive) {
            positiveEventsPlanned += amount;
        } else {
            negativeEventsPlanned += amount;
        }
    }

    /// <summary>
    /// Leader-only setup of the starting battlefield. Zone ownership comes first, then zone
    /// relations, then spawn candidates per team, defenses and posts, and finally the first mission
    /// launch. Every amount comes from Setting, and player and enemy amounts are swapped so the
    /// player side always lands on PlayerTeam.
    /// </summary>
    protected virtual void InitializeSandbox() {
        var difficultySetting = Setting;

        if (MapDescriptor.Ref.gameModeFrontline) {
            if (PlayerTeam == 1) {
                // In frontline mode the second argument is always team 1's amount and the third
                // team 2's. Team 2 counts lines from the opposite end, so for team 1 the first
                // line gets the player's first-line amount and the enemy's fourth-line amount.
                InitLZLine(mapDescriptor.firstLine, difficultySetting.playerSide.firstLineAmount, difficultySetting.enemySide.fourthLineAmount);
                InitLZLine(mapDescriptor.secondLine, difficultySetting.playerSide.secondLineAmount, difficultySetting.enemySide.thirdLineAmount);
                InitLZLine(mapDescriptor.thirdLine, difficultySetting.playerSide.thirdLineAmount, difficultySetting.enemySide.secondLineAmount);
                InitLZLine(mapDescriptor.fourthLine, difficultySetting.playerSide.fourthLineAmount, difficultySetting.enemySide.firstLineAmount);

                // Specifically captured zones are assigned directly to a team number: the player
                // side's to PlayerTeam, the enemy side's to the other team.
                foreach (var captured in difficultySetting.playerSide.specificallyCaptured) {
                    PrepareLZ(captured, 1, true);
                }

                foreach (var captured in difficultySetting.enemySide.specificallyCaptured) {
                    PrepareLZ(captured, 2, true);
                }
            } else {
                InitLZLine(mapDescriptor.firstLine, difficultySetting.enemySide.firstLineAmount, difficultySetting.playerSide.fourthLineAmount);
                InitLZLine(mapDescriptor.secondLine, difficultySetting.enemySide.secondLineAmount, difficultySetting.playerSide.thirdLineAmount);
                InitLZLine(mapDescriptor.thirdLine, difficultySetting.enemySide.thirdLineAmount, difficultySetting.playerSide.secondLineAmount);
                InitLZLine(mapDescriptor.fourthLine, difficultySetting.enemySide.fourthLineAmount, difficultySetting.playerSide.firstLineAmount);

                foreach (var captured in difficultySetting.playerSide.specificallyCaptured) {
                    PrepareLZ(captured, 2, true);
                }

                foreach (var captured in difficultySetting.enemySide.specificallyCaptured) {
                    PrepareLZ(captured, 1, true);
                }
            }
            Debug.Log("Prepared frontline mode LZ's, playerteam is " + PlayerTeam);
        }
        else if (PlayerTeam == 1) {
            foreach (var friendlyLZ in difficultySetting.simpleSides.specificallyFriendlyLZs) {
                PrepareLZ(friendlyLZ, 1, true);
            }

            foreach (var enemyLZ in difficultySetting.simpleSides.specificallyEnemyLZs) {
                PrepareLZ(enemyLZ, 2, true);
            }
            InitOnlyLandingZones(difficultySetting.simpleSides.friendlyCaptured, difficultySetting.simpleSides.enemyCaptured);
        } else {
            foreach (var friendlyLZ in difficultySetting.simpleSides.specificallyFriendlyLZs) {
                PrepareLZ(friendlyLZ, 2, true);
            }

            foreach (var enemyLZ in difficultySetting.simpleSides.specificallyEnemyLZs) {
                PrepareLZ(enemyLZ, 1, true);
            }
            InitOnlyLandingZones(difficultySetting.simpleSides.enemyCaptured, difficultySetting.simpleSides.friendlyCaptured);
        }

        // Relations are refreshed after all ownership changes so the spawn and convoy logic below
        // sees the final teams.
        Battlefield.UpdateLandingZoneRelations();

        var teamOneSpawns = new List<UnitSpawn>();
        var teamTwoSpawns = new List<UnitSpawn>();

        // A spawn becomes a defense candidate for each team that owns a zone linked to it. Neutral
        // zones, team 0, contribute no candidates.
        foreach(var lz in Battlefield.landingZones.Values) {
            if (lz.team == 1) {
                teamOneSpawns.AddRange(spawns.FindAll(s => s.linkedLZ.Contains(lz)));
            } else if (lz.team == 2) {
                teamTwoSpawns.AddRange(spawns.FindAll(s => s.linkedLZ.Contains(lz)));
            }
            // Every ConvoyZone starts as controlled, whatever its team.
            if (lz is ConvoyZone) {
                ((ConvoyZone)lz).controlled = true; // initialize as controlled if it was already captured or lost
            }
        }

        Debug.Log("Spawn candidates for 1: " + teamOneSpawns.Count + " for 2: " + teamTwoSpawns.Count);

        // Frontline mode reads defense counts from the player and enemy sides; simple mode reads
        // them from simpleSides.
        int defenseAmountFriendly;
        int defenseAmountEnemy;
        if (MapDescriptor.Ref.gameModeFrontline) {
            defenseAmountFriendly = difficultySetting.playerSide.defensesAmount;
            defenseAmountEnemy = difficultySetting.enemySide.defensesAmount;
        }
        else {
            defenseAmountFriendly = difficultySetting.simpleSides.friendlyDefenses;
            defenseAmountEnemy = difficultySetting.simpleSides.enemyDefenses;
        }
        // Friendly amounts go to PlayerTeam's candidate list and enemy amounts to the other
        // team's.
        if (PlayerTeam == 1) {
            InitializeRandomDefenses(teamOneSpawns, defenseAmountFriendly, 1);
            InitializeRandomDefenses(teamTwoSpawns, defenseAmountEnemy, 2);
        } else {
            InitializeRandomDefenses(teamOneSpawns, defenseAmountEnemy, 1);
            InitializeRandomDefenses(teamTwoSpawns, defenseAmountFriendly, 2);
        }


        int line1, line2;
        if (MapDescriptor.Ref.gameModeFrontline) {
            line1 = difficultySetting.playerSide.postAmount;
            line2 = difficultySetting.enemySide.postAmount;

        }
        else {
            line1 = difficultySetting.simpleSides.friendlyPosts;
            line2 = difficultySetting.simpleSides.enemyPosts;

        }
        // Post amounts are reordered into team 1 and team 2 values, in the same way as defenses.
        InitializePostDefenses(spawns, (PlayerTeam == 1) ? line1 : line2, (PlayerTeam == 1) ? line2 : line1);

        Debug.Log("Initialized sandbox with difficulty = " + PlayerData.SandboxSettings.Difficulty);
        // The first mission appears missionLaunchTimeout seconds after initialization.
        LaunchMissions(missionLaunchTimeout, 1);

    }

    /// <summary>
    /// Positive events run for PlayerTeam and negative ones for EnemyTeam. Only events with a
    /// message show a chat line locally and are broadcast 0.3 seconds later.
    /// </summary>
    protected void LaunchEvents(bool positive, int amount) {
        var eventList = RandomizeEvents(amount, positive);

        Debug.Log("Randomized " + eventList.Count + " of " + (positive ? "positive" : "negative") + " events");

        int team = positive ? PlayerTeam : EnemyTeam;

        foreach (var eventInst in eventList) {
            eventInst.Execute(this, team);
            if (eventInst.HasMessage()) {
                IngameHUD.Ref.GameChat.AddMessage(Localization.Get("Sandbox.Intel"), eventInst.GetEventMessage(positive), true, false, false);
                StartCoroutine(WaitAndNetworkEvent(eventInst.GetNetworkMessage(positive)));
            }
        }
    }

    /// <summary>
    /// Builds candidates from every landing zone by owner and then from the spawns. It keeps one
    /// representative per MissionType, then for each slot picks a type uniformly and a candidate of
    /// that type at random. A rare mission type is therefore as likely as a common one. Critical
    /// candidates get a separate 50% chance to take a slot.
    /// </summary>
    protected virtual List<SandboxMission> RandomizeMissions(int amount, bool unique = true, bool criticalTaskIfPossible = false) {
        var criticalCandidates = new List<SandboxMission>();
        var missionCandidates = new List<SandboxMission>();

        foreach(var lz in Battlefield.landingZones.Values) {
            // Zones capturable only by vehicles never produce missions.
            if (lz.onlyVehicleCapture) {
                continue;
            }
            if (lz.team != 0 && lz.team != PlayerTeam) { // corresponding LZ is center LZ or LZ of our team then its a hold op, otherwise its attack op
                if (lz is ConvoyZone) {
                    var convoyLz = (ConvoyZone)lz;
                    // Capture-under-fire missions on enemy convoy zones are offered only when no
                    // player helicopters are in range of the zone.
                    var helicoptersHere = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position);

                    // special mission: stop enemy convoy going to our friendly convoy destination
                    var allReinforced = convoyLz.GetAllFriendlyCZs(false);
                    foreach(var rein in allReinforced) {
                        // if only destination point is captured by enemy then stop transport mission happens
                        if (rein.NeedsVehicleReinforcement()) {
                            var destinationConvoys = rein.GetAllEnemyCZs(true);
                            if (destinationConvoys.Count > 0) {
                                missionCandidates.Add(new MissionStopConvoy(convoyLz, rein));
                            }
                        }
                    }

                    // being attacked, stop defense mission: eliminate defenses and hold da fort!
                    if (allReinforced.Count >= 1) {
                        var defensesAttackingTarget = new List<UnitSpawn>();
                        foreach(var defense in spawns) {
                            // A defense counts when it is a landing-zone defense linked to this
                            // convoy zone and held by a team other than the player's.
                            if (defense.landingZoneDefense && defense.linkedLZ.Contains(convoyLz) && defense.IsTakenByEnemy(PlayerTeam)) {
                                defensesAttackingTarget.Add(defense);
                            }
                        }
                        if (defensesAttackingTarget.Count > 0) {
                            missionCandidates.Add(new MissionReconLZAndDefenses(convoyLz, defensesAttackingTarget));
                        }
                    }

                    // special mission: stop transport going against us - enemy transport units will be destroyed
                    var allEnemies = convoyLz.GetAllEnemyCZs(true);
                    foreach(var rein in allEnemies) {// foreach convoyzone adjucent (translated) with convoyZone
                        if (rein.team != 0) {// if that convoyzone is taken
                            var helicoptersNearRein = Battlefield.GetHelicoptersInRange(PlayerTeam, rein.transform.position);
                            if (helicoptersNearRein.Count == 0) {// and no helicoptors flying near
                                missionCandidates.Add(new MissionStopSingleAttack(rein, lz)); // mission candidate to stop convoy going towards another convoyzone near target lz
                            }
                        }
                    }

                    // so if CZ is not self-reinforced and is controlled by another team we add generic mission of retake
                    if (convoyLz.isSelfReinforced) {
                        // A self-reinforced enemy zone needs just one enemy neighbour for both
                        // clear and capture missions. Capture under fire still requires no player
                        // helicopters nearby.
                        if (allEnemies.Count >= 1) {
                            if (helicoptersHere.Count == 0) {
                                missionCandidates.Add(new MissionCaptureLZUnderFire(lz));
                            }
                            missionCandidates.Add(new MissionClearLZ(lz));
                        }
                    } else {
                        // Without self-reinforcement, one enemy neighbour allows clearing but
                        // capture under fire needs at least two. With a single neighbour only
                        // MissionClearLZ is offered.
                        if (allEnemies.Count >= 1) {
                            missionCandidates.Add(new MissionClearLZ(lz));
                            if (allEnemies.Count >= 2 && helicoptersHere.Count == 0) {
                                missionCandidates.Add(new MissionCaptureLZUnderFire(lz));
                            }
                        }
                    }
                } else {
                    // Enemy zones that are not convoy zones always offer a clear mission.
                    missionCandidates.Add(new MissionClearLZ(lz));
                }
            }
            else if(lz.team == 0) {
                var helicoptersHere = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position);
                if (lz is ConvoyZone) {
                    var convoyLz = (ConvoyZone)lz;

                    // A neutral convoy zone next to any enemy-held zone offers only capture under
                    // fire, and only with no helicopters nearby. Otherwise it offers the plain
                    // capture.
                    var inLZNeighboursCZ = convoyLz.GetAllRelatedWithTeam(EnemyTeam);

                    if (inLZNeighboursCZ.Count > 0) {
                        if (helicoptersHere.Count == 0) {
                            missionCandidates.Add(new MissionCaptureLZUnderFire(lz));
                        }
                    } else {
                        missionCandidates.Add(new MissionCaptureLZ(lz));
                    }
                } else {
                    // A neutral zone that isn't a convoy zone can offer both capture types, so the
                    // type pick below can land on either.
                    if (helicoptersHere.Count == 0) {
                        missionCandidates.Add(new MissionCaptureLZUnderFire(lz));
                    }
                    missionCandidates.Add(new MissionCaptureLZ(lz));
                }
            } else if(lz.team == PlayerTeam) {
                var helicoptersHere = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position);

                // A friendly zone below full strength offers resupply. It also offers casualty
                // evacuation when no player helicopter is within 150 of it.
                if(lz.GetSoldierPercent() != 100) {
                    missionCandidates.Add(new MissionResupply(lz));
                    var helicopterBiggerRadius = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 150f);
                    if (helicopterBiggerRadius.Count == 0) {
                        missionCandidates.Add(new MissionEvacCasualties(lz));
                    }
                }

                if (lz is ConvoyZone) {
                    var convoyLz = (ConvoyZone)lz;

                    var inLZNeighbourCEnemyCZ = convoyLz.GetAllEnemyCZs(false);
                    foreach(var neighbourE in inLZNeighbourCEnemyCZ) {
                        var helicoptersNearNeighbourE = Battlefield.GetHelicoptersInRange(PlayerTeam, neighbourE.transform.position);
                        if (helicoptersNearNeighbourE.Count == 0) {
                            missionCandidates.Add(new MissionStopSingleAttack(lz, neighbourE));
                        }
                        missionCandidates.Add(new MissionSupportVehicleAttack(lz, neighbourE));
                        // A self-reinforced enemy neighbour, together with this zone being
                        // vehicled and position-captured, also adds a separate support instance to
                        // the critical list.
                        if (neighbourE is ConvoyZone && ((ConvoyZone)neighbourE).isSelfReinforced) {
                            if (convoyLz.IsVehicledAndPositionCaptured()) {
                                criticalCandidates.Add(new MissionSupportVehicleAttack(lz, neighbourE));
                            }
                        }
                    }
                    // Holding the zone requires at least two enemy neighbours, while evacuation
                    // below needs only one.
                    if (inLZNeighbourCEnemyCZ.Count > 1) {
                        missionCandidates.Add(new MissionHoldLZ(lz));
                    }
                    if (inLZNeighbourCEnemyCZ.Count > 0) {
                        var helicoptersHereBiggerRadius = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 150f);
                        if (helicoptersHereBiggerRadius.Count == 0) {
                            missionCandidates.Add(new MissionEvacCasualties(lz));
                        }
                    }
                }

                if (helicoptersHere.Count == 0) {
                    missionCandidates.Add(new MissionClearAroundLZ(lz));
                }
            }
        }

        // Second source of candidates: operation spawns and spawns held by a team other than the
        // player's. Spawn classes not matched here add nothing.
        foreach(var spawn in spawns) {
            if (spawn is TankAttackOperation) {
                var convoyOp = (TankAttackOperation)spawn;
                if (convoyOp.OnlyWhenTeamIs != 0 && convoyOp.OnlyWhenTeamIs != PlayerTeam) { // if this isn't this mission team, then skip it
                    continue;
                }
                // A tank attack is offered only while the operation is empty and its target zone
                // isn't already the enemy's.
                if (convoyOp.IsEmpty() && convoyOp.towardsLZ.team != EnemyTeam) {
                    missionCandidates.Add(new StopTankAttack(convoyOp));
                }
            }
            else if (spawn is KillOrRescueOperation) {
                var artyHuntOp = (KillOrRescueOperation)spawn;
                if (artyHuntOp.ArtilleryHuntOp && artyHuntOp.IsEmpty()) {
                    missionCandidates.Add(new ArtilleryHunt(artyHuntOp));
                }
            } else if (spawn.IsTakenByEnemy(PlayerTeam)) {
                // Spawns held by a team other than the player's become vehicle-destroy or infantry
                // search missions, depending on their class.
                if (spawn is VehicleUnitSpawn) {
                    missionCandidates.Add(new MissionDestroyVehicles(spawn));
                } else if (spawn is InfantryUnitSpawn) {
                    missionCandidates.Add(new MissionSearchAndDestroyInfantry(spawn));
                }
            } else if (spawn.IsEmpty() && spawn is InfantryUnitSpawn) {
                // An empty infantry spawn offers an exfiltration mission for the player's team.
                missionCandidates.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
            }
        }

        Debug.Log("Total mission candidates = " + missionCandidates.Count + " critical candidates = " + criticalCandidates.Count);

        // The first candidate of each MissionType serves only as that type's token for the uniform
        // type pick.
        var uniqueFiltered = new List<SandboxMission>();
        foreach(var mission in missionCandidates) {
            if (!uniqueFiltered.Exists(t => t.MissionType == mission.MissionType)) {
                uniqueFiltered.Add(mission);
            }
        }

        var toReturn = new List<SandboxMission>();
        

            // With 50% odds one critical mission is chosen if no running mission equals it. It
            // takes up a slot, so with amount 1 the loop below then runs zero times.
            if (criticalCandidates.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.5) {
                var criticalMission = criticalCandidates.Random();
                if (!currentMissions.Exists(m => m.IsEqual(criticalMission))) {
                    Debug.Log("Choosing at least one critical mission: " + criticalMission.GetTaskString());
                    toReturn.Add(criticalMission);
                }
            }
            for (int i = 0, l = amount - toReturn.Count; i < l; i++) {
                // Stops once either pool is empty, so fewer than amount missions may be returned.
                if (missionCandidates.Count == 0 || uniqueFiltered.Count == 0) {
                    Debug.Log("No candidates (" + missionCandidates.Count + ") or no unique candidates (" + uniqueFiltered.Count + ") left!");
                    break; // no candidates or no unique candidates left
                }

                if (unique) {
                    var randomType = uniqueFiltered.Random();
                    if (!missionCandidates.Exists(c => c.MissionType == randomType.MissionType)) { // handle exception: missionring somehow removed by outside scripts
                        uniqueFiltered.Remove(randomType);
                        continue;
                    }
                    var randomMission = missionCandidates.FindAll(m => m.MissionType == randomType.MissionType).Random();
                    // A pick that equals a running or already chosen mission is dropped from the
                    // candidates. Its iteration is still used up, which can shorten the result.
                    if (currentMissions.Exists(m => m.IsEqual(randomMission)) || toReturn.Exists(m => m.IsEqual(randomMission))) {
                        missionCandidates.Remove(randomMission);
                        continue;
                    }

                    toReturn.Add(randomMission);
                    missionCandidates.Remove(randomMission);
                    // The chosen type is retired, so one call never returns two missions of the
                    // same type.
                    uniqueFiltered.Remove(randomType);
                } else {
                    // Without uniqueness, any candidate may be picked, and types can repeat.
                    var randomMission = missionCandidates.Random();
                    if (currentMissions.Exists(m => m.IsEqual(randomMission)) || toReturn.Exists(m => m.IsEqual(randomMission))) {
                        missionCandidates.Remove(randomMission);
                        continue;
                    }

                    toReturn.Add(randomMission);
                    missionCandidates.Remove(randomMission);
                }
            }
        return toReturn;
    }

    /// <summary>
    /// Builds event candidates by zone owner. Negative events use zones that are neutral or held by
    /// another team; positive events use the player's zones. Post-line defense events are then
    /// added, and events are picked uniformly by SandboxEventId and then within that id. Positive
    /// calls may first take one event from a separate vehicle-convoy pool.
    /// </summary>
    protected virtual List<SandboxEvent> RandomizeEvents(int amount, bool positiveEvents, bool unique = true) {
        var sortedCandidates = new SortedList<float, SandboxEvent>();

        var eventCandidatesPositive = new List<SandboxEvent>();
        var eventCandidatesPositiveSelfReinforced = new List<SandboxEvent>();
        var eventCandidatesNeutral = new List<SandboxEvent>();

        foreach(var lz in Battlefield.landingZones.Values) {
            if (lz.onlyVehicleCapture) {
                continue;
            }
            // Neutral zones give only negative events: captures of empty linked defenses, and a
            // zone capture when no player helicopter is within 600.
            if (lz.team == 0) {
                if (!positiveEvents) {
                    foreach (var defenseSpawn in spawns.FindAll(s => { return s.IsEmpty() && s.linkedLZ.Contains(lz); })) {
                        eventCandidatesNeutral.Add(new CaptureDefensePoint(defenseSpawn));
                    }
                    var helicoptersNear = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 600f);
                    if (helicoptersNear.Count == 0) {
                        eventCandidatesNeutral.Add(new CaptureLandingZone(lz));
                    }
                }
            } else if (lz.team == PlayerTeam) {
                // Player zones give positive events: captures of empty linked defenses and vehicle
                // convoys to friendly neighbours with an empty route.
                if (positiveEvents) {
                    foreach (var defenseSpawn in spawns.FindAll(s => { return s.IsEmpty() && s.linkedLZ.Contains(lz); })) {
                        eventCandidatesPositive.Add(new CaptureDefensePoint(defenseSpawn));
                    }

                    if (lz is ConvoyZone) {
                        var convoyZone = lz as ConvoyZone;
                        if (convoyZone.IsReinforcedWithVehicles()) {
                            var friendlyCZs = convoyZone.GetAllFriendlyCZs(false);
                            foreach (var otherCZ in friendlyCZs) {
                                ConvoyZone neighbor = otherCZ;
                                if (convoyZone.HasEmptyRouteTo(otherCZ, false) && !neighbor.IsReinforcedWithVehicles()) {
                                    // The convoy goes to the ordinary positive pool only when the
                                    // neighbour's line is armored for the player and the neighbour
                                    // isn't self-reinforced. Every other case goes to the pool
                                    // sampled by the 50% roll below.
                                    if (!(IsLineArmored(otherCZ, PlayerTeam) && !neighbor.isSelfReinforced)) {
                                        eventCandidatesPositiveSelfReinforced.Add(new VehicleConvoyReinforcement(convoyZone, otherCZ));
                                    } else {
                                        eventCandidatesPositive.Add(new VehicleConvoyReinforcement(convoyZone, otherCZ));
                                    }
                                }
                            }
                        }
                    }
                }
            } else if (lz.team != PlayerTeam) {
                // Zones of another team give negative events, each requiring no player helicopter
                // within 350 of the zone.
                if (!positiveEvents) {
                    foreach (var defenseSpawn in spawns.FindAll(s => { return s.IsEmpty() && s.linkedLZ.Contains(lz); })) {
                        var helicoptersNear = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350f);
                        if (helicoptersNear.Count == 0) {
                            eventCandidatesNeutral.Add(new CaptureDefensePoint(defenseSpawn));
                        }
                    }

                    if (lz is ConvoyZone) {
                        var convoyZone = (ConvoyZone)lz;
                        // An enemy vehicle attack is offered toward each player zone reachable by
                        // an empty route from this zone.
                        var enemyCZs = convoyZone.GetAllEnemyCZs(false);
                        foreach (var otherCZ in enemyCZs) {
                            if (convoyZone.HasEmptyRouteTo(otherCZ, false)) {
                                var helicoptersNear = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350f);
                                if (helicoptersNear.Count == 0) {
                                    eventCandidatesNeutral.Add(new EnemyVehicleAttack(convoyZone, otherCZ));
                                }
                            }
                        }

                        // A vehicle-reinforced enemy zone can push convoys to neighbours of its
                        // own team that lack vehicles.
                        if (convoyZone.IsReinforcedWithVehicles()) {
                            var friendlyCZs = convoyZone.GetAllFriendlyCZs(false);
                            foreach (var otherCZ in friendlyCZs) {
                                ConvoyZone neighbor = otherCZ;
                                if (!neighbor.IsReinforcedWithVehicles() && convoyZone.HasEmptyRouteTo(neighbor, false)) {
                                    var helicoptersNear = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350f);
                                    if (helicoptersNear.Count == 0) {
                                        eventCandidatesNeutral.Add(new VehicleConvoyReinforcement(convoyZone, neighbor));
                                    }
                                }
                            }
                        }

                        // A vehicle-reinforced enemy zone below full strength can reinforce
                        // itself.
                        if (convoyZone.IsReinforcedWithVehicles() && convoyZone.GetSoldierPercent() != 100) {
                            var helicoptersNear = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350f);
                            if (helicoptersNear.Count == 0) {
                                eventCandidatesNeutral.Add(new ReinforceLandingZone(convoyZone));
                            }
                        }
                    }
                }
            }
        }

        // frontline defense based events, only spawn defense events on remaining contested defense post lines
        var defenseSpawns = spawns.FindAll(s => s.postDefense && s.IsEmpty());
        if (defenseSpawns.Count > 0) {
            defenseSpawns.RemoveAll(p => !p.IsEmpty());
        }
        // Post lines are numbered from team 1's side. A negative event for team 1 targets the
        // highest empty line, and a positive one the lowest. Team 2 mirrors both choices.
        if (PlayerTeam == 1) {
            if (!positiveEvents && defenseSpawns.Count > 0) {
                // Posts with a player helicopter within 300 are excluded from negative events
                // before a line is chosen.
                defenseSpawns.RemoveAll(p => Battlefield.GetHelicoptersInRange(PlayerTeam, p.transform.position, 300f).Count > 0);

                // The sort is descending, so index 0 has the highest line; for lines {1, 2, 3} it
                // picks 3.
                defenseSpawns.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
                // Index 0 is read only when the helicopter filter just above left the list
                // non-empty; otherwise no post line is chosen and nothing is added.
                int currentLineEnemy = defenseSpawns.Count > 0 ? defenseSpawns[0].postLineForTeam1 : 0;
                // Every empty post on that line becomes a candidate, so one line can contribute
                // several.
                defenseSpawns.FindAll(p => p.postLineForTeam1 == currentLineEnemy).ForEach(p => eventCandidatesNeutral.Add(new CaptureDefensePost(p)));

                defenseSpawns.RemoveAll(p => p.postLineForTeam1 == currentLineEnemy);
            }

            if (positiveEvents && defenseSpawns.Count > 0) {
                // The sort is ascending here, and posts marked onlyForEnemyTeam are excluded from
                // positive events.
                defenseSpawns.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));

                int currentLineFriendly = defenseSpawns[0].postLineForTeam1;
                defenseSpawns.FindAll(p => !p.onlyForEnemyTeam && p.postLineForTeam1 == currentLineFriendly).ForEach(p => eventCandidatesPositive.Add(new CaptureDefensePost(p)));
            }
        }
        else {
            if (!positiveEvents && defenseSpawns.Count > 0) {
                defenseSpawns.RemoveAll(p => Battlefield.GetHelicoptersInRange(PlayerTeam, p.transform.position, 300f).Count > 0);

                // For team 2 the enemy's target is the lowest-numbered line; for lines {1, 2, 3}
                // it picks 1.
                defenseSpawns.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
                int currentLineEnemy = defenseSpawns.Count > 0 ? defenseSpawns[0].postLineForTeam1 : 0;
                defenseSpawns.FindAll(p => p.postLineForTeam1 == currentLineEnemy).ForEach(p => eventCandidatesNeutral.Add(new CaptureDefensePost(p)));

                defenseSpawns.RemoveAll(p => p.postLineForTeam1 == currentLineEnemy);
            }

            if (positiveEvents && defenseSpawns.Count > 0) {
                // For team 2 the positive target is the highest-numbered line.
                defenseSpawns.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));

                int currentLineFriendly = defenseSpawns[0].postLineForTeam1;
                defenseSpawns.FindAll(p => !p.onlyForEnemyTeam && p.postLineForTeam1 == currentLineFriendly).ForEach(p => eventCandidatesPositive.Add(new CaptureDefensePost(p)));
            }
        }


        // Negative calls draw from the neutral pool and positive calls from the positive pool. The
        // list is modified as events are picked.
        var eventCandidates = positiveEvents ? eventCandidatesPositive : eventCandidatesNeutral;

        var selfReinforcedCandidates = new List<SandboxEvent>();
        if (positiveEvents) {
            // On positive calls, with 50% odds, one self-reinforced convoy event is taken first
            // and counts toward amount.
            if (eventCandidatesPositiveSelfReinforced.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.5f) {                
                var selfReinforcedEvent = eventCandidatesPositiveSelfReinforced.Random();
                selfReinforcedCandidates.Add(selfReinforcedEvent);
            }
        }

            // With uniqueness, one token per SandboxEventId drives a uniform pick by id, and each
            // id is used at most once per call.
            if (unique) {
                var uniqueFiltered = new List<SandboxEvent>();
                foreach(var sandevent in eventCandidates) {
                    if (!uniqueFiltered.Exists(t => t.SandboxEventId == sandevent.SandboxEventId)) {
                        uniqueFiltered.Add(sandevent);
                    }
                }

                // The loop ends at amount or when either pool is empty, so the result can be
                // shorter than requested, or empty.
                while (selfReinforcedCandidates.Count < amount && eventCandidates.Count > 0 && uniqueFiltered.Count > 0) { // additional check to ensure enough candidates present
                    var randomUniqueEvent = uniqueFiltered.Random();
                    var randomEvent = eventCandidates.FindAll(e => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
                    selfReinforcedCandidates.Add(randomEvent);
                    uniqueFiltered.Remove(randomUniqueEvent);
                    eventCandidates.Remove(randomEvent);
                }
            } else {
                while (selfReinforcedCandidates.Count < amount && eventCandidates.Count > 0) { // additional check to ensure enough candidates present
                    var randomEvent = eventCandidates.Random();
                    selfReinforcedCandidates.Add(randomEvent);
                    eventCandidates.Remove(randomEvent);
                }
            }
        // The returned list holds every selected event, including the self-reinforced pick.
        return selfReinforcedCandidates;
    }

    /// <summary>
    /// Finds the first of the four map lines naming this zone. The line counts as armored unless
    /// some ConvoyZone of the given team on it has soldiers and lacks vehicle reinforcement. A zone
    /// on no line also counts as armored.
    /// </summary>
    private bool IsLineArmored(LandingZone lz, int team) {
        string[] line = null;
        if (mapDescriptor.firstLine.Contains(lz.name)) {
            line = mapDescriptor.firstLine;
        } else if (mapDescriptor.secondLine.Contains(lz.name)) {
            line = mapDescriptor.secondLine;
        } else if (mapDescriptor.thirdLine.Contains(lz.name)) {
            line = mapDescriptor.thirdLine;
        } else if (mapDescriptor.fourthLine.Contains(lz.name)) {
            line = mapDescriptor.fourthLine;
        }
        if (line != null) {
            foreach(var item in line) {
                var zone = Battlefield.GetLandingZone(item);
                if (zone is ConvoyZone) {
                    ConvoyZone czone = zone as ConvoyZone;
                    if (czone.team == team && czone.GetSoldierPercent() > 0 && !czone.IsReinforcedWithVehicles()) { 
                        return false;
                    }
                }
            }
            return true;
        }
        return true;
    }
    /// <summary>
    /// Serializable pools of vehicle prefabs by role. Callers get prefab names, never the objects
    /// themselves.
    /// </summary>
    [System.Serializable]
    [Beebyte.Obfuscator.SkipRename]
    public class TankAttackComposition {
        public List<GameObject> heavy  = new List<GameObject>();
        public List<GameObject> antiair = new List<GameObject>();
        public List<GameObject> light = new List<GameObject>();
        public List<GameObject> unarmed = new List<GameObject>();
        public List<GameObject> lander = new List<GameObject>();
        public List<GameObject> amphi = new List<GameObject>();

        /// <summary>
        /// Returns the name of a random light prefab, or an empty string when the pool is empty.
        /// </summary>
        public string GetRandomLightVehicleName() {
            if (light.Count > 0) {
                return light.Random().name;
            }
            return string.Empty;
        }

        public string GetRandomUnarmedVehicle() {
            if (unarmed.Count > 0) {
                return unarmed.Random().name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks amount names by weighted roll. The weights become cumulative bounds. Example:
        /// heavy 0.2, aa 0.1, light 0.5 and unarmed 0.2 give bounds 0.2, 0.3, 0.8 and 1.0, so a
        /// roll of 0.25 picks anti-air.
        /// </summary>
        public List<string> GetVehicleComp(int amount, float heavyChance, float aaChance, float lightChance, float unarmedChance = 0f)
        {
            if (heavy == null || heavy.Count == 0)
            {
                // An empty heavy pool hands its weight to light. With heavy 0.2 and light 0.5,
                // light becomes 0.7.
                lightChance += heavyChance;
                heavyChance = 0f;
            }
            if (antiair == null || antiair.Count == 0)
            {
                aaChance = 0f;
            }
            // The transfer happens before this check, so if light is also empty the transferred
            // heavy weight is dropped along with it.
            if (light == null || light.Count == 0)
            {
                lightChance = 0f;
            }
            if (unarmed == null || unarmed.Count == 0)
            {
                unarmedChance = 0f;
            }
            var heavyEnd = heavyChance;
            var aaEnd = heavyEnd + aaChance;
            var lightEnd = aaEnd + lightChance;
            var unarmedEnd = lightEnd + unarmedChance;
            // The amount only sets the list's initial capacity; the loop below adds exactly amount
            // names.
            var toReturn = new List<string>(amount);
            for (int i = 0, l = amount; i < l; i++)
            {
                var random = UnityEngine.Random.Range(0f, unarmedEnd);
                if (random < heavyEnd)
                {
                    toReturn.Add(heavy.Random().name);
                }
                else if (random < aaEnd)
                {
                    toReturn.Add(antiair.Random().name);
                }
                else if (random < lightEnd)
                {
                    toReturn.Add(light.Random().name);
                }
                else
                {
                    toReturn.Add(unarmed.Random().name);
                }
            }
            return toReturn;
        }
    }
    #endregion Late stage of sandbox initialization
}
