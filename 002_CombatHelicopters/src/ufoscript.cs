/*
 * Base for AI aircraft that follow a flight route. It turns the children of routeRoot, in sibling
 * order, into maneuver objects that subclasses carry out in their update loop. GetNextManeuver
 * moves a cursor to the next child and probes the ground below it with a vertical linecast. It
 * then returns a landing, death or fly maneuver, depending on whether that child is a listed
 * landing point or the death point. When the route runs out or no ground is found, the aircraft is
 * marked dead, removed from Battlefield and given a disappear maneuver. Start fetches the first
 * maneuver before calling PostStart.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public abstract class UFOScript : PossibleTarget
{
    /// <summary>
    /// ManeuverId selects the branch that a subclass runs, and point is the world target.
    /// </summary>
    public class NextManeuver
    {
        public const int MANEUVER_NONE = 0;
        public const int MANEUVER_FLY = 1;
        public const int MANEUVER_LAND = 2;
        public const int MANEUVER_DROP = 3;
        public const int MANEUVER_DEATH = 4;
        public const int MANEUVER_DISAPPEAR = 5;

        public readonly int ManeuverId;
        public Vector3 point;

        public NextManeuver(int type, Vector3 p)
        {
            ManeuverId = type;
            point = p;
        }
    }

    public class FlyManeuver : NextManeuver
    {
        public FlyManeuver(Vector3 toWhere) : base(NextManeuver.MANEUVER_FLY, toWhere)
        {
        }
    }

    public class LandManeuver : NextManeuver
    {
        /// <summary>
        /// This field hides the base ManeuverId. Reads through a NextManeuver reference, as in
        /// UFOHelicopter.Update, get the base value, which the constructor also sets to
        /// MANEUVER_LAND.
        /// </summary>
        public readonly int ManeuverId = NextManeuver.MANEUVER_LAND;
        /// <summary>
        /// This is the hold time in seconds at the landing point; the constructor always overwrites
        /// the default.
        /// </summary>
        public float landingPeriod = 10f;

        public LandManeuver(Vector3 toWhere, float landFor) : base(NextManeuver.MANEUVER_LAND, toWhere)
        {
            landingPeriod = landFor;
        }
    }

    public class DropManeuver : NextManeuver
    {
        public DropManeuver(Vector3 toWhere) : base(NextManeuver.MANEUVER_DROP, toWhere)
        {
        }
    }

    public class DeathManeuver : NextManeuver
    {
        public readonly int ManeuverId = NextManeuver.MANEUVER_DEATH;
        /// <summary>
        /// It starts as the aircraft's rotation at the moment of death, and UFOHelicopter.Crash
        /// keeps rotating it afterward.
        /// </summary>
        public Quaternion crashDirection;

        public DeathManeuver(Transform current) : base(NextManeuver.MANEUVER_DEATH, Vector3.zero)
        {
            crashDirection = current.rotation;
        }
    }

    public class DisappearManeuver : NextManeuver
    {
        public DisappearManeuver() : base(NextManeuver.MANEUVER_DISAPPEAR, Vector3.zero)
        {
        }
    }

    public AirFlightDescriptor flightRoute;
    /// <summary>
    /// Set in Start and replaced each time the subclass calls GetNextManeuver.
    /// </summary>
    protected NextManeuver maneuver;

    private bool dead;
    private int team;

    private int groundLayerMask = UnityConstants.Layers.GroundMask;

    protected float altitudeNextPoint;
    private bool routeFinished = false;

    /// <summary>
    /// This is the route cursor. It is null before the first call, and afterward it holds the route
    /// child that was returned last.
    /// </summary>
    private Transform previousRoutePosition;

    void Start()
    {
        Debug.Log("UFOScript requesting initial maneuver");
        maneuver = GetNextManeuver();
        Debug.Log("Got next maneuver, its " + maneuver + " of type " + maneuver.ManeuverId + " point at " + maneuver.point);
        PostStart();
    }

    protected abstract void PostStart();
    public abstract float GetSpottingDistance();

    public void Initialize(int teamNumber)
    {
        team = teamNumber;
        Battlefield.RegisterUFO(this);
    }

    public override bool IsDead()
    {
        return dead;
    }

    public override CombatHelicopters.Common.EnhancedNationTeam GetTeam()
    {
        return (CombatHelicopters.Common.EnhancedNationTeam)team;
    }

    public override int GetTargetId()
    {
        return this.GetNetworkEntityId();
    }

    public override int GetTargetType()
    {
        return TARGET_UFO_HELICOPTER;
    }

    public static UFOScript FindUFO(int entityId)
    {
        return (UFOScript)NetworkEntityBehaviour.GetEntity(entityId);
    }

    private void DeathProcedure()
    {
        dead = true;
        Battlefield.UnregisterUFO(this);
    }

    protected NextManeuver GetNextManeuver()
    {
        bool previousFound = false;
        bool foundOne = false;
        // The first call takes the first child. Later calls take the child after the cursor. With
        // children A, B, C and the cursor on B, C is picked; with the cursor on C the loop ends
        // with nothing found.
        foreach (Transform routePosition in flightRoute.routeRoot.transform)
        {
            if (previousFound)
            {
                previousRoutePosition = routePosition;
                foundOne = true;
                break;
            }
            if (previousRoutePosition == null)
            {
                previousRoutePosition = routePosition;
                foundOne = true;
                break;
            }
            if (routePosition == previousRoutePosition)
            {
                previousFound = true;
            }
        }
        if (!foundOne)
        {
            routeFinished = true;
            DeathProcedure();
            return new DisappearManeuver();
        }

        int landingIndex = -1;
        // landingIndex indexes into landingTimes in parallel with landingPoint.
        if (flightRoute.landingPoint != null && flightRoute.landingPoint.Contains(previousRoutePosition))
        {
            landingIndex = flightRoute.landingPoint.IndexOf(previousRoutePosition);
        }
        bool itsTheDeathPoint = flightRoute.deathPoint == previousRoutePosition;

        RaycastHit rh;
        // The segment runs from 2000 above to 500 below the route child, and it hits only ground
        // layers.
        if (Physics.Linecast(
            previousRoutePosition.position + Vector3.up * 2000f,
            previousRoutePosition.position - Vector3.up * 500f,
            out rh,
            groundLayerMask)
        )
        {
            {
                // altitudeNextPoint is the height above ground. Without terrain following, an
                // altitude of 300 over ground at y = 120 gives 180.
                if (flightRoute.followTerrain)
                {
                    altitudeNextPoint = flightRoute.altitude;
                }
                else
                {
                    altitudeNextPoint = flightRoute.altitude - rh.point.y;
                }
            }
            // A landing point takes precedence over the death point if a child is both.
            if (landingIndex >= 0)
            {
                float landTime = flightRoute.landingTimes[landingIndex];
                // The landing target sits 0.2 units above the ground hit.
                return new LandManeuver(rh.point + Vector3.up * 0.2f, landTime);
            }
            if (itsTheDeathPoint)
            {
                // The aircraft counts as dead as soon as this maneuver is issued, before any crash
                // motion.
                DeathProcedure();
                return new DeathManeuver(transform);
            }
            else
            {
                if (flightRoute.followTerrain)
                {
                    // Terrain following keeps a fixed clearance above the ground at each point,
                    // whereas the other branch flies at an absolute height.
                    return new FlyManeuver(rh.point + Vector3.up * flightRoute.altitude);
                }
                else
                {
                    return new FlyManeuver(new Vector3(rh.point.x, flightRoute.altitude, rh.point.z));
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

    private void OnParticleCollision()
    {
    }

    private void MissileBlastDamage()
    {
    }

    private void ReceiveDamage(float amount)
    {
    }

    /// <summary>
    /// In the editor, a line is drawn from the aircraft to its current maneuver target.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (maneuver != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, maneuver.point);
        }
    }
}
