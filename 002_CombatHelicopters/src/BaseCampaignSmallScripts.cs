/*
 * Runs scripted campaign missions: a MonoBehaviour base class refills unit spawns, tracks
 * objective missions, publishes them to the task HUD and map grid, plays timed radio chatter and
 * judges failure or completion, while two subclasses script concrete missions on top of it.
 * StartMission must run first, because every other method reads the master reference it stores.
 * Each PerformMission call then tops up spawns and, when missionStarted is true, resolves
 * objectives. Objectives enter through AddSandboxMission and report to the virtual
 * ObjectiveCompleted and ObjectiveFailed hooks, whose counters feed IsMissionFailed and
 * IsMissionCompleted. Subclasses fire one-shot events with IsTimeFor and then set the time field
 * to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Map;
using CombatHelicopters.Map.Spawns;
using UnityEngine;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.Minimap;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;

[SkipRenameAttribute]
public class CampaignMission : MonoBehaviour
{
    /// <summary>
    /// Mission length in minutes; the time methods multiply it by 60, so the default of 10 gives a
    /// 600 second mission.
    /// </summary>
    [SkipRenameAttribute]
    public float missionMaxTimer = 10f;

    [SkipRenameAttribute]
    public Transform controlAreaRoot;
   
    [SkipRenameAttribute]
    public List<GameObject> additionalSpawns;

    /// <summary>
    /// Set by StartMission; spawning, chatter, timing and objective checks all go through it, so
    /// nothing else works before StartMission is called.
    /// </summary>
    protected HistoricMissionMaster master;
    /// <summary>
    /// Counted by PlayerHelicopterDead and compared against difficulty and squad size in
    /// IsMissionFailed.
    /// </summary>
    protected int deaths;

    /// <summary>
    /// True while a chatter coroutine is posting lines; other coroutines poll it so only one
    /// sequence plays at a time.
    /// </summary>
    private bool chatterGoing = false;

    // Mission status
    protected int primaryCompleted = 0;
    /// <summary>
    /// These counters only ever increase, in ObjectiveCompleted and ObjectiveFailed; subclasses
    /// compare them with fixed values to pick chatter.
    /// </summary>
    protected int secondaryCompleted = 0;
    protected int completed = 0;

    protected int primaryFailed = 0;
    protected int secondaryFailed = 0;
    protected int objectivesFailed = 0;

    /// <summary>
    /// Objectives still being tracked; PerformMission removes the ones it has resolved, so each is
    /// counted as completed or failed once.
    /// </summary>
    protected List<MissionMaster.SandboxMission> currentMissions = new List<MissionMaster.SandboxMission>();

    /// <summary>
    /// One radio line in a chatter sequence.
    /// </summary>
    protected class ChatterLine
    {
        /// <summary>
        /// Seconds to wait after this line is posted, before the next line of the sequence.
        /// </summary>
        public float T;
        /// <summary>
        /// Key handed to master.AddChatter as the line to show.
        /// </summary>
        public string L;

        public ChatterLine()
        {
        }

        public ChatterLine(float time, string line)
        {
            this.T = time;
            this.L = line;
        }
    }

    public virtual void StartMission(HistoricMissionMaster missionMaster)  
    {
       this.master = missionMaster;
    }

    /// <summary>
    /// Checks are ordered: deaths, then any failed primary, then time-out without enough primaries;
    /// the first match fails the mission.
    /// </summary>
    public virtual bool IsMissionFailed()
    {
        if(deaths > 0)
        {
            // Difficulty 3 or higher fails on the first lost helicopter; difficulty below 2 never
            // fails through deaths.
            if(PlayerData.HistoricSettings.Difficulty >= 3)
            {
                return true;
            }
            else if(PlayerData.HistoricSettings.Difficulty == 2 && deaths >= PlayerData.CurrentSquad.Helicopters.Count)
            {
                return true;
            }
        }

        if(primaryFailed > 0)
        {
            return true;
        }

        // Once time has run out, having fewer completed primaries than PrimariesToWin fails the
        // mission.
        if(IsTimeRunOut())
        {
            if (primaryCompleted < PrimariesToWin)
            {
                return true;
            }
        }
        
        return false;
    }

    public virtual bool IsMissionCompleted()
    {
        if (primaryCompleted >= PrimariesToWin)
        {
            return true;
        }

        // A time-out counts as a win only if failed primaries stay within
        // PrimariesFailLimitToWinByTime; with the default of -1 this never happens, because
        // primaryFailed starts at 0 and only grows.
        if (IsTimeRunOut())
        {
            if (primaryFailed <= PrimariesFailLimitToWinByTime)
            {
                return true;
            }
        }

        return false;
    }

    public virtual void PlayerHelicopterDead()
    {
        deaths++;
    }

    /// <summary>
    /// Read outside this code; the base and MagistralFourScript return false, MagistralFiveScript
    /// returns true.
    /// </summary>
    public virtual bool IsEvacuationMission => false;

    /// <summary>
    /// Number of completed primary objectives that wins the mission.
    /// </summary>
    public virtual int PrimariesToWin => 1;

    public virtual int PrimariesFailLimitToWinByTime => -1;


    // Generic behaviour
    public virtual void PerformMission(bool missionStarted = false)
    {
        // vehicle and infantry respawns
        int spawnsCreated = 0;
        // Caps how many spawns one call may fill, so a batch of empty spawns is spread over
        // several calls; spawns later in the dictionary's enumeration order wait for later calls.
        int maxSpawnsPerUpdate = 3;

        foreach (var spawn in master.spawnToAreaDictionary.Keys)
        {

            var area = master.spawnToAreaDictionary[spawn];
            // Trigger-only areas are never filled here; they spawn only through TriggerRespawn.
            if (!area.triggerOnly)
            {
                if (spawn.IsEmpty())
                {
                    // A spawn that has never been filled is filled at once, whatever its area's
                    // respawn settings.
                    if (spawn.IsFirstRespawn())
                    {
                        Respawn(spawn, area);
                        spawn.MarkRespawn();
                        spawnsCreated++;
                    }
                    else
                    {
                        if (area.repeatedSpawn)
                        {
                            // Time since the last MarkRespawn; the spawn refills only when its
                            // area allows repeats and this exceeds respawnTime, so with
                            // respawnTime 30 a spawn emptied at once waits just over 30 seconds.
                            var timeFromLastRespawn = Time.time - spawn.GetLastMarkedRespawn();
                            if (timeFromLastRespawn > area.respawnTime)
                            {
                                Respawn(spawn, area);
                                spawn.MarkRespawn();
                                spawnsCreated++;
                            }
                        }
                    }
                }
            }

            // The cap is checked after every spawn, including ones that created nothing, so the
            // loop stops right after the third fill.
            if(spawnsCreated >= maxSpawnsPerUpdate)
            {
                break;
            }
        }

        // main parts of the script (objectives)
        if (missionStarted)
        {
            bool needUpdateHUD = false;

            foreach (var mission in currentMissions)
            {
                // An objective past its deadline is resolved either way: completed if its
                // condition holds, failed otherwise.
                if (mission.IsDeadlineReached())
                {
                    if (mission.IsCompleted(master))
                    {
                        this.ObjectiveCompleted(mission);
                    }
                    else
                    {
                        this.ObjectiveFailed(mission);
                    }

                    needUpdateHUD = true;
                }
                else if (mission.CheckCompletionRegulary)
                {
                    // Objectives flagged CheckCompletionRegulary are also checked before their
                    // deadline; the completion check and the failure check run independently of
                    // each other.
                    if (mission.IsCompleted(master))
                    {
                        this.ObjectiveCompleted(mission);
                        needUpdateHUD = true;
                    }

                    if (mission.IsFailedAlready(master))
                    {
                        this.ObjectiveFailed(mission);
                        needUpdateHUD = true;
                    }
                }
                
            }

            if (needUpdateHUD)
            {
                // Removes exactly the objectives the loop above resolved, using the same
                // conditions, so they are not counted again on the next call; the HUD is then
                // rebuilt from the remaining list.
                currentMissions.RemoveAll((m) => { return m.IsDeadlineReached() || (m.CheckCompletionRegulary && (m.IsCompleted(master) || m.IsFailedAlready(master))); });
                UpdateMissionTasks();
            }
        }
    }

    /// <summary>
    /// Fills a spawn on demand, including trigger-only ones, without marking its respawn time; the
    /// spawn must be a key of master.spawnToAreaDictionary so its area can be found.
    /// </summary>
    protected void TriggerRespawn(UnitSpawn spawn)
    {
        var area = master.spawnToAreaDictionary[spawn];
        Respawn(spawn, area);

    }

    /// <summary>
    /// Fills one spawn for its area's team; a positive area.invulnerableFor makes the units
    /// invulnerable until that many seconds after mission start, otherwise 0 is passed.
    /// </summary>
    protected void Respawn(UnitSpawn spawn, ControlAreaSpawn area)
    {
        if (spawn is InfantryUnitSpawn)
        {
            var inf = (InfantryUnitSpawn)spawn;

            // A spawn with its own preference uses its own counts of regular, RPG, MANPAD and MG
            // soldiers; otherwise the team's standard infantry is used.
            if (inf.useSpecialPreference)
            {
                master.SpawnInfantryAround(inf.transform.position, inf.radius, (EnhancedNationTeam)area.team, MissionMaster.BuildSoldierTypes(inf.regularAmount, inf.rpgAmount, inf.manpadAmount, inf.mgAmount), area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0 );
            }
            else
            {
                // Team numbers start at 1, so team 1 reads index 0 of the master's standard lists.
                master.SpawnInfantryAround(inf.transform.position, inf.radius, (EnhancedNationTeam)area.team, MissionMaster.BuildSoldierTypes(master.standardInfantry[area.team - 1]), area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0);
            }
        }
        else if (spawn is VehicleUnitSpawn)
        {
            var veh = (VehicleUnitSpawn)spawn;

            if (veh.useSpecialPreference)
            {
                // Builds a weighted list of prefab names: each unit adds its name (int)chance
                // times, so a chance of 2.7 adds two entries and any chance below 1 adds none.
                var list = new List<string>();

                foreach (var unit in veh.units)
                {
                    for(int i=0;i<(int)unit.chance;i++)
                    {
                        list.Add(unit.prefab.name);
                    }
                }

                veh.ProduceVehicles(list, (EnhancedNationTeam)area.team, area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0 , veh.specialPath);
            }
            else
            {
                // Without a special preference the team's standard vehicle set is passed through
                // RandomizeVehiclePostSetup and no special path is given.
                veh.ProduceVehicles(MissionMaster.RandomizeVehiclePostSetup(master.standardVehicles[area.team - 1], false), (EnhancedNationTeam)area.team, area.invulnerableFor > 0 ? master.MissionStartTime + area.invulnerableFor : 0, "");
            }
        }
    }


    /// <summary>
    /// Registers an objective and republishes every current task, so the HUD and map grid show it
    /// at once.
    /// </summary>
    protected void AddSandboxMission(MissionMaster.SandboxMission mission)
    {
        this.currentMissions.Add(mission);
        UpdateMissionTasks();
    }

    // Time methods

    protected float SecondsSinceStart()
    {
        // Seconds since the master's mission start time.
        return Time.time - master.MissionStartTime;
    }

    protected float MissionEndTime()
    {
        return master.MissionStartTime + this.missionMaxTimer * 60f;
    }

    protected bool IsTimeRunOut()
    {
       // A MissionStartTime of -1 means the mission clock has not started, so time cannot have run
       // out yet.
       return (master.MissionStartTime != -1) && (Time.time > (master.MissionStartTime + this.missionMaxTimer * 60));
    }

    protected float TimeTillEnd()
    {
        // Seconds left in the mission; with missionMaxTimer 10 and 150 seconds elapsed this gives
        // 450, and it turns negative after the end.
        return this.missionMaxTimer * 60 - this.SecondsSinceStart();
    }

    /// <summary>
    /// Distance from a point to the main camera, which subclasses use as the player's position for
    /// proximity triggers.
    /// </summary>
    protected float DistanceToCamera(Vector3 from)
    {
        return Vector3.Distance(from, Camera.main.transform.position);
    }

    /// <summary>
    /// Offset is in seconds from mission start; -1 marks an event that already fired, so subclasses
    /// reset the field to -1 and each event fires once.
    /// </summary>
    protected bool IsTimeFor(float offset)
    {
        if(offset == -1f)
        {
            return false;
        }

        return Time.time > (master.MissionStartTime + offset);
    }


    // Mission Tasks

    private void UpdateMissionTasks()
    {
        // Map cells from all current objectives are collected first, so BuildTaskGrid receives the
        // combined set in one call.
        List<Vector3> areas = new List<Vector3>();
        foreach (var m in currentMissions)
        {
            areas.AddRange(m.GetMapGridPositions());
        }
       
        foreach (var m in currentMissions)
        {
            // A task flagged primary is shown as primary even if it is also secondary; a task with
            // neither flag is shown as regular.
            TaskHUD.UpdateTask(m.UniqueId, m.GetTaskString(), m.deadline, m.isPrimary ? TaskHUD.OBJECTIVE_TYPE_PRIMARY : (m.isSecondary ? TaskHUD.OBJECTIVE_TYPE_SECONDARY : TaskHUD.OBJECTIVE_TYPE_REGULAR), "");
        }

        MapTaskZones.BuildTaskGrid(areas);
    }

    // Chat

    protected void LaunchChatterSequence(List<ChatterLine> sequence)
    {
        // The sequence plays asynchronously; if another sequence is playing it waits its turn
        // inside the coroutine.
        this.StartCoroutine(this.ChatterCoroutine(sequence));
    }

    private IEnumerator ChatterCoroutine(List<ChatterLine> sequence)
    {
        // Polls once per second until no other sequence is playing, so a new sequence can start up
        // to a second after the previous one ends.
        while(this.chatterGoing)
        {
            yield return new WaitForSeconds(1f);
        }

        this.chatterGoing = true;

        var globalTime = Time.time;

        // Each line is posted first and then its T pause runs, so the last line's pause still
        // blocks the next sequence.
        foreach( var phrase in sequence)
        {
            float pause = phrase.T;
            var line = phrase.L;

            this.master.AddChatter(line);
            yield return new WaitForSeconds(pause);
        }

        // Releases the lock only after every line and pause has finished.
        this.chatterGoing = false;
    }


    // Objective handlers for derived types

    protected virtual void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        Debug.Log("objective completed");
        // Adds to the total and to the primary and secondary counters as flagged; an objective
        // flagged both increments both.
        completed++;
        if(objective.isPrimary)
        {
            this.primaryCompleted++;
        }

        if(objective.isSecondary)
        {
            this.secondaryCompleted++;
        }

        // Marks the task complete on the HUD, passing a time 40 seconds ahead.
        TaskHUD.UpdateTaskComplete(objective.UniqueId, Time.time + 40f);
    }

    protected virtual void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        Debug.Log("objective failed");
        // Mirrors ObjectiveCompleted; primaryFailed is what makes IsMissionFailed return true.
        objectivesFailed++;
        if (objective.isPrimary)
        {
            this.primaryFailed++;
        }

        if (objective.isSecondary)
        {
            this.secondaryFailed++;
        }

        TaskHUD.UpdateTaskFailed(objective.UniqueId, Time.time + 40f);
    }


}


/// <summary>
/// Scripts a mission of four primary objectives: two targets at the first wave, a second infantry
/// wave, then a friendly convoy followed by an enemy convoy to destroy, with chatter tied to time,
/// camera distance and objective results.
/// </summary>
[SkipRenameAttribute]
public class MagistralFourScript : CampaignMission
{
    [SkipRenameAttribute]
    public List<UnitSpawn> infantryKarheil;
    [SkipRenameAttribute]
    public List<UnitSpawn> vehiclesKarheil;

    [SkipRenameAttribute]
    public UnitSpawn attackConvoyNavaykot;
    [SkipRenameAttribute]
    public List<UnitSpawn> infantryNavaykot;
    [SkipRenameAttribute]
    public UnitSpawn convoyNavaykot;

    /// <summary>
    /// Times in seconds after mission start; each is set to -1 once its event fires.
    /// </summary>
    float startChatterAt = 5f;
    float firstWaveAt = 20f;
    float secondWaveAt = 300f;
    float ourConvoyAt = 360f;
    float enemyConvoyAt = 450f;

    /// <summary>
    /// Set once the camera comes within visualDistance of the first Karheil infantry spawn, so the
    /// sighting chatter plays once.
    /// </summary>
    bool visualRange = false;
    float visualDistance = 1200f;

    List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine()
        {
            T = 7f,
            L = "Khost.Scenario.Mission.4.Chatter.Waiting.1"
        },
        new ChatterLine()
        {
            T = 3f,
            L = "Khost.Scenario.Mission.4.Chatter.Waiting.2"
        }
    };

    List<ChatterLine> visualChatter = new List<ChatterLine>
    {
                   new ChatterLine()
                    {
                        T = 5,
                        L = "Khost.Scenario.Mission.4.Chatter.FirstAttack.1"
                    },
                    new ChatterLine()
                    {
                        T = 15,
                        L = "Khost.Scenario.Mission.4.Chatter.FirstAttack.2"
                    },
                    new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.FirstAttack.3"),

    };


    List<ChatterLine> firstInfantryKillButNoVehicle = new List<ChatterLine>
                {
                    new ChatterLine(10, "Khost.Scenario.Mission.4.Chatter.FirstAttack.4"),
                    new ChatterLine(3, "Khost.Scenario.Mission.4.Chatter.FirstAttack.5"),
                };

    List<ChatterLine> firstPartDone = new List<ChatterLine>
                {
                    new ChatterLine(8, "Khost.Scenario.Mission.4.Chatter.FirstAttack.10"),
                };

    List<ChatterLine> firstPartFailed = new List<ChatterLine>
                {
                    new ChatterLine(8, "Khost.Scenario.Mission.4.Chatter.FirstAttack.9"),
                };

    List<ChatterLine> secondPartStart = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.1"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.2"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.3"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.4")
    };

    List<ChatterLine> convoyStart = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.5"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.6"),
    };

    List<ChatterLine> convoyEnemy = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.7"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.8"),
    };

    List<ChatterLine> secondPartFailed = new List<ChatterLine>
    {
         new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.12"),
    };

    List<ChatterLine> secondPartDone = new List<ChatterLine>
    {
          new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.13"),
          new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.14"),
    };

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);

        Debug.Log("MagistralFourScript - Start!");
    }

    /// <summary>
    /// The base call runs first so spawns are topped up and finished objectives resolved before new
    /// events are scheduled.
    /// </summary>
    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(startChatterAt))
            {
                startChatterAt = -1f;
                LaunchChatterSequence(startChatter);
            }

            // Needs at least one entry in infantryKarheil, because element 0 is read on every call
            // until the sighting fires.
            if (!visualRange && DistanceToCamera(infantryKarheil[0].transform.position) < visualDistance)
            {
                visualRange = true;
                LaunchChatterSequence(visualChatter);
            }

            // The first wave adds two primaries at once: one infantry hunt over all Karheil
            // infantry spawns and one vehicle kill against the spawn picked by Random().
            if (IsTimeFor(firstWaveAt))
            {
                firstWaveAt = -1;

                {
                    var mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantryKarheil);
                    mission.SetDeadline(300f - firstWaveAt);
                    mission.Prepare(master);
                    mission.isPrimary = true;
                    AddSandboxMission(mission);
                }

              

                // second mission
                {
                    var mission = new MissionMaster.MissionDestroyVehicles(vehiclesKarheil.Random());
                    mission.SetDeadline(300f - firstWaveAt);
                    mission.Prepare(master);
                    mission.isPrimary = true;
                    AddSandboxMission(mission);
                }

            }

            // The second wave's infantry objective runs until the mission's end, using TimeTillEnd
            // at the moment it is created.
            if (IsTimeFor(secondWaveAt))
            {
                secondWaveAt = -1;

                {
                    var mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantryNavaykot);
                    mission.SetDeadline(TimeTillEnd());
                    mission.Prepare(master);
                    mission.isPrimary = true;
                    AddSandboxMission(mission);
                }

                LaunchChatterSequence(secondPartStart);
            }


            // The friendly convoy is only spawned and announced; it adds no objective.
            if (IsTimeFor(ourConvoyAt))
            {
                ourConvoyAt = -1f;
                Debug.Log("Spawning our convoy");
                TriggerRespawn(attackConvoyNavaykot);
                LaunchChatterSequence(convoyStart);
            }

            // The enemy convoy is spawned before its objective is created, so the objective is
            // built while its vehicles exist; it is the fourth primary.
            if (IsTimeFor(enemyConvoyAt))
            {
                enemyConvoyAt = -1f;
                Debug.Log("Spawning enemy convoy");
                TriggerRespawn(convoyNavaykot);

                LaunchChatterSequence(convoyEnemy);

                {
                    var mission = new MissionMaster.MissionDestroyVehicles(convoyNavaykot);
                    mission.SetDeadline(TimeTillEnd());
                    mission.Prepare(master);
                    mission.isPrimary = true;
                    AddSandboxMission(mission);
                }
            }


        }
    }

    IEnumerator LaunchConvoy(UnitSpawn spawnConvoyToLaunch)
    {
        var spawn = (VehicleUnitSpawn)spawnConvoyToLaunch;
        foreach (var unit in spawn.units)
        {
            spawn.ProduceVehicle(unit.prefab.name, this.master.PlayerTeam, 0, spawn.specialPath);
            yield return new WaitForSeconds(3f);
        }
    }

    public override bool IsEvacuationMission => false;

    /// <summary>
    /// Matches the four primaries this script creates, so every one of them must be completed to
    /// win before time runs out.
    /// </summary>
    public override int PrimariesToWin => 4;

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);

        // The base call has already incremented primaryCompleted, so the values checked here
        // include this objective.
        if (objective.isPrimary)
        {
            // 1st task
            if (primaryCompleted == 1)
            {
                // first!
                if (objective.MissionType == TaskHUD.TaskHUDMissionType.Task_Types.DestroyInfantry)
                {
                    // Plays only when the first completed primary is the infantry hunt.
                    LaunchChatterSequence(firstInfantryKillButNoVehicle);
                }
            }

            // Second task done!
            if (primaryCompleted == 2)
            {
                // The second completion closes the first part; the fourth closes the mission, and
                // the third plays nothing.
                LaunchChatterSequence(firstPartDone);
            }
            else if (primaryCompleted == 4)
            {
                LaunchChatterSequence(secondPartDone);
            }
        }

        Debug.Log("MagistralFourScript - ObjectiveCompleted!, type = " + objective.MissionType);
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);

        // The part is judged by completions so far: fewer than two completed primaries picks the
        // first part's failure line, for example one first-wave target done and the other failed.
        if (objective.isPrimary)
        {
            // 1st
            if (primaryCompleted < 2)
            {
                LaunchChatterSequence(firstPartFailed);
            }
            // 2nd
            else
            {
                LaunchChatterSequence(secondPartFailed);
            }
            
        }


        Debug.Log("MagistralFourScript - ObjectiveFailed!, type = " + objective.MissionType);
    }
}

// Magistral Five Script
[SkipRenameAttribute]
public class MagistralFiveScript : CampaignMission
{
    /// <summary>
    /// Scripts a mission of three primary objectives: two infantry hunts starting at 20 and 60
    /// seconds and a caravan to destroy at 180 seconds, with chatter for entering the zone,
    /// spotting the caravan and each result.
    /// </summary>
    [SkipRenameAttribute]
    public List<UnitSpawn> infantry1;
    [SkipRenameAttribute]
    public List<UnitSpawn> infantry2;
    [SkipRenameAttribute]
    public UnitSpawn caravan;

    /// <summary>
    /// Times in seconds after mission start; each is reset to -1 once its event fires.
    /// </summary>
    float startChatterAt = 5f;
    float firstWaveAt = 20f;
    float secondWaveAt = 60f;
    float caravatStartAt = 180f;

    /// <summary>
    /// Set when the camera first comes within zoneDistance of the first infantry1 spawn.
    /// </summary>
    bool inZoneChatter = false;
    float zoneDistance = 4000f;

    /// <summary>
    /// Set when any caravan vehicle first comes within vehicleSpottingDistance of the camera.
    /// </summary>
    bool caravanSpotted = false;
    float vehicleSpottingDistance = 1000f;

    List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine()
        {
            T = 5f,
            L = "Khost.Scenario.Mission.5.Chatter.TakeOff.1"
        },
        new ChatterLine()
        {
            T = 3f,
            L = "Khost.Scenario.Mission.5.Chatter.TakeOff.2"
        }
    };

    List<ChatterLine> inZoneChatterLines = new List<ChatterLine>
    {
        new ChatterLine()
        {
            T = 5,
            L = "Khost.Scenario.Mission.5.Chatter.TakeOff.3"
        },
        new ChatterLine()
        {
            T = 15,
            L = "Khost.Scenario.Mission.5.Chatter.TakeOff.4"
        },
        new ChatterLine()
        {
            T = 5,
            L = "Khost.Scenario.Mission.5.Chatter.TakeOff.5"
        }
    };

    List<ChatterLine> infantryOne = new List<ChatterLine>
                {
                    new ChatterLine(){
                        T = 5,
                        L = "Khost.Scenario.Mission.5.Chatter.InfantryDone.1"
                    },
                    new ChatterLine(){
                        T = 5,
                        L = "Khost.Scenario.Mission.5.Chatter.InfantryDone.2"
                    }
                };

    List<ChatterLine> vehicleSpot = new List<ChatterLine>
    {
        new ChatterLine(4, "Khost.Scenario.Mission.5.Chatter.VehicleSpot.1"),
        new ChatterLine(4, "Khost.Scenario.Mission.5.Chatter.VehicleSpot.2")
    };

    List<ChatterLine> vehicleDone = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.VehicleDone.1"),
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.VehicleDone.2")
    };

    List<ChatterLine> bigInfantryDone = new List<ChatterLine>
    {
        new ChatterLine(8, "Khost.Scenario.Mission.5.Chatter.BigDone.1"),
        new ChatterLine(8, "Khost.Scenario.Mission.5.Chatter.BigDone.2")
    };

    List<ChatterLine> finish = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.Finish.1")
    };

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);

        Debug.Log("MagistralFourScript - Start!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(startChatterAt))
            {
                startChatterAt = -1f;
                LaunchChatterSequence(startChatter);
            }

            // infantry1 must have at least one entry, because element 0 is read every call until
            // the zone chatter fires.
            if (!inZoneChatter && DistanceToCamera(infantry1[0].transform.position) < zoneDistance)
            {
                inZoneChatter = true;
                LaunchChatterSequence(inZoneChatterLines);
            }

            // Both infantry objectives run until the mission's end, each taking TimeTillEnd when
            // it is created.
            if (IsTimeFor(this.firstWaveAt))
            {
                this.firstWaveAt = -1f;

                {
                    var mission = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry1);
                    mission.SetDeadline(this.TimeTillEnd());
                    mission.Prepare(this.master);
                    mission.isPrimary = true;
                    this.AddSandboxMission(mission);
                }
               

            }

            if (IsTimeFor(this.secondWaveAt))
            {
                this.secondWaveAt = -1f;

                {
                    var mission = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry2);
                    mission.SetDeadline(this.TimeTillEnd());
                    mission.Prepare(this.master);
                    mission.isPrimary = true;
                    this.AddSandboxMission(mission);
                }
         
            }

            if(IsTimeFor(this.caravatStartAt))
            {
                this.caravatStartAt = -1f;
                Debug.Log("caravan time!");

                // The caravan is spawned before its objective is created, so the objective is
                // built while its vehicles exist.
                TriggerRespawn(caravan);

                {
                    var mission = new MissionMaster.MissionDestroyVehicles(caravan);
                    mission.SetDeadline(this.TimeTillEnd());
                    mission.Prepare(this.master);
                    mission.isPrimary = true;
                    this.AddSandboxMission(mission);
                }

                Debug.Log("caravan start!");
            }

            if(!caravanSpotted)
            {
                // Looks for a vehicle-kill objective still tracked; once it is resolved and
                // removed from currentMissions, the spotting check has nothing to test.
                if(currentMissions.Exists((m) => m.MissionType == TaskHUD.TaskHUDMissionType.Task_Types.DestroyCombatVehicle))
                {
                    // The first DestroyCombatVehicle objective is cast to MissionDestroyVehicles
                    // to read its target list.
                    var mission = (MissionMaster.MissionDestroyVehicles)currentMissions.Find((m) => m.MissionType == TaskHUD.TaskHUDMissionType.Task_Types.DestroyCombatVehicle);

                    // Targets with no vehicle returned by Battlefield.GetVehicle are skipped; any
                    // remaining target within range counts as spotted.
                    if(mission.targetList.Exists((t) =>
                            {
                                var v = Battlefield.GetVehicle(t);
                                if((v != null) && DistanceToCamera (v.GetCenterPosition()) < vehicleSpottingDistance)
                                {
                                    return true;
                                }

                                return false;
                            }))
                    {
                        caravanSpotted = true;
                        LaunchChatterSequence(vehicleSpot);
                    }
                }
            }
        }
    }

    public override bool IsEvacuationMission => true;

    /// <summary>
    /// Matches the three primaries this script creates.
    /// </summary>
    public override int PrimariesToWin => 3;

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);

        // The base call has already counted this objective, so primaryCompleted is 1 when the
        // first one finishes.
        if(objective.isPrimary)
        {
            if (objective.MissionType == TaskHUD.TaskHUDMissionType.Task_Types.DestroyInfantry)
            {
                // The first completed infantry hunt gets one set of lines and any later one gets
                // another, whichever of the two infantry groups it was.
                if(primaryCompleted == 1)
                {
                    LaunchChatterSequence(bigInfantryDone);
                }
                else
                {
                    LaunchChatterSequence(infantryOne);
                }
            }
            else if(objective.MissionType == TaskHUD.TaskHUDMissionType.Task_Types.DestroyCombatVehicle)
            {
                LaunchChatterSequence(vehicleDone);
            }
        }

        // Runs for every completed objective, so finishing the third primary plays its own chatter
        // and then the finish line, queued one after the other.
        if(primaryCompleted == this.PrimariesToWin)
        {
            LaunchChatterSequence(finish);
        }

        Debug.Log("MagistralFiveScript - ObjectiveCompleted!, type = " + objective.MissionType);
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);



        Debug.Log("MagistralFiveScript - ObjectiveFailed!, type = " + objective.MissionType);
    }
}
