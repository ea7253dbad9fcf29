/*
 * Drives a river patrol boat along a list of waypoints with Rigidbody forces. FixedUpdate waits in
 * the intro state until PostIncreaseCrew has scheduled goTime and that time has passed, then calls
 * Path; while alive, Move steers and thrusts toward currentPath[pathStep] each physics step. When
 * the boat gets within pathThreshold, WaypointReached advances pathStep forward, reverses it in
 * patrol mode, or wraps it to the last anchor. ProvidePositionReport packs pathStep, prevStep and
 * an arrival-time estimate, and RemotePositionOrders reads the same keys back and sets
 * additionalSpeed, which Move adds to its speed cap. Wave particles are switched on or off at most
 * once a second according to the last measured speed.
 */
using ExitGames.Client.Photon;
using UnityEngine;

[Beebyte.Obfuscator.SkipRename]
public class PatrolBoatRiver : Vehicle {

    [Beebyte.Obfuscator.SkipRename]
    [Header("PATROL BOAT TECHNOLOGY, RIVER")]
    [Header("Crew sufficient to start")]
    public int crewRequired = 2;
    [Beebyte.Obfuscator.SkipRename]
    [Header("Start in how many seconds after recruiting sufficient crew to start")]
    public float startTime = 3f;
    /// <summary>
    /// A value of -1 means no start has been scheduled; FixedUpdate starts the route only after
    /// Time.time passes this value.
    /// </summary>
    private float goTime = -1f;

    [Beebyte.Obfuscator.SkipRename]
    [Header("Crew models - shooter, admiral, grenade launcher")]
    public GameObject[] crewModels;

    [Beebyte.Obfuscator.SkipRename]
    [Header("Maximum speed")]
    public float speedMax = 15f;
    [Beebyte.Obfuscator.SkipRename]
    [Header("HP maximum")]
    public float forceMax = 15f;
    [Beebyte.Obfuscator.SkipRename]
    [Header("HP while turning")]
    public float forceRotation = 7f;
    [Beebyte.Obfuscator.SkipRename]
    [Header("Rotation rate in degrees per second")]
    public float rotationSpeed = 30f;
    [Beebyte.Obfuscator.SkipRename]
    [Header("How close you need to be to the waypoint")]
    public float pathThreshold = 10f;
    [Beebyte.Obfuscator.SkipRename]
    [Header("Patrol mode - back and forth along the route")]
    public bool patrolMode = false;

    [Beebyte.Obfuscator.SkipRename]
    [Header("Waves when the speed is greater than 4")]
    public Transform wavesRoot;
    private float nextWavesCheck;

    protected override void PostIncreaseCrew() {
        if (CombatHelicopters.Client.GameSettings.DebugModeBool) Debug.Log("PBR crew increased");
        // Activates the first crewInside models in array order and hides the rest; for example,
        // crewInside 2 with three models shows indices 0 and 1.
        for (int i = 0, c = crewModels.Length; i < c; i++) {
            if (crewInside >= (i + 1))
                crewModels[i].SetActive(true);
            else
                crewModels[i].SetActive(false);
        }
        // Every increase that meets the requirement reschedules the start, so a later crew member
        // pushes goTime back by another startTime.
        if (crewInside >= crewRequired) goTime = Time.time + startTime;
    }

    /// <summary>
    /// Index of the waypoint left before pathStep; in patrol mode, comparing the two gives the
    /// travel direction.
    /// </summary>
    private int prevStep = -1;

    void FixedUpdate() {
        switch (state)
        {
            case VehicleBase.StateAlive:
                Move(Time.fixedDeltaTime);
                break;
            case VehicleBase.StateDead:
            case VehicleBase.StateSinking:
            case VehicleBase.StateSunk:
                break;
            case VehicleBase.StateIntro:
            default:
                // goTime is not cleared here, so Path runs on each fixed step past goTime for as
                // long as the state falls into this branch.
                if (goTime != -1 && Time.time > goTime) Path();
                break;
        }

        if (Time.time > nextWavesCheck) {
            nextWavesCheck = Time.time + 1f;
            // out_speed holds the velocity magnitude from the previous Move, so waves follow speed
            // with up to a second of lag.
            ToggleWaves(out_speed > 4f);
        }
    }

    private void ToggleWaves(bool emit) {
        if (wavesRoot != null) {
            // The root is activated once and stays active; after that only the emission flags
            // change.
            if (!wavesRoot.gameObject.activeSelf) wavesRoot.gameObject.SetActive(true);
            ParticleSystem[] wavesRootPs = wavesRoot.GetComponents<ParticleSystem>();
            // Covers particle systems on the root and on its direct children only, since
            // enumerating a Transform yields its immediate children.
            foreach (ParticleSystem p in wavesRootPs) {
                p.enableEmission = emit;
            }
            foreach (Transform t in wavesRoot) {
                ParticleSystem[] ps = t.GetComponents<ParticleSystem>();
                foreach (ParticleSystem p in ps) {
                    p.enableEmission = emit;
                }
            }
        }
    }

    protected override Hashtable ProvidePositionReport() {
        Hashtable hash = new Hashtable();
        hash.Add(1, pathStep);
        hash.Add(2, prevStep);
        // Estimates the seconds to the next waypoint at full speed; for example, 30 units at
        // speedMax 15 gives 2.
        hash.Add(3, transform.position.Distance2DXZ(WaypointNext()) / speedMax);
        return hash;
    }

    protected override void RemotePositionOrders(Hashtable data) {
        int pathStepRequested = (int)data[1];
        int prevStepRequested = (int)data[2];
        float desiredTime = (float)data[3];

        // A mismatch is only logged, because the received steps always replace the local ones.
        if (pathStep != pathStepRequested || prevStep != prevStepRequested) {
            if (CombatHelicopters.Client.GameSettings.DebugModeBool) Debug.Log("RemotePositionOrders: [local - network] PathStep " + pathStep + " != " + pathStepRequested + " or PrevStep " + prevStep + " != " + prevStepRequested);
        }
        pathStep = pathStepRequested;
        prevStep = prevStepRequested;
        AdjustAdditionalSpeed(desiredTime);
    }

    private float additionalSpeed = 0f;
    private void AdjustAdditionalSpeed(float desiredTime) {
        // This is the speed needed to cover the local distance in the sender's time; 45 units in 2
        // s gives 22.5 and additionalSpeed 7.5, while 15 units gives 7.5 and additionalSpeed -7.5,
        // lowering the cap.
        float correctSpeed = transform.position.Distance2DXZ(WaypointNext()) / desiredTime;
        additionalSpeed = correctSpeed - speedMax;
    }

    /// <summary>
    /// The index of the last waypoint that PathMap reported as an anchor; a non-patrol route that
    /// runs out of points returns here, starting from 0.
    /// </summary>
    private int routeAnchor = 0;

    Vector3 WaypointNext() {
        return currentPath[pathStep];
    }

    void WaypointReached() {
        if (PathMap.IsPathAnchor(WaypointNext())) {
            routeAnchor = pathStep;
        }
        OnPointWasReached.Invoke(this, WaypointNext());
        // The boat is moving backward only in patrol mode and only when it arrived from a higher
        // index.
        bool backward = patrolMode && prevStep > pathStep;
        int next = backward ? pathStep - 1 : pathStep + 1;
        if (next >= 0 && currentPath.Count > next) {        // if there are more waypoints in the list
            prevStep = pathStep;
            pathStep = next;                                // update to the next one in the list
        } else if (patrolMode && currentPath.Count > 1) {   // patrol mode: turn around at either end of the route
            prevStep = pathStep;
            // Turnaround example with five points: forward at index 4 goes to 3, and backward at 0
            // goes to 1; prevStep then makes the next reach continue in the new direction.
            pathStep = backward ? 1 : pathStep - 1;
        } else {                                            // if there are no more waypoints, meaning we are getting to the end of the line
            prevStep = pathStep;
            // This branch is taken without patrol mode, or when the path has a single point.
            pathStep = routeAnchor;                         // recycle the route
        }
    }

    private float out_speed = 0f;
    [Beebyte.Obfuscator.SkipRename]
    private bool obstacleAhead = false;

    private void Move(float timepart) {

        // Force is applied only while outside the threshold; the step that reaches a waypoint
        // advances the index and pushes nothing.
        if (transform.position.Distance2DXZ(WaypointNext()) > pathThreshold) {

            var toWaypoint = WaypointNext() - transform.position;
            toWaypoint.Normalize();

            // While an obstacle is flagged, the heading is turned 60 degrees about the vertical
            // axis.
            if (obstacleAhead) toWaypoint = Quaternion.AngleAxis(60f, Vector3.up) * toWaypoint;

            Quaternion _lookRotation = Quaternion.LookRotation(toWaypoint);
            // Keeps the current pitch and roll and takes only the yaw toward the target.
            Quaternion lookat = Quaternion.Euler(transform.eulerAngles.x, _lookRotation.eulerAngles.y, transform.eulerAngles.z);

            bool isRotating = false;
            // The 3-degree dead band stops constant small corrections; outside it, thrust drops to
            // forceRotation.
            if (Mathf.Abs(Quaternion.Angle(transform.rotation, lookat)) > 3f) {       // if the angle between the current path and the goal is bigger than 3 degrees start rotating
                isRotating = true;
                GetComponent<Rigidbody>().MoveRotation(Quaternion.RotateTowards(GetComponent<Rigidbody>().rotation, lookat, rotationSpeed * timepart));              // needs to be rotationSpeed (degrees per second) * Time.fixedDeltaTime to make the rotation framerate independent
            }

            float thrust = forceMax;
            if (isRotating) thrust = forceRotation;

            // The cap uses the previous step's speed; for example, with additionalSpeed -7.5,
            // thrust stops above 7.5.
            if (out_speed > (speedMax + additionalSpeed)) thrust = 0f;
            GetComponent<Rigidbody>().AddForce(transform.forward * thrust);
        } else {
            WaypointReached();
        }

        // Measured after applying force, this value feeds the next step's cap and the wave check.
        out_speed = GetComponent<Rigidbody>().velocity.magnitude;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ObstacleClose() {
        obstacleAhead = true;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void NoObstacleClose() {
        obstacleAhead = false;
    }

    /// <summary>
    /// Measures distance in the horizontal XZ plane and ignores height.
    /// </summary>
    private float Distance2D(Vector3 fr, Vector3 to) {
        return Vector2.Distance(new Vector2(fr.x, fr.z), new Vector2(to.x, to.z));
    }

    protected override void PostDead() {
        base.PostDead();
        // Zeroing the speed makes the next wave check turn emission off, and that check is pushed
        // 4 seconds later.
        out_speed = 0f;
        nextWavesCheck += 4f;
    }
}
