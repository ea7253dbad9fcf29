/*
 * Holds an id, a prefab and offsets from the object's position, and draws a yellow wire sphere at
 * each offset while selected in the editor.
 */
using UnityEngine;

public class GunSlot : MonoBehaviour
{
	public int id;
	public GameObject prefab;
	public Vector3[] slots;

	void OnDrawGizmosSelected() {
		Color col = Gizmos.color;
		Gizmos.color = Color.yellow;

		if (slots != null)
			foreach (var item in slots) {
				Gizmos.DrawWireSphere(transform.position + item, 0.2f);
			}

		Gizmos.color = col;
	}
}
