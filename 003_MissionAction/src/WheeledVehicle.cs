/*
 * Drives a WheelCollider vehicle from FixedUpdate according to its state. State 1 follows
 * currentPath waypoint by waypoint, states 2 and 4 brake, and state 3 drives along a parking path
 * to the fortify position and later freezes the rigidbody. In a convoy, each vehicle finds its
 * leader through followingVehicleId and registers with it, so the leader can pass its own leader's
 * id on when it dies. Falling more than chaseDistance behind the leader raises the speed cap to
 * speedMax. Network hooks exchange the path step, parking progress and an estimated time to the
 * next waypoint, which trims remote copies' cruise speed.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class WheeledVehicle : Vehicle
{
	[Header("Поворотные колеса")]
	[Header("КОЛЕСНАЯ ТЕХНИКА")]
	public WheelCollider[] steerWheels;

	[Header("Моторные колеса")]
	public WheelCollider[] motorWheels;

	[Header("Головной объект эффектов пыли при езде")]
	public Transform dustRoot;

	[Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")]
	public float out_speed;

	private Vehicle leader;

	/// <summary>
	/// Whichever vehicle last called VehicleFollowing; only one follower is kept.
	/// </summary>
	private Vehicle follower;

	private float nextDustCheck;

	/// <summary>
	/// Signed speed correction, kept within ±cruiseSpeed/2.
	/// </summary>
	private float additionalSpeed;

	private bool fortifyReached;

	private int parkingStep;

	private List<Vector3> parkingWay;

	/// <summary>
	/// Once set, state 3 stops calling DoFortify.
	/// </summary>
	private bool physicsDisabled;

	private float steer;

	private bool obstacleAhead;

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

	protected override void FindFortifyPosition()
	{
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, base.transform.position, fortifyRange, team, false);
		ReportFortifyPosition();
	}

	protected override void PostStart()
	{
		FindLeader();
	}

	protected override void PostDead()
	{
		// The object is removed 20 s after death. The follower is handed this vehicle's own leader
		// id, so it closes up on that vehicle. Nothing is sent when there is no follower or this
		// vehicle leads the convoy.
		UnityEngine.Object.Destroy(base.gameObject, 20f);
		if (follower != null && followingVehicleId != 0)
		{
			follower.SendMessage("LeaderDead", followingVehicleId, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void VehicleFollowing(Vehicle flw)
	{
		follower = flw;
	}

	public void LeaderDead(int newLeader)
	{
		// An id of 0 is ignored, so the current leader reference is left unchanged.
		if (newLeader != 0)
		{
			SetConvoyFollow(newLeader);
			FindLeader();
		}
	}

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
		case 1:
			Move(Time.fixedDeltaTime);
			break;
		case 2:
		case 4:
			Stop();
			break;
		case 3:
			if (!physicsDisabled)
			{
				DoFortify(Time.fixedDeltaTime);
			}
			break;
		}
		if (Time.time > nextDustCheck)
		{
			nextDustCheck = Time.time + 1f;
			// Dust is re-evaluated once per second. out_speed changes only inside MoveTo and Stop.
			if (out_speed > 2f)
			{
				ToggleDust(val: true);
			}
			else
			{
				ToggleDust(val: false);
			}
		}
	}

	protected override Hashtable ProvideAdditionalNetworkData()
	{
		if (fortifyPosition != Vector3.zero)
		{
			Hashtable hashtable = new Hashtable();
			// Key 1 is the reached flag. Keys 2 and 3 are the parking step and the first parking
			// point, sent only while parking is still in progress so the receiver can rebuild the
			// same path.
			hashtable.Add(1, fortifyReached);
			if (!fortifyReached && parkingWay != null)
			{
				hashtable.Add(2, parkingStep);
				hashtable.Add(3, parkingWay[0]);
			}
			return hashtable;
		}
		return null;
	}

	public override void ReceiveAdditionalNetworkData(Hashtable ad)
	{
		fortifyReached = (bool)ad[1];
		if (!fortifyReached && ad.ContainsKey(2) && ad.ContainsKey(3))
		{
			parkingStep = (int)ad[2];
			Vector3 entryPoint = (Vector3)ad[3];
			parkingWay = VehicleParking.FindPathToParking(fortifyPosition, entryPoint);
			if (parkingWay == null)
			{
				// If no stored path matches the received entry point, a path is built from this
				// vehicle's current position instead.
				parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, base.transform.position);
			}
		}
	}

	protected override Hashtable ProvidePositionReport()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(1, pathStep);
		// Key 3 is the estimated time to the next waypoint at speedMax; for example, 36 m / 12 = 3
		// s.
		hashtable.Add(3, VectorExtensions.Distance2DXZ(base.transform.position, WaypointNext()) / speedMax);
		return hashtable;
	}

	protected override void RemotePositionOrders(Hashtable data)
	{
		int num = (int)data[1];
		float desiredTime = (float)data[3];
		if (pathStep != num && GameSettings.DebugModeBool)
		{
			Debug.Log("RemotePositionOrders: [local - network] PathStep " + pathStep + " != " + num);
		}
		pathStep = num;
		AdjustAdditionalSpeed(desiredTime);
	}

	private void AdjustAdditionalSpeed(float desiredTime)
	{
		float num = VectorExtensions.Distance2DXZ(base.transform.position, WaypointNext());
		// Example: 30 m in 3 s needs 10 m/s, which is +2 over a cruise speed of 8. Needing 20 m/s
		// would give +12, clamped to +4.
		float num2 = num / desiredTime;
		additionalSpeed = num2 - cruiseSpeed;
		if (Mathf.Abs(additionalSpeed) > cruiseSpeed / 2f)
		{
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 2f;
		}
	}

	/// <summary>
	/// Activates dustRoot if needed, then sets emission on the legacy emitters and particle systems
	/// of dustRoot and its direct children.
	/// </summary>
	private void ToggleDust(bool val)
	{
		if (dustRoot != null)
		{
			if (!dustRoot.gameObject.activeSelf)
			{
				dustRoot.gameObject.SetActive(value: true);
			}
			ParticleEmitter[] components = dustRoot.GetComponents<ParticleEmitter>();
			ParticleEmitter[] array = components;
			foreach (ParticleEmitter particleEmitter in array)
			{
				particleEmitter.emit = val;
			}
			ParticleSystem[] components2 = dustRoot.GetComponents<ParticleSystem>();
			ParticleSystem[] array2 = components2;
			foreach (ParticleSystem particleSystem in array2)
			{
				particleSystem.enableEmission = val;
			}
			foreach (Transform item in dustRoot)
			{
				ParticleEmitter[] components3 = item.GetComponents<ParticleEmitter>();
				ParticleEmitter[] array3 = components3;
				foreach (ParticleEmitter particleEmitter2 in array3)
				{
					particleEmitter2.emit = val;
				}
				ParticleSystem[] components4 = item.GetComponents<ParticleSystem>();
				ParticleSystem[] array4 = components4;
				foreach (ParticleSystem particleSystem2 in array4)
				{
					particleSystem2.enableEmission = val;
				}
			}
		}
	}

	private Vector3 WaypointNext()
	{
		// pathStep must be a valid index into currentPath; WaypointReached keeps it below Count.
		return currentPath[pathStep];
	}

	private void WaypointReached()
	{
		int num = pathStep + 1;
		if (currentPath.Count > num)
		{
			pathStep++;
			return;
		}
		// After the last waypoint, the step returns to 0 and the vehicle switches to fortifying.
		pathStep = 0;
		Fortify(orderHold: false);
	}

	private void Move(float timepart)
	{
		if (obstacleAhead)
		{
			Stop();
			return;
		}
		// Distances are measured in XZ only, so height differences never block reaching a
		// waypoint.
		if (VectorExtensions.Distance2DXZ(base.transform.position, WaypointNext()) > brakeThreshold)
		{
			float maximumSpeed = cruiseSpeed + additionalSpeed;
			// The catch-up check uses full 3D distance to the leader.
			if (leader != null && Vector3.Distance(base.transform.position, leader.transform.position) > chaseDistance)
			{
				maximumSpeed = speedMax;
			}
			MoveTo(WaypointNext(), maximumSpeed, timepart);
		}
		else
		{
			WaypointReached();
		}
	}

	private Vector3 NextFortifyPosition()
	{
		if (parkingWay == null)
		{
			parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, base.transform.position);
		}
		// Pulls an out-of-range step back to the last point; for example, a Count of 3 with step 5
		// gives step 2.
		if (parkingWay.Count <= parkingStep) parkingStep = Mathf.Max(0, parkingWay.Count - 1);
		return parkingWay[parkingStep];
	}

	private bool ParkingReached()
	{
		if (fortifyPosition != Vector3.zero && !fortifyReached)
		{
			// Reaching the final parking point reports the vehicle as fortified; any earlier point
			// just advances the step.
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
			Debug.LogError("ParkingReached by " + base.name + " where fortifyPosition = Vector3.zero!");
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
		}
		else if (fortifyPosition != Vector3.zero && !fortifyReached && VectorExtensions.Distance2DXZ(base.transform.position, NextFortifyPosition()) > brakeThreshold)
		{
			float maximumSpeed = cruiseSpeed;
			MoveTo(NextFortifyPosition(), maximumSpeed, timepart);
		}
		else if (ParkingReached())
		{
			Stop();
			// Physics is switched off 5 s after parking.
			Invoke("DisablePhysics", 5f);
		}
	}

	private void DisablePhysics()
	{
		// Retries every 2 s while the vehicle is still moving faster than 1. CancelInvoke then
		// drops any other pending calls.
		if (out_speed > 1f)
		{
			Invoke("DisablePhysics", 2f);
			return;
		}
		CancelInvoke("DisablePhysics");
		WheelCollider[] array = steerWheels;
		foreach (WheelCollider wheelCollider in array)
		{
			wheelCollider.gameObject.SetActive(value: false);
		}
		WheelCollider[] array2 = motorWheels;
		foreach (WheelCollider wheelCollider2 in array2)
		{
			wheelCollider2.gameObject.SetActive(value: false);
		}
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		base.gameObject.name += "_nophysics";
		physicsDisabled = true;
	}

	private void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart)
	{
		if (VectorExtensions.Distance2DXZ(base.transform.position, waypoint) > brakeThreshold)
		{
			Vector3 normalized = (waypoint - base.transform.position).normalized;
			Quaternion quaternion = Quaternion.LookRotation(normalized);
			float y = base.transform.eulerAngles.y;
			float deltaAngle = Mathf.DeltaAngle(y, quaternion.eulerAngles.y);
			// Example: a heading of 10° toward a target bearing of 100° gives a 90° difference,
			// clamped to maxSteer (60). steer then moves toward it at steerRotateSpeed degrees per
			// second.
			float target = Mathf.Clamp(deltaAngle, 0f - maxSteer, maxSteer);
			steer = Mathf.MoveTowards(steer, target, steerRotateSpeed * Time.fixedDeltaTime);
			float num = maximumSpeed;
			float num2 = steerTorqueSpeed;
			if (out_speed >= num)
			{
				num2 = 0f;
			}
			// Checked after the speed cap, so sharp turns (beyond maxSteer/3, 20° by default) get
			// steerTorqueRotation even at or above the cap.
			if (Mathf.Abs(target) > maxSteer / 3f)
			{
				num2 = steerTorqueRotation;
			}
			WheelCollider[] array = motorWheels;
			foreach (WheelCollider wheelCollider in array)
			{
				wheelCollider.motorTorque = num2;
				wheelCollider.brakeTorque = 0f;
			}
			WheelCollider[] array2 = steerWheels;
			foreach (WheelCollider wheelCollider2 in array2)
			{
				wheelCollider2.steerAngle = steer;
			}
		}
		else
		{
			WheelCollider[] array3 = steerWheels;
			foreach (WheelCollider wheelCollider3 in array3)
			{
				wheelCollider3.steerAngle = 0f;
			}
			WheelCollider[] array4 = motorWheels;
			foreach (WheelCollider wheelCollider4 in array4)
			{
				wheelCollider4.motorTorque = 0f;
				wheelCollider4.brakeTorque = brakeTorque;
			}
		}
		// Downforce is applied along the vehicle's local down axis on every physics step.
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	private void Stop()
	{
		WheelCollider[] array = steerWheels;
		foreach (WheelCollider wheelCollider in array)
		{
			wheelCollider.steerAngle = 0f;
		}
		WheelCollider[] array2 = motorWheels;
		foreach (WheelCollider wheelCollider2 in array2)
		{
			wheelCollider2.motorTorque = 0f;
			wheelCollider2.brakeTorque = brakeTorque;
		}
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	public void ObstacleClose()
	{
		// ObstacleClose and NoObstacleClose match the default message names sent by
		// OnTriggerSendMessage. While the flag is set, Move and DoFortify only brake.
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
			foreach (Vector3 item in parkingWay)
			{
				Gizmos.DrawWireSphere(item, 1.5f);
			}
			// Draws the parking points and a line from the vehicle to its current parking target.
			Gizmos.DrawLine(base.transform.position, NextFortifyPosition());
		}
	}
}
