/*
 * Moves the camera along a fixed line from its parent in third person and adds wind sway and hit
 * shake. Awake takes the direction and length of the starting local offset as that line. Outside
 * code calls CameraUpdate every frame with the minimum zoom, speed and landed state: zoom keys
 * change the wanted distance and store it as a percentage, and a linecast to obstacles pulls the
 * camera in. The static damage events raise a shake level that Update decays. DisableBump freezes
 * the current offset for a fixed-position mode with stronger first-person shake, and EnableBump
 * returns to the dolly.
 */
using UnityEngine;
using CombatHelicopters;
using CombatHelicopters.Client;

[Beebyte.Obfuscator.SkipRename]
public class CameraBump : MonoBehaviour
{
    [Beebyte.Obfuscator.SkipRename]
    public float minDistance = 10f;
    [Beebyte.Obfuscator.SkipRename]
    public float smooth = 10f;

    [Beebyte.Obfuscator.SkipRename]
    public float ZoomMaxDistance = 25f;
    /// <summary>
    /// The obstacle linecast ends this far below the wanted camera position.
    /// </summary>
    float TestShift = 1.2f;
    /// <summary>
    /// Lerp speeds up five times while an obstacle is pulling the camera in.
    /// </summary>
    float BumpedSmoothScale = 5f;

    float maxTranslationShake = 2.5f;
    float maxAngleRotation = 2.5f;

    float maxTranslationShakeFirstPerson = 6f;
    float maxAngleRotationFirstPerson = 6f;

    float maxWindShake = 0.5f;
    float maxWindShakeFirstPerson = 3f;
    /// <summary>
    /// Wind sway is full at speed 1 or less and fades linearly to nothing at 7; at speed 4 it is 1
    /// - 3/6 = 0.5.
    /// </summary>
    float speedWhenWindStarts = 7;
    float speedWhenFullWindSpeed = 1;
    /// <summary>
    /// Shake level drops 1.75 per second, so the 0.5 collision cap clears in about 0.29 s.
    /// </summary>
    float collisionDamageDecreaseSpeed = 1.75f;
    float perlinScale = 3;
    float windPerlinScale = 0.15f;
    private bool bumpMode = true;

    private Vector3 offsetPositionWithoutBump = Vector3.zero;

    /// <summary>
    /// Written only in bump mode.
    /// </summary>
    public static Vector3 ActualCameraOffset = Vector3.zero;
    
    Vector3 dollyDir;
    float distance;
    float desiredDistance;

    Camera _AttachedCamera;

    private float currentCollisionDamage = 0;

    Camera AttachedCamera
    {
        get
        {
            if (_AttachedCamera == null)
            {
                _AttachedCamera = GetComponentInChildren<Camera>();
            }
            return _AttachedCamera;
        }
    }

    void Awake()
    {
        // A zero starting offset gives a zero direction, and the camera then sits on the parent.
        dollyDir = transform.localPosition.normalized;
        distance = desiredDistance = transform.localPosition.magnitude;
        // Maximum zoom is never below the starting distance.
        ZoomMaxDistance = Mathf.Max(distance, ZoomMaxDistance);
    }

    private void OnEnable()
    {
        HitLocalDetector.OnCollisionDamage += WhenCollisionDamageReceived;
        HitLocalDetector.OnTakeDamage += WhenDamageReceived;
    }

    private void OnDestroy()
    {
        HitLocalDetector.OnCollisionDamage -= WhenCollisionDamageReceived;
        HitLocalDetector.OnTakeDamage -= WhenDamageReceived;
    }

    public void RefreshPosition(float zoomMinDistance)
    {
        zoomMinDistance += AttachedCamera.nearClipPlane;
        // Maps the stored 0–1 zoom percentage onto the range; minimum 5 plus near clip 0.3 and
        // maximum 25 at 50% gives 15.15.
        float zoomedDistance = zoomMinDistance + GameSettings.CameraZoomPercent * (ZoomMaxDistance - zoomMinDistance);
        desiredDistance = Mathf.Clamp(zoomedDistance, zoomMinDistance, ZoomMaxDistance);
    }
    public void CameraUpdate(float zoomMinDistance, float currentSpeed = 0, bool isLanded = false)
    {
        if (bumpMode)
        {
            zoomMinDistance += AttachedCamera.nearClipPlane;
            // 10 units per second; Zoom In wins if both keys are held.
            float velocity = 10 * (GameKey.IsPressed("Zoom In") ? -1 : GameKey.IsPressed("Zoom Out") ? 1 : 0);

            desiredDistance = Mathf.Clamp(desiredDistance + velocity * Time.deltaTime, zoomMinDistance,
                ZoomMaxDistance);

            if (velocity != 0)
            {
                // Stores the inverse of the mapping in RefreshPosition, so the zoom survives a
                // refresh.
                GameSettings.CameraZoomPercentChanged((desiredDistance - zoomMinDistance) /
                                                      (ZoomMaxDistance - zoomMinDistance));
            }

            Vector3 desiredPos = transform.parent.TransformPoint(dollyDir * desiredDistance);

            float hitDistance;
            float lerpMultiplier = 1;
            if (CheckHit(desiredPos, out hitDistance))
            {
                // The hit distance is held between minDistance and the wanted distance: a hit at 4
                // with minimum 10 and wanted 20 gives 10.
                distance = Mathf.Clamp(hitDistance, minDistance, desiredDistance);
                lerpMultiplier = BumpedSmoothScale;
            }
            else
            {
                distance = desiredDistance;
            }

            Vector3 translationSmooth = Vector3.zero;
            Vector3 angleSmooth = Vector3.zero;

            Vector3 windSmooth = Vector3.zero;
            if (!isLanded && currentSpeed < speedWhenWindStarts && GameSettings.CameraSway)
            {
                windSmooth = new Vector3(GetWindPerlin(1), GetWindPerlin(2), GetWindPerlin(3)) * maxWindShake *
                                     (1 - Mathf.Max(0, currentSpeed - speedWhenFullWindSpeed) /
                                        (speedWhenWindStarts - speedWhenFullWindSpeed));
            }

            if (currentCollisionDamage > 0)
            {
                // Shake amplitude uses the level clamped to 1, though heavy hits can raise the
                // level above that.
                translationSmooth = new Vector3(GetPerlin(1), GetPerlin(2), GetPerlin(3)) * maxTranslationShake *
                                    Mathf.Clamp01(currentCollisionDamage);
                angleSmooth = new Vector3(GetPerlin(5), GetPerlin(7), GetPerlin(9)) * maxAngleRotation *
                              Mathf.Clamp01(currentCollisionDamage);
            }
            
            // The lerp factor is deltaTime × smooth × multiplier: at 60 fps with smooth 10 about
            // 0.17 per frame, or 0.83 when obstructed; Lerp clamps it to 1 at low frame rates.
            transform.localPosition = Vector3.Lerp(transform.localPosition, dollyDir * distance + windSmooth + translationSmooth, Time.deltaTime * smooth * lerpMultiplier);
            // Rotation is replaced each frame, not smoothed.
            transform.localEulerAngles = angleSmooth;

            ActualCameraOffset = transform.localPosition;
        }
        else
        {
            Vector3 translationSmooth = Vector3.zero;
            Vector3 angleSmooth = Vector3.zero;
            
            Vector3 windSmooth = Vector3.zero;
            if (!isLanded && currentSpeed < speedWhenWindStarts && GameSettings.CameraSway)
            {
                windSmooth = new Vector3(GetWindPerlin(1), GetWindPerlin(2), GetWindPerlin(3)) * maxWindShakeFirstPerson *
                                     (1 - Mathf.Max(0, currentSpeed - speedWhenFullWindSpeed) /
                                        (speedWhenWindStarts - speedWhenFullWindSpeed));
            }

            if (currentCollisionDamage > 0)
            {
                translationSmooth = new Vector3(GetPerlin(1), GetPerlin(2), GetPerlin(3)) * maxTranslationShakeFirstPerson *
                                    Mathf.Clamp01(currentCollisionDamage);
                angleSmooth = new Vector3(GetPerlin(5), GetPerlin(7), GetPerlin(9)) * maxAngleRotationFirstPerson *
                              Mathf.Clamp01(currentCollisionDamage);
            }

            // No obstacle check here; the camera drifts around the offset frozen by DisableBump.
            transform.localPosition = Vector3.Lerp(transform.localPosition, offsetPositionWithoutBump + windSmooth + translationSmooth, Time.deltaTime * smooth);
            transform.localEulerAngles = angleSmooth;
        }
    }

    void Update()
    {
        if (currentCollisionDamage > 0)
        {
            currentCollisionDamage = Mathf.MoveTowards(currentCollisionDamage, 0, collisionDamageDecreaseSpeed * Time.deltaTime);
        }
    }

    private void WhenCollisionDamageReceived(float damagePower)
    {
        // A collision caps the level at 0.5, and a collision while the level is above 0.5 lowers
        // it to 0.5.
        currentCollisionDamage = Mathf.Min(0.5f, currentCollisionDamage + damagePower);
    }

    private void WhenDamageReceived(float amount, float healthLeft, float healthMax)
    {
        // Only heavy hits shake: over 16 and over a quarter of maximum health, e.g. more than 50
        // at 200 health. These hits add 1 without a cap.
        if (amount > 16f && amount > healthMax / 4f)
        {
            currentCollisionDamage += 1f;
        }
    }

    float GetPerlin(float shift)
    {
        // Perlin output remapped to about −1..1; each shift reads a separate noise row, so the
        // axes move independently.
        return -1 + 2 * Mathf.PerlinNoise(Time.time * perlinScale, shift);
    }

    float GetWindPerlin(float shift)
    {
        // Same remap at a 20 times slower time scale than the hit shake, for slow drift.
        return -1 + 2 * Mathf.PerlinNoise(Time.time * windPerlinScale, shift);
    }
    
    bool CheckHit(Vector3 desiredPos, out float hitDistance)
    {
        hitDistance = float.MaxValue;
        var shift = new Vector3(0, -TestShift, 0);
        RaycastHit hit;
        // Runs from the parent's pivot, so the returned distance counts from there, like the dolly
        // distance.
        if (Physics.Linecast(transform.parent.position, desiredPos + shift, out hit, (int)Helper.ObstaclesLayers))
        {
            hitDistance = Mathf.Min(hitDistance, hit.distance);
        }
        return hitDistance != float.MaxValue;
    }

    public void EnableBump()
    {
        bumpMode = true;
    }

    public void DisableBump()
    {
        // Captures the current offset, including any sway or shake present at that moment.
        offsetPositionWithoutBump = transform.localPosition;
        bumpMode = false;
    }
}
