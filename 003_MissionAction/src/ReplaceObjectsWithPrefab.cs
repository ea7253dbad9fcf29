/*
 * Only stores inspector values; it declares no methods acting on them.
 */
using UnityEngine;

public class ReplaceObjectsWithPrefab : MonoBehaviour {
    public string objectName;
    public GameObject prefab;
    public bool removeWhenReplaced = true;
    public string newParentName;
    public float rotateByXon = 90;
}
