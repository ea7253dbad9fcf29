/*
 * Moves a route-following aircraft each frame according to the maneuver that UFOScript supplies.
 * It can fly toward a point, hover at a landing point for a set period, or spiral down in a crash
 * until it touches ground. Flying and landing share one steering scheme: yaw turns toward the
 * target, tiltingBody rolls into the turn, and vertical and forward speeds ramp toward caps.
 * Movement is applied by translating the transform. When a point is reached, GetNextManeuver gives
 * the next one. The aircraft reports itself as a gun, heat and radar air target, never a ground
 * target.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class UFOHelicopter : UFOScript
{
    /// <summary>
    /// The y component caps vertical speed and z caps forward speed; acceleration is read the same
    /// way.
    /// </summary>
    public Vector3 speedMax;
    public Vector3 acceleration;
    public Transform tiltingBody;
    public float rotationSpeed = 30f;
    public float tiltMax = 25f;
    public float tiltSpeed = 15f;
    public float helicopterSize = 1f;

    private Rigidbody rigidbody;
    private float tilt;
    private float horizontalSpeed;
    private float verticalSpeed;
    /// <summary>
    /// Set by Crash, so only a ground collision during a crash swaps the bodies.
    /// </summary>
    private bool waitForTouchdown;
    public GameObject aliveBody;
    public GameObject deadBody;

    private Vector3 absoluteSpeed = Vector3.zero;
    private bool groundTouchdown;
    /// <summary>
    /// A value of -1 means the landing hold has not started yet.
    /// </summary>
    private float landTimeout = -1f;

    public float crashVerticalCrashSpeed = 20f;
    public float crashRotationSpeed = 60f;
    public float crashCircularRotationSpeed = 160f;
    public float crashHorizontalDecceleration = 4f;

    protected override void PostStart()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    protected override void ReceiveNetworkMessage(Hashtable mes)
    {
        base.ReceiveNetworkMessage(mes);
    }

    public override bool IsGroundTarget()
    {
        return false;
    }

    public override bool IsGunAirTarget()
    {
        return true;
    }

    public override bool IsHeatAirTarget()
    {
        return true;
    }

    public override bool IsRadarAirTarget()
    {
        return true;
    }

    public override Vector3 GetCurrentPosition()
    {
        return this.transform.position;
    }

    public override Vector3 GetCenterPosition()
    {
        return rigidbody.worldCenterOfMass;
    }

    public override float GetSpottingDistance()
    {
        // Spotting range depends on helicopterSize and on the height above ground that UFOScript
        // computed for the current route point.
        return CombatHelicopters.Common.ModelBehaviour.GetSpottingDistance(in helicopterSize, in altitudeNextPoint, false);
    }

    void Update()
    {
        switch (maneuver.ManeuverId)
        {
            case UFOScript.NextManeuver.MANEUVER_FLY:
                Fly();
                // Arrival is judged on the XZ plane within 10 units, so an altitude mismatch never
                // delays the switch.
                if (Vector2.Distance(transform.position.GetXZ(), maneuver.point.GetXZ()) < 10f)
                {
                    Debug.Log("UFOScript MANEUVER_FLY requesting next maneuver");
                    maneuver = GetNextManeuver();
                    Debug.Log("Got next maneuver, its " + maneuver + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);
                }
                break;

            case UFOScript.NextManeuver.MANEUVER_LAND:
                UFOScript.LandManeuver landManeuver = maneuver as UFOScript.LandManeuver;
                // Landing uses full 3D distance with a tighter 5-unit threshold. The hold timer
                // starts only once the aircraft is that close.
                if (Vector3.Distance(transform.position, maneuver.point) < 5f)
                {
                    if (landTimeout == -1f)
                    {
                        // landTimeout is reset to -1 on departure, so each landing maneuver starts
                        // its own timeout.
                        landTimeout = Time.time + landManeuver.landingPeriod;
                    }
                    if (Time.time > landTimeout)
                    {
                        Debug.Log("UFOScript MANEUVER_LAND requesting next maneuver");
                        landTimeout = -1f;
                        maneuver = GetNextManeuver();
                        Debug.Log("Got next maneuver, its " + maneuver + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);
                    }
                }
                else
                {
                    // Until it is within 5 units, the aircraft keeps approaching with the slowing
                    // landing profile.
                    Land();
                }
                break;

            case UFOScript.NextManeuver.MANEUVER_DEATH:
                Crash();
                break;

            case UFOScript.NextManeuver.MANEUVER_DISAPPEAR:
                // A disappear maneuver leaves the aircraft where it is, with no further motion.
                break;

            default:
                break;
        }
    }

    private void Fly()
    {
        // The look rotation is flattened to yaw only, so the aircraft turns without pitching
        // toward the target.
        Quaternion targetRotation = Quaternion.LookRotation(maneuver.point - transform.position);
        targetRotation.eulerAngles = new Vector3(0, targetRotation.eulerAngles.y, 0);
        float deltaAngle = Mathf.DeltaAngle(transform.eulerAngles.y, targetRotation.eulerAngles.y);
        // Within 1 degree the roll returns to level; otherwise it leans opposite to the turn's
        // sign. With deltaAngle = 40, tiltTarget is -1, so tilt moves toward -25 at 15 degrees per
        // second.
        float tiltTarget = Mathf.Abs(deltaAngle) < 1.0f ? 0.0f : -Mathf.Sign(deltaAngle);
        tilt = Mathf.Clamp(Mathf.MoveTowardsAngle(tilt, tiltTarget * tiltMax, tiltSpeed * Time.deltaTime), -tiltMax, tiltMax);
        rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        tiltingBody.localEulerAngles = new Vector3(0, 0, tilt);

        // The target vertical speed is the full speedMax.y toward the point's height, or zero once
        // within 0.5 units.
        float heightDelta = Mathf.Abs(maneuver.point.y - transform.position.y) < 0.5f ? 0.0f : Mathf.Sign(maneuver.point.y - transform.position.y) * speedMax.y;
        verticalSpeed = Mathf.Clamp(Mathf.MoveTowards(verticalSpeed, heightDelta, acceleration.y * Time.deltaTime), -speedMax.y, speedMax.y);
        // While flying, forward speed always ramps up to speedMax.z. Slowing down happens only in
        // Land.
        horizontalSpeed = Mathf.Clamp(Mathf.MoveTowards(horizontalSpeed, speedMax.z, acceleration.z * Time.deltaTime), -speedMax.z, speedMax.z);

        Vector3 vert = verticalSpeed * transform.up;
        Vector3 hori = horizontalSpeed * transform.forward;
        absoluteSpeed = hori + vert;
        this.transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
    }

    private void Land()
    {
        Quaternion targetRotation = Quaternion.LookRotation(maneuver.point - transform.position);
        targetRotation.eulerAngles = new Vector3(0, targetRotation.eulerAngles.y, 0);
        float deltaAngle = Mathf.DeltaAngle(transform.eulerAngles.y, targetRotation.eulerAngles.y);
        float tiltTarget = Mathf.Abs(deltaAngle) < 1.0f ? 0.0f : -Mathf.Sign(deltaAngle);
        tilt = Mathf.Clamp(Mathf.MoveTowardsAngle(tilt, tiltTarget * tiltMax, tiltSpeed * Time.deltaTime), -tiltMax, tiltMax);
        rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        tiltingBody.localEulerAngles = new Vector3(0, 0, tilt);

        float xzDelta = Vector2.Distance(transform.position.GetXZ(), maneuver.point.GetXZ());
        // Forward speed scales down inside 150 units. At 75 units the factor is 0.5, so the target
        // becomes half of speedMax.z, and beyond 150 it is the full speed.
        float xzFactor = Mathf.Min(150f, xzDelta) / 150f;
        float yDelta = maneuver.point.y - transform.position.y;
        // Vertical speed likewise scales inside 20 units. With yDelta = -10 the target is -0.5 *
        // speedMax.y.
        float yFactor = Mathf.Min(20f, Mathf.Abs(yDelta)) / 20f;
        float heightDelta = Mathf.Abs(yDelta) < 0.5f ? 0.0f : yFactor * Mathf.Sign(yDelta) * speedMax.y;
        verticalSpeed = Mathf.Clamp(Mathf.MoveTowards(verticalSpeed, heightDelta, acceleration.y * Time.deltaTime), -speedMax.y, speedMax.y);
        horizontalSpeed = Mathf.Clamp(Mathf.MoveTowards(horizontalSpeed, xzFactor * speedMax.z, acceleration.z * Time.deltaTime), -speedMax.z, speedMax.z);

        Vector3 vert = verticalSpeed * transform.up;
        Vector3 hori = horizontalSpeed * transform.forward;
        absoluteSpeed = hori + vert;
        this.transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
    }

    private void Crash()
    {
        waitForTouchdown = true;
        DeathManeuver deathManeuver = (DeathManeuver)maneuver;
        // After touchdown the transform is no longer moved here.
        if (!groundTouchdown)
        {
            // The travel heading turns at crashRotationSpeed degrees per second, which curves the
            // path. Separately, the body spins faster at crashCircularRotationSpeed.
            deathManeuver.crashDirection = Quaternion.Euler(0f, deathManeuver.crashDirection.eulerAngles.y + crashRotationSpeed * Time.deltaTime, 0f);
            rigidbody.rotation = Quaternion.Euler(0f, transform.eulerAngles.y + crashCircularRotationSpeed * Time.deltaTime, 0f);

            // The descent speeds up toward -crashVerticalCrashSpeed, while forward speed decays.
            // From 20 at 4 per second, it reaches zero after 5 seconds.
            verticalSpeed = Mathf.MoveTowards(verticalSpeed, -crashVerticalCrashSpeed, acceleration.y * Time.deltaTime);
            horizontalSpeed = Mathf.MoveTowards(horizontalSpeed, 0, crashHorizontalDecceleration * Time.deltaTime);

            Vector3 vert = verticalSpeed * transform.up;
            // Horizontal drift follows crashDirection, not the body's spinning facing.
            Vector3 hori = (deathManeuver.crashDirection * Vector3.forward * horizontalSpeed);
            absoluteSpeed = hori + vert;
            this.transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only the first ground-layer contact after Crash has begun counts.
        if (waitForTouchdown && !groundTouchdown && collision.gameObject.layer == UnityConstants.Layers.Ground)
        {
            groundTouchdown = true;
            // Freezing all constraints stops the physics body, and the dead model replaces the
            // alive one.
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            aliveBody.SetActive(false);
            deadBody.SetActive(true);
        }
    }
}
