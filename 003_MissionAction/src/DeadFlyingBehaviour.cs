/*
 * Moves a destroyed helicopter along a falling, spinning path until it reports hitting ground or
 * water. Initialize seeds the speeds from the model's velocity and the flight-performance size,
 * and FixedUpdate then slows the forward and sideways motion, accelerates the fall and spins the
 * hull each physics step. The FirstHit methods freeze that motion. If
 * ReceiveAfterHitDestructionValues supplied a base position, they also schedule the object's
 * removal when the wreck lands near that base.
 */
using UnityEngine;

public class DeadFlyingBehaviour : MonoBehaviour {
    private Rigidbody rigidbody;
    private Transform body;

    private Vector3 basePosition = Vector3.zero;
    private float baseDestructIn = 3f;

    private float circularStartTime;
    private Vector3 initialDirection;
    private Vector3 initialStrafeDirection;

    private float forwardSpeed;
    private float verticalSpeed;
    private float strafeSpeed;

    private float circularStartPeriod = 2f;
    private float forwardDropSpeed = 5f;
    private float verticalDropSpeed = 10f;
    private float verticalTerminalSpeed = 12f;
    private float strafeDropSpeed = 4f;

    private float circularRotationSpeed = 150f;
    private float circularRotationDirection = 1f;

    private bool deadHitWater = false;
    private bool deadHitGround = false;

    private float baseDestructionDistance = 100f;

    /// <summary>
    /// Call this before the first FixedUpdate; until then every speed stays zero. The velocity is
    /// read per axis as local components: z is forward, y is vertical and x is sideways.
    /// </summary>
    public void Initialize(Vector3 modelVelocity, NewFlightPerf flightPerf, float rotorRotationDirection = 1f)
    {
        initialDirection = transform.forward;
        initialStrafeDirection = transform.right;

        forwardSpeed = modelVelocity.z;
        verticalSpeed = modelVelocity.y;
        strafeSpeed = modelVelocity.x;

        // The wreck spins in the opposite sense to the rotor.
        circularRotationDirection = rotorRotationDirection > 0f ? -1f : 1f;

        circularRotationSpeed = 4f * flightPerf.yawSpeedMin;

        // Larger craft brake and fall harder. For example, size 2 gives a forward drop of 10, a
        // vertical drop of 5 and a terminal fall speed of 8.
        forwardDropSpeed = flightPerf.size * 4f + 2f;
        verticalDropSpeed = flightPerf.size * 2f + 1f;
        verticalTerminalSpeed = flightPerf.size * 3f + 2f;

        // The spin reaches full speed after this many seconds, so size 2 ramps it up over 2 s.
        circularStartPeriod = flightPerf.size * 1f;
        circularStartTime = Time.time + circularStartPeriod;
    }

    /// <summary>
    /// A zero base position means "no base" to CheckIfBaseDestruction, so passing Vector3.zero
    /// disables the removal.
    /// </summary>
    public void ReceiveAfterHitDestructionValues(Vector3 newBasePosition, float destructIn)
    {
        basePosition = newBasePosition;
        baseDestructIn = destructIn;
    }

    /// <summary>
    /// Reads the child named "Body"; FixedUpdate needs both this reference and the Rigidbody.
    /// </summary>
    private void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        body = transform.Find("Body");
    }

    private void FixedUpdate()
    {
        float FdT = Time.fixedDeltaTime;

        // Once the wreck has hit, nothing more moves it here.
        if (deadHitGround || deadHitWater)
            return;

        float xNoise = 20f * Mathf.PerlinNoise(FdT * 0.2f, 0f);
        float zNoise = 20f * Mathf.PerlinNoise(0f, FdT * 0.6f);

        // Pitch and roll of the Body child creep toward the noise targets at 1 degree per second.
        // Its yaw returns to zero at 10 degrees per second.
        body.rotation = Quaternion.Euler(Mathf.MoveTowardsAngle(body.rotation.eulerAngles.x, xNoise, FdT), Mathf.MoveTowardsAngle(body.rotation.eulerAngles.y, 0f, 10f * FdT), Mathf.MoveTowardsAngle(body.rotation.eulerAngles.z, zNoise, FdT));

        // The spin ramps linearly from zero. With a 2 s start period and 1 s left, the factor is 1
        // - 1/2 = 0.5, giving half of circularRotationSpeed.
        float circRotSpeed = circularRotationSpeed * (circularStartTime > Time.time ? 1f - (circularStartTime - Time.time) / circularStartPeriod : 1f);

        // The rigidbody levels its pitch and roll at 10 degrees per second while its yaw keeps
        // turning.
        rigidbody.rotation = Quaternion.Euler(
            Mathf.MoveTowardsAngle(rigidbody.rotation.eulerAngles.x, 0f, 10f * FdT),
            rigidbody.rotation.eulerAngles.y + circularRotationDirection * circRotSpeed * FdT,
            Mathf.MoveTowardsAngle(rigidbody.rotation.eulerAngles.z, 0f, 10f * FdT));

        forwardSpeed = Mathf.MoveTowards(forwardSpeed, 0f, forwardDropSpeed * FdT);
        strafeSpeed = Mathf.MoveTowards(strafeSpeed, 0f, strafeDropSpeed * FdT);
        // Vertical speed heads toward minus the terminal speed, so an upward initial speed first
        // decays through zero and then becomes a fall.
        verticalSpeed = Mathf.MoveTowards(verticalSpeed, -verticalTerminalSpeed, verticalDropSpeed * FdT);

        // Forward and sideways motion use the directions captured in Initialize, not the current
        // heading, so the spinning does not curve the path. The fall follows the current up axis.
        Vector3 forwardDelta = initialDirection * forwardSpeed * FdT;
        Vector3 strafeDelta = initialStrafeDirection * strafeSpeed * FdT;
        Vector3 verticalDelta = transform.up * verticalSpeed * FdT;

        Vector3 desiredPosition = rigidbody.position + forwardDelta + strafeDelta + verticalDelta;

        rigidbody.MovePosition(desiredPosition);
    }

    public void FirstHitWater(Vector3 contact)
    {
        deadHitWater = true;
        CheckIfBaseDestruction();
    }

    public void FirstHitGround(Vector3 contact)
    {
        deadHitGround = true;
        CheckIfBaseDestruction();
    }

    private void CheckIfBaseDestruction()
    {
        // A zero base position means none was set.
        if (basePosition == Vector3.zero)
            return;

        // Only wrecks that land within 100 units of the base are removed, after baseDestructIn
        // seconds, which defaults to 3.
        if (Vector3.Distance(transform.position, basePosition) < baseDestructionDistance)
        {
            Destroy(gameObject, baseDestructIn);
        }
    }

}
