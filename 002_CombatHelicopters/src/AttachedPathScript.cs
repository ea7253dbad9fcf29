using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The path object PathScript.NewPath makes on a terrain: the object holding the path mesh, the
/// terrain it lies on, and the path's nodes. NewPath starts the path empty at the terrain's origin.
/// </summary>
public class AttachedPathScript : MonoBehaviour
{
	public GameObject pathMesh;

	public GameObject parentTerrain;

	private readonly List<Vector3> nodes = new List<Vector3>();

	public void NewPath()
	{
		nodes.Clear();
		pathMesh.transform.position = parentTerrain.transform.position;
	}
}
