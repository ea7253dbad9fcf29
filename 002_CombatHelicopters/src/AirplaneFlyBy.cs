/*
 * Flies an airplane object through a timed list of waypoints. ConstructFlightPlan gives each leg a
 * share of a total time in proportion to its XZ length. SetFlightPlan installs the plan and starts
 * at index 1, treating index 0 as the spawn point. While a waypoint is pending, Update calls Fly
 * each frame: it turns and banks the AirplaneObject and sets the speed needed to arrive on time.
 * After more than 3 s with no pending waypoint, the object destroys itself. Airplane must be set
 * with SetAirplaneObject before flying, and a ground collision switches it to its dead look.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirplaneFlyBy : MonoBehaviour
{
    private List<FlightWaypoint> FlightPlan = new List<FlightWaypoint>();
    private AirplaneObject Airplane;
    private int currentWaypoint = 0;
    /// <summary>
    /// Seconds the object may go on with no pending waypoint before it is destroyed.
    /// </summary>
    private float maxPointlessFlight = 3f;
    private float pointlessFlightTime;
    private Rigidbody rigidbody;
    private DropIRCM flares;
    private bool dead;
    private float flySpeed;

    [System.Serializable]
    public class FlightWaypoint
    {
        public Vector2 Position2D;
        public float Altitude;
        public float ETAseconds;
        private Vector3 Position3D = Vector3.zero;
        private float arrival;
        /// <summary>
        /// A waypoint counts as prepared once its 3D point is non-zero; Fly prepares it lazily when
        /// it becomes current.
        /// </summary>
        public bool Prepared { get { return Position3D != Vector3.zero; } }
        public Vector3 FlyPoint { get { return Position3D; } }
        public float ArrivalTime { get { return arrival; } }

        public void Prepare()
        {
            Position3D = new Vector3(Position2D.x, Altitude, Position2D.y);
            // The arrival time is counted from when Prepare runs, that is, when the waypoint
            // becomes current, so ETAseconds is the duration of that leg.
            arrival = Time.time + ETAseconds;
        }
    }

    public static List<FlightWaypoint> ConstructFlightPlan(Transform root, float sharedTime, float altitude)
    {
        // The total path length is measured in the XZ plane only, through the children in order.
        float commonLength = 0;
        for (int i = 1, iMax = root.childCount; i < iMax; i++)
        {
            commonLength += Vector2.Distance(root.GetChild(i - 1).position.GetXZ(), root.GetChild(i).position.GetXZ());
        }

        List<FlightWaypoint> plan = new List<FlightWaypoint>();
        for (int i = 0, iMax = root.childCount; i < iMax; i++)
        {
            Transform child = root.GetChild(i);
            // The first point is the spawn point, so its leg length and ETA are 0.
            float currentLength = i == 0 ? 0f : Vector2.Distance(root.GetChild(i - 1).position.GetXZ(), root.GetChild(i).position.GetXZ());
            // For example, legs of 100 and 300 with sharedTime 20 give ETAs of 0, 5 and 15 s.
            float eta = sharedTime * currentLength / commonLength;
            plan.Add(new FlightWaypoint() { Position2D = child.position.GetXZ(), Altitude = altitude, ETAseconds = eta });
        }
        return plan;
    }

    public static List<FlightWaypoint> ConstructFlightPlan(List<Vector2> points, float sharedTime, float altitude)
    {
        float commonLength = 0;
        for (int i = 1, iMax = points.Count; i < iMax; i++)
        {
            commonLength += Vector2.Distance(points[i - 1], points[i]);
        }

        List<FlightWaypoint> plan = new List<FlightWaypoint>();
        for (int i = 0, iMax = points.Count; i < iMax; i++)
        {
            Vector2 point2d = points[i];
            // The same proportional split as the Transform overload, for example points 100 and
            // 300 apart over 20 s give 0, 5 and 15 s.
            float currentLength = i == 0 ? 0f : Vector2.Distance(points[i], points[i-1]);
            float eta = sharedTime * currentLength / commonLength;
            plan.Add(new FlightWaypoint() { Position2D = point2d, Altitude = altitude, ETAseconds = eta } );
        }
        return plan;
    }

    void Start()
    {
        PreparePhysics();
        
        // If SetFlightPlan ran before Start, currentWaypoint is already 1 and is kept; otherwise
        // the default empty plan leaves it at 0.
        if (currentWaypoint == 0)
        {
            StartFlightPlan();
        }
    }

    void Update()
    {
        if (dead) return;

        // Index 0, which is never flown, and a finished plan both count as time with no waypoint.
        if (currentWaypoint == 0 || currentWaypoint >= FlightPlan.Count)
        {
            pointlessFlightTime += Time.deltaTime;
        }
        else
        {
            pointlessFlightTime = 0f;
            Fly();
        }

        if (pointlessFlightTime > maxPointlessFlight)
        {
            Destroy(gameObject);
        }
    }

    private void PreparePhysics()
    {
        // This adds a fresh gravity-free Rigidbody that can only yaw, because pitch and roll
        // rotation are frozen.
        rigidbody = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        rigidbody.useGravity = false;
        rigidbody.isKinematic = false;
        rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        rigidbody.drag = 0.8f;
        rigidbody.angularDrag = 0.8f;
        rigidbody.mass = 1f;
    }

    public void SetFlightPlan(List<FlightWaypoint> newPlan)
    {
        FlightPlan = newPlan;
        StartFlightPlan();
    }

    public void SetAirplaneObject(AirplaneObject apObject)
    {
        Airplane = apObject;
    }

    private void StartFlightPlan()
    {
        if (FlightPlan != null && FlightPlan.Count > 0)
        {
            // This applies only to a non-empty plan, so an empty or null plan leaves index 0 and
            // the object will time out.
            currentWaypoint = 1; //0 point will be assumed as a spawnpoint and skipped
            Debug.Log("started flight of " + FlightPlan.Count + " steps");
        }
        else
        {
            currentWaypoint = 0;
        }
    }

    private void Fly()
    {
        FlightWaypoint wp = FlightPlan[currentWaypoint];
        if (!wp.Prepared) wp.Prepare();
        Quaternion rotation = Quaternion.LookRotation((wp.FlyPoint - transform.position));
        // Roll is removed from the target rotation; bank is applied separately through the tilting
        // body.
        rotation.eulerAngles = new Vector3(rotation.eulerAngles.x, rotation.eulerAngles.y, 0f);
        float deltaYaw = Mathf.DeltaAngle(transform.eulerAngles.y, rotation.eulerAngles.y);
        // Within 1° of the heading the plane levels out; otherwise it banks against the sign of
        // the yaw error. For example, a delta of +20° gives a desired tilt of -tiltMax (-30 by
        // default).
        float desiredSign = Mathf.Abs(deltaYaw) < 1f ? 0f : -Mathf.Sign(deltaYaw);
        float desiredTilt = desiredSign * Airplane.tiltMax;
        float currentTilt = Airplane.CurrentTilt;
        // Tilt moves by at most tiltSpeed·dt per frame toward the desired bank and is then clamped
        // to ±tiltMax.
        float tilt = Mathf.Clamp(Mathf.MoveTowardsAngle(currentTilt, desiredTilt, Airplane.tiltSpeed * Time.deltaTime), -Airplane.tiltMax, Airplane.tiltMax);
        // Turning is limited to rotationSpeed degrees per second (45 by default).
        rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, rotation, Airplane.rotationSpeed * Time.deltaTime); 
        Airplane.SetTilt(tilt);
        float distanceLeft = Vector3.Distance(wp.FlyPoint, transform.position);
        float timeLeft = wp.ArrivalTime - Time.time;
        // Speed is re-aimed each frame to arrive on time; once less than a frame is left the
        // last speed is kept.
        if (timeLeft > Time.deltaTime)
        {
            // For example, 200 m left with 4 s to go gives 50 m/s.
            flySpeed = distanceLeft / timeLeft;
        }
        float approxDesiredSpeed = flySpeed;
        // Movement is applied straight to the transform along its forward axis, not through
        // Rigidbody forces.
        transform.Translate(transform.forward * approxDesiredSpeed * Time.deltaTime, Space.World);

        // A waypoint counts as reached within 50 m horizontally, whatever the altitude; each one
        // reached also drops flares if any are registered.
        if (Vector2.Distance(transform.position.GetXZ(), wp.FlyPoint.GetXZ()) < 50f)
        {
            currentWaypoint++;
            if (flares != null)
            {
                flares.DeployIRCM(true);
            }
        }
        
    }

    public void RegisterIRCM(DropIRCM ircm)
    {
        flares = ircm;
        flares.ResetDropAmount(2);
        flares.SetCurrentAndMax(500, 500);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only the first collision with a ground layer counts; dead stops all further flying in
        // Update.
        if (!dead && Helper.GroundLayers.Contains(collision.gameObject.layer))
        {
            dead = true;
            GetDead();
        }
    }

    void OnDrawGizmosSelected()
    {
        // Draws a line to the current target waypoint when the object is selected in the editor.
        if (!dead && currentWaypoint != 0 && currentWaypoint < FlightPlan.Count)
        {
            FlightWaypoint wp = FlightPlan[currentWaypoint];
            if (!wp.Prepared) wp.Prepare();
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, wp.FlyPoint);
        }
    }

    private void GetDead()
    {
        Airplane.GetDead();
    }
}
