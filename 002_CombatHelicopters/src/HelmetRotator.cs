/*
 * Turns pointer input into yaw rotation of a helmet model and spins the model on its own when
 * idle. A drag rotates it by the horizontal pointer delta. A short press with little movement
 * toggles auto-rotation. Update spins the model only while no pointer is held. The target
 * transform arrives through OnHatPrefabReplaced and may be null, in which case nothing rotates.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using JEM.Unity.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HelmetRotator : MonoBehaviour
{
    [SerializeField] private float AutoSpeed = 50;
    [SerializeField] private float Speed = 1;
    [SerializeField] private float MinTotalRotation = 5;
    [SerializeField] private float ClickTime = 0.3f;

    public bool IsAutoRotation;

    private Transform HatTransform;

    private Vector2 LastPosition = Vector2.zero;
    private float CurrentTotalRotation;
    private bool IsFree = true;
    private float PointerDownTime;
    private float CurrentRotationAngle;

    public void OnHatPrefabReplaced(GameObject instance, GameObject prefab)
    {
        // Rotate(0) rewrites the current rotation unchanged and records its yaw in
        // CurrentRotationAngle.
        HatTransform = instance != null ? instance.transform : null;
        Rotate(0);
    }

    public void OnBeginDrag(BaseEventData data)
    {
        PointerEventData pointer = (PointerEventData)data;
        LastPosition = pointer.position;
    }

    public void OnDrag(BaseEventData data)
    {
        Vector2 currentPosition = ((PointerEventData)data).position;
        // The pixel delta is used as degrees. Moving from x=400 to x=380 gives 20, so with Speed 1
        // the model turns +20°, and 20 is added to CurrentTotalRotation without Speed scaling.
        float angle = (LastPosition.x - currentPosition.x);

        float absAngle = Mathf.Abs(angle);

        if (0 < absAngle && HatTransform != null)
        {
            Rotate(angle * Speed);

            CurrentTotalRotation += absAngle;
        }

        LastPosition = currentPosition;
    }

    public void OnEndDrag(BaseEventData data)
    {
        // Applies the pointer movement from the last drag event to the end of the drag.
        OnDrag(data);
    }

    public void OnPointerDown(BaseEventData data)
    {
        IsFree = false;
        PointerDownTime = Time.time;
    }

    public void OnPointerUp(BaseEventData data)
    {
        IsFree = true;

        float heldDuration = Time.time - PointerDownTime;
        // With the default values, a release within 0.3 s after less than 5 px of total drag
        // counts as a click and flips auto-rotation.
        if (heldDuration < ClickTime && CurrentTotalRotation < MinTotalRotation)
        {
            IsAutoRotation = !IsAutoRotation;
        }

        CurrentTotalRotation = 0;
    }

    public void Rotate(float angle)
    {

        if (null == HatTransform)
        {
            return;
        }

        // The Euler angles come back in world space; only y changes, so pitch and roll are kept.
        Vector3 angles = HatTransform.rotation.eulerAngles;
        angles.y += angle;
        HatTransform.rotation = Quaternion.Euler(angles);

        CurrentRotationAngle = angles.y;
    }

    public void ForceAutoRotation()
    {
        IsFree = true;
        IsAutoRotation = true;
        CurrentTotalRotation = 0;
    }

    private void Update()
    {
        if (IsAutoRotation && IsFree && HatTransform != null)
        {
            // AutoSpeed is in degrees per second, 50 by default.
            Rotate(Time.deltaTime * AutoSpeed);
        }
    }
}
