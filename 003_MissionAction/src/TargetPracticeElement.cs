/*
 * Refresh clears every child of targetRoot and spawns one new targetPrefab under it, keeping that
 * object in lastSpawnedTarget.
 */
using UnityEngine;

public class TargetPracticeElement : MonoBehaviour
{

    public Transform targetRoot;

    public GameObject targetPrefab;
    private GameObject lastSpawnedTarget;

	public void Refresh () {
        // Кидает новый таргет на позицию
		for (int i = targetRoot.childCount - 1; i >= 0; i--) {
            Destroy(targetRoot.GetChild(i).gameObject);
        }
        
		lastSpawnedTarget = targetPrefab.Spawn(targetRoot);
	}
}
