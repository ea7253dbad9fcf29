/*
 * Moves a vehicle along its route, in a convoy and into its parking spot, and keeps that movement
 * in step across the network. A follower looks up its leader by id and registers itself, so the
 * leader can pass its own leader on when it dies. Path progress is held in pathStep with an
 * optional loop anchor, parking progress in parkingStep over a lazily built parkingWay, and both
 * are reported to and applied from network hashtables. Subclasses supply maximum speed and the
 * speed corrections.
 */
using Beebyte.Obfuscator;
using System.Collections.Generic;
using UnityEngine;

public abstract class VehicleMovementBase : Vehicle
{
    /// <summary>
    /// Set and cleared by the ObstacleClose and NoObstacleClose messages; IsReadyToMove reads it.
    /// </summary>
    [SkipRename] public bool obstacleAhead;

    protected float vehicleStartedAt;
    private Vehicle follower;
    protected Vehicle leader;

    protected bool fortifyReached = false;
    protected int parkingStep;
    protected List<Vector3> parkingWay;

    protected float speedRatio = 1f;

    protected override void PostStart()
    {
        FindLeader();
        vehicleStartedAt = Time.time;
    }

    protected override void PostDead()
    {
        // The dead vehicle's own leader id is passed on, so the follower attaches to that vehicle
        // and the convoy closes the gap.
        Destroy(gameObject, 20f);
        if (follower != null && followingVehicleId != 0)
        {
            follower.SendMessage("LeaderDead", followingVehicleId, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void VehicleFollowing(Vehicle newFollower)
    {
        follower = newFollower;
    }

    /// <summary>
    /// A zero id means the dead vehicle had no leader, and the follower keeps its current state.
    /// </summary>
    public void LeaderDead(int newLeader)
    {
        if (newLeader != 0)
        {
            SetConvoyFollow(newLeader);
            FindLeader();
        }
    }

    protected void FindLeader()
    {
        if (followingVehicleId != 0)
        {
            leader = Battlefield.GetVehicle(followingVehicleId);
            if (leader != null)
            {
                // Registers this vehicle as the leader's follower so the leader can notify it on
                // death.
                leader.SendMessage("VehicleFollowing", this, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            leader = null;
        }
    }

    protected override ExitGames.Client.Photon.Hashtable ProvideAdditionalNetworkData()
    {
        // Sent only for vehicles with a fortify position: key 1 is the reached flag, and while
        // parking is under way key 2 is the parking step and key 3 the first point of the parking
        // path.
        if (fortifyPosition != Vector3.zero)
        {
            ExitGames.Client.Photon.Hashtable result = new ExitGames.Client.Photon.Hashtable();
            result.Add(1, fortifyReached);
            if (!fortifyReached && parkingWay != null)
            {
                result.Add(2, parkingStep);
                result.Add(3, parkingWay[0]);
            }
            return result;
        }
        return null;
    }


    public override void ReceiveAdditionalNetworkData(ExitGames.Client.Photon.Hashtable ad)
    {
        fortifyReached = (bool)ad[1];
        if (!fortifyReached && ad.ContainsKey(2))
        {
            parkingStep = (int)ad[2];
            Vector3 currentPosition = (Vector3)ad[3];
            // The path is rebuilt from the received point; if no stored path matches, a new one is
            // built from this vehicle's own position.
            parkingWay = VehicleParking.FindPathToParking(fortifyPosition, currentPosition);
            if (parkingWay == null)
            {
                parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, transform.position);
            }
        }
    }

    protected override ExitGames.Client.Photon.Hashtable ProvidePositionReport()
    {
        var result = new ExitGames.Client.Photon.Hashtable();
        result.Add(1, pathStep);
        // Key 3 is an estimated time to the next waypoint: horizontal distance over maximum speed,
        // so 40 units at 10 per second gives 4.
        result.Add(3, this.transform.position.Distance2DXZ(WaypointNext()) / GetSpeedMax());

        return result;
    }

    protected override void RemotePositionOrders(ExitGames.Client.Photon.Hashtable data)
    {
        int remotepathStep = (int)data[1];
        float remoteVehicleFinish = (float)data[3];
        if (pathStep != remotepathStep)
        {
            if (debugLogThisVehicle) Debug.Log("RemotePositionOrders: vehicle AHEAD " + this.name + " [" + this.id + "] [local - network] PathStep " + this.pathStep + " != " + remotepathStep);
            // When the local step is more than 4 past the loop anchor and the remote step is at
            // most 2 past it, the remote is treated as ahead; with anchor 10, local 15 and remote
            // 11 the vehicle speeds up.
            if (routeAnchor != -1 && pathStep > routeAnchor + 4 && remotepathStep <= routeAnchor + 2)
            {
                MaxAdditionalSpeed(true);
            }
            else
            {
                MaxAdditionalSpeed(remotepathStep > pathStep);
            }
            return;
        }
        //SAME TARGET AS OTHER VEHICLES:
        if (debugLogThisVehicle) Debug.Log("RemotePositionOrders: vehicle BEHIND " + this.name + " [" + this.id + "] [local - network] PathStep " + this.pathStep + " == " + remotepathStep);
        // Same waypoint on both sides, so the speed is tuned to the remote time to reach it.
        AdjustAdditionalSpeed(remoteVehicleFinish);
    }

    protected abstract float GetSpeedMax();
    protected abstract void MaxAdditionalSpeed(bool forward);
    protected abstract void AdjustAdditionalSpeed(float timeToPosition);

    /// <summary>
    /// Step of the last waypoint reached that is a path anchor, or -1 when none has been reached;
    /// the route loops back to it.
    /// </summary>
    private int routeAnchor = -1;
    protected Vector3 WaypointNext()
    {
        if (currentPath != null) return currentPath[pathStep];
        return Vector3.zero;
    }

    /// <summary>
    /// Past the last waypoint, the route returns to the anchor, or with no anchor resets to step 0
    /// and starts fortifying.
    /// </summary>
    protected void WaypointReached()
    {
        if (PathMap.IsPathAnchor(WaypointNext())) routeAnchor = pathStep;

        int pathStepNext = pathStep + 1;
        if (currentPath.Count > pathStepNext)
        {
            pathStep++;
        }
        else
        {
            if (routeAnchor == -1)
            {
                pathStep = 0;
                Fortify(false);
            } else
            {
                pathStep = routeAnchor;

            }
        }
    }

    protected void SetSpeedRatio(float ratio)
    {
        // Clamped to 0..1.
        if (speedRatio != ratio) speedRatio = Mathf.Clamp(ratio, 0f, 1f);
    }

    protected Vector3 NextFortifyPosition()
    {
        // The parking path is built once and reused; with no stored parking spot it is just the
        // fortify position.
        if (parkingWay == null)
        {
            if (VehicleParking.IsParkingPositionExist(fortifyPosition))
            {
                parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, transform.position);
            }
            else
            {
                parkingWay = new List<Vector3> { fortifyPosition };
            }
        }
        // An out-of-range step is logged and clamped to the last point, so 3 points with step 5
        // gives step 2.
        if (parkingWay.Count <= parkingStep)
        {
            Debug.LogError("ParkingWay has only " + parkingWay.Count + " steps while requested step is " + parkingStep);
            parkingStep = Mathf.Max(0, parkingWay.Count - 1);
        }
        return parkingWay[parkingStep];
	}

	/// <summary>
	/// Advances one parking point per call and returns true, after reporting the vehicle as
	/// fortified, once the last point is reached; with 3 points, a call at step 2 finishes.
	/// </summary>
	protected bool ParkingReached()
    {
        if (fortifyReached) return true;
        if (fortifyPosition != Vector3.zero)
        {
            if (parkingStep + 1 >= parkingWay.Count)
            {
                fortifyReached = true;
                Battlefield.LocalVehicleFortified(id);
                return true;
            } else
            {
                parkingStep++;
            }
        }
        else
        {
            if (!fortifyReached) Debug.LogError("ParkingReached by " + this.name + " where fortifyPosition = Vector3.zero!");
            Battlefield.LocalVehicleFortified(id);
            fortifyReached = true;
            return true;
        }
        return false;
    }

    protected bool IsReadyToMove()
    {
        return !this.obstacleAhead;
    }

    [SkipRename]
    public void ObstacleClose()
    {
        obstacleAhead = true;
    }

    [SkipRename]
    public void NoObstacleClose()
    {
        obstacleAhead = false;
    }

    /// <summary>
    /// Sums horizontal lengths of start to path[0], each path segment, and the last point to
    /// finish; segments before pathStep count fully and the current one counts half. With lengths
    /// 10, 20, 10 and pathStep 1 the result is 20/40 = 0.5. A fortified vehicle counts every
    /// segment but the last half of the final one, and -1 means no path.
    /// </summary>
    public override float GetProgressOnPath(Vector3 startPosition, Vector3 finishPosition)
    {
        if (currentPath != null)
        {
            int count = currentPath.Count;
            int currentStep = pathStep;
            if (IsFortified())
            {
                currentStep = count;
            }
            float currentValue = 0;
            float maxValue = 0;
            AddDistanceToProgress(startPosition, currentPath[0], 0, currentStep, ref currentValue, ref maxValue);
            for (int i = 1, c = count; i < c; i++)
            {
                AddDistanceToProgress(currentPath[i - 1], currentPath[i], i, currentStep, ref currentValue, ref maxValue);
            }
            AddDistanceToProgress(currentPath[count - 1], finishPosition, count, currentStep, ref currentValue, ref maxValue);

            return currentValue / maxValue;
        }
        else
        {
            return -1;
        }
    }

    private void AddDistanceToProgress(Vector3 pointA, Vector3 pointB, int step, int currentStep, ref float currentValue, ref float maxValue)
    {
        float dist = pointA.Distance2DXZ(pointB);
        maxValue += dist;
        if (step < currentStep)
        {
            currentValue += dist;
        } else if (step == currentStep)
        {
            currentValue += 0.5f * dist;
        }
    }

    /// <summary>
    /// Editor view: magenta parking points and next parking target while fortifying, blue next
    /// waypoint while driving, and the red center point.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (state == STATE_FORTIFY && !fortifyReached && parkingWay != null)
        {
            Gizmos.color = Color.magenta;
            foreach (Vector3 point in parkingWay)
            {
                Gizmos.DrawWireSphere(point, 1.5f);
            }

            Gizmos.DrawLine(transform.position, NextFortifyPosition());
        }

        if (state == STATE_PATH && currentPath != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(WaypointNext(), 1.5f);
            Gizmos.DrawLine(transform.position, WaypointNext());
        }

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(GetCenterPosition(), 0.5f);
    }
}
