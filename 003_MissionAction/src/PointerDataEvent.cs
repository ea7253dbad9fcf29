/*
 * Serializable UnityEvent that carries pointer event data, so it can be wired up in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[System.Serializable]
public class PointerDataEvent : UnityEvent<PointerEventData>
{
}
