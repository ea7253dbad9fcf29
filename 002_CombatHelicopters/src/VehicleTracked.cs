using System;
using UnityEngine;
using CombatHelicopters.Common;

/// <summary>
/// Гусеничная техника, движется за счет крутящих моментов колес
/// </summary>
[Beebyte.Obfuscator.SkipRenameAttribute]

public abstract class VehicleTracked: VehicleFightingBase
{
	#region SETTINGS
	/// <summary>
	/// Heading error in degrees above which MoveTo brakes one track to turn. Within it both tracks
	/// drive equally.
	/// </summary>
	protected float MAX_COURSE_ANGLE_ERROR = 3.0f;

	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Скорость догоняния")]
	public float speedMax = 12f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Скорость походная")]
	public float cruiseSpeed = 8f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Расстояние до следующей машины в колонне")]
	public float chaseDistance = 30f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Расстояние до начала поворота")]
	public float brakeThreshold = 4f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Скорость кручения колес")]
	public float steerTorqueSpeed = 10f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Скорость торможения колес")]
	public float brakeTorque = 10f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Минимальный угол коррекции направления")]
	public float angleMaxError = 5f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Прижимная сила")]
	public float downforce = 300f;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Радиус поиска точки укрепления на точке")]
	public float fortifyRange = 50f;

	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Левые колеса")]
	[Header("ГУСЕНИЧНАЯ ТЕХНИКА ЧЕРЕЗ КОЛАЙДЕРЫ КОЛЕС")]
	public WheelCollider[] left;
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Правые колеса")]
	public WheelCollider[] right;

	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Головной объект эффектов пыли при езде (УСТАРЕЛО)")]
	public Transform dustRoot;

	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("Головной объект эффектов при езде")]
	public VehicleGroundEffects GroundEffects;

	/// <summary>
	/// System
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	[Header("СИСТЕМНЫЕ ЗНАЧЕНИЯ")]
	public float out_speed;

	private float additionalSpeed;
	protected bool physicsDisabled;
	#endregion

	#region PROPERTIES
	protected override float GetSpeedMax()
	{
		return speedMax;
	}

	public override bool IsFortifiedAndStoped()
	{
		return (state == VehicleStatus.Fortified && physicsDisabled);
	}
	#endregion

	#region METHODS
	protected override void FindFortifyPosition()
	{
		bool fortifyOnlyRoads = false;

		//в этом префабе обочин нет
		if (name.StartsWith("M-48A3") ||
			name.StartsWith("T-55") ||
			name.StartsWith("T-62") ||
			name.StartsWith("T-72") ||
			name.StartsWith("M1 Abrams") ||
			name.StartsWith("T-80BV") ||
			name.StartsWith("M1A2"))
			fortifyOnlyRoads = true;

		// The search is limited to fortifyRange around the current position. The listed prefixes
		// restrict the search to roads only.
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, fortifyRange, (EnhancedNationTeam)team, fortifyOnlyRoads);
		ReportFortifyPosition();
	}

	/// <summary>
	/// Awake only fills GroundEffects when the inspector field is empty. Once it is found, dustRoot
	/// is dropped so the old and new effects are never toggled together.
	/// </summary>
	protected virtual void Awake()
	{
		//если новый компонент не указан, попробовать найти в дочерних объектах - упрощает заполнение
		if (GroundEffects == null)
		{
			GroundEffects = GetComponentInChildren<VehicleGroundEffects>();

			//если есть новый компонент, старый обязательно отключить
			if (GroundEffects != null)
				dustRoot = null;
		}
	}

	protected void CheckToggleGroundEffects()
	{
		// Effects turn on above 2 units/s. out_speed is only refreshed by MoveTo and Stop, so this
		// reads the last value one of them stored.
		ToggleGroundEffects(out_speed > 2f);
	}

	/// <summary>
	/// Включить/выключить эффекты езды по земле / пыль из под колош
	/// </summary>
	protected void ToggleGroundEffects(bool enable)
	{
		//for compatibility
		if (dustRoot != null)
			dustRoot.gameObject.SetActive(enable);

		//use new effects component
		if (GroundEffects != null)
			GroundEffects.SetEffectsEnabled(enable);
	}

	/// <summary>
	/// The offset is about 0.29 of cruise speed: with cruiseSpeed 8 that gives +2.29 forward or
	/// −2.29 backward.
	/// </summary>
	protected override void MaxAdditionalSpeed(bool forward)
	{
		//если идем вперед - около трети крейсерской
		if (forward)
			additionalSpeed = cruiseSpeed / 3.5f;
		else
			additionalSpeed = -cruiseSpeed / 3.5f;
	}

	protected override void AdjustAdditionalSpeed(float desiredTime)
	{
		// This is the speed needed to reach the next waypoint in desiredTime. For example, 60 m in
		// 5 s gives 12, minus cruise 8 is +4. That is then capped to ±cruiseSpeed/3, so it becomes
		// +2.67.
		float needSpeed = VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / desiredTime;
		additionalSpeed = needSpeed - cruiseSpeed;

		if (Mathf.Abs(additionalSpeed) > (cruiseSpeed / 3f))
			additionalSpeed = Mathf.Sign(additionalSpeed) * cruiseSpeed / 3f;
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

			// A follower that falls more than chaseDistance behind its leader ignores the offset
			// and runs at speedMax. This check uses full 3D distance, unlike the XZ waypoint
			// check.
			if (leader != null)
				if (Vector3.Distance(transform.position, leader.transform.position) > chaseDistance)
					targetSpeed = speedMax;

			MoveTo(WaypointNext(), targetSpeed, timepart);
		}
		else
			WaypointReached();  //проверки внутри метода, вызывать его постоянно тут не будем
	}

	protected void DoFortify(float timepart)
	{
		if (obstacleAhead)
		{
			Stop(); // Hit something in front
			return;
		}

		// A zero fortifyPosition is treated as "no spot found": the vehicle just brakes in place.
		if (fortifyPosition == Vector3.zero)
		{
			Stop();
			return;
		}

		if (!fortifyReached && VectorExtensions.Distance2DXZ(transform.position, NextFortifyPosition()) > brakeThreshold)
		{
			float tempSpeed = speedRatio * cruiseSpeed;
			MoveTo(NextFortifyPosition(), tempSpeed, timepart);
		}
		else if (ParkingReached()) // We have arrived, so stop!
		{
			Stop();
			// Physics is frozen 5 s after parking so the vehicle can settle under brakes first.
			Invoke("DisablePhysics", 5f);
		}
	}

	/// <summary>
	/// Отключить физику - статы юниту фиксированные периодически присылаются с сервера, используем Rigibody только для определения столкновений с препятствиями
	/// </summary>
	protected void DisablePhysics()
	{
		// While still moving faster than 1 unit/s, the shutdown retries every 2 s until the
		// vehicle slows.
		if (out_speed > 1f)
		{
			//если еще едем, отложить
			Invoke("DisablePhysics", 2f);
			return;
		}

		//прямой вызов, отмена двойных
		CancelInvoke("DisablePhysics");

		//отключить колеса (их коллайдеры) во избежание столновений
		foreach (WheelCollider wheel in left)
			wheel.gameObject.SetActive(false);
		
		foreach (WheelCollider wheel in right)
			wheel.gameObject.SetActive(false);

		//отменить гравитацию, наложить все констрейнты)
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition | 
												RigidbodyConstraints.FreezeRotation;

		//переименовать, чтобы не отменить при подъезжании через проверку двойного присвоения
		gameObject.name = gameObject.name + "_nophysics";
		// IsFortifiedAndStoped only reports true after this point, not merely on reaching the
		// spot.
		physicsDisabled = true;

		//теперь авторитетным источником являются только периодические сообщения от сервера
		FinalStop();
	}

	/// <summary>
	/// Движение к точке: поворот за счет торможения одной из гусениц
	/// </summary>
	protected void MoveTo(Vector3 waypoint, float maximumSpeed, float timepart)
    {
        bool leftTrackGrounded = false;
        bool rightTrackGrounded = false;

		//выбор колес
		if (VectorExtensions.Distance2DXZ(transform.position, waypoint) > brakeThreshold)
		{
			Quaternion lookRotation = Quaternion.LookRotation((waypoint - transform.position).normalized);
			// A positive DeltaAngle means the target lies clockwise, to the right, in Unity's y
			// rotation.
			float headingError = Mathf.DeltaAngle(transform.eulerAngles.y, lookRotation.eulerAngles.y);
			float turnDirection = 0.0f;

			//коррекция курса, если он сильно отклонился
			if (Mathf.Abs(headingError) > MAX_COURSE_ANGLE_ERROR)
			{
				// Only the sign is kept: steering is bang-bang, either full turn or straight,
				// never proportional.
				turnDirection = Mathf.Sign(headingError);
			}

			float tempSpeedMax = maximumSpeed;

			float rotationSpeed = steerTorqueSpeed;
			// At or above the speed cap, motor torque is zeroed so the vehicle coasts. Brakes stay
			// off unless the vehicle is turning.
			if (out_speed >= tempSpeedMax)
				rotationSpeed = 0f;

			//поворотный момент укладываем в скорость колес
			if (turnDirection > 0.0f) // цель справа
			{
				// Turning right drives the left track and brakes the right one.
				leftTrackGrounded = TrackCommand(left, rotationSpeed, 0f);
				rightTrackGrounded = TrackCommand(right, 0f, brakeTorque);
                if (debugLogThisVehicle && GetComponent<Rigidbody>().velocity.magnitude < 1.0f)
                    Debug.Log("TankVehicle on " + name + " [" + id + "] turning left with no effect!");
            }
            else
                if (turnDirection < 0.0f)
			{
				leftTrackGrounded = TrackCommand(left, 0f, brakeTorque);
				rightTrackGrounded = TrackCommand(right, rotationSpeed, 0f);
                if (debugLogThisVehicle && GetComponent<Rigidbody>().velocity.magnitude < 1.0f)
                    Debug.Log("TankVehicle on " + name + " [" + id + "] turning right with no effect!");
            }
            else
			{
				leftTrackGrounded = TrackCommand(left, rotationSpeed, 0f);
				rightTrackGrounded = TrackCommand(right, rotationSpeed, 0f);
			}
		}
		else
		{
			leftTrackGrounded = TrackCommand(left, 0f, brakeTorque);
			rightTrackGrounded = TrackCommand(right, 0f, brakeTorque);
		}

		//в случае повреждения колес - прижимная сила не даст упасть на бок, но элемента игровой реалистичности добавит
		if (!leftTrackGrounded && !rightTrackGrounded)
			GetComponent<Rigidbody>().AddForce(-Vector3.up * downforce, ForceMode.Force);
		else
			GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce, ForceMode.Force);

		//скорость для дыма выхлопа
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
    }

    /// <summary>
    /// Торможение обеими гусеницами
    /// </summary>
    protected void Stop()
	{
		//тормозим
		bool leftTrackGrounded = TrackCommand(left, 0f, brakeTorque);
		bool rightTrackGrounded = TrackCommand(right, 0f, brakeTorque);

		//в случае повреждения колес или отсутствия прижима - объект будет падать под действием гравитации
		if (!leftTrackGrounded && !rightTrackGrounded)
			GetComponent<Rigidbody>().AddForce(-Vector3.up * downforce, ForceMode.Force);
		else
			GetComponent<Rigidbody>().AddRelativeForce(-Vector3.up * downforce, ForceMode.Force);

		//скорость для дыма выхлопа
		out_speed = GetComponent<Rigidbody>().velocity.magnitude;
	}

	/// <summary>
	/// Команда на разворот/движение/тормоз гусеничного трака/гусеницы
	/// </summary>
	private bool TrackCommand(WheelCollider[] track, float motor, float brake)
    {
        // Returns true if any wheel of the track touches ground. An empty array returns false.
        bool result = false;
        int index = 0;
        int count = track.Length;

        for (; index < count; index++)
		{
			WheelCollider coll = track[index];

			// Torque is only written when it changes, avoiding redundant collider updates each
			// physics step.
			if (coll.motorTorque != motor)
				coll.motorTorque = motor;

			if (coll.brakeTorque != brake)
				coll.brakeTorque = brake;

			result |= coll.isGrounded;
		}

		return result;
	}
	#endregion
}
