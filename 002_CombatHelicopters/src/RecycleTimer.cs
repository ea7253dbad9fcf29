/*
 * Recycles its GameObject a set number of seconds after each enable, using a coroutine that
 * OnEnable starts.
 */
using System.Collections;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

public class RecycleTimer : ModernBehaviour {

	[SerializeField]
	float RecycleTime = 5;

	WaitForSeconds YieldWait;

	void OnEnable() {
		StartCoroutine(Recycle());
	}

	IEnumerator Recycle() {
		// The wait object is built once and reused, so changing RecycleTime after the first run
		// has no effect.
		if (YieldWait == null) {
			YieldWait = new WaitForSeconds(RecycleTime);
		}
		yield return YieldWait;

		gameObject.Recycle();
	}
}
