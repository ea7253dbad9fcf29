using UnityEngine;



/// <summary>
/// Empty component that runs no behaviour of its own.
/// </summary>
public class MissionStartMenu : MonoBehaviour {

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
	}
}
