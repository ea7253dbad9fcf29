/*
 * Logs the name of the event system's current input module once, one second after start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CombatHelicopters.GUI
{
  public class VirtualCursorSwitcher : MonoBehaviour
  {
    void Start()
    {
      // The string must match the method name for the delayed call to run.
      Invoke("Test", 1);
    }

    void Test()
    {
      var event_system = EventSystem.current;
      Debug.Log("currentInputModule = " + event_system.currentInputModule.name);
    }

    void Update()
    {
    }
  }
}
