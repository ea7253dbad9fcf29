using UnityEngine;

/// <summary>
/// Editor-only markers: red and blu hold world-space spawn points for the two teams, drawn as
/// 3-unit wire spheres when the object is selected.
/// </summary>
public class SpawnPositions : MonoBehaviour {

	public Vector3[] red;
	public Vector3[] blu;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnDrawGizmosSelected() {
		foreach(var  pos in  red){
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(pos, 3f);
		}
		foreach(var  pos in  blu){
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(pos, 3f);
		}
	}
}
