/*
 * Drives a wheeled vehicle along route waypoints in Move and along the parking path in DoFortify,
 * steering by angling steerWheels and pushing only motorWheels. MoveTo and Stop set steering,
 * torque and brakes, add a body-relative downforce and update out_speed, which CheckToggleDust and
 * DisablePhysics read. Network position reports adjust additionalSpeed through the two
 * speed-correction overrides.
 */
using UnityEngine;

public abstract class VehicleWheeled : VehicleFightingBase
{

	[Header("Поворотные колеса")][Header("КОЛЕСНАЯ ТЕХНИКА")] public WheelCollider[] steerWheels;
	[Header("Моторные колеса")] public WheelCollider[] motorWheels;
	
	
	[Header("Скорость догоняния")] public float speedMax = 12f;
	[Header("Скорость походная")] public float cruiseSpeed = 8f;
	[Header("Расстояние до следующей машины в колонне")] public float chaseDistance = 30f;
	[Header("Расстояние до начала поворота")] public float brakeThreshold = 4f;
	
	[Header("Скорость кручения колес")] public float steerTorqueSpeed = 3f;
	[Header("Скорость кручения колес во время поворота")] public float steerTorqueRotation = 5f;
	[Header("Скорость торможения колес")] public float brakeTorque = 10f;
	
	[Header("Головной объект эффектов пыли при езде")] public Transform dustRoot;
	
	[Header("Максимальный угол поворота колес")] public float maxSteer = 60f;
	[Header("Скорость поворота колес")] public float steerRotateSpeed = 45f;
	
	[Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")] public float out_speed;
	[Header("Прижимная сила")] public float downforce = 250f;

	[Header("Радиус поиска точки укрепления на точке")] public float fortifyRange = 50f;
	
	
	float additionalSpeed;
	/// <summary>
	/// Current wheel angle in degrees, eased toward the target in MoveTo so the wheels do not snap.
	/// </summary>
	float steer;
	/// <summary>
	/// Set only by DisablePhysics; IsFortifiedAndStoped depends on it.
	/// </summary>
	protected bool physicsDisabled = false;
	
	protected override float GetSpeedMax()
	{
		return speedMax;
	}

	public override bool IsFortifiedAndStoped()
	{
		return state == VSTATE_FORTIFY && physicsDisabled;
	}

	protected override void FindFortifyPosition()
	{
		// Passes false for the flag that the tracked variant derives from its name.
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, fortifyRange, team, false);
		base.ReportFortifyPosition();
	}

	protected void CheckToggleDust()
	{
		if (out_speed > 2.0f)
		{
			ToggleDust(true);
		}
		else
		{
			ToggleDust(false);
		}
	}
	
	void ToggleDust(bool val)
	{
		if (dustRoot != null)
		{
			// Activates dustRoot if it is inactive but never deactivates it; dust stops by turning
			// emission off.
			if (!dustRoot.gameObject.activeSelf) dustRoot.gameObject.SetActive(true);
			foreach (ParticleEmitter emitter in dustRoot.GetComponents<ParticleEmitter>())
			{
				emitter.emit = val;
			}
			foreach (ParticleSystem system in dustRoot.GetComponents<ParticleSystem>())
			{
				system.enableEmission = val;
			}
			// Iterating a Transform visits only direct children, so deeper emitters are not
			// toggled.
			foreach (Transform subEmitter in dustRoot)
			{
				foreach (ParticleEmitter emitter in subEmitter.GetComponents<ParticleEmitter>())
				{
					emitter.emit = val;
				}
				foreach (ParticleSystem system in subEmitter.GetComponents<ParticleSystem>())
				{
					system.enableEmission = val;
				}
			}
		}
	}
	
	protected override void MaxAdditionalSpeed(bool forward)
	{
		// With cruiseSpeed 8 this is about ±2.67.
		if (forward) additionalSpeed = cruiseSpeed / 3.0f;
		else additionalSpeed = -cruiseSpeed / 3.0f;
	}

	protected override void AdjustAdditionalSpeed(float desiredTime)
	{
		float distance = VectorExtensions.Distance2DXZ(transform.position, WaypointNext());
		// Example: 40 units with desiredTime 3 gives 13.33, so additionalSpeed 5.33, capped here
		// to cruiseSpeed/2 = 4.
		float currentSpeed = distance/desiredTime;
		
		additionalSpeed = currentSpeed - cruiseSpeed;
		if (Mathf.Abs(additionalSpeed) > cruiseSpeed / 2.0f)
		{
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 2.0f;
		}
	}
	
	protected void Move(float timepart)
	{
		if (obstacleAhead) {
			Stop ();
		}
		else if (VectorExtensions.Distance2DXZ (transform.position, WaypointNext ()) > brakeThreshold) {
			
			float fact_speed = cruiseSpeed + additionalSpeed;
			// Full 3D distance; when the leader is farther than chaseDistance, speedMax overrides
			// any network correction.
			if (leader != null && Vector3.Distance(transform.position, leader.transform.position) > chaseDistance ) {
				fact_speed = speedMax;
			}
			
			MoveTo (WaypointNext (), fact_speed, timepart);
			
		} else {
			
			// No torque is set on this call; the next call steers toward the new waypoint.
			WaypointReached ();
			
		}
	}

	protected void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart) {
		if (VectorExtensions.Distance2DXZ(transform.position, waypoint) > brakeThreshold)
		{
			Vector3 dir = (waypoint - transform.position).normalized;
			Quaternion look = Quaternion.LookRotation(dir);
			
			float currentY = transform.eulerAngles.y;
			float lookY = look.eulerAngles.y;
			
			float dy = Mathf.DeltaAngle(currentY, lookY);
			// E.g. dy 90 with maxSteer 60 gives 60.
			float steerDest = Mathf.Clamp(dy, -maxSteer, +maxSteer);
			
			// Steering changes by at most steerRotateSpeed × fixed step per call; with 45 and a
			// 0.02 s step that is 0.9 degrees.
			steer = Mathf.MoveTowards(steer, steerDest, steerRotateSpeed*Time.fixedDeltaTime);
			
			float desiredSpeed = maximumSpeed;
			float fact_steerTorqueSpeed = steerTorqueSpeed;
			
			// Если превысили скорость - отпускаем
			if (out_speed >= desiredSpeed) {
				fact_steerTorqueSpeed = 0f;
			}
			
			// Если в повороте - крутим сильнее
			if (Mathf.Abs(steerDest) > maxSteer / 3.0f)
			{
				// Above maxSteer/3 (20 degrees by default) this replaces the zero torque chosen
				// for overspeed just above.
				fact_steerTorqueSpeed = steerTorqueRotation;
			}
			
			// Кручение колес
			foreach (WheelCollider whl in motorWheels)
			{
				whl.motorTorque = fact_steerTorqueSpeed;
				// Clears any brake left by Stop or the arrival branch.
				whl.brakeTorque = 0f;
			}
			
			// Поворот колес
			foreach (WheelCollider whl in steerWheels)
			{
				whl.steerAngle = steer;
			}
		}
		else
		{
			// Приехали, выпрямляем колеса
			foreach (WheelCollider whl in steerWheels)
			{
				whl.steerAngle = 0f;
			}
			
			// Тормозим
			foreach (WheelCollider whl in motorWheels)
			{
				whl.motorTorque = 0f;
				whl.brakeTorque = brakeTorque;
			}
		}
		
		// Downforce is always relative to the body, grounded or not.
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	protected void Stop()
	{
		foreach (WheelCollider whl in steerWheels)
		{
			whl.steerAngle = 0f;
		}
		foreach (WheelCollider whl in motorWheels)
		{
			whl.motorTorque = 0f;
			whl.brakeTorque = brakeTorque;
		}
		
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	protected void DoFortify(float timepart)
	{
		if (obstacleAhead) {
			Stop();
		} else if (fortifyPosition == Vector3.zero) {
			Stop ();
		} else if (!fortifyReached && VectorExtensions.Distance2DXZ(transform.position, NextFortifyPosition()) > brakeThreshold) {
			float fact_speed = speedRatio * cruiseSpeed;
			MoveTo(NextFortifyPosition(), fact_speed, timepart);
		} else if (ParkingReached ()) {
			Stop ();
			// Runs again on every call after fortifyReached; the CancelInvoke in DisablePhysics
			// clears the queued extras.
			Invoke ("DisablePhysics", 5.0f);
		}
	}

	protected void DisablePhysics()
	{
		// Retries every 2 seconds until out_speed, as last measured, is at most 1.
		if (out_speed > 1.0f) {
			Invoke("DisablePhysics", 2.0f);
			return;
		}

		CancelInvoke("DisablePhysics");
		foreach (WheelCollider col in steerWheels) {
			col.gameObject.SetActive(false);
		}
		foreach (WheelCollider col in motorWheels) {
			col.gameObject.SetActive(false);
		}
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePosition;
		gameObject.name += "_nophysics";
		// No further stop call follows.
		physicsDisabled = true;
	}
}
