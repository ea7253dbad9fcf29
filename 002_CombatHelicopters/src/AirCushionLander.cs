/*
 * Moves a hovercraft along a waypoint path and freezes it when it stops in port or dies. While the
 * state is EnRoute, Update steers and pushes the transform directly each frame and turns the wave
 * particles on or off once a second by speed. On death it coasts to a halt and is then frozen. The
 * leading client sends its path step and its time to the next waypoint; other clients take the
 * step and change their extra speed so they reach the waypoint at the same time. Finishing the
 * path fortifies the craft and tells Battlefield.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[SkipRename]
public class AirCushionLander : Vehicle {
    [Header("КОРАБЛЬ НА ВОЗДУШНОЙ ПОДУШКЕ")]
    [SkipRename] public Transform wavesRoot;
    /// <summary>
    /// Latch so that DoDeath turns the waves off only on the first death frame.
    /// </summary>
    private bool deathStoppedWaves;

    public float downforce;
    /// <summary>
    /// Shared by DoDeath and DoStop, so the freeze happens only once, whichever of them gets there
    /// first.
    /// </summary>
    private bool alreadyStop;
    protected bool physicsDisabled;

    // таймер на то момент когда вывести судно в море
    private float goTime = -1;
    /// <summary>
    /// Current forward speed in units per second. MoveNotPhysical and Move write it. DoDeath uses
    /// it for the coast and DoMove for the wave threshold.
    /// </summary>
    public float out_speed;

    private float nextWavesCheck;

    [Header("Скорость максимальная")] public float speedMax = 15f;
    [Header("Л.С. максимальные")] public float forceMax = 15f;
    [Header("Л.С. во время поворота")] public float forceRotation = 7f;
    [Header("Скорость поворота в градусах в секунду")] public float rotationSpeed = 30f;
    [Header("Как близко надо быть к пункту пути")] public float pathThreshold = 10f;
    [Header("Дистанция торможения перед высадкой")] public float slowingDistance = 200f;
    [Header("Как близко надо быть к Финишу")] public float lastStepThreshold = 10f;
    [Header("Какой должен быть угол разницы с Финишем")] public float lastStepAngle = 10f;

    /// <summary>
    /// Offset added to speedMax on every leg but the last, set by AdjustAdditionalSpeed from the
    /// leader's report. It can be negative.
    /// </summary>
    private float additionalSpeed;
    /// <summary>
    /// Turn rate in degrees per second. It ramps up toward rotationSpeed while the craft is off
    /// course and back toward 0 once it is aligned.
    /// </summary>
    private float currentRotationSpeed;

    //сила кораблика когда физика выключена
    private float notPhysicalSpeed;

    protected override void PostStart() {
        if (rigidbody == null) {
            rigidbody = GetComponent<Rigidbody>();
        }
    }

    protected override void RegularUpdate() {
        // A dead craft reports nothing; Update's DoDeath lets it drift to a stop on every client.
        if (state == Status.Death) {
            return;
        }
        // Only the leading client sends ProvidePositionReport. Remote copies get it through
        // RemotePositionOrders.
        if (IsLeading() && state != Status.WaitingForPath) {
            ReportPosition();
        }
    }

    private void FixedUpdate() {
        switch (state) {
            case Status.PreStop:
            case Status.StayInPort:
                DoStop();
                break;
            case Status.WaitingForPath:
                // A goTime of -1 means no departure is scheduled. Once the time passes, Path()
                // runs on every fixed step for as long as the state stays WaitingForPath.
                if (goTime != -1) {
                    if (Time.time > goTime) {
                        Path();
                    }
                }
                break;
        }
    }

    private void Update() {
        switch (state) {
            case Status.EnRoute:
                // Runs in Update with the frame delta because MoveNotPhysical moves the transform
                // itself rather than through physics forces.
                DoMove(Time.deltaTime);
                break;
            case Status.Death:
                DoDeath(Time.deltaTime);
                break;
        }
    }

    /// <summary>
    /// Coasts forward, losing 2 units/s of speed each second, then freezes. For example, out_speed
    /// 15 takes (15 - 1) / 2 = 7 seconds to drop to 1, and then the rigidbody is zeroed and frozen.
    /// </summary>
    private void DoDeath(float timePart) {
        if (physicsDisabled) {
            return;
        }

        if (alreadyStop) {
            return;
        }

        if (!deathStoppedWaves) {
            deathStoppedWaves = true;
            ToggleWaves(false);
        }

        if (out_speed > 1f) {
            out_speed = Mathf.MoveTowards(out_speed, 0, 2 * timePart);
            transform.Translate(transform.forward * out_speed * timePart, Space.World);
        } else {
            alreadyStop = true;
            rigidbody.velocity = Vector3.zero;
            out_speed = 0;
            DisablePhysics();
        }
    }

    /// <summary>
    /// Unlike DoDeath there is no coasting. The craft freezes at once and its waves are switched
    /// off.
    /// </summary>
    private void DoStop() {
        if (physicsDisabled) {
            return;
        }

        if (alreadyStop) {
            return;
        }

        alreadyStop = true;
        rigidbody.velocity = Vector3.zero;
        out_speed = 0;
        DisablePhysics();
        ToggleWaves(false);
    }

    //убиваем физику ТС
    protected void DisablePhysics() {
        rigidbody.useGravity = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        gameObject.name = gameObject.name + "_nophysics";
        physicsDisabled = true;
    }

    private void DoMove(float timePart) {
        MoveNotPhysical(timePart);
        // Checks the waves at most once per second. A speed above 10 turns them on, so 12 shows
        // waves and 8 hides them.
        if (Time.time > nextWavesCheck) {
            nextWavesCheck = Time.time + 1f;
            if (out_speed > 10f) {
                ToggleWaves(true);
            } else {
                ToggleWaves(false);
            }
        }
    }

    /// <summary>
    /// Key 1 holds the current path step. Key 3 holds the seconds needed to reach the next waypoint
    /// at speedMax, so a point 300 units away with speedMax 15 gives 20.
    /// </summary>
    protected override Hashtable ProvidePositionReport() {
        Hashtable ht = new Hashtable();
        ht.Add(1, pathStep);
        ht.Add(3, Distance2D(transform.position, WaypointNext()) / speedMax);
        return ht;
    }

    /// <summary>
    /// Takes the leader's path step, then sets additionalSpeed so this copy arrives when the leader
    /// expects to.
    /// </summary>
    protected override void RemotePositionOrders(Hashtable data) {
        int pathIndex = (int) data[1];
        float remainingTime = (float) data[3];
        if (pathStep != pathIndex) {
            //известную ошибку пути, отправленную раньше, чем `удалённый` прислал нам пути - тут
            if (GameSettings.DebugModeBool) {
                Debug.Log("RemotePositionOrders: [local - network] PathStep " + pathStep + " != " + pathIndex);
            }
            // A reported step of 0 is never taken. WaypointReached also sets 0 after the last
            // waypoint, so such a report cannot send this copy back to the start.
            if (pathIndex != 0) {
                pathStep = pathIndex;
            }
        }
        AdjustAdditionalSpeed(remainingTime);
    }

    protected override void FindFortifyPosition() {
        fortifyPosition = Vector3.zero;
    }

    /// <summary>
    /// Only a craft that is staying in port has a fortify position, namely where it stands.
    /// </summary>
    public override Vector3 GetFortifyPosition() {
        if (state == Status.StayInPort) {
            return transform.position;
        }
        return Vector3.zero;
    }

    public override float DistanceToFortifyPosition() {
        if (state != Status.StayInPort) {
            // A large distance while the craft is not in port.
            return 100000f;
        }
        return 0.0f;
    }

    private void AdjustAdditionalSpeed(float desiredTime) {
        // Example: 200 units to go in a desired 10 s gives an ideal speed of 20. With speedMax 15
        // that adds 5, and 150 units in 10 s would add 0.
        float idealSpeed = Distance2D(transform.position, WaypointNext()) / desiredTime;
        additionalSpeed = idealSpeed - speedMax;
    }

    private Vector3 WaypointNext() {
        // Needs pathStep to be a valid index into currentPath.
        return currentPath[pathStep];
    }

    /// <summary>
    /// Moves to the next waypoint, and raises the rigidbody drag on entering the final leg. After
    /// the last waypoint it resets the step to 0, fortifies and tells Battlefield.
    /// </summary>
    private void WaypointReached() {
        int newStep = pathStep + 1;
        if (currentPath.Count > newStep) {
            pathStep++;
            if (IsLastStep()) {
                rigidbody.drag = 1f;
                rigidbody.angularDrag = 1f;
            }
        } else {
            pathStep = 0;
            Fortify(false);
            Battlefield.LocalVehicleFortified(id);
        }
    }

    private bool IsLastStep() {
        // True while heading for the final waypoint of currentPath.
        return currentPath.Count - 1 == pathStep;
    }

    /// <summary>
    /// A force-driven variant of MoveNotPhysical. It rotates through the rigidbody and pushes with
    /// AddForce, and it stops pushing once out_speed exceeds the cap.
    /// </summary>
    private void Move(float timepart) {
        float threshold = IsLastStep() ? lastStepThreshold : pathThreshold;
        float distance = Distance2D(transform.position, WaypointNext());
        // Check is our current position is close to the waypoint
        if (distance > threshold) {
            Quaternion qDest = Quaternion.LookRotation((WaypointNext() - transform.position).normalized);
            Quaternion realLook = Quaternion.Euler(transform.eulerAngles.x, qDest.eulerAngles.y, transform.eulerAngles.z);
            bool rotated = false;
            float maxAngleToTurn = IsLastStep() ? lastStepAngle : .1f;
            if (Mathf.Abs(Mathf.DeltaAngle(qDest.eulerAngles.y, transform.eulerAngles.y)) > maxAngleToTurn) {
                rotated = true;
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 2);
                rigidbody.MoveRotation(Quaternion.RotateTowards(transform.rotation, realLook, currentRotationSpeed * timepart));
            } else {
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, 0, rotationSpeed * timepart);
            }
            float maxSpeed = speedMax;
            if (IsLastStep()) {
                if (distance < slowingDistance) {
                    // On the final leg the cap shrinks linearly to 20% at the waypoint. At
                    // distance 100 of slowingDistance 200 the factor is 0.2 + 0.8 × 0.5 = 0.6, so
                    // speedMax 15 is capped at 9.
                    maxSpeed *= .2f + .8f * (distance / slowingDistance);
                }
            } else {
                maxSpeed = speedMax + additionalSpeed;
            }
            float addedForce = rotated ? forceRotation : forceMax;
            if (out_speed > maxSpeed) {
                addedForce = 0;
            }
            rigidbody.AddForce(transform.forward * addedForce);
        } else {
            WaypointReached();
        }
        notPhysicalSpeed = Mathf.MoveTowards(notPhysicalSpeed, 0f, 4f * Time.deltaTime);
        // Reports the larger of the physical velocity and the decaying non-physical speed.
        out_speed = Mathf.Max(rigidbody.velocity.magnitude, notPhysicalSpeed);
        rigidbody.AddForce(-Vector3.up * downforce);
    }

    //ТС без физики, таким образом мы можем дрейфовать
    private void MoveNotPhysical(float timepart) {
        // The final waypoint uses its own arrival radius and heading tolerance. Other waypoints
        // allow only 0.1 degrees of heading error before turning.
        float threshold = IsLastStep() ? lastStepThreshold : pathThreshold;
        float distance = Distance2D(transform.position, WaypointNext());
        if (distance > threshold) {
            Quaternion qDest = Quaternion.LookRotation((WaypointNext() - transform.position).normalized);
            Quaternion realLook = Quaternion.Euler(transform.eulerAngles.x, qDest.eulerAngles.y, transform.eulerAngles.z);
            bool rotated = false;
            float maxAngleToTurn = IsLastStep() ? lastStepAngle : .1f;
            if (Mathf.Abs(Mathf.DeltaAngle(qDest.eulerAngles.y, transform.eulerAngles.y)) > maxAngleToTurn) {
                rotated = true;
                // The turn rate grows at a quarter of rotationSpeed per second, so with
                // rotationSpeed 30 it reaches full rate after 4 seconds.
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 4);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, realLook, currentRotationSpeed * timepart);
            } else {
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, 0, rotationSpeed * timepart);
            }
            float maxSpeed = speedMax;
            if (IsLastStep()) {
                if (distance < slowingDistance) {
                    // Slows harder than Move, to 10% at the waypoint. At distance 50 of 200 the
                    // factor is 0.1 + 0.9 × 0.25 = 0.325, so a speed of 15 is capped at 4.875.
                    maxSpeed *= .1f + .9f * (distance / slowingDistance);
                }
            } else {
                maxSpeed = speedMax + additionalSpeed;
            }
            float addedForce = rotated ? forceRotation : forceMax;
            // Speeds up at a third of the force rate and slows at the full rate. With forceMax 15
            // that is 5 units/s² going up and 15 coming down.
            float boostForSlowdown = maxSpeed > notPhysicalSpeed ? addedForce * timepart / 3f : addedForce * timepart;
            notPhysicalSpeed = Mathf.MoveTowards(notPhysicalSpeed, maxSpeed, boostForSlowdown);
            transform.Translate(transform.forward * notPhysicalSpeed * timepart, Space.World);
        } else {
            WaypointReached();
        }
        // Speed equals the translated speed, which DoDeath later coasts down from.
        out_speed = notPhysicalSpeed;
        // Downforce is still applied to the rigidbody even though the horizontal motion is done by
        // translation.
        rigidbody.AddForce(-Vector3.up * downforce);
    }

    private void DoRotation(float timepart) {
        float distance = Distance2D(transform.position, WaypointNext());
        Quaternion qDest = Quaternion.LookRotation((WaypointNext() - transform.position).normalized);
        Quaternion realLook = Quaternion.Euler(transform.eulerAngles.x, qDest.eulerAngles.y, transform.eulerAngles.z);
        // The allowed heading error shrinks as the waypoint gets farther away. GetMaximumAngle
        // gives it.
        if (Mathf.Abs(Mathf.DeltaAngle(qDest.eulerAngles.y, transform.eulerAngles.y)) > GetMaximumAngle(distance)) {
            currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 2);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, realLook, currentRotationSpeed * timepart);
        } else {
            currentRotationSpeed = Mathf.MoveTowardsAngle(currentRotationSpeed, 0, timepart);
        }
    }

    private float GetMaximumAngle(float distanceToWaypoint) {
        // 6 degrees at distance 0, falling linearly to 1 degree at 200 or more. At 100 it is 3.5.
        return 6f - 5f * Mathf.Min(distanceToWaypoint, 200f) / 200f;
    }

    private Vector3 GetProjectedDestination(float time) {
        // Where the craft would be after the given seconds at its current speed and heading.
        return transform.position + transform.forward * out_speed * time;
    }

    private float Distance2D(Vector3 fr, Vector3 to) {
        // Measures on the XZ plane only, so height is ignored for the thresholds and the timing.
        return Vector2.Distance(new Vector2(fr.x, fr.z), new Vector2(to.x, to.z));
    }

    /// <summary>
    /// Does nothing without wavesRoot. Otherwise it activates the root and sets emission on the
    /// particle systems of the root and its direct children only, not deeper descendants.
    /// </summary>
    private void ToggleWaves(bool enabled) {
        if (wavesRoot != null) {
            if (!wavesRoot.gameObject.activeSelf) {
                wavesRoot.gameObject.SetActive(true);
            }
            foreach (ParticleSystem cmp in wavesRoot.GetComponents<ParticleSystem>()) {
                cmp.enableEmission = enabled;
            }
            foreach (Transform child in wavesRoot) {
                foreach (ParticleSystem childCmp in child.GetComponents<ParticleSystem>()) {
                    childCmp.enableEmission = enabled;
                }
            }
        }
    }
}
