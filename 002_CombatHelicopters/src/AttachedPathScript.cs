using UnityEngine;

/// <summary>
/// The path object PathScript.NewPath makes on a terrain: the object holding the path mesh and the
/// terrain it lies on. NewPath starts the path at the terrain's origin.
/// </summary>
public class AttachedPathScript : MonoBehaviour
{
	public GameObject pathMesh;

	public GameObject parentTerrain;

	public void NewPath()
	{
		pathMesh.transform.position = parentTerrain.transform.position;
	}
}
