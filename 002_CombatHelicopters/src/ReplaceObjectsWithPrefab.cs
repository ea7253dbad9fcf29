/*
 * Holds inspector settings only: an object name, a replacement prefab, a parent name, a removal
 * flag and an X rotation.
 */
using UnityEngine;

public class ReplaceObjectsWithPrefab : MonoBehaviour
{
    public string objectName;
    public GameObject prefab;
    public string newParentName;
    public bool removeWhenReplaced = true;
    public float rotateByXon = 90f;
}
