/*
 * Flies an airplane through timed waypoints and destroys it after three seconds without an active
 * waypoint. ConstructFlightPlan splits a total flight time across segments in proportion to their
 * ground length. SetFlightPlan or Start then activates waypoint 1, since waypoint 0 is only the
 * starting point. Each frame Fly prepares the current waypoint, turns and banks toward it through
 * the AirplaneObject given by SetAirplaneObject, and picks a speed that arrives on time. Ground
 * contact marks the plane dead and switches it to its dead visuals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AirplaneFlyBy : MonoBehaviour
{
  private AirplaneObject Airplane;
  [Serializable]
  public class FlightWaypoint
  {
    public Vector2 Position2D;
    public float Altitude;

    public float ETAseconds;

    private float arrival;
    private Vector3 Position3D = Vector3.zero;

    public bool Prepared {
      get { return Position3D != Vector3.zero; }
    }

    public Vector3 FlyPoint {
      get { return Position3D; }
    }

    public float ArrivalTime {
      get { return arrival; }
    }

    public void Prepare()
    {
      Position3D = new Vector3(Position2D.x, Altitude, Position2D.y);
      arrival = Time.time + ETAseconds;
    }
  }

  private List<FlightWaypoint> FlightPlan = new List<FlightWaypoint>();
  private int currentWaypoint;
  /// <summary>
  /// Seconds the plane may fly with no active waypoint before it is destroyed.
  /// </summary>
  private float maxPointlessFlight = 3f;
  private float pointlessFlightTime;
  private float flySpeed;

  public static List<FlightWaypoint> ConstructFlightPlan(Transform root, float sharedTime, float altitude)
  {
    float sharedLength = 0f;
    float left;
    float arrival;

    int n = root.childCount;
    for (int i = 1; i < n; i++) {
      sharedLength += Vector2.Distance(root.GetChild(i - 1).position.GetXZ(), root.GetChild(i).position.GetXZ());
    }

    List<FlightWaypoint> newPlan = new List<FlightWaypoint>();
    for (int i = 0; i < n; i++) {
      Transform current = root.GetChild(i);
      left = i == 0 ? 0f : Vector2.Distance(root.GetChild(i - 1).position.GetXZ(), root.GetChild(i).position.GetXZ());
      // Each ETA covers only the segment into this point, and a waypoint is prepared when it
      // becomes current, so the times chain. For (0,0), (300,0), (300,100) with sharedTime 40, the
      // total is 400 and the ETAs are 0, 30 and 10.
      arrival = sharedTime * left / sharedLength;
      newPlan.Add(new FlightWaypoint() {
        Position2D = current.position.GetXZ(),
        Altitude = altitude,
        ETAseconds = arrival
      });
    }

    return newPlan;
  }

  public static List<FlightWaypoint> ConstructFlightPlan(List<Vector2> points, float sharedTime, float altitude)
  {
    float sharedLength = 0f;
    float left;
    float arrival;

    int n = points.Count;
    for (int i = 1; i < n; i++) {
      sharedLength += Vector2.Distance(points[i - 1], points[i]);
    }

    List<FlightWaypoint> newPlan = new List<FlightWaypoint>();
    for (int i = 0; i < n; i++) {
      Vector2 current = points[i];
      left = i == 0 ? 0f : Vector2.Distance(points[i], points[i - 1]);
      arrival = sharedTime * left / sharedLength;
      newPlan.Add(new FlightWaypoint() {
        Position2D = current,
        Altitude = altitude,
        ETAseconds = arrival
      });
    }

    return newPlan;
  }

  void Start()
  {
    PreparePhysics();
    // SetFlightPlan may already have started the plan, in which case it isn't restarted here.
    if (currentWaypoint == 0) {
      StartFlightPlan();
    }
  }

  void Update()
  {
    if (dead) return;
    // The timer counts while no waypoint is active, including when the plan is empty or finished.
    if (currentWaypoint == 0 || currentWaypoint >= FlightPlan.Count) {
      pointlessFlightTime += Time.deltaTime;
    } else {
      pointlessFlightTime = 0f;
      Fly();
    }

    if (pointlessFlightTime > maxPointlessFlight) {
      Destroy(gameObject);
    }
  }

  private Rigidbody rigidbody;

  void PreparePhysics()
  {
    rigidbody = gameObject.AddComponent<Rigidbody>();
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

  void StartFlightPlan()
  {
    if (FlightPlan != null && FlightPlan.Count > 0) {
      currentWaypoint = 1;
      Debug.Log("started flight of " + FlightPlan.Count + " steps");
    } else {
      currentWaypoint = 0;
    }
  }

  void Fly()
  {
    FlightWaypoint wayPoint = FlightPlan[currentWaypoint];
    if (!wayPoint.Prepared) wayPoint.Prepare();
    Quaternion newRotatation = Quaternion.LookRotation(wayPoint.FlyPoint - transform.position);
    // Roll is cleared so that only pitch and heading come from the look direction.
    newRotatation.eulerAngles = new Vector3(newRotatation.eulerAngles.x, newRotatation.eulerAngles.y, 0f);

    float diffToDirection = Mathf.DeltaAngle(transform.eulerAngles.y, newRotatation.eulerAngles.y);
    // The bank direction is opposite to the sign of the turn, with no bank inside a 1-degree dead
    // zone.
    float desiredTilt = Mathf.Abs(diffToDirection) < 1f ? 0f : -Mathf.Sign(diffToDirection);

    float newTilt = Mathf.Clamp(
      Mathf.MoveTowardsAngle(Airplane.CurrentTilt, desiredTilt * Airplane.tiltMax, Airplane.tiltSpeed * Time.deltaTime), 
      -Airplane.tiltMax, Airplane.tiltMax
    );
    // Heading changes by at most rotationSpeed degrees per second, applied through the rigidbody.
    rigidbody.rotation = Quaternion.RotateTowards(transform.rotation, newRotatation, Airplane.rotationSpeed * Time.deltaTime);
    Airplane.SetTilt(newTilt);

    float distance = Vector3.Distance(wayPoint.FlyPoint, transform.position);
    float timeLeft = wayPoint.ArrivalTime - Time.time;
    // Speed is set so the plane arrives exactly on time; once less than a frame is left, the
    // last speed is kept.
    if (timeLeft > Time.deltaTime) {
      flySpeed = distance / timeLeft;
    }
    float actualSpeed = flySpeed;
    // The plane moves along its current facing, not straight at the waypoint, so it curves in as
    // it turns.
    transform.Translate(transform.forward * actualSpeed * Time.deltaTime, Space.World);

    // The 50-unit arrival check uses the ground plane (x and z).
    if (Vector2.Distance(transform.position.GetXZ(), wayPoint.FlyPoint.GetXZ()) < 50f) {
      currentWaypoint++;
      if (flares != null) {
        // Flares deploy each time a waypoint is reached, if countermeasures were registered.
        flares.DeployIRCM(true);
      }
    }
  }

  private DropIRCM flares;
  public void RegisterIRCM(DropIRCM ircm)
  {
    flares = ircm;
    // Sets the drop amount and the current and maximum values before any waypoint can call
    // DeployIRCM.
    flares.ResetDropAmount(2);
    flares.SetCurrentAndMax(500, 500);
  }

  private bool dead;

  /// <summary>
  /// Once dead, Update returns early, so the flight stops and the pointless-flight timeout no
  /// longer applies.
  /// </summary>
  void OnCollisionEnter(Collision collision) {
    if (dead) return;
    if (Helper.GroundLayers.Contains(collision.gameObject.layer)) {
      dead = true;
      GetDead();
    }
  }

  void OnDrawGizmosSelected() {
    if (!dead && currentWaypoint != 0 && currentWaypoint < FlightPlan.Count) {
      FlightWaypoint wayPoint = FlightPlan[currentWaypoint];      
      if (!wayPoint.Prepared) wayPoint.Prepare();
      Gizmos.color = Color.red;
      Gizmos.DrawLine(transform.position, wayPoint.FlyPoint);
    }
  }

  void GetDead()
  {
    Airplane.GetDead();
  }
}
