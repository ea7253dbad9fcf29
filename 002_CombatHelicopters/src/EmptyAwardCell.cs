/*
 * Shows Label only while the pointer hovers the cell and Button is interactable. Start registers
 * the PointerEnter and PointerExit handlers through the EventTrigger, and OnDestroy removes them.
 * Enabling or disabling the object always hides the label, so a hover from before a deactivation
 * cannot leave it showing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(EventTrigger))]
public class EmptyAwardCell : MonoBehaviour
{
	public Button Button;
	[SerializeField] private TextMeshProUGUI Label;

	private EventTrigger _eventTrigger;

	private void Awake()
	{
		_eventTrigger = GetComponent<EventTrigger>();
	}

	private void Start()
	{
		SetLabelVisibility(false);
		_eventTrigger.AddTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
		_eventTrigger.AddTrigger(EventTriggerType.PointerExit, OnPointerExit);
	}

	private void OnDestroy()
	{
		_eventTrigger.DelTrigger(EventTriggerType.PointerEnter, OnPointerEnter);
		_eventTrigger.DelTrigger(EventTriggerType.PointerExit, OnPointerExit);
	}

	private void OnEnable()
	{
		SetLabelVisibility(false);
	}

	private void OnDisable()
	{
		SetLabelVisibility(false);
	}


	private void OnPointerEnter(BaseEventData data)
	{
		SetLabelVisibility(true);
	}

	private void OnPointerExit(BaseEventData data)
	{
		SetLabelVisibility(false);
	}

	private void SetLabelVisibility(bool isVisible)
	{
		// A non-interactable button keeps the label hidden even while the pointer hovers.
		Label.gameObject.SetActive(isVisible && Button.interactable);
	}
}
