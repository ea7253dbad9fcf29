/*
 * Moves the camera rig's local position along a fixed dolly direction each time its owner calls
 * CameraUpdate, adding Perlin-noise sway at low speed and shake after damage. In bump mode the
 * distance follows the zoom keys and is shortened when a linecast from the parent meets an
 * obstacle. With bump disabled, the rig stays around the offset captured by DisableBump. Damage
 * events from HitDetector raise a shake amount that Update decays over time, and both
 * RefreshPosition and CameraUpdate measure zoom limits from zoomMinDistance plus the camera's near
 * clip plane.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class CameraBump : MonoBehaviour
{
	[SkipRename]
    public float minDistance = 10.0f;
	[SkipRename]
    public float smooth = 10.0f;
	[SkipRename]
    public float ZoomMaxDistance = 25f;

    /// <summary>
    /// Written only in bump mode, so it keeps the last bumped offset while bump is disabled.
    /// </summary>
    public static Vector3 ActualCameraOffset = Vector3.zero;

    /// <summary>
    /// Downward offset applied to the linecast end point in CheckHit.
    /// </summary>
    float TestShift = 1.2f;
    float BumpedSmoothScale = 5f;

    float maxTranslationShake = 2.5f;
    float maxAngleRotation = 2.5f;
    float maxTranslationShakeFirstPerson = 6.0f;
    float maxAngleRotationFirstPerson = 6.0f;

    float maxWindShake = 0.5f;
    float maxWindShakeFirstPerson = 3.0f;
    float speedWhenWindStarts = 7f;
    float speedWhenFullWindSpeed = 1f;

    float collisionDamageDecreaseSpeed = 1.75f;
    float perlinScale = 3.0f;
    float windPerlinScale = 0.15f;

    Vector3 dollyDir;
    float distance;
    float desiredDistance;
    
    bool bumpMode = true;
    Vector3 offsetPositionWithoutBump = Vector3.zero;
    Camera _AttachedCamera;
    /// <summary>
    /// Shake strength, used clamped to 0..1 and decaying at collisionDamageDecreaseSpeed per
    /// second.
    /// </summary>
    float currentCollisionDamage = 0;
    
    Camera AttachedCamera
    {
        get
        {
            if (_AttachedCamera == null)
            {
                // Ищем только в дочерних объектах
                _AttachedCamera = GetComponentInChildren<Camera>();
            }
            return _AttachedCamera;
        }
    }

    void Awake()
    {
        // Direction and length come from the rig's local position in the scene. For example,
        // (0,3,-12) gives a distance of about 12.37, and ZoomMaxDistance is raised if it is
        // shorter than that.
        dollyDir = transform.localPosition.normalized;
        desiredDistance = distance = transform.localPosition.magnitude;
        ZoomMaxDistance = Mathf.Max(distance, ZoomMaxDistance);
    }

    void OnEnable()
    {
        // Subscribing to HitDetector events
        HitDetector.OnCollisionDamage += WhenCollisionDamageReceived;
        HitDetector.OnTakeDamage += WhenDamageReceived;
    }

    void OnDestroy()
    {
        // The events are static, so the handlers are removed here to stop them calling into this
        // destroyed component.
        HitDetector.OnCollisionDamage -= WhenCollisionDamageReceived;
        HitDetector.OnTakeDamage -= WhenDamageReceived;
    }

    public void RefreshPosition(float zoomMinDistance)
    {
        zoomMinDistance += AttachedCamera.nearClipPlane;
        // Maps the stored zoom percent to a distance. A minimum of 5 plus a near clip of 0.3 gives
        // 5.3, and a percent of 0.5 with a maximum of 25 gives 5.3 + 0.5 * 19.7 = 15.15.
        var desiredDistance0 = zoomMinDistance + GameSettings.CameraZoomPercent * (ZoomMaxDistance - zoomMinDistance);
        this.desiredDistance = Mathf.Clamp(desiredDistance0, zoomMinDistance, ZoomMaxDistance);
    }

    public void CameraUpdate(float zoomMinDistance, float currentSpeed = 0f, bool isLanded = false)
    {
        if (bumpMode)
        {
            zoomMinDistance += AttachedCamera.nearClipPlane;

            // Update zoom target (for third-person camera)
            var zoomChange = 10f * ((GameKey.IsPressed("Zoom In") ? -1f : GameKey.IsPressed("Zoom Out") ? 1f : 0f));
            desiredDistance = Mathf.Clamp(desiredDistance + zoomChange * Time.deltaTime, zoomMinDistance, ZoomMaxDistance);
            if (zoomChange != 0)
                GameSettings.CameraZoomPercentChanged((desiredDistance - zoomMinDistance) / (ZoomMaxDistance - zoomMinDistance));

            // Check bump position
            Vector3 desiredPosition = transform.parent.TransformPoint(dollyDir * desiredDistance);
            float hitDist = 0;
            float smoothScale = 1f;
            
            if (CheckHit(desiredPosition, out hitDist))
            {
                // The hit distance is measured from the parent along the line to the lowered
                // point, and is kept between minDistance and the desired distance. Moving toward
                // it is smoothed five times faster.
                distance = Mathf.Clamp(hitDist, minDistance, desiredDistance);
                smoothScale = BumpedSmoothScale;
            }
            else
            {
                distance = desiredDistance;
            }
            
            // Compute shakes
            Vector3 damageBump = Vector3.zero;
            Vector3 damageRotate = Vector3.zero;
            Vector3 windBump = Vector3.zero;
            
            if (!isLanded && currentSpeed < speedWhenWindStarts && GameSettings.CameraSway)
            {
                // Sway fades from full strength at speed 1 or below to zero at 7, so a speed of 4
                // gives 1 - 3/6 = 0.5.
                windBump = new Vector3(GetWindPerlin(1), GetWindPerlin(2), GetWindPerlin(3)) * maxWindShake * (1f - Mathf.Max(0f, currentSpeed - speedWhenFullWindSpeed) / (speedWhenWindStarts - speedWhenFullWindSpeed));
            }
            
            if(currentCollisionDamage > 0)
            {
                // Each axis samples a different Perlin row, so the axes do not move together.
                damageBump = new Vector3(GetPerlin(1), GetPerlin(2), GetPerlin(3)) * maxTranslationShake * Mathf.Clamp01(currentCollisionDamage);
                damageRotate = new Vector3(GetPerlin(5), GetPerlin(7), GetPerlin(9)) * maxAngleRotation * Mathf.Clamp01(currentCollisionDamage);
            }
            
            // At 60 fps with smooth 10, the lerp factor is about 0.17 per frame, or 0.83 when
            // bumped. Lerp clamps the factor at 1 on long frames.
            transform.localPosition = Vector3.Lerp(transform.localPosition, dollyDir * distance + windBump + damageBump, Time.deltaTime * smooth * smoothScale);
            // Rotation is replaced on every call, so only the damage shake ever rotates the rig.
            transform.localEulerAngles = damageRotate;
            ActualCameraOffset = transform.localPosition;
        }
        else
        {
            Vector3 damageBump = Vector3.zero;
            Vector3 damageRotate = Vector3.zero;
            Vector3 windBump = Vector3.zero;

            if (!isLanded && currentSpeed < speedWhenWindStarts && GameSettings.CameraSway)
            {
                windBump = new Vector3(GetWindPerlin(1), GetWindPerlin(2), GetWindPerlin(3)) * maxWindShakeFirstPerson * (1f - Mathf.Max(0f, currentSpeed - speedWhenFullWindSpeed) / (speedWhenWindStarts - speedWhenFullWindSpeed));
            }

			if (currentCollisionDamage > 0)
			{
				damageBump = new Vector3(GetPerlin(1), GetPerlin(2), GetPerlin(3)) * maxTranslationShakeFirstPerson * Mathf.Clamp01(currentCollisionDamage);
				damageRotate = new Vector3(GetPerlin(5), GetPerlin(7), GetPerlin(9)) * maxAngleRotationFirstPerson * Mathf.Clamp01(currentCollisionDamage);
			}
			
            // No zoom or obstacle check here; the rig hovers around the offset captured by
            // DisableBump.
            transform.localPosition = Vector3.Lerp(transform.localPosition, offsetPositionWithoutBump + windBump + damageBump, Time.deltaTime * smooth);
			transform.localEulerAngles = damageRotate;
        }
    }

    private void Update()
    {
        // Collision damage decreasing with time  
        if(currentCollisionDamage > 0)
        {
            currentCollisionDamage = Mathf.MoveTowards(currentCollisionDamage, 0, collisionDamageDecreaseSpeed * Time.deltaTime);
        }
    }
	#region HitDetector events

    void WhenCollisionDamageReceived(float damagePower)
    {
        // Each collision adds its power, but this path caps the total at 0.5.
        currentCollisionDamage = Mathf.Min(0.5f, currentCollisionDamage + damagePower);
    }

    void WhenDamageReceived(float amount, float healthLeft, float healthMax)
    {
        // Only hits over 16 and over a quarter of max health cause shake, e.g. more than 25 when
        // max health is 100. Each adds a full 1 with no cap, and each 1 takes about 0.57 s to
        // decay.
        if(amount > 16f && amount >healthMax/4)
        {
            currentCollisionDamage += 1;
        }
    }
	#endregion
    /// <summary>
    /// Получим нужное значение перлина
    /// </summary>
    /// <param name="shift"></param> смещение
    /// <returns>От -1 до 1</returns>
    float GetPerlin(float shift)
    {
        // Maps PerlinNoise, roughly 0..1, to roughly -1..1. The time scale of 3 gives a quick
        // shake, while the 0.15 in GetWindPerlin gives a slow sway.
        return -1f + 2*Mathf.PerlinNoise(Time.time * perlinScale, shift);
    }

    float GetWindPerlin(float shift)
    {
        return -1f + 2 * Mathf.PerlinNoise(Time.time * windPerlinScale, shift);
    }

    bool CheckHit(Vector3 desiredPos, out float hitDistance)
    {
        hitDistance = float.MaxValue;
        RaycastHit hit;
        if (Physics.Linecast(transform.parent.position, desiredPos + new Vector3(0, -TestShift, 0), out hit, Helper.ObstaclesLayers))
        {
            hitDistance = Mathf.Min(hitDistance, hit.distance);
        }
        // True only when the linecast hit something, since hitDistance otherwise keeps its
        // MaxValue sentinel.
        return hitDistance != float.MaxValue;
    }

	#region Public API Functions
    public void EnableBump()
    {
        bumpMode = true;
    }

    public void DisableBump()
    {
        // Captures the current, possibly bumped, position as the fixed first-person offset.
        offsetPositionWithoutBump = transform.localPosition;
        bumpMode = false;
    }
    #endregion
}
