/*
 * Supplies route-following and target identity for flying targets and leaves movement to
 * subclasses. Start asks GetNextManeuver for the first maneuver and then calls PostStart, and
 * subclasses call GetNextManeuver again whenever they reach the current point. GetNextManeuver
 * walks the children of flightRoute.routeRoot one per call, remembering the last chosen child in
 * previousRoutePosition, and turns each into a fly, land or death maneuver placed on the ground
 * below it. When the route runs out, or no ground lies below a waypoint, the UFO is marked dead,
 * unregistered from Battlefield and given a disappear maneuver.
 */
using UnityEngine;
using ExitGames.Client.Photon;


public abstract class UFOScript : PossibleTarget
{		
    public AirFlightDescriptor flightRoute;

    /// <summary>
    /// Current maneuver; subclasses switch on its ManeuverId and move toward its point.
    /// </summary>
    protected NextManeuver maneuver;

	bool dead = false;
	int team;	
    /// <summary>
    /// Height above ground of the current waypoint, set in GetNextManeuver.
    /// </summary>
    protected float altitudeNextPoint;
    bool routeFinished;
    /// <summary>
    /// Last waypoint chosen from routeRoot's children; null before the first call.
    /// </summary>
    Transform previousRoutePosition;

    protected abstract void PostStart();

    public abstract float GetSpottingDistance();
	
	/// <summary>
	/// Base for all maneuvers; the constructor fixes ManeuverId from one of the constants below,
	/// and point is the world target, Vector3.zero for death and disappear.
	/// </summary>
	public class NextManeuver
	{
		public readonly int ManeuverId;
		public const int MANEUVER_NONE = 0x00;		
		public const int MANEUVER_FLY = 0x01;
		public const int MANEUVER_LAND = 0x02;
		public const int MANEUVER_DROP = 0x03;
		public const int MANEUVER_DEATH = 0x04;
		public const int MANEUVER_DISAPPEAR = 0x05;
		
		public Vector3 point;

		public NextManeuver(int type, Vector3 p)
		{
			ManeuverId = type;
			point = p;
		}
	}

	public class FlyManeuver : NextManeuver
	{
		public FlyManeuver(Vector3 toWhere) : base(MANEUVER_FLY, toWhere) {}
	}
	
	public class LandManeuver : NextManeuver
	{
		public readonly int ManeuverId = MANEUVER_LAND;
		
		/// <summary>
		/// Seconds to wait once landed; the constructor replaces the 10 default with the route's
		/// landing time.
		/// </summary>
		public float landingPeriod = 10.0f;
		
		public LandManeuver(Vector3 toWhere, float landFor) : base(MANEUVER_LAND, toWhere) 
        {
			landingPeriod = landFor;
		}
	}
	
	public class DropManeuver : NextManeuver
	{
		public DropManeuver(Vector3 toWhere) : base(MANEUVER_DROP, toWhere) {}
	}

    public class DeathManeuver : NextManeuver
    {
        public readonly int ManeuverId = MANEUVER_DEATH;


        /// <summary>
        /// Starts as the UFO's rotation at death and is turned each frame by the subclass's crash
        /// code.
        /// </summary>
        public Quaternion crashDirection;
        public DeathManeuver(Transform current) : base(MANEUVER_DEATH, Vector3.zero)
        {
            crashDirection = current.rotation;
        }
    }

    public class DisappearManeuver : NextManeuver
    {
        public DisappearManeuver() : base(MANEUVER_DISAPPEAR, Vector3.zero) { }
    }

	
    #region Unity engine
	void Start()
	{
        Debug.Log("UFOScript requesting initial maneuver");
		maneuver = GetNextManeuver();
        Debug.Log("Got next maneuver, its " + maneuver.ToString() + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);

		PostStart();
	}	

	#endregion
	
    /// <summary>
    /// Registers the UFO with Battlefield under team t; DeathProcedure later unregisters it.
    /// </summary>
    public void Initialize(int t)
    {
        team = t;
        Battlefield.RegisterUFO(this);
    }

	public override bool IsDead()
	{
		return dead;
	}
	
	public override int GetTeam()
	{
		return team;
	}	

	public override int GetTargetId()
	{
		return GetNetworkEntityId();
	}
	
	public override int GetTargetType()
	{
		return 6;
	}
	
	/// <summary>
	/// The cast throws InvalidCastException if the id belongs to an entity that is not a UFOScript.
	/// </summary>
	public static UFOScript FindUFO(int entityId)
	{
		return (UFOScript)NetworkEntityBehaviour.GetEntity(entityId);
	}
	
	void DeathProcedure()
	{
		dead = true;
        Battlefield.UnregisterUFO(this);
	}

    /// <summary>
    /// 256 is bit 8, so the linecast below hits only layer 8.
    /// </summary>
    int groundLayerMask = 256;

    /// <summary>
    /// Advances one waypoint per call. Example: children A, B, C yield A, then B, then C, and the
    /// call after C finds no successor and returns a disappear maneuver. If previousRoutePosition
    /// is not among the children, nothing matches and the route also ends.
    /// </summary>
    protected NextManeuver GetNextManeuver()
    {
        bool foundCurrentRoutePosition = false;
        bool foundNextGoodWaypoint = false;
        foreach (Transform flightPath in flightRoute.routeRoot.transform)
        {
            if (foundCurrentRoutePosition)
            {
                previousRoutePosition = flightPath;
                foundNextGoodWaypoint = true;
                break;
            }

            if (previousRoutePosition == null)
            {
                previousRoutePosition = flightPath;
                foundNextGoodWaypoint = true;
                break;
            }

            if (flightPath == previousRoutePosition)
            {                 
                foundCurrentRoutePosition = true;
                continue;
            }            
        }

        if (!foundNextGoodWaypoint)
        {
            routeFinished = true;
            DeathProcedure();
            return new DisappearManeuver();
        }


        int indexToMeetingPoint = -1;

        // landingPoint and landingTimes are parallel lists: the waypoint's index in one picks its
        // wait time in the other. Landing is checked before death, so a waypoint in both lists
        // lands.
        if (flightRoute.landingPoint != null && flightRoute.landingPoint.Contains(previousRoutePosition))
        {
            indexToMeetingPoint = flightRoute.landingPoint.IndexOf(previousRoutePosition);
        }


        bool foundMeetingPoint = flightRoute.deathPoint == previousRoutePosition;

        RaycastHit hit;
        // Casts from 2000 above to 500 below the waypoint to find the ground; every maneuver
        // placed here sits on this hit.
        if (Physics.Linecast(previousRoutePosition.position + Vector3.up * 2000, previousRoutePosition.position - Vector3.up * 500, out hit, groundLayerMask))
        {
            // With followTerrain, altitude is height above ground; otherwise it is an absolute y,
            // so the height above ground is altitude minus ground y, e.g. 300 - 120 = 180.
            if (flightRoute.followTerrain)
            {
                altitudeNextPoint = flightRoute.altitude;
            }
            else
            {
                altitudeNextPoint = flightRoute.altitude - hit.point.y;
            }
            if (indexToMeetingPoint >= 0)
            {                             
                float landFor = flightRoute.landingTimes[indexToMeetingPoint];
                // Lifts the landing point 0.2 above the ground hit.
                return new LandManeuver(hit.point + Vector3.up * 0.2f, landFor);
            }
            else if (foundMeetingPoint)
            {
                // The UFO is marked dead as soon as the death waypoint is chosen, while the
                // subclass then plays the crash.
                DeathProcedure();                
                return new DeathManeuver(transform);
            }
            else
            {
                if (flightRoute.followTerrain)
                {
                    return new FlyManeuver(hit.point + Vector3.up * (flightRoute.altitude));
                }
                else
                {
                    // Without followTerrain every fly point uses the same world height, whatever
                    // the ground below.
                    return new FlyManeuver(new Vector3(hit.point.x, flightRoute.altitude, hit.point.z));
                }                
            }
        }
        else
        {
            Debug.Log("UFOScript no ground hit when figuring next flypoint at " + previousRoutePosition.name);
            routeFinished = true;
            DeathProcedure();
            return new DisappearManeuver();
            
        }
        
    }

	
	#region Damage
	
    void OnParticleCollision()
    {
    }    
    	
	void MissileBlastDamage() 
    {
	}
	
	void ReceiveDamage(float amount) 
    {
	}
	
	#endregion

    void OnDrawGizmosSelected()
    {
        // Draws a line to the current target; death and disappear maneuvers point at the world
        // origin.
        if (maneuver != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, maneuver.point);
        }
    }
}
