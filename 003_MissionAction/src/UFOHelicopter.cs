/*
 * Moves a helicopter-style flying target along the maneuvers its UFOScript base hands out,
 * translating the transform directly each frame instead of applying forces. Update dispatches on
 * the current maneuver's id. Fly and land steer toward the maneuver point and ask GetNextManeuver
 * for the next one on arrival, while a death maneuver runs Crash until OnCollisionEnter sees
 * ground. Fly and Land share the yaw-and-tilt steering and the speed fields, so speeds carry over
 * between maneuvers. The rigidbody is cached in PostStart, which the base Start calls after
 * choosing the first maneuver.
 */
using UnityEngine;
using System.Linq;
using ExitGames.Client.Photon;


public class UFOHelicopter : UFOScript
{		
    /// <summary>
    /// Degrees per second the body yaws toward the target, used by RotateTowards in Fly and Land.
    /// </summary>
    public float rotationSpeed = 30;
    /// <summary>
    /// Limit, in degrees, on the roll of tiltingBody; the roll's sign follows the turn direction.
    /// </summary>
    public float tiltMax = 25;
    public float tiltSpeed = 15;
    /// <summary>
    /// Only y (climb and sink limit) and z (forward limit) are read here; acceleration is read the
    /// same way.
    /// </summary>
    public Vector3 speedMax;
    public Vector3 acceleration;
    /// <summary>
    /// Passed to ModelBehaviour.GetSpottingDistance as the target's size.
    /// </summary>
    public float helicopterSize = 1.0f;

    /// <summary>
    /// Last world-space velocity applied by Fly, Land or Crash.
    /// </summary>
    private Vector3 absoluteSpeed = Vector3.zero;

    public Transform tiltingBody;
    private Rigidbody rigidbody;
    /// <summary>
    /// Current roll of tiltingBody in degrees, kept within plus or minus tiltMax.
    /// </summary>
    private float tilt;
    /// <summary>
    /// Signed speeds along transform.forward and transform.up; they persist across maneuvers, so a
    /// new maneuver starts from the previous speed.
    /// </summary>
    private float horizontalSpeed;
    private float verticalSpeed;

    /// <summary>
    /// -1 means no landing timer is running; any other value is the Time.time when the landed wait
    /// ends.
    /// </summary>
    private float landTimeout = -1;
    /// <summary>
    /// Set once Crash has run, so OnCollisionEnter reacts to ground only after death.
    /// </summary>
    private bool waitForTouchdown;

    public GameObject aliveBody;
    public GameObject deadBody;
    /// <summary>
    /// Set on the first ground hit during a crash; from then on Crash no longer moves the body.
    /// </summary>
    private bool groundTouchdown;


    // Crash velocities
    public float crashVerticalCrashSpeed = 20f;                 // downwards       unit per second (how fast do we fall)
    public float crashRotationSpeed = 60.0f;                    // spinning        degree per second (how fast we're spinning around our axis)
    public float crashCircularRotationSpeed = 160.0f;           // rotating around the circle        degree per second (how fast we're spinning around the origin)
    public float crashHorizontalDecceleration = 4f;             // backward speed unit per second (how fast we will stop when falling)



    #region Unity Engine

    /// <summary>
    /// Caches the rigidbody that Fly, Land, Crash and GetCenterPosition rotate or read.
    /// </summary>
    override protected void PostStart()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    override protected void ReceiveNetworkMessage(Hashtable mes)
    {
        base.ReceiveNetworkMessage(mes);
    }

    /// <summary>
    /// These overrides report the helicopter as an air target for gun, heat and radar checks and
    /// never as a ground target.
    /// </summary>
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
        return transform.position;
    }

    public override Vector3 GetCenterPosition()
    {
        return rigidbody.worldCenterOfMass;
    }

    /// <summary>
    /// Uses altitudeNextPoint, the height above ground that GetNextManeuver computed for the
    /// current waypoint.
    /// </summary>
    public override float GetSpottingDistance()
    {
        return ModelBehaviour.GetSpottingDistance(helicopterSize, altitudeNextPoint, false);
    }

    void Update()
    {
        // Runs every frame; each case either moves the body or replaces maneuver with one from
        // GetNextManeuver.
        switch (maneuver.ManeuverId)
        {
            case NextManeuver.MANEUVER_FLY:
                Fly();
                // Arrival is judged on the XZ plane within 10 units, so the altitude need not
                // match before the next waypoint is requested.
                if (Vector2.Distance(transform.position.GetXZ(), maneuver.point.GetXZ()) < 10)
                {
                    Debug.Log("UFOScript MANEUVER_FLY requesting next maneuver");                    
                    maneuver = GetNextManeuver();
                    Debug.Log("Got next maneuver, its " + maneuver.ToString() + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);
                }
                break;
            case NextManeuver.MANEUVER_LAND:
				var lm = maneuver as LandManeuver;
				// Landing uses full 3D distance and a tighter 5 unit radius; once inside it, the
				// body is no longer moved and waits.
				if (Vector3.Distance(transform.position, maneuver.point) < 5)
                {
					//******** landa tills landningstiden ar slut
					if (landTimeout == -1)
						landTimeout = Time.time + lm.landingPeriod;
					// Example: landingPeriod 10 and first arrival at Time.time 50 set landTimeout
					// to 60, and the UFO holds still until 60 passes; resetting to -1 lets the
					// next landing start a fresh timer.
					if (Time.time > landTimeout)
					{
						Debug.Log("UFOScript MANEUVER_LAND requesting next maneuver");	
						landTimeout = -1;
						maneuver = GetNextManeuver();
						Debug.Log("Got next maneuver, its " + maneuver.ToString() + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);
					}
					else{
					}
                }
                else                
                    Land();

                break;
            // Nothing moves once the route has ended.
            case NextManeuver.MANEUVER_DISAPPEAR:
                break;
            case NextManeuver.MANEUVER_DEATH:
                Crash();

                break;

        }

    }


    /// <summary>
    /// Turns toward the point and accelerates to full forward speed; only the climb speed eases off
    /// near the target height.
    /// </summary>
    void Fly()
    {
        Vector3 deltaPosition = maneuver.point - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation(deltaPosition);
        // Keeps only yaw, so the body never pitches toward a higher or lower point.
        targetRotation.eulerAngles = new Vector3(0, targetRotation.eulerAngles.y, 0);
        float deltaYAngle = Mathf.DeltaAngle(transform.eulerAngles.y, targetRotation.eulerAngles.y);
        // Mathf.DeltaAngle gives the shortest signed turn. A 30 degree turn gives tiltDirection -1
        // and a tilt target of -tiltMax, while a turn under 1 degree eases the tilt back to 0.
        float tiltDirection = Mathf.Abs(deltaYAngle) < 1 ? (0) : (-Mathf.Sign(deltaYAngle));
        tilt = Mathf.Clamp(Mathf.MoveTowardsAngle(tilt, tiltDirection * tiltMax, tiltSpeed * Time.deltaTime), -tiltMax, tiltMax);

        // Rotating the body
        rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);

        // Rotating back-thing too
        tiltingBody.localEulerAngles = new Vector3(0, 0, tilt);

        // Vertical speed
        float verticalSpeedDestination = (Mathf.Abs(maneuver.point.y - transform.position.y) < 0.5f) ?
            0 : (Mathf.Sign(maneuver.point.y - transform.position.y) * speedMax.y);
        // Outside a 0.5 unit band the target vertical speed is the full speedMax.y up or down, and
        // inside it the target is 0; MoveTowards limits each change to acceleration.y per second.
        verticalSpeed = Mathf.Clamp(Mathf.MoveTowards(verticalSpeed, verticalSpeedDestination, acceleration.y * Time.deltaTime), -speedMax.y, speedMax.y);

        // Horizontal speed
        horizontalSpeed = Mathf.Clamp(Mathf.MoveTowards(horizontalSpeed, speedMax.z, acceleration.z * Time.deltaTime), -speedMax.z, speedMax.z);

        // Speed translation
        Vector3 verticalTranslation = verticalSpeed * transform.up;
        Vector3 horizontalTranslation = horizontalSpeed * transform.forward;

        // Moves the transform directly in world space rather than through the rigidbody's
        // velocity.
        absoluteSpeed = horizontalTranslation + verticalTranslation;
        transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
    }

    /// <summary>
    /// Same steering as Fly, but both speeds scale down with distance so the body eases into the
    /// landing point.
    /// </summary>
    void Land()
    {
        Vector3 deltaPosition = maneuver.point - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation(deltaPosition);
        targetRotation.eulerAngles = new Vector3(0, targetRotation.eulerAngles.y, 0);
        float deltaYAngle = Mathf.DeltaAngle(transform.eulerAngles.y, targetRotation.eulerAngles.y);
        float tiltDirection = Mathf.Abs(deltaYAngle) < 1 ? (0) : (-Mathf.Sign(deltaYAngle));
        tilt = Mathf.Clamp(Mathf.MoveTowardsAngle(tilt, tiltDirection * tiltMax, tiltSpeed * Time.deltaTime), -tiltMax, tiltMax);

        // Rotating the body
        rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);

        // Rotating back-thing too
        tiltingBody.localEulerAngles = new Vector3(0, 0, tilt);



        // x-z distance
        float distanceToTarget = Vector2.Distance(transform.position.GetXZ(), maneuver.point.GetXZ());
		//  0 at 0 - 1 at 150
		float controlledHorizontalPower = Mathf.Min(150,distanceToTarget)/150;
		
		
		//  0 at 0 - 1 at 20
		float deltaVerticalHeight = maneuver.point.y - transform.position.y;
		// Example: 75 units away on XZ gives horizontal power 0.5, so the forward target is half
		// of speedMax.z; 10 units above the point gives vertical power 0.5 and a target of -0.5
		// times speedMax.y.
		float controlledVerticalPower = Mathf.Min(20,Mathf.Abs(deltaVerticalHeight))/20;
		float verticalSpeedDestination = (Mathf.Abs(deltaVerticalHeight) < 0.5f) ? 
            0 :  controlledVerticalPower * Mathf.Sign(deltaVerticalHeight) * speedMax.y;

        // Vertical speed
        verticalSpeed = Mathf.Clamp(Mathf.MoveTowards(verticalSpeed, verticalSpeedDestination, acceleration.y * Time.deltaTime), -speedMax.y, speedMax.y);

        // Horizontal speed
		horizontalSpeed = Mathf.Clamp(Mathf.MoveTowards(horizontalSpeed, controlledHorizontalPower * speedMax.z, acceleration.z * Time.deltaTime), -speedMax.z, speedMax.z);

        // Speed translation
        Vector3 verticalTranslation = verticalSpeed * transform.up;
        Vector3 horizontalTranslation = horizontalSpeed * transform.forward;

        absoluteSpeed = horizontalTranslation + verticalTranslation;
        transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
    }

    /// <summary>
    /// Each frame of a death maneuver, drifts along a slowly turning crash heading while the body
    /// spins faster and falls.
    /// </summary>
    void Crash()
    {
        waitForTouchdown = true;
        // The cast holds because Update calls Crash only for MANEUVER_DEATH, which GetNextManeuver
        // pairs with a DeathManeuver.
        DeathManeuver dm = (DeathManeuver)maneuver;
        if (!groundTouchdown)
        {

            // crashDirection lives on the maneuver, so the drift heading keeps turning at
            // crashRotationSpeed across frames, apart from the body's own spin at
            // crashCircularRotationSpeed.
            dm.crashDirection = Quaternion.Euler(0, dm.crashDirection.eulerAngles.y + crashRotationSpeed * Time.deltaTime, 0);
            rigidbody.rotation = Quaternion.Euler(0, transform.eulerAngles.y + crashCircularRotationSpeed * Time.deltaTime, 0);

            // Fall speed builds toward -crashVerticalCrashSpeed at acceleration.y, while forward
            // speed left over from flight bleeds off at crashHorizontalDecceleration.
            verticalSpeed = Mathf.MoveTowards(verticalSpeed, - crashVerticalCrashSpeed, acceleration.y * Time.deltaTime );
            horizontalSpeed = Mathf.MoveTowards(horizontalSpeed, 0, crashHorizontalDecceleration * Time.deltaTime );

            Vector3 verticalTranslation = verticalSpeed * transform.up;
            Vector3 horizontalTranslation = dm.crashDirection * Vector3.forward * horizontalSpeed;

            absoluteSpeed = horizontalTranslation + verticalTranslation;
            transform.Translate(absoluteSpeed * Time.deltaTime, Space.World);
        }
    }

    /// <summary>
    /// Ground counts only on layer 8, the same layer as bit 256 in UFOScript's groundLayerMask;
    /// hits before Crash has run or after the first touchdown are ignored.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        // Is ground layer
        if (waitForTouchdown && !groundTouchdown && collision.gameObject.layer == 8)
        {

            groundTouchdown = true;
            // Freezing position and rotation pins the wreck where it landed, in step with Crash no
            // longer translating it.
            GetComponent<Rigidbody>().constraints =
                    RigidbodyConstraints.FreezePosition |
                    RigidbodyConstraints.FreezeRotationX |
                    RigidbodyConstraints.FreezeRotationY |
                    RigidbodyConstraints.FreezeRotationZ;

            aliveBody.SetActiveWithTest(false);
            deadBody.SetActiveWithTest(true);
        }
    }

    #endregion

}
