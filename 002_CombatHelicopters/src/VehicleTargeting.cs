/*
 * Picks a helicopter for a vehicle to shoot at and tells the vehicle's components and its children
 * through broadcast messages. It works only with enough crew and until VehicleDead. A cheap check
 * of the current target runs every shortCheckPeriod, and a line-of-sight check runs on long
 * periods. Only the leading client searches for new targets and reports the chosen actor id. Other
 * clients take the target through RemoteTarget.
 */
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;
using CombatHelicopters.Client;
using CombatHelicopters.Common;

[SkipRename]
[RequireComponent(typeof(Vehicle))]
public class VehicleTargeting : MonoBehaviour {
    /// <summary>
    /// Static, so one switch covers every instance's log lines.
    /// </summary>
    private static bool debug;
    [SkipRename] public int minimalCrewToStart = 1;
    [SkipRename, Header("Стрелять по своим - для тестов")] public bool shootAtFriendlies = false;
    [SkipRename] public float range = 700f;
    [SkipRename] public float shortCheckPeriod = .25f;
    [SkipRename] public float longCheckPeriod = 2f;
    [SkipRename] public Vector2 horizontal;
    [SkipRename] public Vector2 vertical;
    [SkipRename] public LayerMask obstacleLayers;
    private PossibleTarget target;
    private Vehicle veh;
    /// <summary>
    /// Cleared by VehicleDead. After that, Update never runs targeting again.
    /// </summary>
    private bool operational = true;
    private float shortCheck;
    private float longCheck;

    private void Start() {
        veh = GetComponent<Vehicle>();
    }

    public void VehicleDead() {
        operational = false;
    }

    private void Update() {
        if (veh.crewInside < minimalCrewToStart) {
            return;
        }

        if (!operational) {
            return;
        }

        // With shootAtFriendlies the team is swapped, so the vehicle's own side counts as the
        // enemy.
        int ourteam = shootAtFriendlies ? veh.team == NationTeam.TEAM1 ? NationTeam.TEAM2 : NationTeam.TEAM1 : veh.team;

        // The short check comes first, so the long check only runs on frames where the short one
        // is not due. Each check re-broadcasts the current target.
        if (Time.time > shortCheck) {
            if (target != null && !CheckTargetLight(ourteam, target, range)) {
                target = null;
                BroadcastMessage("NoHelicopterTarget", SendMessageOptions.DontRequireReceiver);
            }
            shortCheck = Time.time + shortCheckPeriod;
            if (target != null) {
                BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
            }
        } else if (Time.time > longCheck) {
            if (target != null && !CheckTargetHeavy(ourteam, target, range, 0f)) {
                target = null;
                BroadcastMessage("NoHelicopterTarget", SendMessageOptions.DontRequireReceiver);
            }
            // Non-leading clients never search. They wait for RemoteTarget.
            if (target == null && IsLeading()) {
                target = FindHelicopterTarget(ourteam);
                if (target != null) {
                    if (debug) {
                        Debug.Log("VehicleTargeting on " + veh.id + " " + name + " new target on " + gameObject.name + " is " + target.name);
                    }
                    // The cast holds here because FindHelicopterTarget picks only from
                    // PhotonHelicopterBase entries.
                    veh.ReportHelicopterTarget(((PhotonHelicopterBase)target).GetActorId());
                }
            }
            longCheck = Time.time + longCheckPeriod;
            if (target != null) {
                BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void RemoteTarget(int id) {
        if (debug) {
            Debug.Log("VehicleTargeting on " + veh.id + " " + name + " got new RemoteTarget: " + id);
        }
        // An unknown id leaves the previous target in place.
        var photonHelicopter = Battlefield.GetPhotonHelicopter(id);
        if (photonHelicopter != null) {
            target = photonHelicopter;
            if (debug) {
                Debug.Log("VehicleTargeting on " + veh.id + " " + name + " found transform for " + id + " " + photonHelicopter.name);
            }
            BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
        }
    }

    #region Target Acquisition
    /// <summary>
    /// Keeps the helicopters in range that pass CheckTargetHeavy and picks one at random with equal
    /// odds. It returns null if none qualify.
    /// </summary>
    private PossibleTarget FindHelicopterTarget(int team) {
        List<PhotonHelicopterBase> possibleTargets = Battlefield.GetPhotonHelicoptersInRange(team == NationTeam.TEAM1 ? EnhancedNationTeam.USSR : EnhancedNationTeam.US, transform.position, range);
        if (possibleTargets.Count == 0) {
            return null;
        }
        List<PhotonHelicopterBase> goodTargets = new List<PhotonHelicopterBase>();
        //проверка что выбрана подходящая мишень
        for (int i = 0; i < possibleTargets.Count; i++) {
            if (!CheckTargetHeavy(team, possibleTargets[i], range, 0f)) {
                continue;
            }
            goodTargets.Add(possibleTargets[i]);
        }
        if (goodTargets.Count == 0) {
            return null;
        }
        int index = UnityEngine.Random.Range(0, goodTargets.Count);
        return goodTargets[index];
    }

    /// <summary>
    /// Passes an active, living target within allowedRange (3D distance) whose team is neither None
    /// nor ourteam.
    /// </summary>
    private bool CheckTargetLight(int ourteam, PossibleTarget targ, float allowedRange) {
        //указанная мишень существует
        if (!targ.gameObject.activeSelf) {
            return false;
        }

        //мишень еще жива 
        if (targ.IsDead()) {
            return false;
        }

        //мишень широко стоит
        if (Vector3.Distance(targ.GetCurrentPosition(), transform.position) > allowedRange) {
            return false;
        }
        
        EnhancedNationTeam team = targ.GetTeam();
        //не наша
        if (team == EnhancedNationTeam.None || (int)team == ourteam) {
            return false;
        }
        return true;
    }

    private bool CheckTargetHeavy(int ourteam, PossibleTarget targ, float allowedRange, float raycastOffset) {
        //указанная мишень существует
        if (!CheckTargetLight(ourteam, targ, allowedRange)) {
            return false;
        }
        //нет преград
        Vector3 targetPosition = targ.GetCenterPosition();
        Vector3 ourPosition = transform.position;
        Vector3 ourForwardNormal = (targetPosition - ourPosition).normalized;
        // The line starts 5 units toward the target and ends raycastOffset short of its centre.
        // Any obstacleLayers hit in between blocks the shot. Callers pass an offset of 0.
        if (Physics.Linecast(ourPosition + ourForwardNormal * 5f, targetPosition - ourForwardNormal * raycastOffset, obstacleLayers)) {
            Debug.DrawLine(ourPosition + ourForwardNormal * 5f, targetPosition - ourForwardNormal * raycastOffset, Color.cyan, 5f);
            return false;
        }
        Debug.DrawRay(ourPosition + ourForwardNormal * 5f, targetPosition - ourForwardNormal * raycastOffset, Color.red, 5f);
        return true;
    }

    /// <summary>
    /// Maps angles above 180 into the negative range, for example 350 to -10.
    /// </summary>
    private float ConvertAngle(float angle) {
        if (angle > 180f) {
            return angle - 360f;
        }
        return angle;
    }

    /// <summary>
    /// Wraps like ConvertAngle, then clamps, so 350 with limits (-5, 5) gives -5.
    /// </summary>
    private float ClampAngle(float angle, float min, float max) {
        if (angle > 180f) {
            angle -= 360f;
        }
        angle = Mathf.Clamp(angle, min, max);
        return angle;
    }

    #endregion

    #region Utils

    private bool IsLeading() {
        return Battlefield.IsLeading();
    }

    #endregion
}
