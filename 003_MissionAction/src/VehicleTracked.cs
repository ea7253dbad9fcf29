/*
 * Drives a tracked vehicle along the route and parking path kept by VehicleMovementBase by setting
 * motor and brake torque on the left and right WheelCollider sets. Move follows route waypoints
 * and calls WaypointReached once within brakeThreshold, while DoFortify walks the parking path
 * and, when ParkingReached reports its end, brakes and schedules DisablePhysics. Both go through
 * MoveTo or Stop, which steer by braking one track, push the body down and refresh out_speed, the
 * value read by the effects toggle and DisablePhysics. Position reports from the network only
 * shift additionalSpeed, which Move adds to cruiseSpeed.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public abstract class VehicleTracked : VehicleFightingBase
{
	[SkipRename][Header("Левые колеса")][Header("ГУСЕНИЧНАЯ ТЕХНИКА ЧЕРЕЗ КОЛАЙДЕРЫ КОЛЕС")] public WheelCollider[] left;
	[SkipRename][Header("Правые колеса")] public WheelCollider[] right;

	[SkipRename][Header("Головной объект эффектов пыли при езде (УСТАРЕЛО)")] public Transform dustRoot;
	[SkipRename][Header("Головной объект эффектов при езде")] public VehicleGroundEffects GroundEffects;
	
	/// <summary>
	/// Used instead of the cruise target whenever the leader is more than chaseDistance away; the
	/// base class also divides the remaining waypoint distance by it to report arrival time.
	/// </summary>
	[SkipRename][Header("Скорость догоняния")] public float speedMax = 12f;
	[SkipRename][Header("Скорость походная")] public float cruiseSpeed = 8f;
	[SkipRename][Header("Расстояние до следующей машины в колонне")] public float chaseDistance = 30f;
	/// <summary>
	/// Horizontal (XZ) distance at which a point counts as reached: Move then advances the route
	/// and MoveTo brakes instead of driving.
	/// </summary>
	[SkipRename][Header("Расстояние до начала поворота")] public float brakeThreshold = 4f;

	[SkipRename][Header("Скорость кручения колес")] public float steerTorqueSpeed = 10f;
	[SkipRename][Header("Скорость торможения колес")] public float brakeTorque = 10f;

	
	[SkipRename][Header("Минимальный угол коррекции направления")] public float angleMaxError = 5f;
	
	/// <summary>
	/// Full 3D Rigidbody speed, written at the end of MoveTo and Stop and not refreshed on frames
	/// where neither runs.
	/// </summary>
	[SkipRename][Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")] public float out_speed;
	[SkipRename][Header("Прижимная сила")] public float downforce = 300f;

	[SkipRename][Header("Радиус поиска точки укрепления на точке")] public float fortifyRange = 50f;
	
	/// <summary>
	/// Correction added to cruiseSpeed in Move; set only by MaxAdditionalSpeed and
	/// AdjustAdditionalSpeed and kept between calls.
	/// </summary>
	float additionalSpeed;

	/// <summary>
	/// Heading dead band in degrees: a smaller error drives both tracks straight instead of
	/// turning.
	/// </summary>
	protected float MAX_COURSE_ANGLE_ERROR = 3f;
	
	/// <summary>
	/// Set only by DisablePhysics once the vehicle is parked and frozen; IsFortifiedAndStoped
	/// depends on it.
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
		bool countTanks = false;
		// The flag is set when the name starts with one of these prefixes and is only forwarded to
		// the battlefield lookup.
		if(	name.StartsWith("M-48A3") ||
			name.StartsWith("T-55") ||
			name.StartsWith("T-62") ||
			name.StartsWith("T-72") ||
			name.StartsWith("M1 Abrams") ||
			name.StartsWith("T-80BV") ||
			name.StartsWith("M1A2")
		){
			countTanks = true;
		}
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, fortifyRange, team, countTanks);
		base.ReportFortifyPosition();
	}

	protected virtual void Awake(){
		// A child is searched only when no effects object is assigned; if one is found, dustRoot
		// is cleared so ToggleGroundEffects drives only the newer effects.
		if (GroundEffects == null) {
			GroundEffects = GetComponentInChildren<VehicleGroundEffects>();
			if (GroundEffects != null) {
				dustRoot = null;
			}
		}
	}

	protected void CheckToggleGroundEffects()
	{
		// Effects run while out_speed is above 2.
		if (out_speed > 2f) {
			ToggleGroundEffects(true);
		} else {
			ToggleGroundEffects(false);
		}
	}

	protected void ToggleGroundEffects(bool enable)
	{
		if (dustRoot != null)
		{
			dustRoot.gameObject.SetActiveWithTest(enable);
		}
		if (GroundEffects != null)
		{
			GroundEffects.SetEffectsEnabled(enable);
		}
	}

	protected override void MaxAdditionalSpeed(bool forward)
	{
		// With the default cruiseSpeed of 8 this is about ±2.29, so Move targets about 10.29 or
		// 5.71.
		if (forward) additionalSpeed = cruiseSpeed / 3.5f;
		else additionalSpeed = -cruiseSpeed / 3.5f;
	}

	protected override void AdjustAdditionalSpeed(float desiredTime)
	{
		float distance = VectorExtensions.Distance2DXZ(transform.position, WaypointNext());
		// desiredTime is the remote arrival estimate. Example: 40 units with desiredTime 4 gives
		// 10, so additionalSpeed is 2; at 60 units it would be 7 and is capped to 8/3 ≈ 2.67. A
		// zero time with nonzero distance gives infinity, which the cap turns into +cruiseSpeed/3.
		float currentSpeed = distance/desiredTime;
		
		additionalSpeed = currentSpeed - cruiseSpeed;
		if (Mathf.Abs(additionalSpeed) > cruiseSpeed / 3.0f)
		{
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 3.0f;
		}
	}

	protected void Move(float timepart)
	{
		if (obstacleAhead) {
			Stop ();
		}
		else if (VectorExtensions.Distance2DXZ (transform.position, WaypointNext ()) > brakeThreshold) {

			float fact_speed = cruiseSpeed + additionalSpeed;
			// Uses full 3D distance; a follower that lags behind switches to speedMax, overriding
			// any network correction.
			if (leader != null && Vector3.Distance(transform.position, leader.transform.position) > chaseDistance ) {
				fact_speed = speedMax;
			}
			
			MoveTo (WaypointNext (), fact_speed, timepart);
		
		} else {
			
			// No torque is applied on this call; WaypointReached only advances pathStep, and the
			// next call steers toward the new waypoint.
			WaypointReached ();
		
		}
		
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
			// Because fortifyReached then stays true, every later call lands here and queues
			// another DisablePhysics; its CancelInvoke clears the extras.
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
		foreach (WheelCollider col in left) {
			col.gameObject.SetActive(false);
		}
		foreach (WheelCollider col in right) {
			col.gameObject.SetActive(false);
		}
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		// Freezes position and tilt so the parked body stays put without wheels or gravity; Y
		// rotation stays free.
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePosition;
		gameObject.name += "_nophysics";
		physicsDisabled = true;

		FinalStop ();
	}			

	
	protected void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart)
	{
		bool leftWorks = false;
		bool rightWorks = false;
		
		// Если не приехал досюда
		if (VectorExtensions.Distance2DXZ(transform.position, waypoint) > brakeThreshold)
		{
			Vector3 dir = (waypoint - transform.position).normalized;
			Quaternion look = Quaternion.LookRotation(dir);
			
			float currentY = transform.eulerAngles.y;
			float lookY = look.eulerAngles.y;
			
			// Signed heading error in (-180, 180] degrees; positive means the target lies
			// clockwise seen from above.
			float dy = Mathf.DeltaAngle(currentY, lookY);

			float steerSign = 0f;
			if (Mathf.Abs(dy) > MAX_COURSE_ANGLE_ERROR) steerSign = Mathf.Sign(dy);
			
			
			float desiredSpeed = maximumSpeed;
			float fact_steerTorqueSpeed = steerTorqueSpeed;
			
			// Если превысили скорость - отпускаем
			if (out_speed >= desiredSpeed) {
				// No brake is applied here, so the track coasts.
				fact_steerTorqueSpeed = 0f;
			}
			
			
			// Поправляем курс
			if (steerSign > 0.0f)
			{
				// Левой гусеницей едем, правой останавливаем
				leftWorks = TrackCommand(left, fact_steerTorqueSpeed, 0f);
				// Driving the left track while braking the right turns the hull toward positive
				// dy.
				rightWorks = TrackCommand(right, 0f, brakeTorque);
				
				if (debugLogThisVehicle) {
					if (GetComponent<Rigidbody>().velocity.magnitude < 1.0f) {
						Debug.Log ("TankVehicle on " + name + " [" + id + "] turning left with no effect!");
					}
				}
			}
			else if (steerSign < 0.0f)
			{
				// Правой гусеницей едем, левой останавливаем
				leftWorks = TrackCommand(left, 0f, brakeTorque);
				rightWorks = TrackCommand(right, fact_steerTorqueSpeed, 0f);
				
				if (debugLogThisVehicle) {
					if (GetComponent<Rigidbody>().velocity.magnitude < 1.0f) {
						Debug.Log ("TankVehicle on " + name + " [" + id + "] turning right with no effect!");
					}
				}
			}
			else
			{
				// Едем обеими гусеницами, сохраняя направление
				leftWorks = TrackCommand(left, fact_steerTorqueSpeed, 0f);
				rightWorks = TrackCommand(right, fact_steerTorqueSpeed, 0f);
			}

		}
		else
		{
			// Уже приехали - притормаживаем
			leftWorks = TrackCommand(left, 0f, brakeTorque);
			rightWorks = TrackCommand(right, 0f, brakeTorque);
		}
		
		// With no wheel of either track grounded the push is along world down; otherwise it
		// follows the hull's own down axis.
		if (!leftWorks && !rightWorks)
		{
			GetComponent<Rigidbody>().AddForce(-Vector3.up * downforce);
		}
		else
		{
			GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		}
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;

	}
	
	protected void Stop()
	{
		bool leftWorks = TrackCommand(left, 0f, brakeTorque);
		bool rightWorks = TrackCommand(right, 0f, brakeTorque);
		if (!leftWorks && !rightWorks)
		{
			GetComponent<Rigidbody>().AddForce(-Vector3.up * downforce);
		}
		else
		{
			GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce);
		}
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}
	
	bool TrackCommand(WheelCollider[] track, float motor, float brake)
	{
		bool isGrounded = false;
		for (int i=0, n=track.Length; i<n; i++)
		{
			WheelCollider col = track[i];
			// Torque is written only when it changes.
			if (col.motorTorque != motor) col.motorTorque = motor;
			if (col.brakeTorque != brake) col.brakeTorque = brake;
			// True if any wheel of the track touches ground; an empty array gives false.
			isGrounded = isGrounded || col.isGrounded;
		}
		return isGrounded;
	}
}
