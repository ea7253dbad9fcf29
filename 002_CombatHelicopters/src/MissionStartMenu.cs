using UnityEngine;

/// <summary>
/// This component currently has no behaviour; both callbacks are empty.
/// </summary>
public class MissionStartMenu : MonoBehaviour {

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
