/*
 * Picks an enemy helicopter for this vehicle and broadcasts it to the vehicle's other components.
 * Update alternates two timers: every shortCheckPeriod a cheap validity test, and otherwise every
 * longCheckPeriod a test that adds line of sight and, on the leading client only, picks a random
 * visible helicopter and reports its actor id through the Vehicle. Other clients receive targets
 * through RemoteTarget. Nothing runs while crew is below minimalCrewToStart or after VehicleDead.
 */
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
[RequireComponent(typeof(Vehicle))]
public class VehicleTargeting : MonoBehaviour {
    static bool debug = false;

    [SkipRename]
    public int minimalCrewToStart = 1;

    [SkipRename]
    public float range = 700f;
    [SkipRename]
    public float shortCheckPeriod = 0.25f;
    [SkipRename]
    public float longCheckPeriod = 2f;
    [SkipRename]
    [Header("Стрелять по своим - для тестов")]
    public bool shootAtFriendlies = false;

    [SkipRename]
    public Vector2 horizontal;
    [SkipRename]
    public Vector2 vertical;
    [SkipRename]
    public LayerMask obstacleLayers;

    PossibleTarget target;
    Vehicle veh;
    float shortCheck, longCheck;

    bool operational = true;

    void Start()
    {
        veh = GetComponent<Vehicle>();
    }

    public void VehicleDead()
    {
        operational = false;
    }

    void Update()
    {
        if (veh.crewInside < minimalCrewToStart)
        {
            return;
        }

        if (!operational)
        {
            return;
        }

        // Normally our own team, which the checks exclude. With shootAtFriendlies it is the other
        // team, so team 1 passes 2, and FindHelicopterTarget then searches team 1.
        int teamToLookFor = shootAtFriendlies ? veh.team == 1 ? 2 : 1 : veh.team;

        // The short check returns, so the long check runs only on a frame where the short one is
        // not due, typically the frame after.
        if (Time.time > shortCheck)
        {
            //small check, check if target is valid and in range and not destroyed and so on

            if (target != null && !CheckTargetLight(teamToLookFor, target, range))
            {
                target = null;
                BroadcastMessage("NoHelicopterTarget", SendMessageOptions.DontRequireReceiver);
            }
            
            shortCheck = Time.time + shortCheckPeriod;
            if (target != null)
            {
                // The current target is rebroadcast every short period while it stays valid.
                BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
            }
            return;
        }

        if (Time.time > longCheck)
        {
            //long search - check continued validity, check the range around, maybe assign new target

            if (target != null && !CheckTargetHeavy(teamToLookFor, target, range, 0f))
            {
                target = null;
                BroadcastMessage("NoHelicopterTarget", SendMessageOptions.DontRequireReceiver);
            }
            // Only the leading client chooses; other clients keep null until RemoteTarget supplies
            // one.
            if(target == null && IsLeading())
            {
                target = FindHelicopterTarget(teamToLookFor);
                if (target != null)
                {
                    if (debug)
                    {
                        Debug.Log("VehicleTargeting on " + veh.id + " " + name + " new target on " + gameObject.name + " is " + target.name);
                    }
                    // The cast holds because FindHelicopterTarget returns items from a
                    // PhotonHelicopterBase list.
                    veh.ReportHelicopterTarget(((PhotonHelicopterBase)target).GetActorId());
                }
            }

            longCheck = Time.time + longCheckPeriod;
            if (target != null)
            {
                BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
            }
            return;
        }
    }

    /// <summary>
    /// Replaces the target without any validity check; an unknown id leaves the current target in
    /// place.
    /// </summary>
    public void RemoteTarget(int id)
    {
        if (debug)
        {
            Debug.Log("VehicleTargeting on " + veh.id + " " + name + " got new RemoteTarget: " + id);
        }

        PossibleTarget potential = Battlefield.GetPhotonHelicopter(id);

        if(potential != null)
        {
            target = potential;

            if (debug)
            {
                Debug.Log("VehicleTargeting on " + veh.id + " " + name + " found transform for " + id + " " + potential.name);
            }
            BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
        }
    }

    PossibleTarget FindHelicopterTarget(int team)
    {
        // team is the excluded team, so the opposite one is searched.
        int teamToLookAt = team == 1 ? 2 : 1;
        //double check of air targets, in case we are toggling from state where only local vehicles were visible to the state where we need to see all helicopters
        var helicopters = Battlefield.GetPhotonHelicoptersInRange(teamToLookAt, transform.position, range);
        if (helicopters.Count == 0)
        {
            return null;
        }

        var options = new List<PhotonHelicopterBase>();
        foreach (var helicopter in helicopters)
        {
            if (CheckTargetHeavy(team, helicopter, range, 0f))
            {
                options.Add(helicopter);
            }
        }
        if (options.Count == 0)
        {
            return null;
        }

        // Random pick among all visible candidates, upper bound exclusive.
        int found = UnityEngine.Random.Range(0, options.Count);

        return options[found];
    }

    /// <summary>
    /// Rejects inactive or dead targets, targets beyond allowedRange in full 3D distance, and
    /// targets of team 0 or of ourteam.
    /// </summary>
    bool CheckTargetLight(int ourteam, PossibleTarget targ, float allowedRange)
    {
        if (!targ.gameObject.activeSelf)
        {
            return false;
        }

        if (targ.IsDead())
        {
            return false;
        }

        if (Vector3.Distance(targ.GetCurrentPosition(), transform.position) > allowedRange)
        {
            return false;
        }

        int team = targ.GetTeam();
        if (team == 0 || team == ourteam)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds line of sight: the segment starts 5 units from this vehicle toward the target and stops
    /// raycastOffset short of its centre, which every caller here passes as 0.
    /// </summary>
    bool CheckTargetHeavy(int ourteam, PossibleTarget targ, float allowedRange, float raycastOffset)
    {
        bool pass = CheckTargetLight(ourteam, targ, allowedRange);
        if (!pass)
        {
            return false;
        }

        Vector3 targetPosition = targ.GetCenterPosition();
        Vector3 myPosition = transform.position;
        Vector3 direction = (targetPosition - myPosition).normalized;

        if (Physics.Linecast(myPosition + direction * 5f, targetPosition - direction * raycastOffset, (int)obstacleLayers))
        {
            Debug.DrawLine(myPosition + direction * 5f, targetPosition - direction * raycastOffset, Color.cyan, 5f);
            return false;
        }
        else
        {//debug
            Debug.DrawRay(myPosition + direction * 5f, targetPosition - direction * raycastOffset, Color.red, 5f);
        }

        return true;
    }


    /// <summary>
    /// Maps 0..360 degrees to -180..180: 350 becomes -10.
    /// </summary>
    float ConvertAngle(float angle)
    {
        return angle > 180f ? angle - 360f : angle;
    }


    /// <summary>
    /// Same mapping, then clamps: 350 with limits -5 and 5 becomes -5.
    /// </summary>
    float ClampAngle(float angle, float min, float max)
    {
        if (angle > 180f) angle -= 360f;
        angle = Mathf.Clamp(angle, min, max);
        return angle;
    }

    bool IsLeading()
    {
        return Battlefield.IsLeading();
    }
}
