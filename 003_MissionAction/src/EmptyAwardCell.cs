/*
 * Shows a hint label on an empty award cell only while the pointer hovers over it and its Button
 * is interactable. Pointer enter and exit handlers are added to the EventTrigger in Start and
 * removed in OnDestroy. Enabling or disabling the cell always hides the label again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(EventTrigger))]
public class EmptyAwardCell : MonoBehaviour
{
    public Button Button;
    [SerializeField]
    private Text Label;

    private EventTrigger EventTrigger;

    private void SetLabelVisibility(bool isVisible)
    {
        // Checks interactability at each pointer event, so a non-interactable button never shows
        // the label, even on hover.
        Label.gameObject.SetActiveWithTest(isVisible && Button.interactable);
    }

    private void OnPointerEnter(BaseEventData data)
    {
        SetLabelVisibility(true);
    }

    private void OnPointerExit(BaseEventData data)
    {
        SetLabelVisibility(false);
    }

    private void Awake()
    {
        // Taken in Awake because Start and OnDestroy both rely on it for the AddTrigger and
        // DelTrigger calls.
        EventTrigger = GetComponent<EventTrigger>();
    }

    private void Start()
    {
        SetLabelVisibility(false);
        EventTrigger.AddTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.AddTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }

    private void OnDestroy()
    {
        EventTrigger.DelTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
        EventTrigger.DelTrigger(EventTriggerType.PointerExit, OnPointerExit);
    }

    private void OnEnable()
    {
        // Hides the label on enable and disable, so a label shown on hover does not stay visible
        // when the cell comes back.
        SetLabelVisibility(false);
    }

    private void OnDisable()
    {
        SetLabelVisibility(false);
    }
}
