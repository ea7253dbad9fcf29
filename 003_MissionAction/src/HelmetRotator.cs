/*
 * Turns the helmet model around its vertical axis in response to horizontal pointer drags, and
 * spins it on its own while it is not held. The pointer handlers are public so that event triggers
 * can call them. A short press with little drag toggles auto rotation. The model transform is
 * supplied through OnHatPrefabReplaced.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HelmetRotator : MonoBehaviour
{
    [SerializeField]
    float AutoSpeed = 50f;
    [SerializeField]
    float Speed = 1f;

    [SerializeField]
    float MinTotalRotation = 5f;
    [SerializeField]
    float ClickTime = 0.3f;

    /// <summary>
    /// Stays null until a helmet instance is supplied, and every rotation path checks it.
    /// </summary>
    Transform HatTransform;
    Vector2 LastPosition = Vector2.zero;

    /// <summary>
    /// Sum of the absolute horizontal drag distance in pixels since the last pointer up, used to
    /// tell a click from a drag.
    /// </summary>
    float CurrentTotalRotation;

    float PointerDownTime;

    /// <summary>
    /// False while a pointer is held, which pauses auto rotation in Update.
    /// </summary>
    bool IsFree = true;

    float CurrentRotationAngle;

    public bool IsAutoRotation;

    public void OnHatPrefabReplaced(GameObject instance, GameObject prefab)
    {
        HatTransform = instance != null ? instance.transform : null;
        Rotate(0f);
    }

    public void OnBeginDrag(BaseEventData data)
    {
        var pointer_data = data as PointerEventData;
        LastPosition = pointer_data.position;
    }

    public void OnDrag(BaseEventData data)
    {
        var mouse_data = data as PointerEventData;

        var new_position = mouse_data.position;

        // Dragging left gives a positive delta: a move from x 300 to x 280 yields 20, which
        // rotates by 20 * Speed degrees.
        var relative_delta_position = LastPosition.x - new_position.x;
        var absolute_delta_position = Mathf.Abs(relative_delta_position);
        if (0f < absolute_delta_position && null != HatTransform)
        {
            Rotate(relative_delta_position * Speed);
            CurrentTotalRotation += absolute_delta_position;
        }

        LastPosition = new_position;
    }

    public void OnEndDrag(BaseEventData data)
    {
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


        // With ClickTime 0.3 and MinTotalRotation 5, a 0.2 s press that dragged 3 pixels counts as
        // a click and flips auto rotation. A 0.5 s press or a 10 pixel drag does not.
        if (((Time.time - PointerDownTime) < ClickTime) && CurrentTotalRotation < MinTotalRotation)
        {
            IsAutoRotation = !IsAutoRotation;
        }
        CurrentTotalRotation = 0f;
    }

    public void Rotate(float angle)
    {
        if (null == HatTransform)
        {
            return;
        }

        var euler = HatTransform.rotation.eulerAngles;

        // The angle is added to the current Euler y, so the X and Z tilt are kept.
        euler.y += angle;

        HatTransform.rotation = Quaternion.Euler(euler);
        CurrentRotationAngle = euler.y;
    }

    public void ForceAutoRotation()
    {
        IsFree = true;
        IsAutoRotation = true;
        this.CurrentTotalRotation = 0f;
    }

	void Update ()
    {
        if (IsAutoRotation && IsFree && null != HatTransform)
        {
            // Scaled by frame time, so AutoSpeed is in degrees per second.
            Rotate(Time.deltaTime * AutoSpeed);
        }
    }
}
