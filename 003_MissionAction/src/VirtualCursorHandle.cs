/*
 * Draws a software cursor image whose position all handles share through static state. Each handle
 * registers itself in Start. The static methods move the shared position, switch between the
 * hardware mouse and the virtual cursor, or lock the cursor, and then push the change to every
 * live handle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VirtualCursorHandle : MonoBehaviour
{
	private RectTransform Handle;
	private Image pic;


	public static bool ListenMouse = true;

	/// <summary>
	/// Destroyed handles stay in the list until a static method prunes them with Unity's null
	/// check.
	/// </summary>
	static List<VirtualCursorHandle> allHandles = new List<VirtualCursorHandle>();
	static bool locked = false;

	static Vector2 virtualCursorPosition = Vector2.zero;

	void Start()
	{
		Handle = GetComponent<RectTransform>();
		pic = GetComponent<Image>();
		// A zero position counts as unset and is replaced by the screen center.
		if (virtualCursorPosition == Vector2.zero)
		{
			virtualCursorPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
		}

		allHandles.Add(this);

		UpdateHandleState();
		UpdateHandlePosition();
	}

	void UpdateHandleState()
	{
		// The image shows only in virtual-cursor mode and only while the cursor is not locked.
		pic.enabled = !ListenMouse;
		if (locked)
		{
			pic.enabled = false;
		}
	}

	void UpdateHandlePosition()
	{
		Handle.anchoredPosition = virtualCursorPosition;
	}

	void UpdateHandlePosition(Vector2 newPos)
	{
		Handle.anchoredPosition = newPos;
	}

	public static void ToggleVirtualCursor()
	{
		ListenMouse = !ListenMouse;

		Debug.Log("ToggleVirtualCursor to ListenMouse = " + ListenMouse);

		if (!ListenMouse)
		{
			virtualCursorPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
		}
		allHandles.RemoveAll(h => h == null);
		allHandles.ForEach(h => h.UpdateHandlePosition(virtualCursorPosition));

		allHandles.ForEach(h => h.UpdateHandleState());

		// The hardware cursor is visible exactly when the virtual cursor is off.
		Cursor.visible = ListenMouse;
	}

	public static void LockAndShowCursor(bool lockAndDontShow)
	{
		locked = lockAndDontShow;

		allHandles.RemoveAll(h => h == null);
		allHandles.ForEach(h => h.UpdateHandleState());
		if (!ListenMouse && !ListenMouse)
		{
			Cursor.visible = false;
		}
	}

	public static void UpdatePosition(Vector2 move)
	{
		if (!locked)
		{
			virtualCursorPosition += move;
			// For example, on a 1920-wide screen, x 1900 moved by 50 is clamped to 1920.
			virtualCursorPosition.x = Mathf.Clamp(virtualCursorPosition.x, 0, Screen.width);
			virtualCursorPosition.y = Mathf.Clamp(virtualCursorPosition.y, 0, Screen.height);

			// Handles are moved only for a nonzero move, although the clamp runs on every call.
			if (!Mathf.Approximately(move.x, 0) || !Mathf.Approximately(move.y, 0))
			{
				allHandles.RemoveAll(h => h == null);
				allHandles.ForEach(h => h.UpdateHandlePosition(virtualCursorPosition));
			}
		}
	}

	/// <summary>
	/// Stores the position without moving the handles; they follow on the next nonzero
	/// UpdatePosition or toggle.
	/// </summary>
	public static void SetPosition(Vector2 pos)
	{
		virtualCursorPosition = pos;
	}

	public static Vector2 GetPosition()
	{
		return virtualCursorPosition;
	}
}
