/*
 * Aims a helicopter gun mount toward the owner's desired view angles. Target reads the last
 * control input, turns it into a direction relative to defaultDirection, clamps pitch and yaw to
 * the configured limits, and eases the mount's local rotation toward it. It then splits the result
 * into a yaw-only turret rotation and a pitch-only barrel rotation. ModelBehaviourStartedWithOwner
 * must run first; until then Target does nothing.
 */
using CombatHelicopters;
using CombatHelicopters.Common;
using UnityEngine;
public class HeliTurretController : MonoBehaviour
{
    [Tooltip("Ракст угол направо - то что идет в +")]
    public float rightMaxAngle = 85f;
    
    [Tooltip("Ракст угол направо - то что идет в -")]
    public float leftMaxAngle = 85f;
    
    [Tooltip("Ракст угол ввеох - то что идет в -")]
    public float upMaxAngle = 20f;
    
    [Tooltip("Ракст угол вниз - то что идет в +")]
    public float downMaxAngle = 40f;

    /// <summary>
    /// Reference frame for the angle limits and for the turret and barrel split.
    /// </summary>
    [Tooltip("Направляющая - DefaultDirection внутри верта")]
    public Transform defaultDirection;

    [Tooltip("Турель - поворачивается только вокруг Y")]
    public Transform turret = null;

    [Tooltip("Стволы - поворачиваются только вокруг Х")]
    public Transform barrel = null;

    /// <summary>
    /// Base turn rate in degrees per second; doubled on remote copies and raised to match the
    /// helicopter's own motion.
    /// </summary>
    [Tooltip("Угловая скорость поворота")]
    public float rotationSpeed = 45f;

    private ModelBehaviour modelBeh;
    private GunController gun;
    
    public void ModelBehaviourStartedWithOwner(GameObject go)
    {
        modelBeh = go.GetComponent<ModelBehaviour>();
        gun = GetComponent<GunController>();
    }

    public void Target()
    {
        if (modelBeh == null)
        {
            return;
        }

        HeliControl control = modelBeh.GetLastControl();

        // Non-zero special axes override the regular desired angles.
        float desiredX = control.specialX != 0 ? control.specialX : control.desiredX;
        float desiredY = control.specialY != 0 ? control.specialY : control.desiredY;
        float _x, _y;
            _x = desiredX;
            // Builds a world direction from pitch x and yaw y (roll taken from defaultDirection),
            // re-expresses it relative to defaultDirection, and clamps pitch to
            // -upMaxAngle..downMaxAngle and yaw to -leftMaxAngle..rightMaxAngle, so negative pitch
            // is upward.
            _y = desiredY;
            
        // Получаем желаемое направление орудия
        Vector3 desiredVector = Quaternion.Euler(_x, _y, defaultDirection.eulerAngles.z) * Vector3.forward;
        
        
        // Получаем трансформер в их систему координат
        Quaternion normalisedQuaternion = Quaternion.LookRotation(defaultDirection.InverseTransformDirection(desiredVector), defaultDirection.up);
        
        // Ограничиваем углы поворота
        Quaternion clampedQuaternion = Quaternion.Euler(
                ClampAngle(normalisedQuaternion.eulerAngles.x, -upMaxAngle, downMaxAngle),
                ClampAngle(normalisedQuaternion.eulerAngles.y, -leftMaxAngle, rightMaxAngle),
                normalisedQuaternion.eulerAngles.z
            );

        // Вращение
        HeliPosition currpos = modelBeh.GetLastPosition();
        // Motion term from absolute yaw speed, tilt and pitch error; the larger of this and the
        // base rate is used. For example, base 45 on a remote copy becomes 90, and a motion sum of
        // 120 would replace it.
        float addSpeed = Mathf.Abs(currpos.yawSpeed) + Mathf.Abs(currpos.finalTilt) + Mathf.Abs(currpos.desiredTangage - currpos.currentTangage);
        
        float fps = (modelBeh.IsRemote() ? 2 : 1) * rotationSpeed;
        float computedSpeed = Mathf.Max(fps, addSpeed);

        bool chooseClose = false;
        
        // Yaw moves straight to the target when the mount is within 2° of center, or when current
        // and target yaw lie on the same side (both below or both above 180). Otherwise yaw is
        // first driven back to 0 while pitch and roll keep moving; at 60° with a target of 300°,
        // yaw returns near 0 and only then heads to 300.
        if ((transform.localEulerAngles.y < 2 || transform.localEulerAngles.y > 358) ||
            (transform.localEulerAngles.y < 180 && clampedQuaternion.eulerAngles.y < 180 || 
             transform.localEulerAngles.y > 180 && clampedQuaternion.eulerAngles.y > 180))
        {
            chooseClose = true;
        }
        
        // Within 1.5° the clamped rotation is applied exactly instead of stepping.
        if (Quaternion.Angle(transform.localRotation, clampedQuaternion) > 1.5f)
        {
            if (chooseClose)
            {
                transform.localEulerAngles = new Vector3(
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.x, clampedQuaternion.eulerAngles.x, computedSpeed * Time.deltaTime),
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.y, clampedQuaternion.eulerAngles.y, computedSpeed * Time.deltaTime),
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.z, clampedQuaternion.eulerAngles.z, computedSpeed * Time.deltaTime)
                );
            }
            else
            {
                transform.localEulerAngles = new Vector3(
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.x, clampedQuaternion.eulerAngles.x, computedSpeed * Time.deltaTime),
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.y, 0f, computedSpeed * Time.deltaTime),
                    Mathf.MoveTowardsAngle(transform.localEulerAngles.z, clampedQuaternion.eulerAngles.z, computedSpeed * Time.deltaTime)
                );
            }
            
        }
        else
        {
            transform.localRotation = clampedQuaternion;
        }

        // Повороты турели и стволов не на их оси - это неприемлимо
        
            Vector3 tarVector = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, 0f) * Vector3.forward;
        // Turret and barrel are posed from the mount's world pitch and yaw re-expressed relative
        // to defaultDirection; the turret takes only the yaw and the barrel only the pitch.
        Quaternion turretQuat = Quaternion.LookRotation(defaultDirection.InverseTransformDirection(tarVector), defaultDirection.up);

        if (turret != null)
        {
            turret.localRotation = Quaternion.Euler(0f, turretQuat.eulerAngles.y, 0f);
        }

        if (barrel != null)
        {
            barrel.localRotation = Quaternion.Euler(turretQuat.eulerAngles.x, 0f, 0f);
        }
        
        
    }

    
    /// <summary>
    /// Angles above 180 become negative before clamping, so 350 becomes -10 and is then bounded by
    /// min and max; the returned angle may be negative.
    /// </summary>
    float ClampAngle(float angle, float min, float max) 
    {
        if (angle > 180f)
        {
            angle -= 360f;
        }

        angle = Mathf.Clamp(angle, min, max);

        return angle;
    }
}
