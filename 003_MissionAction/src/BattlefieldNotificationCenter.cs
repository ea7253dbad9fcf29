/*
 * Central hub of battlefield events: each field is a UnityEvent that other code can subscribe to
 * and invoke through the static Instance, so senders and listeners never reference each other
 * directly. Instance is set when this component wakes and cleared when it is destroyed, so code
 * that reaches for it before Awake or after OnDestroy finds null. Shot notifications pass a
 * ShootingData payload taken from ShootingDataPool rather than allocating a new object for each
 * shot.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Events;

public class BattlefieldNotificationCenter : MonoBehaviour
{
	/// <summary>
	/// Each concrete, Serializable subclass fixes the generic UnityEvent's argument types so the
	/// event can be serialized and shown in the Inspector.
	/// </summary>
	[Serializable]
	public class TransformEvent : UnityEvent<Transform>
	{
	}

	[Serializable]
	public class WarriorWasChangedEvent : UnityEvent<WarriorController>
	{
	}

	[Serializable]
	public class TurretWasChangedEvent : UnityEvent<DynamicTurret>
	{
	}

	[Serializable]
	public class CargoChangedEvent : UnityEvent<CargoBehaviour>
	{
	}

	/// <summary>
	/// Carries the helicopter plus an integer argument alongside it.
	/// </summary>
	[Serializable]
	public class HelicopterEvent : UnityEvent<PhotonHelicopterBase, int>
	{
	}

	[Serializable]
	public class PhotonLocalHelicopterEvent : UnityEvent<PhotonLocalHelicopter>
	{
	}

	[Serializable]
	public class LandingZoneEvent : UnityEvent<LandingZone>
	{
	}

	[Serializable]
	public class VehicleEvent : UnityEvent<Vehicle>
	{
	}

	/// <summary>
	/// Not Serializable: it is only a runtime payload for ShootEvent.
	/// </summary>
	public class ShootingData
	{
		public Transform Shooter;

		/// <summary>
		/// Nullable, so "no direction given" stays distinct from a zero vector.
		/// </summary>
		public Vector3? Direction;

		public Transform Target;

		/// <summary>
		/// Clears all three fields so a reused instance carries nothing over from an earlier shot.
		/// </summary>
		public void Reset()
		{
			Shooter = null;
			Direction = null;
			Target = null;
		}
	}

	[Serializable]
	public class ShootEvent : UnityEvent<ShootingData>
	{
	}

	[Serializable]
	public class KillEvent : UnityEvent<int, KillerData>
	{
	}

	public static BattlefieldNotificationCenter Instance = null;

	public WarriorWasChangedEvent WarriorWasAdded = new WarriorWasChangedEvent();

	public WarriorWasChangedEvent WarriorWasDeleted = new WarriorWasChangedEvent();

	public WarriorWasChangedEvent WarriorWasPainted = new WarriorWasChangedEvent();

	public WarriorWasChangedEvent WarriorPaintRemoved = new WarriorWasChangedEvent();

	public TurretWasChangedEvent TurretWasAdded = new TurretWasChangedEvent();

	public TurretWasChangedEvent TurretWasDeleted = new TurretWasChangedEvent();

	public TurretWasChangedEvent TurretWasPainted = new TurretWasChangedEvent();

	public TurretWasChangedEvent TurretPaintRemoved = new TurretWasChangedEvent();

	public CargoChangedEvent CargoWasDeployed = new CargoChangedEvent();

	public CargoChangedEvent CargoWasUndeployed = new CargoChangedEvent();

	public HelicopterEvent HelicopterWasAdded = new HelicopterEvent();

	/// <summary>
	/// Unlike the other helicopter events, this one passes only a Transform.
	/// </summary>
	public TransformEvent HelicopterWasDeleted = new TransformEvent();

	public HelicopterEvent HelicopterWasShotdown = new HelicopterEvent();

	public HelicopterEvent HelicopterGoneRepairing = new HelicopterEvent();

	public HelicopterEvent HelicopterSentChatter = new HelicopterEvent();

	public PhotonLocalHelicopterEvent PhotonLocalHelicopterWasAdded = new PhotonLocalHelicopterEvent();

	/// <summary>
	/// Plain UnityEvent, so listeners receive no argument.
	/// </summary>
	public UnityEvent PhotonLocalHelicopterWasDeleted = new UnityEvent();

	public LandingZoneEvent LandingZoneWasAdded = new LandingZoneEvent();

	public LandingZoneEvent LandingZoneWasChanged = new LandingZoneEvent();

	public LandingZoneEvent LandingZoneWasDeleted = new LandingZoneEvent();

	public VehicleEvent VehicleWasAdded = new VehicleEvent();

	public VehicleEvent VehicleWasDeleted = new VehicleEvent();

	public VehicleEvent VehicleStateChanged = new VehicleEvent();

	public VehicleEvent VehicleWasPainted = new VehicleEvent();

	public VehicleEvent VehiclePaintExpired = new VehicleEvent();

	public VehicleEvent VehicleFinalStop = new VehicleEvent();

	/// <summary>
	/// The lambda is the factory the pool calls when it needs a fresh ShootingData.
	/// </summary>
	public ClassObjectPool<ShootingData> ShootingDataPool = new ClassObjectPool<ShootingData>(() => new ShootingData());

	public ShootEvent ShootingWasStarted = new ShootEvent();

	public TransformEvent PlayerWasDamaged = new TransformEvent();

	public KillEvent PlayerWasKilled = new KillEvent();

	private void Awake()
	{
		// If several centers wake, the last one to do so wins, and destroying any of them sets
		// Instance back to null.
		Instance = GetComponent<BattlefieldNotificationCenter>();
	}

	private void OnDestroy()
	{
		Instance = null;
	}
}
