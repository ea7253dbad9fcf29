/*
 * Shows on-screen direction pointers for the local helicopter: a red one toward whoever damaged
 * the player, and a white one toward a shooter whose fire is aimed at it or passes close to it.
 * The shooting and damage handlers are subscribed only while the component is enabled and a local
 * helicopter has been announced. Awake and OnDestroy manage the add and delete events that switch
 * those handlers on and off. Each pointer is kept per source transform in one of two dictionaries,
 * so a repeated event refreshes its lifetime instead of spawning another.
 */
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Maps;
using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.WorldCommon.UI.Combat
{
	public class Pointers : MonoBehaviour
	{
		[SerializeField] private Pointer PointerPrefab;
		[SerializeField] private Transform PointersRoot;
		[SerializeField] private float DamagePointerLifeTime = 3f;
		[SerializeField] private float WarningPointerLifeTime = 5f;
		/// <summary>
		/// Shots that start this far or farther from the local helicopter never raise a warning, in
		/// world units.
		/// </summary>
		[SerializeField] private float MaxWarningDistance = 5000f;
		/// <summary>
		/// Largest allowed sideways offset of the line of fire at the helicopter's range; it is
		/// used by the distance-times-tangent check in ShowWarningPointer.
		/// </summary>
		[SerializeField] private float MaxWarningRadius = 30f;

		/// <summary>
		/// Keyed by the shooter's transform. A stored pointer may since have been destroyed, which
		/// ShowPointer detects and replaces.
		/// </summary>
		private readonly Dictionary<Transform, Pointer> _damagePointers = new Dictionary<Transform, Pointer>();
		private readonly Dictionary<Transform, Pointer> _warningPointers = new Dictionary<Transform, Pointer>();
		private PhotonLocalHelicopter _photonLocalHelicopter;

		private void Awake()
		{
			BattlefieldNotificationCenter.PhotonLocalHelicopterWasAdded += OnPhotonLocalHelicopterAdded;
			BattlefieldNotificationCenter.PhotonLocalHelicopterWasDeleted += OnPhotonLocalHelicopterWasDeleted;
		}

		private void OnEnable()
		{
			// Removing the handlers first keeps them from being added twice, because this also
			// runs from OnPhotonLocalHelicopterAdded while the component is already enabled.
			OnDisable();
			BattlefieldNotificationCenter.ShootingWasStarted += OnShootingWasStarted;
			BattlefieldNotificationCenter.PlayerWasDamaged += OnPlayerWasDamaged;
		}

		private void OnDisable()
		{
			BattlefieldNotificationCenter.ShootingWasStarted -= OnShootingWasStarted;
			BattlefieldNotificationCenter.PlayerWasDamaged -= OnPlayerWasDamaged;
		}

		private void OnDestroy()
		{
			// Unsubscribes the shooting and damage handlers as well as the helicopter events,
			// since the component may be destroyed while still enabled.
			OnDisable();
			BattlefieldNotificationCenter.PhotonLocalHelicopterWasAdded -= OnPhotonLocalHelicopterAdded;
			BattlefieldNotificationCenter.PhotonLocalHelicopterWasDeleted -= OnPhotonLocalHelicopterWasDeleted;
		}

		private void ShowDamagePointer(Transform source)
		{
			ShowPointer(source, Color.red, DamagePointerLifeTime, _damagePointers, true);
		}

		private void ShowWarningPointer(Transform source)
		{
			ShowPointer(source, Color.white, WarningPointerLifeTime, _warningPointers);
		}

		private void ShowWarningPointer(Transform source, Vector3 direction)
		{
			var position = source.position;
			var forFire = _photonLocalHelicopter.transform.position - position;
			var distance = forFire.magnitude;
			if (distance < MaxWarningDistance)
			{
				// Warns only when three things hold: the shot starts within MaxWarningDistance, it
				// points within 30 degrees of the helicopter, and distance times tan(angle), the
				// sideways miss at that range, stays under MaxWarningRadius. Example with the
				// defaults: at 1000 units, 1 degree gives about 17.5 and warns, while 2 degrees
				// gives about 34.9 and does not.
				var angle = Vector3.Angle(direction, forFire);
				if (angle < 30)
				{
					var tangens = Mathf.Tan(angle * Mathf.Deg2Rad);
					if (distance * tangens < MaxWarningRadius)
						ShowWarningPointer(source);
				}
			}
		}

		private void ShowPointer(Transform source, Color color, float lifeTime, IDictionary<Transform, Pointer> pointers, bool onTop = false)
		{
			var exist = pointers.TryGetValue(source, out var pointer);
			// Unity's bool check treats a destroyed pointer as missing, so a stale entry falls
			// through and is overwritten below instead of being added again.
			if (exist && pointer)
			{
				pointer.Time = lifeTime;
				return;
			}
			pointer = PointerPrefab.Spawn(in PointersRoot);
			pointer.SetTarget(source, color);
			pointer.Time = lifeTime;
			pointer.gameObject.SetActive(true);
			if (exist)
				pointers[source] = pointer;
			else
				pointers.Add(source, pointer);
			// Damage pointers go last among the siblings so they draw over warning pointers, which
			// go first.
			if (onTop)
				pointer.transform.SetAsLastSibling();
			else
				pointer.transform.SetAsFirstSibling();
		}

		private void OnPhotonLocalHelicopterAdded(PhotonLocalHelicopter photonLocalHelicopter)
		{
			_photonLocalHelicopter = photonLocalHelicopter;
			// Subscribing to shooting and damage waits until there is a helicopter to measure
			// shots against.
			OnEnable();
		}

		private void OnPhotonLocalHelicopterWasDeleted()
		{
			// Handlers are removed before the reference is cleared, so no shooting event can reach
			// ShowWarningPointer without a helicopter.
			OnDisable();
			_photonLocalHelicopter = null;
		}

		private void OnPlayerWasDamaged(Transform shooter)
		{
			ShowDamagePointer(shooter);
		}

		private void OnShootingWasStarted(ShootingData data)
		{
			if (_photonLocalHelicopter == null) return;
			var myTransform = _photonLocalHelicopter.transform;
			// A shot fired by this helicopter never warns it.
			if (myTransform == data.Shooter) return;
			
			// A targeted shot warns only when its target is this helicopter. An untargeted shot is
			// judged by its direction, and a shot with neither target nor direction is ignored.
			if (null != data.Target) {
				if (data.Target == myTransform)
					ShowWarningPointer(data.Shooter);
			} else if (data.Direction != null)
				ShowWarningPointer(data.Shooter, data.Direction.Value);
		}
	}
}
