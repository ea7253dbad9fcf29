/*
 * Runs a scripted campaign mission for a HistoricMissionMaster. StartMission stores the master,
 * and PerformMission is then called repeatedly: it refills map spawns and, once missionStarted is
 * true, settles objectives. Objectives live in currentMissions. When one reaches its deadline,
 * completes or fails, it is counted through ObjectiveCompleted or ObjectiveFailed and removed, and
 * the task HUD and map task grid are rebuilt from the ones left. IsMissionFailed and
 * IsMissionCompleted read those counters, the helicopter death count and the mission timer, and
 * subclasses adjust the thresholds through the virtual properties. Timed helpers measure from
 * master.MissionStartTime, and chatter sequences play one at a time through a shared flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class CampaignMission : MonoBehaviour
{
    /// <summary>
    /// One step of a chatter sequence: ChatterCoroutine shows L through master.AddChatter and then
    /// waits T seconds, so T is the delay after the line, not before it.
    /// </summary>
    protected class ChatterLine
    {
        public float T;
        public string L;

        public ChatterLine()
        { }
        public ChatterLine(float time, string line)
        {
            this.T = time;
            this.L = line;
        }
    }
    [SkipRename]
    public Transform controlAreaRoot;
    [SkipRename]
    public List<GameObject> additionalSpawns;
    [SkipRename]
    public float missionMaxTimer = 10f;

    protected HistoricMissionMaster master;
    /// <summary>
    /// Incremented by PlayerHelicopterDead and compared against the difficulty setting in
    /// IsMissionFailed.
    /// </summary>
    protected int deaths;
    /// <summary>
    /// True while a chatter sequence is playing; other sequences poll it and wait.
    /// </summary>
    private bool chatterGoing;
    /// <summary>
    /// Primary and secondary tallies are raised in ObjectiveCompleted and ObjectiveFailed; an
    /// objective flagged both ways counts in both.
    /// </summary>
    protected int primaryCompleted;
    protected int secondaryCompleted;

    /// <summary>
    /// Counts every completed objective, primary or not.
    /// </summary>
    protected int completed;

    protected int primaryFailed;
    protected int secondaryFailed;

    /// <summary>
    /// Incremented once per failed objective of any kind.
    /// </summary>
    protected int avl;

    /// <summary>
    /// Active objectives; entries leave only through the RemoveAll in PerformMission.
    /// </summary>
    protected List<MissionMaster.SandboxMission> currentMissions = new List<MissionMaster.SandboxMission>();

    public virtual void StartMission(HistoricMissionMaster missionMaster)
    {
        this.master = missionMaster;
    }

    public virtual bool IsMissionFailed()
    {
        // At difficulty 3 or higher any death fails the mission. At difficulty 2 it fails only
        // once deaths reach the squad's helicopter count, e.g. 2 deaths with 2 helicopters. Lower
        // difficulties ignore deaths here.
        if (deaths > 0)
        {
            if (PlayerData.HistoricSettings.Difficulty >= 3)
                return true;
            if (PlayerData.HistoricSettings.Difficulty == 2 && deaths >= PlayerData.CurrentSquad.Helicopters.Count)
                return true;
        }

        // A single failed primary objective is enough to lose.
        if (primaryFailed > 0)
            return true;

        // After the timer expires, too few primaries is a loss: with PrimariesToWin 3 and 2 done,
        // the mission fails.
        if (IsTimeRunOut())
        {
            if (primaryCompleted < PrimariesToWin)
                return true;
        }



        return false;
    }

    public virtual bool IsMissionCompleted()
    {
        if (this.primaryCompleted >= this.PrimariesToWin)
            return true;
        // Winning by time requires primaryFailed to be no greater than
        // PrimariesFailLimitToWinByTime. With the default -1, and a counter that starts at 0 and
        // only grows, this branch never succeeds unless a subclass raises the limit.
        if (IsTimeRunOut())
        {
            if (primaryFailed <= PrimariesFailLimitToWinByTime)
                return true;
        }

        return false;
    }

    public virtual void PlayerHelicopterDead()
    {
        this.deaths++;
    }

    public virtual bool IsEvacuationMission
    {
        get
        {
            return false;
        }
    }

    public virtual int PrimariesToWin
    {
        get
        {
            return 1;
        }
    }

    public virtual int PrimariesFailLimitToWinByTime
    {
        get { return -1; }
    }

    /// <summary>
    /// The spawn pass runs on every call; the objective pass runs only when missionStarted is true.
    /// </summary>
    public virtual void PerformMission(bool missionStarted = false)
    {
        int mapRespawns = 0;
        // At most three spawns are refilled per call. The loop starts over from the beginning of
        // the dictionary on each call, so empty spawns left over are picked up on later calls.
        int maxMapRespawnsPerFrame = 3;

        foreach (UnitSpawn spawn in this.master.spawnToAreaDictionary.Keys)
        {
            ControlAreaSpawn area = this.master.spawnToAreaDictionary[spawn];
            // Trigger-only areas are never filled here, only through TriggerRespawn.
            if (area.triggerOnly)
                continue;

            if (spawn.IsEmpty())
            {
                // A spawn that has never been filled gets its units at once. After that, only
                // repeatedSpawn areas refill, and only when more than respawnTime seconds have
                // passed since the last MarkRespawn: with respawnTime 60 and the last mark at 100,
                // the spawn refills after 160.
                if (spawn.IsFirstRespawn())
                {
                    Respawn(spawn, area);
                    spawn.MarkRespawn();
                    mapRespawns++;
                }
                else if (area.repeatedSpawn)
                {
                    if (Time.time - spawn.GetLastMarkedRespawn() > area.respawnTime)
                    {
                        Respawn(spawn, area);
                        spawn.MarkRespawn();
                        mapRespawns++;
                    }
                }
            }
            //Not to have too many spawns per frame
            if (mapRespawns >= maxMapRespawnsPerFrame)
                break;
        }

        if (missionStarted)
        {
            bool objectiveRemoved = false;
            foreach (MissionMaster.SandboxMission objective in this.currentMissions)
            {
                // At the deadline the objective is settled for good: it counts as completed if
                // IsCompleted holds, otherwise as failed.
                if (objective.IsDeadlineReached())
                {
                    if (objective.IsCompleted(master))
                        ObjectiveCompleted(objective);
                    else
                        ObjectiveFailed(objective);
                    objectiveRemoved = true;
                }
                else if (objective.CheckCompletionRegulary)
                {
                    if (objective.IsCompleted(master))
                    {
                        this.ObjectiveCompleted(objective);
                        objectiveRemoved = true;
                    }
                    if (objective.IsFailedAlready(master))
                    {
                        this.ObjectiveFailed(objective);
                        objectiveRemoved = true;
                    }
                }
            }

            if (objectiveRemoved)
            {
                // Removal waits until after the foreach because changing a List while enumerating
                // it throws. The predicate repeats the same tests, so the objectives settled above
                // are the ones dropped.
                this.currentMissions.RemoveAll(m => (m.IsDeadlineReached() || m.CheckCompletionRegulary && (m.IsCompleted(master) || m.IsFailedAlready(master))));
                this.UpdateMissionTasks();
            }
        }
    }

    /// <summary>
    /// Fills a spawn on demand. It skips the empty, triggerOnly and timer checks of PerformMission
    /// and does not call MarkRespawn. The dictionary indexer throws KeyNotFoundException if the
    /// spawn has no area.
    /// </summary>
    protected void TriggerRespawn(UnitSpawn spawn)
    {
        ControlAreaSpawn area = this.master.spawnToAreaDictionary[spawn];
        Respawn(spawn, area);
    }

    /// <summary>
    /// Produces units according to the spawn's concrete type; a spawn that is neither an
    /// InfantryUnitSpawn nor a VehicleUnitSpawn produces nothing.
    /// </summary>
    protected void Respawn(UnitSpawn spawn, ControlAreaSpawn area)
    {

        if (spawn is InfantryUnitSpawn)
        {
            InfantryUnitSpawn infantry = ((InfantryUnitSpawn)spawn);
            // Team numbers are 1-based, so team 1 reads standardInfantry[0]. Invulnerability runs
            // until MissionStartTime plus invulnerableFor, e.g. start 100 and 30 gives 130;
            // otherwise 0 is passed.
            if (infantry.useSpecialPreference)
                master.SpawnInfantryAround(infantry.transform.position, infantry.radius, area.team,
                    MissionMaster.BuildSoldierTypes(infantry.regularAmount, infantry.rpgAmount, infantry.manpadAmount, infantry.mgAmount),
                    area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0);
            else
                master.SpawnInfantryAround(infantry.transform.position, infantry.radius, area.team, MissionMaster.BuildSoldierTypes(master.standardInfantry[area.team - 1]),
                    area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0);
        }
        else if (spawn is VehicleUnitSpawn)
        {
            VehicleUnitSpawn vehicle = ((VehicleUnitSpawn)spawn);
            if (vehicle.useSpecialPreference)
            {
                // Each unit's prefab name is repeated (int)chance times, so a chance of 2.7 adds
                // two copies and any chance below 1 adds none.
                List<string> list = new List<string>();
                foreach (MissionMaster.UnitChoice unit in vehicle.units)
                {
                    for (int i = 0; i < (int)unit.chance; i++)
                    {
                        list.Add(unit.prefab.name);
                    }
                }
                vehicle.ProduceVehicles(list, area.team,
                    area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0, vehicle.specialPath);
            }
            else
                vehicle.ProduceVehicles(MissionMaster.RandomizeVehiclePostSetup(master.standardVehicles[area.team - 1], false), area.team,
                    area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0, string.Empty);
        }
    }

    /// <summary>
    /// Registers an objective and rebuilds the HUD and map grid at once, so the objective shows
    /// before the next PerformMission.
    /// </summary>
    protected void AddSandboxMission(MissionMaster.SandboxMission mission)
    {
        this.currentMissions.Add(mission);
        this.UpdateMissionTasks();
    }

    #region helper methods
    protected float SecondsSinceStart()
    {
        return Time.time - this.master.MissionStartTime;
    }

    /// <summary>
    /// Absolute end time in Time.time seconds: a start of 100 with the default 10 minutes gives
    /// 700.
    /// </summary>
    protected float MissionEndTime()
    {
        return master.MissionStartTime + missionMaxTimer * 60;
    }

    /// <summary>
    /// A MissionStartTime of -1 means the mission has not started, and that never counts as timed
    /// out.
    /// </summary>
    protected bool IsTimeRunOut()
    {
        if (master.MissionStartTime != -1)
            return Time.time > master.MissionStartTime + missionMaxTimer * 60f;
        return false;
    }

    /// <summary>
    /// Remaining seconds, negative once the limit has passed; subclasses use it as the deadline for
    /// new objectives.
    /// </summary>
    protected float TimeTillEnd()
    {
        return missionMaxTimer * 60f - SecondsSinceStart();
    }

    protected float DistanceToCamera(Vector3 from)
    {
        return Vector3.Distance(from, Camera.main.transform.position);
    }

    /// <summary>
    /// Offsets are seconds after MissionStartTime. Subclasses set an offset to -1 after its event
    /// fires, which makes each timed event one-shot.
    /// </summary>
    protected bool IsTimeFor(float offset)
    {
        if (offset == -1)
            return false;
        return Time.time > master.MissionStartTime + offset;
    }

    /// <summary>
    /// Each call resends every current objective to TaskHUD and rebuilds the map grid from all
    /// their positions. The HUD category is 1 for primary, 2 for secondary and 0 otherwise, and
    /// primary wins if both are set.
    /// </summary>
    private void UpdateMissionTasks()
    {
        List<Vector3> vectors = new List<Vector3>();
        foreach (MissionMaster.SandboxMission mission in this.currentMissions)
        {
            vectors.AddRange(mission.GetMapGridPositions());
        }

        foreach (MissionMaster.SandboxMission mission in this.currentMissions)
        {
            TaskHUD.UpdateTask(mission.UniqueId, mission.GetTaskString(), mission.deadline, mission.isPrimary ? 1 : mission.isSecondary ? 2 : 0, string.Empty);
        }

        MapTaskZones.BuildTaskGrid(vectors);
    }

    protected void LaunchChatterSequence(List<ChatterLine> sequence)
    {
        StartCoroutine(ChatterCoroutine(sequence));
    }

    /// <summary>
    /// A new sequence polls every second until chatterGoing clears. StartCoroutine runs the
    /// coroutine up to its first yield straight away, so if two sequences are launched in one frame
    /// with no chatter playing, the first takes the flag and the second waits.
    /// </summary>
    private IEnumerator ChatterCoroutine(List<ChatterLine> sequence)
    {
        while (chatterGoing)
            yield return new WaitForSeconds(1);

        chatterGoing = true;
        float startTime = Time.time;
        foreach (ChatterLine line in sequence)
        {
            float timeWait = line.T;
            string chatterLine = line.L;

            this.master.AddChatter(chatterLine);
            yield return new WaitForSeconds(timeWait);
        }
        this.chatterGoing = false;
    }
    #endregion

    #region Objectives Handling
    /// <summary>
    /// Counts the objective and marks its HUD task complete, passing a time 40 s after now.
    /// Subclasses call this base method first, so the counters are current when they read them.
    /// </summary>
    protected virtual void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        UnityEngine.Debug.Log("objective completed");
        this.completed++;
        if (objective.isPrimary)
            this.primaryCompleted++;
        if (objective.isSecondary)
            this.secondaryCompleted++;
        TaskHUD.UpdateTaskComplete(objective.UniqueId, Time.time + 40f);
    }

    /// <summary>
    /// The failure counterpart of ObjectiveCompleted, passing TaskHUD the same time 40 s after now.
    /// </summary>
    protected virtual void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        UnityEngine.Debug.Log("objective failed");
        this.avl++;
        if (objective.isPrimary)
            this.primaryFailed++;
        if (objective.isSecondary)
            this.secondaryFailed++;

        TaskHUD.UpdateTaskFailed(objective.UniqueId, Time.time + 40f);
    }
    #endregion

}
