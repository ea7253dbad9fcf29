/*
 * Moves an airdrop target along a timed descent and presents it as a PossibleTarget until it
 * lands. ConstructDropRoute builds the route, SetDropRoute stamps its landing time, and Update
 * then calls Descend every frame. A ground collision sets finished, unregisters the drop from
 * Battlefield and destroys it three seconds later. Position queries read the AirdropObject passed
 * to SetDropObject, so both setters must run before the first Update or query.
 */
using System;
using UnityEngine;

public class Airdrop : PossibleTarget
{
  [Serializable]
  public class DropRoute
  {
    public Vector2 AirPosition2D;
    public float Altitude;
    public Vector2 LandPosition2D;
    public float AirtimeSeconds;
    public float DropSpeed;
    public int DropTeam;

    private float landTime;

    public float LandingTime {
      get { return landTime; }
    }

    public bool Prepared {
      // Becomes true once Prepare has stamped a landing time.
      get { return landTime != 0f; }
    }

    public void Prepare()
    {
      landTime = Time.time + AirtimeSeconds;
    }
  }

  private AirdropObject Drop;
  private DropRoute Route;
  private Rigidbody rigidbody;
  private bool finished;

  public static DropRoute ConstructDropRoute(Vector2 dropPosition2D, float altitude, float landTime, int team)
  {
    // The landing point is scattered up to 300 units from the drop point on each ground axis.
    Vector2 randomOffset = new Vector2(UnityEngine.Random.Range(-300f, 300f), UnityEngine.Random.Range(-300f, 300f));    
    Vector2 dropLandPosition = dropPosition2D + randomOffset;
    Debug.Log("new DropRoute with DropSpeed = " + altitude / landTime);
    // DropSpeed is altitude divided by airtime: altitude 600 with landTime 60 descends at 10 units
    // per second.
    return new DropRoute() {
      AirPosition2D = dropPosition2D,
      Altitude = altitude,
      LandPosition2D = dropLandPosition,
      AirtimeSeconds = landTime,
      DropSpeed = altitude / landTime,
      DropTeam = team
    };
  }

  void Start()
  {
    PreparePhysics();
    Battlefield.RegisterAirdrop(this);
  }

  void Update()
  {
    if (finished) return;
    Descend();
  }

  public void SetDropRoute(DropRoute newDrop)
  {
    Route = newDrop;
    Route.Prepare();
  }

  public void SetDropObject(AirdropObject dob)
  {
    Drop = dob;
  }

  void PreparePhysics()
  {
    rigidbody = gameObject.AddComponent<Rigidbody>();
    rigidbody.useGravity = false;
    // Gravity is off, so Descend's Translate sets the fall. The body stays non-kinematic so that
    // ground contact raises OnCollisionEnter.
    rigidbody.isKinematic = false;
    rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    rigidbody.drag = 0.8f;
    rigidbody.angularDrag = 0.8f;
    rigidbody.mass = 1f;
  }

  void Descend()
  {
    float descendSpeed = Route.DropSpeed;
    float left = Route.LandingTime - Time.time;
    // Horizontal speed is the remaining gap over the remaining time, so the drop reaches
    // LandPosition2D at LandingTime: a 120-unit gap with 10 s left gives 12 units per second.
    float xspeed = (Route.LandPosition2D.x - transform.position.x) / left;
    float zspeed = (Route.LandPosition2D.y - transform.position.z) / left;
    Vector3 verticalMove = Vector3.down * descendSpeed;
    Vector3 horizontalMove = Vector3.forward * zspeed + Vector3.right * xspeed;
    transform.Translate((verticalMove + horizontalMove) * Time.deltaTime, Space.World);
  }

  void OnCollisionEnter(Collision collision) {
    if (finished) return;
    // Only contact with a ground layer ends the descent.
    if (Helper.GroundLayers.Contains(collision.gameObject.layer)) {
      finished = true;
      Touchdown();
    }
  }

  void Touchdown() {
    Battlefield.UnregisterAirdrop(this);
    Destroy(gameObject, 3f);
  }

  public override Vector3 GetCenterPosition()
  {
    return Drop.transform.position;
  }

  public override Vector3 GetCurrentPosition()
  {
    return Drop.transform.position;
  }

  public override bool IsDead()
  {
    return finished;
  }

  public override int GetTeam()
  {
    return Route.DropTeam;
  }
}
