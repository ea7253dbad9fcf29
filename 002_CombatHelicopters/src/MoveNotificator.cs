/*
 * Raises PositionWasChanged with the object's transform in any frame where its position differs
 * from the last one seen. The stored position starts at zero, so the first Update fires unless the
 * object sits at the origin.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class MoveNotificator : MonoBehaviour
{
	[Serializable]
	public class PositionWasChangedEvent : UnityEvent<Transform>
	{
	}

	public PositionWasChangedEvent PositionWasChanged = new PositionWasChangedEvent();

	private Transform CachedTransform;

	private Vector3 PreviousPosition;

	private void Awake()
	{
		CachedTransform = base.transform;
	}

	private void Update()
	{
		if (PreviousPosition != CachedTransform.position)
		{
			PreviousPosition = CachedTransform.position;
			PositionWasChanged.Invoke(CachedTransform);
		}
	}
}
