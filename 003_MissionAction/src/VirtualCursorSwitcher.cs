/*
 * Logs the name of the event system's current input module one second after Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VirtualCursorSwitcher : MonoBehaviour
{
	void Start ()
	{
		Invoke("Test", 1);
	}

	private void Test()
	{
		EventSystem ev = EventSystem.current;
		Debug.Log("currentInputModule = " + ev.currentInputModule.name);
	}

	void Update ()
	{
		
	}
}
