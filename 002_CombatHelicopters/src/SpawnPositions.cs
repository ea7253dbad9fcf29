/*
 * Holds red and blue spawn points and shows each one as a small coloured wire sphere while the
 * object is selected.
 */
using UnityEngine;

public class SpawnPositions : MonoBehaviour
{
    public Vector3[] red;
    public Vector3[] blu;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Points are drawn as given, without this object's transform.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        foreach (Vector3 p in red)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(p, 3f);
        }

        foreach (Vector3 p in blu)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(p, 3f);
        }
    }
}
