/*
 * Drives a wheeled vehicle with WheelColliders along currentPath, keeping up with a convoy leader,
 * then parks it at a fortify position and freezes its physics. FixedUpdate dispatches on state.
 * Move steps through waypoints and calls Fortify after the last one. DoFortify follows a parking
 * path, reports the vehicle as fortified, and later disables physics. Leader and follower links
 * are made by messages. Network hooks exchange the path step, the time to the next waypoint and
 * parking progress. Obstacle messages make it brake in place.
 */
using CombatHelicopters.Client;
using CombatHelicopters.Common;


using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ExitGames.Client.Photon;

public class WheeledVehicle : Vehicle
{
	[Header("КОЛЕСНАЯ ТЕХНИКА")]
	[Header("Поворотные колеса")]
	public WheelCollider[] steerWheels;
	[Header("Моторные колеса")]
	public WheelCollider[] motorWheels;
	[Header("Головной объект эффектов пыли при езде")]
	public Transform dustRoot;
	[Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")]
	public float out_speed = 0f;

	[Header("Скорость догоняния")]
	public float speedMax = 12f;
	[Header("Скорость походная")]
	public float cruiseSpeed = 8f;

	[Header("Расстояние до следующей машины в колонне")]
	public float chaseDistance = 30f;

	[Header("Расстояние до начала поворота")]
	public float brakeThreshold = 4f;

	[Header("Скорость кручения колес")]
	public float steerTorqueSpeed = 3f;
	[Header("Скорость кручения колес во время поворота")]
	public float steerTorqueRotation = 5f;

	[Header("Скорость торможения колес")]
	public float brakeTorque = 10f;

	[Header("Максимальный угол поворота колес")]
	public float maxSteer = 60f;
	[Header("Скорость поворота колес")]
	public float steerRotateSpeed = 45f;

	[Header("Прижимная сила")]
	public float downforce = 250f;
	[Header("Радиус поиска точки укрепления на точке")]
	public float fortifyRange = 50f;

	/// <summary>
	/// Found by followingVehicleId. Used only to choose catch-up speed.
	/// </summary>
	private Vehicle leader;
	private Vehicle follower;
	private float nextDustCheck;
	/// <summary>
	/// Network correction to cruise speed, limited to ±half of cruiseSpeed.
	/// </summary>
	private float additionalSpeed;
	private bool fortifyReached;
	private int parkingStep;
	/// <summary>
	/// Built lazily by NextFortifyPosition, or rebuilt from network data.
	/// </summary>
	private List<Vector3> parkingWay;
	private bool physicsDisabled;
	private float steer;
	private bool obstacleAhead;

	protected override void FindFortifyPosition()
	{
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, fortifyRange, (EnhancedNationTeam)team, false);
		ReportFortifyPosition();
	}

	protected override void PostStart()
	{
		FindLeader();
	}

	protected override void PostDead()
	{
		// followingVehicleId is passed on so the follower follows whatever this vehicle followed.
		// A value of zero means this vehicle led, and no message is sent.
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

	public void LeaderDead(int newLeader)
	{
		if (newLeader != 0)
		{
			SetConvoyFollow(newLeader);
			FindLeader();
		}
	}

	/// <summary>
	/// Registers with the leader so the leader can notify this vehicle when it dies.
	/// </summary>
	private void FindLeader()
	{
		if (followingVehicleId != 0)
		{
			leader = Battlefield.GetVehicle(followingVehicleId);

			if (leader != null)
			{
				leader.SendMessage("VehicleFollowing", this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			leader = null;
		}
	}

	private void FixedUpdate()
	{
		switch (state)
		{
			case VehicleState.Move:
				Move(Time.fixedDeltaTime);
				break;
			case VehicleState.Stop:
			case VehicleState.Dead:
				Stop();
				break;
			case VehicleState.Fortify:
				// Once physics is off, the vehicle is left parked and no longer processed.
				if (!physicsDisabled)
				{
					DoFortify(Time.fixedDeltaTime);
				}
				break;
			case VehicleState.Idle:
				break;
		}

		if (Time.time > nextDustCheck)
		{
			nextDustCheck = Time.time + 1f;
			ToggleDust(out_speed > 2f);
		}
	}

	/// <summary>
	/// Returns null until a fortify position exists. Key 1 is always sent. Keys 2 and 3 are sent
	/// only while parking with a built path, and the receiver reads them when key 1 is false and they are present.
	/// </summary>
	protected override Hashtable ProvideAdditionalNetworkData()
	{
		if (fortifyPosition != Vector3.zero)
		{
			Hashtable data = new Hashtable();
			data.Add(1, fortifyReached);

			if (!fortifyReached && parkingWay != null)
			{
				data.Add(2, parkingStep);
				// Only the first parking point is sent. The receiver rebuilds the rest of the path
				// itself.
				data.Add(3, parkingWay[0]);
			}

			return data;
		}

		return null;
	}

	public override void ReceiveAdditionalNetworkData(Hashtable ad)
	{
		fortifyReached = (bool)ad[1];

		if (!fortifyReached && ad.ContainsKey(2))
		{
			parkingStep = (int)ad[2];
			Vector3 parkingStart = (Vector3)ad[3];

			// First tries a path from the sent start point. If none is found, it builds one from
			// the local position.
			parkingWay = VehicleParking.FindPathToParking(fortifyPosition, parkingStart);

			if (parkingWay == null)
			{
				parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, transform.position);
			}
		}
	}

	protected override Hashtable ProvidePositionReport()
	{
		Hashtable data = new Hashtable();
		data.Add(1, pathStep);
		// Key 3 is the time to the next waypoint at speedMax. For example, 60 m / 12 gives 5 s.
		data.Add(3, VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / speedMax);
		return data;
	}

	protected override void RemotePositionOrders(Hashtable data)
	{
		int networkPathStep = (int)data[1];
		float desiredTime = (float)data[3];

		if (pathStep != networkPathStep && GameSettings.DebugModeBool)
		{
			Debug.Log("RemotePositionOrders: [local - network] PathStep " + pathStep + " != " + networkPathStep);
		}

		// The network step overwrites the local one.
		pathStep = networkPathStep;
		AdjustAdditionalSpeed(desiredTime);
	}

	/// <summary>
	/// Distance 50 over 5 s gives 10, so the correction is +2 above cruise 8. A desired speed of 20
	/// would give +12, which is capped to +4.
	/// </summary>
	private void AdjustAdditionalSpeed(float desiredTime)
	{
		float desiredSpeed = VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / desiredTime;

		additionalSpeed = desiredSpeed - cruiseSpeed;

		if (Mathf.Abs(additionalSpeed) > cruiseSpeed / 2f)
		{
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 2f;
		}
	}

	/// <summary>
	/// Activates the root, then toggles emission on the root and its direct children only.
	/// </summary>
	private void ToggleDust(bool enable)
	{
		if (dustRoot == null)
		{
			return;
		}

		if (!dustRoot.gameObject.activeSelf)
		{
			dustRoot.gameObject.SetActive(true);
		}

		foreach (ParticleSystem ps in dustRoot.GetComponents<ParticleSystem>())
		{
			ps.enableEmission = enable;
		}

		foreach (Transform child in dustRoot)
		{
			foreach (ParticleSystem ps in child.GetComponents<ParticleSystem>())
			{
				ps.enableEmission = enable;
			}
		}
	}

	private Vector3 WaypointNext()
	{
		return currentPath[pathStep];
	}

	/// <summary>
	/// After the last waypoint the step resets to 0 and fortifying starts.
	/// </summary>
	private void WaypointReached()
	{
		if (currentPath.Count > pathStep + 1)
		{
			pathStep++;
			return;
		}

		pathStep = 0;
		Fortify(false);
	}

	private void Move(float timepart)
	{
		if (obstacleAhead)
		{
			Stop();
			return;
		}

		if (VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) > brakeThreshold)
		{
			float speed = cruiseSpeed + additionalSpeed;

			// A vehicle more than chaseDistance from its leader drives at speedMax, ignoring the
			// network correction.
			if (leader != null && Vector3.Distance(transform.position, leader.transform.position) > chaseDistance)
			{
				speed = speedMax;
			}

			MoveTo(WaypointNext(), speed, timepart);
			return;
		}

		WaypointReached();
	}

	private Vector3 NextFortifyPosition()
	{
		if (parkingWay == null)
		{
			parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, transform.position);
		}
		// Keeps the step on the last point if it runs past the end of the path.
		if (parkingWay.Count <= parkingStep) parkingStep = Mathf.Max(0, parkingWay.Count - 1);

		return parkingWay[parkingStep];
	}

	private bool ParkingReached()
	{
		if (fortifyPosition != Vector3.zero && !fortifyReached)
		{
			// parkingWay exists here because DoFortify calls NextFortifyPosition before this
			// whenever the fortify position is set and not yet reached.
			if (parkingStep + 1 == parkingWay.Count)
			{
				Battlefield.LocalVehicleFortified(id);
				fortifyReached = true;
				return true;
			}

			parkingStep++;
			return false;
		}

		if (!fortifyReached)
		{
			Debug.LogError("ParkingReached by " + name + " where fortifyPosition = Vector3.zero!");
		}

		Battlefield.LocalVehicleFortified(id);
		fortifyReached = true;
		return true;
	}

	private void DoFortify(float timepart)
	{
		if (obstacleAhead)
		{
			Stop();
			return;
		}

		if (fortifyPosition != Vector3.zero && !fortifyReached && VectorExtensions.Distance2DXZ(transform.position, NextFortifyPosition()) > brakeThreshold)
		{
			MoveTo(NextFortifyPosition(), cruiseSpeed, timepart);
			return;
		}

		// ParkingReached keeps returning true, so a DisablePhysics call is scheduled every step.
		// DisablePhysics cancels the pending ones.
		if (ParkingReached())
		{
			Stop();
			Invoke("DisablePhysics", 5f);
		}
	}

	private void DisablePhysics()
	{
		// Waits until the vehicle has nearly stopped, rechecking every 2 s.
		if (out_speed > 1f)
		{
			Invoke("DisablePhysics", 2f);
			return;
		}

		CancelInvoke("DisablePhysics");

		foreach (WheelCollider wheel in steerWheels)
		{
			wheel.gameObject.SetActive(false);
		}

		foreach (WheelCollider wheel in motorWheels)
		{
			wheel.gameObject.SetActive(false);
		}

		Rigidbody body = GetComponent<Rigidbody>();
		body.useGravity = false;
		body.velocity = Vector3.zero;
		body.constraints = RigidbodyConstraints.FreezeAll;

		gameObject.name = gameObject.name + "_nophysics";
		physicsDisabled = true;
	}

	private void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart)
	{
		if (VectorExtensions.Distance2DXZ(transform.position, waypoint) > brakeThreshold)
		{
			Vector3 direction = waypoint - transform.position;
			Quaternion targetRotation = Quaternion.LookRotation(direction.normalized);

			// Signed yaw difference clamped to ±maxSteer. The wheels then turn toward it at
			// steerRotateSpeed degrees per second.
			float desiredSteer = Mathf.Clamp(Mathf.DeltaAngle(transform.eulerAngles.y, targetRotation.eulerAngles.y), -maxSteer, maxSteer);
			steer = Mathf.MoveTowards(steer, desiredSteer, steerRotateSpeed * Time.fixedDeltaTime);

			float torque = steerTorqueSpeed;

			if (out_speed >= maximumSpeed)
			{
				torque = 0f;
			}

			// A sharp turn overrides the speed cutoff. A 90° difference clamps to 60, which
			// exceeds 20, so the torque is steerTorqueRotation.
			if (Mathf.Abs(desiredSteer) > maxSteer / 3f)
			{
				torque = steerTorqueRotation;
			}

			foreach (WheelCollider wheel in motorWheels)
			{
				wheel.motorTorque = torque;
				wheel.brakeTorque = 0f;
			}

			foreach (WheelCollider wheel in steerWheels)
			{
				wheel.steerAngle = steer;
			}
		}
		else
		{
			foreach (WheelCollider wheel in steerWheels)
			{
				wheel.steerAngle = 0f;
			}

			foreach (WheelCollider wheel in motorWheels)
			{
				wheel.motorTorque = 0f;
				wheel.brakeTorque = brakeTorque;
			}
		}

		// Downforce is applied every step, and speed is read after it.
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	private void Stop()
	{
		foreach (WheelCollider wheel in steerWheels)
		{
			wheel.steerAngle = 0f;
		}

		foreach (WheelCollider wheel in motorWheels)
		{
			wheel.motorTorque = 0f;
			wheel.brakeTorque = brakeTorque;
		}

		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	/// <summary>
	/// Sent upward by the obstacle trigger component. Move and DoFortify brake while this flag is
	/// set.
	/// </summary>
	public void ObstacleClose()
	{
		obstacleAhead = true;
	}

	public void NoObstacleClose()
	{
		obstacleAhead = false;
	}

	private void OnDrawGizmosSelected()
	{
		if (!fortifyReached && parkingWay != null)
		{
			Gizmos.color = Color.magenta;

			foreach (Vector3 point in parkingWay)
			{
				Gizmos.DrawWireSphere(point, 1.5f);
			}

			Gizmos.DrawLine(transform.position, NextFortifyPosition());
		}
	}
}
