/*
 * Drives a river boat vehicle along a waypoint path and syncs its progress over the network. Crew
 * increases show crew models and, once enough crew is aboard, schedule a start. FixedUpdate then
 * moves the boat while it is on, and in the off state calls Path after that time. Move steers and
 * pushes the rigidbody toward currentPath[pathStep] and hands off to WaypointReached to pick the
 * next step. Position reports carry the step pair and a time to the next waypoint, which a
 * receiver turns into a speed correction, and the measured speed also switches the wake particles.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using Beebyte.Obfuscator;

/// <summary>
/// ТЕХНИКА PATROL BOAT, RIVER
/// </summary>
[SkipRename]
public class PatrolBoatRiver : Vehicle {
    /// <summary>
    /// Достаточный для старта экипаж
    /// </summary>
    [Header("ТЕХНИКА PATROL BOAT, RIVER")]
    [Header("Достаточный для старта экипаж")]
    [SkipRename]
    public Int32 crewRequired = 2;


    /// <summary>
    /// Старт через сколько секунд после набора достаточного для стартта экипажа
    /// </summary>
    [Header("Старт через сколько секунд после набора достаточного для стартта экипажа")]
    [SkipRename]
    public float startTime = 3f;

    
    /// <summary>
    /// Entry x is shown only while at least x+1 crew are aboard.
    /// </summary>
    [Header("Модельки экипажа - стрелок, адмирал, гранатоматрон")]
    [SkipRename]
    public UnityEngine.GameObject[] crewModels;
    /// <summary>
    /// -1 means no start has been scheduled yet.
    /// </summary>
    private float goTime = -1f;



    /// <summary>
    /// -1 until the first waypoint is passed, and in patrol mode its order relative to pathStep
    /// gives the travel direction.
    /// </summary>
    private int prevStep = -1;



    /// <summary>
    /// Скорость максимальная
    /// </summary>
    [Header("Скорость максимальная")]
    [SkipRename]
    public float speedMax = 15f;


    /// <summary>
    /// Л.С. максимальные
    /// </summary>
    [Header("Л.С. максимальные")]
    [SkipRename]
    public float forceMax = 15f;


    
    /// <summary>
    /// Л.С. во время поворота
    /// </summary>
    [Header("Л.С. во время поворота")]
    [SkipRename]
    public float forceRotation = 7f;



    /// <summary>
    /// Скорость поворота в градусах в секунду
    /// </summary>
    [Header("Скорость поворота в градусах в секунду")]
    [SkipRename]
    public float rotationSpeed = 30f;


    /// <summary>
    /// Как близко надо быть к пункту пути
    /// </summary>
    [Header("Как близко надо быть к пункту пути")]
    [SkipRename]
    public float pathThreshold = 10;


    /// <summary>
    /// Режим патруля - вперед-назад по маршруту
    /// </summary>
    [Header("Режим патруля - вперед-назад по маршруту")]
    [SkipRename]
    public bool patrolMode = false;
    
    protected override void PostIncreaseCrew() {
        if(GameSettings.DebugModeBool)
            Debug.Log("PBR crew increased");

        // With 2 crew inside and 3 models, models 0 and 1 are shown and model 2 is hidden.
        for(var x = 0; x < crewModels.Length; x ++) {
            if(crewInside >= x + 1) {
                crewModels[x].SetActive(true);
            } else {
                crewModels[x].SetActive(false);
            }
        }
        // Включить таймер, по истечении которого транспорт стартует

        if(crewInside >= crewRequired) 
            goTime = Time.time + startTime;
    }

    void FixedUpdate() {
        switch(state) {
            case VehicleStateOn:
                Move(Time.fixedDeltaTime);
                break;
            case VehicleStateReloading:
            case VehicleStateDead:
            case VehicleStateRespawn:
                break;
            case VehicleStateOff:
            default:
                if(goTime != -1 && Time.time > goTime)
                    Path();
                break;
        }
        // Runs about once a second rather than every physics step, using the speed measured by the
        // last Move.
        if(Time.time > nextWavesCheck) {
            nextWavesCheck = Time.time + 1f;
            ToggleWaves(out_speed > 4f);
        }
    }

    [Header("Волны когда скорость больше 4")]
    [SkipRename]
    public Transform wavesRoot;
    private float nextWavesCheck = 0f;
    /// <summary>
    /// Activates the wake root if it is inactive, then switches emission on both particle types on
    /// the root and on its direct children only.
    /// </summary>
    private void ToggleWaves(bool val) {
        if(wavesRoot != null) {
            if(!wavesRoot.gameObject.activeSelf)
                wavesRoot.gameObject.SetActive(true);
            foreach(var beam in wavesRoot.GetComponents<ParticleEmitter>())
                beam.emit = val;
            foreach(var beam in wavesRoot.GetComponents<ParticleSystem>())
                beam.enableEmission = val;
            foreach(Transform waveSystem in wavesRoot) {
                var beams = waveSystem.GetComponents<ParticleEmitter>();
                foreach(var beam in beams)
                    beam.emit = val;
                var pss = waveSystem.GetComponents<ParticleSystem>();
                foreach(var ps in pss)
                    ps.enableEmission = val;
            }
        }
    }

    /// <summary>
    /// Key 3 is the seconds to the next waypoint at top speed, e.g. 30 units away at speedMax 15
    /// gives 2.
    /// </summary>
    protected override Hashtable ProvidePositionReport() {
        Hashtable data = new Hashtable();
        data.Add(1,pathStep);

        data.Add(2,prevStep);

        float timeToWaypoint = VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / speedMax;

        data.Add(3,timeToWaypoint);
        return data;
    }

    /// <summary>
    /// Overwrites the local steps with the received ones whether or not they differ; a mismatch is
    /// only logged in debug mode.
    /// </summary>
    protected override void RemotePositionOrders(Hashtable data) {

        int PathStep = (int)data[1];

        int PrevStep = (int)data[2];
        
        float wishtime= (float)data[3];
        if((pathStep != PathStep) || (prevStep != PrevStep ))
            if(GameSettings.DebugModeBool)
                Debug.Log("RemotePositionOrders: [local - network] PathStep "+pathStep + " != " + PathStep + " or PrevStep "+ prevStep +  " != " + PrevStep);
        pathStep = PathStep;
        prevStep = PrevStep;
        AdjustAdditionalSpeed(wishtime);
    }

    /// <summary>
    /// Added to speedMax to set the speed cap, so that this boat reaches its next waypoint in the
    /// time another peer reported.
    /// </summary>
    private float additionalSpeed;

    /// <summary>
    /// With 45 units left and 2 seconds wanted, the needed speed is 22.5, so additionalSpeed is 7.5
    /// above a speedMax of 15; a shorter distance gives a negative value and lowers the cap.
    /// </summary>
    private void AdjustAdditionalSpeed(float desiredTime) {
        float dist = VectorExtensions.Distance2DXZ(transform.position, WaypointNext());
        float wipsp = dist / desiredTime;
        additionalSpeed = wipsp - speedMax; 
    }

    private Vector3 WaypointNext() {
        return currentPath[pathStep];
    }

    /// <summary>
    /// Last reached waypoint that PathMap marks as an anchor; without patrol mode the route loops
    /// back here from its end.
    /// </summary>
    int routeAnchor = 0;

    
    private void WaypointReached() {
        if(PathMap.IsPathAnchor(WaypointNext())) {
            routeAnchor = pathStep;
        }
        OnPointWasReached(this, WaypointNext());
        
        // prevStep is updated in every branch, so it always holds the step just left.
        bool backward = patrolMode && prevStep > pathStep;
        int newPathStep = backward ? pathStep - 1 : pathStep + 1;
        if(newPathStep >= 0 && currentPath.Count > newPathStep) {
            prevStep = pathStep;
            pathStep = newPathStep;
            
        } else if(patrolMode && currentPath.Count > 1) {
            // Patrol mode turns around at either end of the route.
            prevStep = pathStep;
            // Backward at index 0 turns to 1, and forward at the last index turns to the one
            // before it, so prevStep flips the direction next time.
            pathStep = backward ? 1 : pathStep - 1;
        } else {
            prevStep = pathStep;
            // With 5 waypoints and an anchor at index 2, reaching index 4 sends the boat back to
            // 2.
            pathStep = routeAnchor;
        }

    }

    float out_speed;

    /// <summary>
    /// Distance is measured on XZ only, so height differences do not stop a waypoint from counting
    /// as reached.
    /// </summary>
    private void Move(float timepart) {
        var dist = VectorExtensions.Distance2DXZ(transform.position, WaypointNext());
        
        if(dist > pathThreshold) {  
            var dir = (WaypointNext() - transform.position).normalized;
            
            if(obstacleAhead)
                dir = Quaternion.AngleAxis(60, Vector3.up) * dir;

            var rot2 = Quaternion.LookRotation(dir);

            // Only the yaw is taken from the target, so the boat keeps its current pitch and roll.
            Quaternion localrotgoal = Quaternion.Euler(transform.eulerAngles.x, rot2.eulerAngles.y, transform.eulerAngles.z);
            
            bool needsrotation = false;
            
            if(Mathf.Abs(Quaternion.Angle(transform.rotation, localrotgoal)) > 3) {
                needsrotation = true;
                // Turns by at most rotationSpeed times the step, e.g. 30 degrees per second over
                // 0.02 s gives 0.6 degrees.
                GetComponent<Rigidbody>().MoveRotation(Quaternion.RotateTowards(GetComponent<Rigidbody>().rotation, localrotgoal, rotationSpeed * timepart));
            } 

            float force = forceMax;

            if(needsrotation) {
                force = forceRotation;
            }
            // Uses the speed measured in the previous step, so thrust cuts out only after the cap
            // is already exceeded.
            if(out_speed > speedMax + additionalSpeed)
                force = 0;

            GetComponent<Rigidbody>().AddForce(transform.forward * force);


        } else WaypointReached();

        // Measured after the force is applied; the next Move and the wake check both read it.
        out_speed = GetComponent<Rigidbody>().velocity.magnitude;
    }

    [SkipRename]
    private bool obstacleAhead = false;
    
    /// <summary>
    /// Sets the flag that Move reads to swing its heading.
    /// </summary>
    [SkipRename]
    public void ObstacleClose() {
        obstacleAhead = true;
    }
    [SkipRename]
    public void NoObstacleClose() {
        obstacleAhead = false;
    }



    float Distance2D(Vector3 fr, Vector3 to) {
        return Vector2.Distance(new Vector2(fr.x, fr.z), new Vector2(to.x, to.z));
    }
    protected override void PostDead() {
        base.PostDead();
        out_speed = 0;
        // Postpones the next wake check by four seconds, so the wake keeps its current emission
        // state until then.
        nextWavesCheck += 4;
    }
}
