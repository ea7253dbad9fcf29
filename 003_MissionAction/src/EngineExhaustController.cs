/*
 * Deactivates its own GameObject when DisableExhaust is called, which also stops every component
 * on it.
 */
using UnityEngine;

public class EngineExhaustController : MonoBehaviour {

	public void DisableExhaust () {
        gameObject.SetActive(false);
	}
	

}
