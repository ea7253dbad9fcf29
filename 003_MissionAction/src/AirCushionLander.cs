/*
 * Drives a hovercraft vehicle through the waypoints in currentPath, indexed by pathStep, until it
 * passes the last one and fortifies. Update does the per-frame work: in MOVING, MoveNotPhysical
 * turns the transform toward the next waypoint and translates it by a speed it integrates itself,
 * and in DEAD, DoDeath coasts the hull to a halt. FixedUpdate freezes the body in ENDED or
 * FORTIFIED. The leading client publishes its step and arrival time through ProvidePositionReport,
 * and other clients feed that into RemotePositionOrders, which sets additionalSpeed so their copy
 * reaches the waypoint at the same time. out_speed is shared by movement, death coasting and the
 * wave effect toggle.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class AirCushionLander : Vehicle
{
    [SkipRename]
    [Header("КОРАБЛЬ НА ВОЗДУШНОЙ ПОДУШКЕ")]
    public Transform wavesRoot;
    /// <summary>
    /// Latch so the wave effects are switched off once, on the first frame of death coasting.
    /// </summary>
    bool deathStoppedWaves;

    [Header("Скорость максимальная")]
    public float speedMax = 15f;
    [Header("Л.С. максимальные")]
    public float forceMax = 15f;
    [Header("Л.С. во время поворота")]
    public float forceRotation = 7f;
    [Header("Скорость поворота в градусах в секунду")]
    public float rotationSpeed = 30f;
    /// <summary>
    /// Constant downward force added on every movement frame; the default of zero adds nothing.
    /// </summary>
    public float downforce = 0;
    [Header("Как близко надо быть к пункту пути")]
    public float pathThreshold = 10f;
    [Header("Дистанция торможения перед высадкой")]
    public float slowingDistance = 200f;
    [Header("Как близко надо быть к Финишу")]
    public float lastStepThreshold = 10f;
    [Header("Какой должен быть угол разницы с Финишем")]
    public float lastStepAngle = 10f;
    /// <summary>
    /// Shared by DoDeath and DoStop so the final freeze happens once, whichever of them reaches it
    /// first.
    /// </summary>
    bool alreadyStop;

    protected override void PostStart()
    {
        // Falls back to this object's Rigidbody when the base class left the field empty; DoStop,
        // DisablePhysics and the movement code dereference it.
        if (rigidbody == null)
        {
            rigidbody = GetComponent<Rigidbody>();
        }
    }

    protected override void RegularUpdate()
    {
        if (state == (int)VehicleState.DEAD)
        {
            return;
        }

        // Only the leading client reports, and not while idle; other clients receive the report
        // through RemotePositionOrders.
        if (IsLeading() && state != (int)VehicleState.IDLE)
        {
            ReportPosition();
        }
    }

    float goTime = -1f;

    /// <summary>
    /// Set by DisablePhysics; once true, DoDeath and DoStop return at once.
    /// </summary>
    protected bool physicsDisabled;

    /// <summary>
    /// Current speed as seen by other code: in MOVING it equals notPhysicalSpeed, DoDeath decays
    /// it, and DoMove compares it with 10 to choose the wave state.
    /// </summary>
    public float out_speed;
    /// <summary>
    /// Time of the next wave on/off decision, so ToggleWaves runs at most once per second while
    /// moving.
    /// </summary>
    float nextWavesCheck;

    void FixedUpdate()
    {
        switch (state)
        {
            case (int)VehicleState.MOVING:
                break;
            case (int)VehicleState.DEAD:
                break;
            case (int)VehicleState.ENDED:
            case (int)VehicleState.FORTIFIED:
                DoStop();
                break;

            default:
                if (goTime != -1 && Time.time > goTime)
                {
                    Path();
                }
                break;
        }
    }

    /// <summary>
    /// Offset added to speedMax on every step but the last, derived from the leader's reported
    /// arrival time; it can be negative.
    /// </summary>
    float additionalSpeed;
    /// <summary>
    /// Turning speed in degrees per second, ramped up toward rotationSpeed while misaligned and
    /// back to zero once aligned.
    /// </summary>
    float currentRotationSpeed;
    /// <summary>
    /// Forward speed integrated by MoveNotPhysical itself rather than read from the rigidbody.
    /// </summary>
    float notPhysicalSpeed;

    void Update()
    {
        switch (state)
        {
            case (int)VehicleState.MOVING:
                DoMove(Time.deltaTime);
                break;

            case (int)VehicleState.DEAD:
                DoDeath(Time.deltaTime);
                break;

            default:
                break;
        }
    }

    void DoDeath(float timePart)
    {
        if (physicsDisabled)
        {
            return;
        }

        if (alreadyStop)
        {
            return;
        }

        if (!deathStoppedWaves)
        {
            deathStoppedWaves = true;
            ToggleWaves(false);
        }

        // Decelerates at 2 units per second squared; from an out_speed of 11 it takes (11 - 1) / 2
        // = 5 seconds to fall to 1.
        if(out_speed > 1)
        {
            out_speed = Mathf.MoveTowards(out_speed, 0, 2f * timePart);
            // Moves the transform directly along its heading, independent of rigidbody velocity.
            transform.Translate(transform.forward * out_speed * timePart, Space.World);
        }
        else
        {
            // Below 1 unit per second the hull is snapped to rest and frozen for good.
            alreadyStop = true;
            rigidbody.velocity = Vector3.zero;
            out_speed = 0f;
            DisablePhysics();
        }
    }

    void DoStop()
    {
        if (physicsDisabled)
        {
            return;
        }

        if(alreadyStop)
        {
            return;
        }

        // Set before freezing so the repeated FixedUpdate calls in ENDED or FORTIFIED return
        // immediately.
        alreadyStop = true;
        rigidbody.velocity = Vector3.zero;
        out_speed = 0f;
        DisablePhysics();

        ToggleWaves(false);
    }

    /// <summary>
    /// Stops gravity and motion, freezes every position and rotation axis, and appends a suffix to
    /// the object name; the physicsDisabled flag makes DoStop and DoDeath no-ops afterwards.
    /// </summary>
    protected void DisablePhysics()
    {
        rigidbody.useGravity = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        gameObject.name = gameObject.name + "_nophysics";
        physicsDisabled = true;
    }

    void DoMove(float timePart)
    {
        MoveNotPhysical(timePart);
        if(Time.time > nextWavesCheck)
        {
            // Re-evaluated once per second: waves on above 10 units per second, otherwise off.
            nextWavesCheck = Time.time + 1f;
            if (out_speed > 10)
            {
                ToggleWaves(true);
            }
            else
            {
                ToggleWaves(false);
            }
        }
    }

    protected override ExitGames.Client.Photon.Hashtable ProvidePositionReport()
    {
        var hashtable = new ExitGames.Client.Photon.Hashtable();
        hashtable.Add(1, pathStep);
        // Key 3 is the seconds needed to reach the next waypoint at speedMax, measured on the
        // ground plane; 150 units away with speedMax 15 gives 10.
        hashtable.Add(3, Distance2D(transform.position, WaypointNext()) / speedMax);
        return hashtable;
    }

    protected override void RemotePositionOrders(ExitGames.Client.Photon.Hashtable data)
    {
        // The explicit casts need the values stored as int and float; other boxed types throw
        // InvalidCastException.
        int received = (int)data[1];
        float desiredArrivalTime = (float)data[3];
        if (pathStep != received && GameSettings.DebugModeBool)
        {
            Debug.Log("RemotePositionOrders: [local - network] PathStep " + pathStep + " != " + received);
        }
        // A step of 0 is ignored and the local step kept; any other value overwrites it even if it
        // differs.
        if (received != 0)
        {
            pathStep = received;
        }
        // Runs after the step update, so the speed correction is measured to the waypoint the
        // leader is heading for.
        AdjustAdditionalSpeed(desiredArrivalTime);
    }

    protected override void FindFortifyPosition()
    {
        // There is no separate fortify target; the craft fortifies wherever it stops.
        fortifyPosition = Vector3.zero;
    }

    public override Vector3 GetFortifyPosition()
    {
        // A position is reported only once fortified; otherwise Vector3.zero.
        if (state == (int)VehicleState.FORTIFIED)
        {
            return transform.position;
        }
        return Vector3.zero;
    }

    public override float DistanceToFortifyPosition()
    {
        if (state != (int)VehicleState.FORTIFIED)
        {
            // 100000 stands for "far away" until the craft is fortified, then 0.
            return 100000f;
        }
        return 0f;
    }

    /// <summary>
    /// Turns the leader's arrival time into a speed offset: 180 units to go in 10 seconds needs 18,
    /// so with speedMax 15 the offset is 3, while 120 units gives -3. A desiredTime of 0 divides to
    /// infinity, or NaN at distance 0.
    /// </summary>
    void AdjustAdditionalSpeed(float desiredTime)
    {
        float distance = Distance2D(transform.position, WaypointNext());
        float desiredSpeed = distance / desiredTime;
        additionalSpeed = desiredSpeed - speedMax;
    }

    Vector3 WaypointNext()
    {
        // pathStep must be a valid index; WaypointReached resets it to 0 at the end to keep it
        // one.
        return currentPath[pathStep];
    }

    /// <summary>
    /// Advances to the next waypoint or, past the last, fortifies and tells Battlefield this
    /// vehicle's id. On entering the last step the rigidbody gets drag and angular drag of 1.
    /// </summary>
    void WaypointReached()
    {
        int nextStepNum = pathStep + 1;
        if (currentPath.Count > nextStepNum)
        {
            pathStep++;

            if (IsLastStep())
            {
                rigidbody.drag = 1f;
                rigidbody.angularDrag = 1f;
            }
        }
        else
        {
            pathStep = 0;

            Fortify(false);
            Battlefield.LocalVehicleFortified(id);
        }
    }

    bool IsLastStep()
    {
        return (currentPath.Count - 1) == pathStep;
    }

    /// <summary>
    /// Rigidbody counterpart of MoveNotPhysical: the same steering and slowing rules, but speed
    /// comes from AddForce and the body's velocity.
    /// </summary>
    void Move(float timepart)
    {
        bool lastStep = IsLastStep();
        // The last waypoint uses its own arrival radius, lastStepThreshold; every other waypoint
        // uses pathThreshold.
        float passThreshold = lastStep ? lastStepThreshold : pathThreshold;


        float distance = Distance2D(transform.position, WaypointNext());

        if (distance > passThreshold)
        {
            //we are not there yet

            Vector3 directionToDestination = (WaypointNext() - transform.position).normalized;
            Quaternion desitnationToLook = Quaternion.LookRotation(directionToDestination); //direction vector to rotation
            // Keeps the current pitch and roll and takes only the yaw toward the waypoint.
            Quaternion destQuaternion = Quaternion.Euler(transform.eulerAngles.x, desitnationToLook.eulerAngles.y, transform.eulerAngles.z); //quaternion from direction vector with some constraints


            bool isRotating = false;
            // Intermediate waypoints demand alignment within 0.1 degrees; the final one tolerates
            // lastStepAngle.
            float maxRotatingAngleErrorDegrees = lastStep ? lastStepAngle : 0.1f;


            if (Mathf.Abs(Mathf.DeltaAngle(desitnationToLook.eulerAngles.y, transform.eulerAngles.y)) > maxRotatingAngleErrorDegrees)  //maxAngleDifference
            {
                isRotating = true;
                // Turning speed ramps at rotationSpeed / 2 per second, so it reaches full rate 2
                // seconds from rest.
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 2f);
                rigidbody.MoveRotation(Quaternion.RotateTowards(transform.rotation, destQuaternion, currentRotationSpeed * timepart));
            }
            else
            {
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, 0, rotationSpeed * timepart);
            }


            float desiredMaxSpeed = speedMax;
            if (lastStep)
            {
                if (distance < slowingDistance)
                {
                    // Linear slow-down near the finish: 100 units away with slowingDistance 200
                    // gives 0.2 + 0.8 * 0.5 = 0.6, so 9 with speedMax 15. At the waypoint it
                    // floors at 20%.
                    desiredMaxSpeed *= 0.2f + 0.8f * (distance / slowingDistance);
                }
            }
            else
            {
                // Non-final steps use the network-corrected cap.
                desiredMaxSpeed = speedMax + additionalSpeed;
            }


            float theForceToApply = isRotating ? forceRotation : forceMax;
            if (out_speed > desiredMaxSpeed)
            {
                // Above the cap no thrust is added; drag alone brings the speed back down.
                theForceToApply = 0;
            }


            rigidbody.AddForce(transform.forward * theForceToApply);
        }
        else
        {
            WaypointReached();
        }

        // Decays the integrated speed by 4 per second so out_speed reports the larger of it and
        // the real velocity.
        notPhysicalSpeed = Mathf.MoveTowards(notPhysicalSpeed, 0f, 4f * Time.deltaTime);
        out_speed = Mathf.Max(rigidbody.velocity.magnitude, notPhysicalSpeed);
        rigidbody.AddForce(-Vector3.up * downforce);
    }

    /// <summary>
    /// Kinematic mover that Update calls in MOVING: it rotates and translates the transform
    /// directly and keeps its own speed in notPhysicalSpeed.
    /// </summary>
    void MoveNotPhysical(float timepart)
    {
        bool lastStep = IsLastStep();
        float passThreshold = lastStep ? lastStepThreshold : pathThreshold;


        float distance = Distance2D(transform.position, WaypointNext());

        if (distance > passThreshold)
        {
            //we are not there yet

            Vector3 directionToDestination = (WaypointNext() - transform.position).normalized;
            Quaternion desitnationToLook = Quaternion.LookRotation(directionToDestination); //direction vector to rotation
            Quaternion destQuaternion = Quaternion.Euler(transform.eulerAngles.x, desitnationToLook.eulerAngles.y, transform.eulerAngles.z); //quaternion from direction vector with some constraints


            bool isRotating = false;
            float maxRotatingAngleErrorDegrees = lastStep ? lastStepAngle : 0.1f;


            if (Mathf.Abs(Mathf.DeltaAngle(desitnationToLook.eulerAngles.y, transform.eulerAngles.y)) > maxRotatingAngleErrorDegrees)  //maxAngleDifference
            {
                isRotating = true;
                // Ramps more gently than Move: rotationSpeed / 4 per second, so 4 seconds to full
                // turning rate.
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 4f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, destQuaternion, currentRotationSpeed * timepart);
            }
            else
            {
                currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, 0, rotationSpeed * timepart);
            }

            float desiredMaxSpeed = speedMax;
            if (lastStep)
            {
                if (distance < slowingDistance)
                {
                    // Softer floor than Move: 100 units out of 200 gives 0.1 + 0.9 * 0.5 = 0.55,
                    // so 8.25 with speedMax 15, and 10% at the waypoint.
                    desiredMaxSpeed *= 0.1f + 0.9f * (distance / slowingDistance);
                }
            }
            else
            {
                desiredMaxSpeed = speedMax + additionalSpeed;
            }

            float theForceToApply = isRotating ? forceRotation : forceMax;

            // The force value serves as acceleration per second: speeding up uses a third of it
            // and slowing down the whole. With forceMax 15 that is 5 up and 15 down.
            float speedAdjustmentFactor = desiredMaxSpeed > notPhysicalSpeed ? theForceToApply * timepart / 3f : theForceToApply * timepart;

            notPhysicalSpeed = Mathf.MoveTowards(notPhysicalSpeed, desiredMaxSpeed, speedAdjustmentFactor);
            transform.Translate(transform.forward * notPhysicalSpeed * timepart, Space.World);
        }
        else
        {
            WaypointReached();
        }

        // Speed stays unchanged on the frame a waypoint is reached, because that branch does not
        // touch notPhysicalSpeed.
        out_speed = notPhysicalSpeed;
        rigidbody.AddForce(-Vector3.up * downforce);
    }

    /// <summary>
    /// Turns toward the next waypoint with a tolerance that widens as the waypoint gets closer,
    /// taken from GetMaximumAngle.
    /// </summary>
    void DoRotation(float timepart)  //DEPRECATED
    {
        float distance = Distance2D(transform.position, WaypointNext());

        Vector3 directionToDestination = (WaypointNext() - transform.position).normalized;
        Quaternion desitnationToLook = Quaternion.LookRotation(directionToDestination); //direction vector to rotation
        Quaternion destQuaternion = Quaternion.Euler(transform.eulerAngles.x, desitnationToLook.eulerAngles.y, transform.eulerAngles.z); //quaternion from direction vector with some constraints

        if(Mathf.Abs(Mathf.DeltaAngle(desitnationToLook.eulerAngles.y, transform.eulerAngles.y)) > GetMaximumAngle(distance))  //maxAngleDifference
        {
            currentRotationSpeed = Mathf.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeed * timepart / 2f);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, destQuaternion, currentRotationSpeed * timepart);
        }
        else
        {
            // Here turning speed decays by only 1 degree per second.
            currentRotationSpeed = Mathf.MoveTowardsAngle(currentRotationSpeed, 0, timepart);
        }
    }

    /// <summary>
    /// Tolerance falls linearly: 100 units away gives 6 - 5 * 0.5 = 3.5 degrees.
    /// </summary>
    float GetMaximumAngle(float distanceToWaypoint)
    {
        //if distance > 200, then 1deg
        // if distance = 0 then 6deg

        return 6 - 5 * Mathf.Min(distanceToWaypoint, 200f) / 200f;
    }

    /// <summary>
    /// Straight-line guess along the current heading: at out_speed 10, 2 seconds ahead is 20 units
    /// forward.
    /// </summary>
    Vector3 GetProjectedDestination(float time)
    {
        Vector3 position = transform.position;
        return position + transform.forward * out_speed * time;
    }

    /// <summary>
    /// Ignores height, so waypoints above or below the hull still count as reached by horizontal
    /// distance alone.
    /// </summary>
    float Distance2D(Vector3 fr, Vector3 to)
    {
        return Vector2.Distance(new Vector2(fr.x, fr.z), new Vector2(to.x, to.z));
    }

    /// <summary>
    /// Does nothing when wavesRoot is unset. Otherwise it reactivates the root even when switching
    /// effects off, then sets emission on the root and its direct children only, not on deeper
    /// descendants.
    /// </summary>
    void ToggleWaves(bool val)
    {
        if(wavesRoot != null)
        {
            if(wavesRoot.gameObject.activeSelf == false)
            {
                wavesRoot.gameObject.SetActive(true);
            }
            foreach (ParticleEmitter em in wavesRoot.GetComponents<ParticleEmitter>())
            {
                em.emit = val;
            }
            foreach (ParticleSystem p in wavesRoot.GetComponents<ParticleSystem>())
            {
                p.enableEmission = val;
            }
            foreach (Transform child in wavesRoot)
            {
                foreach (ParticleEmitter em in child.GetComponents<ParticleEmitter>())
                {
                    em.emit = val;
                }
                foreach (ParticleSystem p in child.GetComponents<ParticleSystem>())
                {
                    p.enableEmission = val;
                }
            }
            
        }
    }
}
