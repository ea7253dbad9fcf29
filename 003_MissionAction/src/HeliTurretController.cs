/*
 * Turns a turret toward the owner helicopter's latest control input. Target reads the desired
 * angles, with special values winning when they are nonzero, and expresses them relative to
 * defaultDirection. It clamps pitch and yaw to the configured limits and eases this object's local
 * rotation toward the result, faster when the helicopter itself is turning. Optional turret and
 * barrel transforms then receive the yaw and pitch parts separately.
 * ModelBehaviourStartedWithOwner must run first; until then Target returns at once.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Linq;
using UnityEngine;

public class HeliTurretController : MonoBehaviour
{
    [Tooltip("Опционально - DefaultDirection должен быть")]
    public Transform defaultDirection;
    [Tooltip("Опционно - горизонтальный бортик должен иметь Y")]
    public Transform turret;
    [Tooltip("Опционно - горизонтальный бортик должен иметь Х")]
    public Transform barrel;

    ModelBehaviour modelBeh;
    GunController gun;

    [Tooltip("Макс угол наклона - не долж быть с +")]
    public float rightMaxAngle = 85;
    [Tooltip("Макс угол наклона - не долж быть с -")]
    public float leftMaxAngle = 85;
    [Tooltip("Макс угол наклона - не долж быть с -")]
    public float upMaxAngle = 20;
    [Tooltip("Макс угол наклона - не долж быть с +")]
    public float downMaxAngle = 40;
    [Tooltip("Макс скорость наклона")]
    public float rotationSpeed = 45;

    public void ModelBehaviourStartedWithOwner(GameObject go)
    {
        modelBeh = go.GetComponent<ModelBehaviour>();
        gun = GetComponent<GunController>();
    }

    public void Target()
    {
        if (modelBeh == null)
            return;

        Helicopters.HeliControl hc = modelBeh.GetLastControl();
        // A nonzero special angle overrides the ordinary desired angle; zero falls back to it.
        float desiredX = hc.specialX != 0 ? hc.specialX : hc.desiredX;
        float desiredY = hc.specialY != 0 ? hc.specialY : hc.desiredY;

        // Calculate required angle to aim at direction
        float AngleX = desiredX;
        float AngleY = desiredY;

        // Forward direction
        Vector3 dDir = (Quaternion.Euler(AngleX, AngleY, defaultDirection.eulerAngles.z) * Vector3.forward);
        Vector3 dirLocal = defaultDirection.InverseTransformDirection(dDir);
        Quaternion dDownRot = Quaternion.LookRotation(dirLocal, defaultDirection.up);

        // Cross the bounds
        Quaternion UpDownRot = Quaternion.Euler(ClampAngle(dDownRot.eulerAngles.x, -upMaxAngle, downMaxAngle), ClampAngle(dDownRot.eulerAngles.y, -leftMaxAngle, rightMaxAngle), dDownRot.eulerAngles.z);
        Helicopters.HeliPosition hp = modelBeh.GetLastPosition();

        float yawAmount = Mathf.Abs(hp.yawSpeed) + Mathf.Abs(hp.finalTilt) + Mathf.Abs(hp.desiredTangage - hp.currentTangage);
        // Degrees per second: rotationSpeed, doubled for remote copies, or the helicopter's own
        // rotation sum if that is larger. Locally, 45 against a yawSpeed of 60 gives 60.
        float trackingSpeed = Mathf.Max((modelBeh.IsRemote() ? 2 : 1) * rotationSpeed, yawAmount);

        // Apply rotation
        if (Quaternion.Angle(transform.localRotation, UpDownRot) > 1.5f)
        {
            // Yaw moves toward the target only when it is near zero or already on the same side of
            // 180°. From 80° to a target of 300° it first returns to 0, so the swing passes
            // through the front.
            bool doRot = transform.localEulerAngles.y < 2f || transform.localEulerAngles.y > 358f ||
                                (transform.localEulerAngles.y < 180f && UpDownRot.eulerAngles.y < 180f) ||
                                (transform.localEulerAngles.y > 180f && UpDownRot.eulerAngles.y > 180f);

            transform.localEulerAngles = new Vector3(Mathf.MoveTowardsAngle(transform.localEulerAngles.x, UpDownRot.eulerAngles.x, trackingSpeed * Time.deltaTime),
             Mathf.MoveTowardsAngle(transform.localEulerAngles.y, (doRot ? UpDownRot.eulerAngles.y : 0), trackingSpeed * Time.deltaTime),
             Mathf.MoveTowardsAngle(transform.localEulerAngles.z, UpDownRot.eulerAngles.z, trackingSpeed * Time.deltaTime));
        }
        else
        {
            transform.localRotation = UpDownRot;
        }

        // Reset y-axis rotation in default coords
        Vector3 dirCopy = (Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, 0) * Vector3.forward);
        Vector3 dirLocalCopy = defaultDirection.InverseTransformDirection(dirCopy);
        Quaternion dDownRotTurret = Quaternion.LookRotation(dirLocalCopy, defaultDirection.up);

        if (turret != null)
        {
            turret.localRotation = Quaternion.Euler(0f, dDownRotTurret.eulerAngles.y, 0f);
        }

        if (barrel != null)
        {
            barrel.localRotation = Quaternion.Euler(dDownRotTurret.eulerAngles.x, 0f, 0f);
        }
    }

    // Math helper
    private float ClampAngle(float angle, float min, float max)
    {
        // Euler angles come in 0–360, so values above 180 become negative before clamping, e.g.
        // 350 → −10.
        if (angle > 180)
        {
            angle -= 360;
        }
        angle = Mathf.Clamp(angle, min, max);

        return angle;
    }
}
