using UnityEngine;

/// <summary>
/// Holds convoy route points set in the inspector; the class has no behaviour of its own.
/// </summary>
public class ConvoyPathway : MonoBehaviour
{
    public Vector3[] waypoints;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
