/*
 * Creates path objects on a terrain in edit mode as well as play mode. Start only reports an error
 * when no Terrain component is present. NewPath builds a GameObject with a mesh filter, a renderer
 * and an AttachedPathScript, links it back to this terrain and calls that script's NewPath.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PathScript : MonoBehaviour
{
	public void Start ()
	{					//check for Terrain onject being attached

		if (gameObject.GetComponent (typeof(Terrain)) == null) {
			Debug.LogError ("This script must be attached to a terrain object - Null reference will be thrown");
		}
	}

	public void NewPath ()
	{		//function to create a new path object

		GameObject pathObject = new GameObject ();
		pathObject.name = "Path";
		pathObject.AddComponent (typeof(MeshFilter));
		pathObject.AddComponent (typeof(MeshRenderer));
		pathObject.AddComponent<AttachedPathScript> ();

		AttachedPathScript script = (AttachedPathScript)pathObject.GetComponent ("AttachedPathScript");
		script.pathMesh = pathObject;
		script.parentTerrain = gameObject;
		script.NewPath ();
	}
}
