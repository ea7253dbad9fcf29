using UnityEngine;

/// <summary>
/// Empty placeholder component; it has no behaviour yet.
/// </summary>
public class HelicopterBuilder : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
