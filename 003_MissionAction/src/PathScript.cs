/*
 * Terrain-side editor helper. Start, which also runs in edit mode, logs an error when the object
 * has no Terrain. NewPath creates a separate Path object with mesh components and an
 * AttachedPathScript linked to this terrain, then calls that script's NewPath to begin the path.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip ()]
[ExecuteInEditMode]

public class PathScript : MonoBehaviour
{

    public void Start ()
    {
        Terrain thisTerrain = (Terrain)gameObject.GetComponent (typeof(Terrain));
        if (null == thisTerrain)
            Debug.LogError ("This script must be attached to a terrain object - Null reference will be thrown");
    }

    public void NewPath ()
    {//keep new paths as seperate game objects, so as not to dirty up terrain data file
        GameObject newPath = new GameObject ();
        newPath.name = "Path";

        newPath.AddComponent (typeof(MeshFilter));
        newPath.AddComponent (typeof(MeshRenderer));
        newPath.AddComponent<AttachedPathScript> ();

        AttachedPathScript apsCompon = (AttachedPathScript)newPath.GetComponent ("AttachedPathScript");

        apsCompon.pathMesh = newPath;
        apsCompon.parentTerrain = gameObject;
        apsCompon.NewPath ();
    }
}
