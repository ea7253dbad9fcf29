/*
 * Spawns Pointer arrows for players who damage or threaten the local helicopter, keeping one arrow
 * per source in each dictionary. A repeated event for the same source renews the arrow's lifetime
 * instead of spawning another. Helicopter add and delete events are subscribed in Awake. Shooting
 * and damage events are subscribed only while enabled, and adding or deleting the helicopter also
 * subscribes or unsubscribes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pointers : MonoBehaviour
{
    [SerializeField]
    private Pointer PointerPrefab;
    [SerializeField]
    private Transform PointersRoot;

    /// <summary>
    /// Damage and warning arrows are kept apart, so one shooter can have both.
    /// </summary>
    private Dictionary<Transform, Pointer> DamagePointers = new Dictionary<Transform, Pointer>();
    private Dictionary<Transform, Pointer> WarningPointers = new Dictionary<Transform, Pointer>();

    private PhotonLocalHelicopter PhotonLocalHelicopter;
    [SerializeField]
    private float DamagePointerLifeTime = 3;
    [SerializeField]
    private float WarningPointerLifeTime = 5;

    [SerializeField]
    private float MaxWarningDistance = 5000;
    [SerializeField]
    private float MaxWarningRadius = 30;

    private void ShowDamagePointer(Transform source)
    {
        // Damage arrows are red and placed above warnings.
        ShowPointer(source, Color.red, DamagePointerLifeTime, DamagePointers, true);
    }

    private void ShowWarningPointer(Transform source)
    {
        ShowPointer(source, Color.white, WarningPointerLifeTime, WarningPointers);
    }

    private void ShowWarningPointer(Transform source, Vector3 direction)
    {
        Vector3 sourcePosition = source.position;
        Vector3 targetPosition = PhotonLocalHelicopter.transform.position;
        Vector3 shooterToTargetRay = targetPosition - sourcePosition;
        float distanceBetween = shooterToTargetRay.magnitude;
        // A directional shot warns only if it is within range and would pass near the helicopter.
        if (distanceBetween < MaxWarningDistance)
        {
            float angle = Vector3.Angle(direction, shooterToTargetRay);
            if (angle < 30)
            {
                float tg = Mathf.Tan(angle * Mathf.Deg2Rad);
                // Miss distance at the helicopter; at 1000 units, 1 degree gives about 17.5 (warns
                // under the default 30), and 2 degrees gives about 34.9 (no warning).
                float warningRadius = distanceBetween * tg;
                if (warningRadius < MaxWarningRadius)
                {
                    ShowWarningPointer(source);
                }
            }
        }
    }

    private void ShowPointer(Transform source, Color color, float lifeTime, Dictionary<Transform, Pointer> pointers, bool onTop = false)
    {
        Pointer pointer = null;
        bool hasPointer = pointers.TryGetValue(source, out pointer);
        // An entry can remain after its arrow is destroyed; the null check then spawns a
        // replacement.
        if (hasPointer && pointer != null)
        {
            pointer.Time = lifeTime;
        }
        else
        {
            pointer = PointerPrefab.Spawn(PointersRoot);
            pointer.SetTarget(source, color);
            pointer.Time = lifeTime;
            pointer.gameObject.SetActive(true);
            if (hasPointer)
            {
                pointers[source] = pointer;
            }
            else
            {
                pointers.Add(source, pointer);
            }

            if (onTop)
            {
                // The last sibling draws on top in UI order, and the first sibling draws
                // underneath.
                pointer.transform.SetAsLastSibling();
            }
            else
            {
                pointer.transform.SetAsFirstSibling();
            }
        }
    }

    private void OnPhotonLocalHelicopterAdded(PhotonLocalHelicopter photonLocalHelicopter)
    {
        PhotonLocalHelicopter = photonLocalHelicopter;
        // Subscribes to shooting and damage events once a helicopter exists.
        OnEnable();
    }

    private void OnPhotonLocalHelicopterWasDeleted()
    {
        OnDisable();
        PhotonLocalHelicopter = null;
    }

    private void OnPlayerWasDamaged(Transform shooter)
    {
        ShowDamagePointer(shooter);
    }

    private void OnShootingWasStarted(BattlefieldNotificationCenter.ShootingData data)
    {
        if (PhotonLocalHelicopter == null) return;
        var heli = PhotonLocalHelicopter.transform;
        // Ignores the helicopter's own shots.
        if (heli != data.Shooter)
        {
            // A shot with a target warns only if that target is this helicopter; a shot with only
            // a direction goes through the distance and angle check.
            if (data.Target != null)
            {
                if (data.Target == heli)
                {
                    ShowWarningPointer(data.Shooter);
                }
            }
            else
            if (data.Direction != null)
            {
                ShowWarningPointer(data.Shooter, data.Direction.Value);
            }
        }
    }

    private void Awake()
    {
        BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasAdded.AddListener(OnPhotonLocalHelicopterAdded);
        BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasDeleted.AddListener(OnPhotonLocalHelicopterWasDeleted);
    }

    private void OnEnable()
    {
        if (BattlefieldNotificationCenter.Instance != null)
        {
            BattlefieldNotificationCenter.Instance.ShootingWasStarted.AddListener(OnShootingWasStarted);
            BattlefieldNotificationCenter.Instance.PlayerWasDamaged.AddListener(OnPlayerWasDamaged);
        }
    }

    private void OnDisable()
    {
        if (BattlefieldNotificationCenter.Instance != null)
        {
            BattlefieldNotificationCenter.Instance.ShootingWasStarted.RemoveListener(OnShootingWasStarted);
            BattlefieldNotificationCenter.Instance.PlayerWasDamaged.RemoveListener(OnPlayerWasDamaged);
        }
    }

    private void OnDestroy()
    {
        // Removes the shooting and damage listeners before removing the helicopter listeners.
        OnDisable();
        if (BattlefieldNotificationCenter.Instance != null)
        {
            BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasAdded.RemoveListener(OnPhotonLocalHelicopterAdded);
            BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasDeleted.RemoveListener(OnPhotonLocalHelicopterWasDeleted);
        }
    }
}
