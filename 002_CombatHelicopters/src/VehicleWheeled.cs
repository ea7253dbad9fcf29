/*
 * Drives a wheeled vehicle toward a point by setting motor and brake torque on the motor wheels
 * and steering angle on the steer wheels. Move follows the route and DoFortify heads for the
 * fortify point; each stops on an obstacle and otherwise calls MoveTo. MoveTo and Stop both push
 * the body down and refresh out_speed, which CheckToggleDust and DisablePhysics read. Once parking
 * is reached, DoFortify schedules DisablePhysics, which waits until the vehicle is nearly still,
 * then freezes it and sets physicsDisabled. additionalSpeed, set by MaxAdditionalSpeed or
 * AdjustAdditionalSpeed, is added to cruiseSpeed in Move.
 */
using UnityEngine;
using CombatHelicopters.Common;

/// <summary>
/// Колесная техника, движется за счет крутящих моментов моторных колес и поворота рулевых колес
/// </summary>
public abstract class VehicleWheeled: VehicleFightingBase
{
    #region SETTINGS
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

	[Header("Поворотные колеса")]
	[Header("КОЛЕСНАЯ ТЕХНИКА")]
	public WheelCollider[] steerWheels;
	[Header("Моторные колеса")]
	public WheelCollider[] motorWheels;

	[Header("Головной объект эффектов пыли при езде")]
	public Transform dustRoot;

	[Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")]
	public float out_speed;

	/// <summary>
	/// Offset added to cruiseSpeed in Move: ±cruiseSpeed/3 from MaxAdditionalSpeed, at most
	/// ±cruiseSpeed/2 from AdjustAdditionalSpeed.
	/// </summary>
	private float additionalSpeed;
	/// <summary>
	/// Current wheel angle, kept between calls so MoveTo can ease it toward the target angle
	/// instead of snapping.
	/// </summary>
	private float steer;
	protected bool physicsDisabled;
	#endregion

	#region PROPERTIES
	protected override float GetSpeedMax()
	{
		return speedMax;
	}

	/// <summary>
	/// True only after DisablePhysics has fully run while the state is Fortified.
	/// </summary>
	public override bool IsFortifiedAndStoped()
	{
		return (state == VehicleStatus.Fortified && physicsDisabled);
	}
	#endregion

    #region METHODS
    protected override void FindFortifyPosition()
	{
		// The last argument, false, means the fortify search is not restricted to roads.
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, fortifyRange, (EnhancedNationTeam)team, false);
		ReportFortifyPosition();
	}

	protected void CheckToggleDust()
	{
		//включение эффектов пыли из под колес
		if (out_speed > 2f) 
			ToggleDust(true);
		else
			ToggleDust(false);
	}

	/// <summary>
	/// Reactivates dustRoot if it is inactive, then switches emission on the root and its direct
	/// children only; deeper descendants keep their emission unchanged.
	/// </summary>
	private void ToggleDust(bool enable)
	{
		if (dustRoot != null)
		{
			if (!dustRoot.gameObject.activeSelf)
				dustRoot.gameObject.SetActive(true);

			//сам объект
			foreach (ParticleSystem particle in dustRoot.GetComponents<ParticleSystem>())
				particle.enableEmission = enable;

			//его непосредственные дочерние
			foreach (Transform child in dustRoot)
				foreach (ParticleSystem particle in child.GetComponents<ParticleSystem>())
					particle.enableEmission = enable;
		}
	}

	/// <summary>
	/// With cruiseSpeed 8 this gives ±2.67.
	/// </summary>
	protected override void MaxAdditionalSpeed(bool forward)
	{
		//если идем вперед - около трети крейсерской
		if (forward)
			additionalSpeed = cruiseSpeed / 3f;
		else
			additionalSpeed = -cruiseSpeed / 3f;
	}

	protected override void AdjustAdditionalSpeed(float desiredTime)
	{
		// Speed needed to cover the flat distance to the next waypoint in desiredTime, e.g. 60 / 4
		// = 15.
		float needSpeed = VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / desiredTime;
		additionalSpeed = needSpeed - cruiseSpeed;

		// Caps the offset at half cruise speed: with cruiseSpeed 8 and needSpeed 15, the offset 7
		// becomes 4, so the target speed is 12.
		if (Mathf.Abs(additionalSpeed) > (cruiseSpeed / 2f))
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 2f;
	}

	/// <summary>
	/// Перемещение по пути
	/// </summary>
	protected void Move(float timepart)
	{
		if (obstacleAhead)
		{
			Stop(); // Hit something in front
			return;
		}

		//если не доехали до точки назначения
		if (VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) > brakeThreshold)
		{
			float targetSpeed = cruiseSpeed + additionalSpeed;

			// A follower that falls more than chaseDistance behind its leader drives at speedMax
			// instead.
			if (leader != null)
				if (Vector3.Distance(transform.position, leader.transform.position) > chaseDistance)
					targetSpeed = speedMax;

			MoveTo(WaypointNext(), targetSpeed, timepart);
		}
		else
			WaypointReached();  //проверки внутри метода, вызывать его постоянно тут не будем
	}

	protected void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart)
	{
		//выбор колес
		if (VectorExtensions.Distance2DXZ(transform.position, waypoint) > brakeThreshold)
		{
			Quaternion lookRotation = Quaternion.LookRotation((waypoint - transform.position).normalized);
			// Signed heading error clamped to ±maxSteer; heading 350 with the target at 20 gives
			// +30.
			float targetSteer = Mathf.Clamp(Mathf.DeltaAngle(transform.eulerAngles.y, lookRotation.eulerAngles.y), -maxSteer, maxSteer);

			//плавный поворот колес к нужному углу
			float coefSteer = Time.fixedDeltaTime * steerRotateSpeed;
			// With steerRotateSpeed 45 and a fixed step of 0.02 s, the wheels turn at most 0.9
			// degrees per call.
			steer = Mathf.MoveTowards(steer, targetSteer, coefSteer);

			float tempSpeedMax = maximumSpeed;

			float rotationSpeed = steerTorqueSpeed;
			// maximumSpeed acts only as a threshold: at or above it the motor torque drops to zero
			// and the vehicle coasts. A turn sharper than maxSteer/3 (20 degrees by default) still
			// gets steerTorqueRotation.
			if (out_speed >= tempSpeedMax)
				rotationSpeed = 0f;

			//приостановка разгона во время поворота
			if (Mathf.Abs(targetSteer) > maxSteer / 3)
				rotationSpeed = steerTorqueRotation;

			//теперь присвоить значения векторам колес
			foreach (WheelCollider wheel in motorWheels)
			{
				wheel.motorTorque = rotationSpeed;
				// The brake has to be released here, because Stop and the branch below leave
				// brakeTorque set.
				wheel.brakeTorque = 0f;
			}

			foreach (WheelCollider wheel in steerWheels)
			{
				wheel.steerAngle = steer;
			}
		}
		else
		{
			// Inside brakeThreshold, the wheels are centred and the brakes applied.
			foreach (WheelCollider wheel in steerWheels)
				wheel.steerAngle = 0f;

			foreach (WheelCollider wheel in motorWheels)
			{
				wheel.motorTorque = 0;
				wheel.brakeTorque = brakeTorque;
			}
		}

		// The force is relative to the body, so it presses along the vehicle's own down axis.
		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce, ForceMode.Force);

		//позаимствовал из ресурса, скорость для дыма выхлопа
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	/// <summary>
	/// Торможение
	/// </summary>
	protected void Stop()
	{
		foreach (WheelCollider wheel in steerWheels)
			wheel.steerAngle = 0f;

		foreach (WheelCollider wheel in motorWheels)
		{
			wheel.motorTorque = 0;
			wheel.brakeTorque = brakeTorque;
		}

		GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce, ForceMode.Force);

		//позаимствовал из ресурса, скорость для дыма выхлопа
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	protected void DoFortify(float timepart)
	{
		if (obstacleAhead)
		{
			Stop(); // Hit something in front
			return;
		}
		
		// A zero fortify position is treated as "none found", so the vehicle just holds still.
		if (fortifyPosition == Vector3.zero)
		{
			Stop();
			return;
		}

		if (!fortifyReached && VectorExtensions.Distance2DXZ(transform.position, NextFortifyPosition()) > brakeThreshold)
		{
			// The approach speed is cruise speed scaled by speedRatio; additionalSpeed is not used
			// here.
			float tempSpeed = speedRatio * cruiseSpeed;
			MoveTo(NextFortifyPosition(), tempSpeed, timepart);
		}
		else if (ParkingReached()) // We have arrived, so stop!
		{
			Stop();
			// This is scheduled on every call while parked; DisablePhysics cancels the extra
			// pending calls once it succeeds.
			Invoke("DisablePhysics", 5f);
		}
	}

	protected void DisablePhysics()
	{
		// Retries every 2 s until the speed from the last MoveTo or Stop drops to 1 or below.
		if (out_speed > 1f)
		{
			//если еще едем, отложить
			Invoke("DisablePhysics", 2f);
			return;
		}

		//прямой вызов, отмена двойных
		CancelInvoke("DisablePhysics");

		//отключить колеса (их коллайдеры) во избежание столновений
		foreach (WheelCollider wheel in steerWheels)
			wheel.gameObject.SetActive(false);

		foreach (WheelCollider wheel in motorWheels)
			wheel.gameObject.SetActive(false);

		//отменить гравитацию, наложить все констрейнты)
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		// Gravity off, velocity zeroed and all constraints frozen, so the body stays exactly where
		// it parked.
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition | 
												RigidbodyConstraints.FreezeRotation;
														
        //переименовать, чтобы не отменить при подъезжании через проверку двойного присвоения
        gameObject.name = gameObject.name + "_nophysics";
		// Read by IsFortifiedAndStoped.
		physicsDisabled = true;
	}
	#endregion
}
