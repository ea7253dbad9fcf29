/*
 * Draws a software cursor for non-mouse input. All handles share one static position and mode, and
 * Start registers each handle. The static methods move the position, switch between mouse and
 * virtual mode, or lock the cursor, then push the result to every registered handle after dropping
 * destroyed ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI
{
  public class VirtualCursorHandle : MonoBehaviour
  {
    public static bool ListenMouse = true;

    private static List<VirtualCursorHandle> allHandles = new List<VirtualCursorHandle>();
    private RectTransform Handle;
    private Image pic;
    private static bool locked = false;

    private static Vector2 virtualCursorPosition = Vector2.zero;

    void Start()
    {
      Handle = GetComponent<RectTransform>();
      pic = GetComponent<Image>();

      // A zero position is treated as unset and replaced by the screen centre, e.g. (960, 540) on
      // a 1920x1080 screen.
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
      // The image shows only in virtual mode and only while not locked.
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

      Debug.Log("ToggleVirtualCursor to ListenMouse = " + ListenMouse.ToString());

      if (!ListenMouse)
      {
        // Entering virtual mode always recentres the cursor.
        virtualCursorPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
      }

      allHandles.RemoveAll((h) => h == null);
      allHandles.ForEach((h) => h.UpdateHandlePosition(virtualCursorPosition));
      allHandles.ForEach((h) => h.UpdateHandleState());

      Cursor.visible = ListenMouse;
    }

    public static void LockAndShowCursor(bool lockAndDontShow)
    {
      locked = lockAndDontShow;
      allHandles.RemoveAll((h) => h == null);
      allHandles.ForEach((h) => h.UpdateHandleState());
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
        // Keeps the cursor on screen: at x 1900 on a 1920-wide screen, a move of 50 gives 1950,
        // which is clamped to 1920.
        virtualCursorPosition.x = Mathf.Clamp(virtualCursorPosition.x, 0, Screen.width);
        virtualCursorPosition.y = Mathf.Clamp(virtualCursorPosition.y, 0, Screen.height);

        if (!Mathf.Approximately(move.x, 0) || !Mathf.Approximately(move.y, 0))
        {
          allHandles.RemoveAll((h) => h == null);
          allHandles.ForEach((h) => h.UpdateHandlePosition(virtualCursorPosition));
        }
      }
    }

    public static void SetPosition(Vector2 pos)
    {
      // Stores the position without clamping it or pushing it to the handles.
      virtualCursorPosition = pos;
    }

    public static Vector2 GetPosition()
    {
      return virtualCursorPosition;
    }
  }
}
