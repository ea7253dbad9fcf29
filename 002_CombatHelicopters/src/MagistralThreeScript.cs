/*
 * Runs a timed campaign mission from PerformMission. Each update compares mission time against
 * several float fields and, once each time is reached, starts the An12Prefab flyby, grants a
 * support strike or adds a wave of destroy objectives. The flyby coroutine follows the plane past
 * three drop points and spawns paratroopers at each one. Granted strikes go through the squad's
 * strike queue, with StrikePoped registered as its callback: using a strike triggers chatter, plus
 * a Su25Prefab flyby for bombs, and moves the next grant check. RemoveBombsIn withdraws a bomb
 * strike that is still unused after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Map.Spawns;
using CombatHelicopters.Common;
using JEM.Unity.Common;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class MagistralThreeScript : CampaignMission
{
    [SkipRename]
    public AirplaneObject An12Prefab;
    [SkipRename]
    public AirplaneObject Su25Prefab;
    [SkipRename]
    public AirplaneObject Su24Prefab;
    [SkipRename]
    public AirdropObject ParatrooperPrefab;

    [SkipRename]
    public Transform AN12RouteRoot;
    [SkipRename]
    public Transform airdropPoint1;
    [SkipRename]
    public Transform airdropPoint2;
    [SkipRename]
    public Transform airdropPoint3;

    [SkipRename]
    public List<InfantryUnitSpawn> infantry1;
    [SkipRename]
    public List<InfantryUnitSpawn> infantry2;
    [SkipRename]
    public List<InfantryUnitSpawn> infantry3;
    [SkipRename]
    public List<InfantryUnitSpawn> infantry4;

    [SkipRename]
    public List<VehicleUnitSpawn> vehicles5;
    [SkipRename]
    public List<VehicleUnitSpawn> vehicles6;
    [SkipRename]
    public List<VehicleUnitSpawn> vehicles7;

    /// <summary>
    /// Mission times in seconds for one-shot steps. Each is set to -1 as soon as its step runs, so
    /// the per-update check fires only once.
    /// </summary>
    private float launchAN12At = 30f;
    /// <summary>
    /// Time of the next strike-grant check. It is not one-shot: it moves forward by 10 or 60
    /// seconds in PerformMission and is reset by StrikePoped when a strike is used.
    /// </summary>
    private float nextAirCheckAt = 10f;
    private float firstTargetGroupAt = 40f;
    /// <summary>
    /// The second wave comes 380 seconds after the first wave at 40 seconds.
    /// </summary>
    private float secondTargetGroupAt = 420f;

    /// <summary>
    /// Chatter sequences handed to LaunchChatterSequence. Each line pairs a float T with a
    /// localization key L.
    /// </summary>
    private List<ChatterLine> an12In = new List<ChatterLine>
    {
        new ChatterLine { T = 5.0f, L = "Khost.Scenario.Mission.3.Chatter.Drop.1" },
        new ChatterLine { T = 25f, L = "Khost.Scenario.Mission.3.Chatter.Drop.2" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.Drop.3" }
    };

    private List<ChatterLine> an12Out = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.Drop.4" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.Drop.5" }
    };

    private List<ChatterLine> mlrsAdded = new List<ChatterLine>
    {
        new ChatterLine { T = 6f, L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.1" }
    };

    private List<ChatterLine> mlrsDrop = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.2" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.3" }
    };

    private List<ChatterLine> artyAdded = new List<ChatterLine>
    {
        new ChatterLine { T = 4f, L = "Khost.Scenario.Mission.3.Chatter.ArtilleryAttack.1" }
    };

    private List<ChatterLine> artyDrop = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.ArtilleryAttack.2" }
    };

    private List<ChatterLine> su25added = new List<ChatterLine>
    {
        new ChatterLine { T = 2f, L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.1" }
    };

    private List<ChatterLine> su25drop = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.2" },
        new ChatterLine { T = 3f, L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.3" },
        new ChatterLine { T = 4f, L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.4" }
    };

    private List<ChatterLine> su25hit = new List<ChatterLine>
    {
        new ChatterLine { T = 3f, L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.5" }
    };

    /// <summary>
    /// Played by RemoveBombsIn when a granted bomb strike is taken back unused.
    /// </summary>
    private List<ChatterLine> su25removed = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.3.Chatter.BombAttack.Failed" }
    };

    /// <summary>
    /// Called before Match start.
    /// </summary>
    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("MagistralThreeScript - Start!");
    }

    /// <summary>
    /// Called in each Update cycle of HistoricMissionMaster script.
    /// </summary>
    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(launchAN12At))
            {
                // The time is cleared before the coroutine starts, so later updates that see the
                // same time cannot start a second flyby.
                launchAN12At = -1f;
                StartCoroutine(LaunchAndControlAN12());
            }

            if (IsTimeFor(nextAirCheckAt))
            {
                // A new strike is granted only when the squad holds none, so at most one granted
                // strike waits at a time.
                if (PlayerData.CurrentSquad.Features.AvailableStrikes.Count == 0)
                {
                    // Splits the roll into three bands. Above 0.7 gives a bomb strike (about 30%),
                    // above 0.35 gives a Grad strike (about 35%), and the rest gives artillery
                    // (about 35%).
                    float rnd = Random.Range(0f, 1f);
                    if (rnd > 0.7f)
                    {
                        // The callback is registered again before each grant, so StrikePoped runs
                        // when this strike is used.
                        PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
                        PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.BombStrike);
                        // Only bomb strikes expire. If unused after 55 seconds, RemoveBombsIn
                        // withdraws the strike.
                        StartCoroutine(RemoveBombsIn(55f));
                        
                        LaunchChatterSequence(this.su25added);
                    }
                    else if (rnd > 0.35f)
                    {
                        PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
                        PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.GradStrike);
                        
                        LaunchChatterSequence(this.mlrsAdded);
                    }
                    else
                    {
                        PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
                        PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.ArtyStrike);
                        
                        LaunchChatterSequence(this.artyAdded);
                    }
                    // After a grant the next check is 60 seconds later, for example 10 becomes 70.
                    // StrikePoped can bring it earlier when the strike is used.
                    nextAirCheckAt += 60f;
                }
                else
                {
                    // The squad still holds a strike, so the check runs again in 10 seconds, for
                    // example 10 becomes 20.
                    nextAirCheckAt += 10f;
                }
            }

            if (IsTimeFor(firstTargetGroupAt))
            {
                firstTargetGroupAt = -1f;

                // ConvertAll casts each InfantryUnitSpawn to UnitSpawn, the list type this
                // constructor takes. Each objective's deadline is the time left in the mission.
                MissionMaster.MissionSearchAndDestroyInfantry missionA = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry1.ConvertAll(ius => ius as UnitSpawn));
                missionA.SetDeadline(TimeTillEnd());
                missionA.Prepare(master);
                missionA.isPrimary = true;
                this.AddSandboxMission(missionA);

                MissionMaster.MissionSearchAndDestroyInfantry missionB = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry2.ConvertAll(ius => ius as UnitSpawn));
                missionB.SetDeadline(TimeTillEnd());
                missionB.Prepare(master);
                missionB.isPrimary = true;
                this.AddSandboxMission(missionB);

                // A single vehicle spawn, the one vehicles5.Random() returns, becomes this
                // objective's target.
                MissionMaster.MissionDestroyVehicles missionC = new MissionMaster.MissionDestroyVehicles(vehicles5.Random());
                missionC.SetDeadline(TimeTillEnd());
                missionC.Prepare(master);
                missionC.isPrimary = true;
                this.AddSandboxMission(missionC);
            }

            // The second wave adds two primaries (infantry3, vehicles6) and two secondaries
            // (infantry4, vehicles7). With the first wave's three primaries this gives the five
            // that PrimariesToWin requires.
            if (IsTimeFor(secondTargetGroupAt))
            {
                secondTargetGroupAt = -1f;
                MissionMaster.MissionSearchAndDestroyInfantry mission1 = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry3.ConvertAll(ius => ius as UnitSpawn));
                mission1.SetDeadline(TimeTillEnd());
                mission1.Prepare(master);
                mission1.isPrimary = true;
                this.AddSandboxMission(mission1);

                MissionMaster.MissionSearchAndDestroyInfantry mission2 = new MissionMaster.MissionSearchAndDestroyInfantry(this.infantry4.ConvertAll(ius => ius as UnitSpawn));
                mission2.SetDeadline(TimeTillEnd());
                mission2.Prepare(master);
                mission2.isSecondary = true;
                this.AddSandboxMission(mission2);

                MissionMaster.MissionDestroyVehicles mission3 = new MissionMaster.MissionDestroyVehicles(vehicles6.Random());
                mission3.SetDeadline(TimeTillEnd());
                mission3.Prepare(master);
                mission3.isPrimary = true;
                this.AddSandboxMission(mission3);

                MissionMaster.MissionDestroyVehicles mission4 = new MissionMaster.MissionDestroyVehicles(vehicles7.Random());
                mission4.SetDeadline(TimeTillEnd());
                mission4.Prepare(master);
                mission4.isSecondary = true;
                this.AddSandboxMission(mission4);
            }
        }
    }

    /// <summary>
    /// Registered as the strike callback, so it receives the type of the strike the player just
    /// used.
    /// </summary>
    private void StrikePoped(SquadFeatures.StrikeAbility typeOfStrike)
    {
        if (typeOfStrike == SquadFeatures.StrikeAbility.BombStrike) //launch bombing
        {
            // Only the bomb strike spawns an aircraft. It flies a V through the current aim point
            // of the mortar controller.
            LaunchSu25FlyBy(JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.StrikeAimPoint);
            LaunchChatterSequence(this.su25drop);
        }
        else if (typeOfStrike == SquadFeatures.StrikeAbility.GradStrike)
        {
            LaunchChatterSequence(this.mlrsDrop);
        }
        else if (typeOfStrike == SquadFeatures.StrikeAbility.ArtyStrike)
        {
            LaunchChatterSequence(this.artyDrop);
        }
        // Sets the next grant check 22 seconds after the strike is used. For example, a strike
        // used at 100 s means a new check at 122 s, not the later time set at grant.
        nextAirCheckAt = SecondsSinceStart() + 22f;
    }

    private IEnumerator RemoveBombsIn(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        
        // Looks only at the next strike in the queue. A bomb strike is removed only if it is still
        // first in line.
        if (PlayerData.CurrentSquad.Features.ShowNextStrike() == SquadFeatures.StrikeAbility.BombStrike)
        {
            PlayerData.CurrentSquad.Features.PopOneStrike(true);
            LaunchChatterSequence(this.su25removed);
        }
    }

    /// <summary>
    /// Builds a three-point path at 400 units height. It starts 1400–1800 units toward -x and +z of
    /// the turn point, passes over the turn point, and ends 1400–1800 units toward +x and +z.
    /// </summary>
    private void LaunchSu25FlyBy(Vector2 turnPoint)
    {
        float flyHeight = 400f;
        Vector3 startPos = new Vector3(turnPoint.x - Random.Range(1400f, 1800f), flyHeight,
            turnPoint.y + Random.Range(1400f, 1800f));
        Vector3 endPos = new Vector3(turnPoint.x + Random.Range(1400f, 1800f), flyHeight,
            turnPoint.y + Random.Range(1400f, 1800f));
        List<Vector2> waypoints = new List<Vector2>();
        waypoints.Add(startPos.GetXZ());
        waypoints.Add(turnPoint);
        waypoints.Add(endPos.GetXZ());
        // The flight plan is built from the XZ points only. Height goes in as the flyHeight
        // argument, so the Vector2 y here holds the world z.
        List<AirplaneFlyBy.FlightWaypoint> flightPlan = AirplaneFlyBy.ConstructFlightPlan(waypoints, 20f, flyHeight);
        Quaternion lookRotation = Quaternion.LookRotation(new Vector3(turnPoint.x, flyHeight, turnPoint.y) - startPos);
        // Keeps only the yaw of the heading toward the turn point, so the aircraft spawns level
        // and facing its first leg.
        Quaternion lookDirectionOnlyY = Quaternion.Euler(0f, lookRotation.eulerAngles.y, 0f);

        JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadAirplaneFlyBy(Su25Prefab, flightPlan, startPos, lookDirectionOnlyY);
        
        Debug.Log("MagistralThreeScript - strike flyby started");
    }

    /// <summary>
    /// Spawns the An12Prefab flyby along AN12RouteRoot's children at height 700 and drops
    /// paratroopers in three passes. The route needs at least two children, because child 0 is the
    /// start and child 1 sets the heading.
    /// </summary>
    private IEnumerator LaunchAndControlAN12()
    {
        Vector3 startPosition = new Vector3(AN12RouteRoot.GetChild(0).position.x, 700f, AN12RouteRoot.GetChild(0).position.z);
        Quaternion lookRotation = Quaternion.LookRotation(new Vector3(AN12RouteRoot.GetChild(1).position.x, 700f, AN12RouteRoot.GetChild(1).position.z) - startPosition);
        Quaternion lookDirectionOnlyY = Quaternion.Euler(0f, lookRotation.eulerAngles.y, 0f);
        List<AirplaneFlyBy.FlightWaypoint> flightPlan =
            AirplaneFlyBy.ConstructFlightPlan(this.AN12RouteRoot, 240f, 700f);

        // Waits one frame after the flight plan is built and before the aircraft is loaded.
        yield return null;

        AirplaneFlyBy flyBy = JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadAirplaneFlyBy(this.An12Prefab, flightPlan, startPosition, lookDirectionOnlyY);

        Debug.Log("MagistralThreeScript - flyby started");

        // Polls every 0.1 s until the plane is within 100 units of drop point 1 on the horizontal
        // plane, ignoring height. If it never comes that close, the coroutine keeps waiting.
        while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint1.position.GetXZ()) > 100f)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log("first set of drops in 5 seconds");
        yield return new WaitForSeconds(5f);
        LaunchChatterSequence(this.an12In);

        yield return null;
        // Spawns 10 paratroopers, one per second, at the plane's current position for the player's
        // team. Each drop point gets this, 30 in all.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(1f);

            JEMSingletonBehaviour<HelicopterLoader>.Instance
                .LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
        }

        while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint2.position.GetXZ()) > 100f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("second set of drops in 5 seconds");
        yield return new WaitForSeconds(5f);
        // Unlike the first pass, the second and third passes play no chatter before dropping.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(1f);
            JEMSingletonBehaviour<HelicopterLoader>.Instance
                .LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
        }

        while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint3.position.GetXZ()) > 100f)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("third set of drops in 5 seconds");
        yield return new WaitForSeconds(5f);
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(1f);
            JEMSingletonBehaviour<HelicopterLoader>.Instance
                .LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
        }

        // Played only after all 30 drops have been spawned.
        LaunchChatterSequence(this.an12Out);
        yield return null;
    }

    /// <summary>
    /// Return true if mission is sort of evacuation.
    /// Used for special HUD effect.
    /// </summary>
    public override bool IsEvacuationMission => true;

    /// <summary>
    /// Matches the five objectives marked isPrimary across both target waves.
    /// </summary>
    public override int PrimariesToWin => 5;

    /// <summary>
    /// Called after Objective Completed.
    /// </summary>
    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        Debug.Log("MagistralThreeScript - ObjectiveCompleted!, type = " + objective.MissionType);
    }

    /// <summary>
    /// Called after Objective Failed.
    /// </summary>
    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        Debug.Log("MagistralThreeScript - ObjectiveFailed!, type = " + objective.MissionType);
    }
}
