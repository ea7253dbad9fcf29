/*
 * Replaces every child of targetRoot with one fresh instance of targetPrefab each time Refresh is
 * called.
 */
using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils;

public class TargetPracticeElement : MonoBehaviour
{
	public Transform targetRoot;
	public GameObject targetPrefab;

	GameObject lastSpawnedTarget;

	public void Refresh() {
		// Destroy takes effect at the end of the frame, so the old targets briefly coexist with
		// the new one.
		for (int i = targetRoot.childCount - 1; i >= 0; i--) {
			Destroy(targetRoot.GetChild(i).gameObject);
		}
		lastSpawnedTarget = targetPrefab.Spawn(in targetRoot);
	}
}
