/*
 * Every checkTime seconds, compares the main camera's distance to this object with distance,
 * deactivating flagObject beyond it and reactivating it once the camera returns; without a
 * flagObject nothing is scheduled and an error is logged.
 */
using UnityEngine;

public class DisableClothWhenAway : MonoBehaviour {
    public GameObject flagObject;
    public float distance = 400f;
    public float checkTime = 1f;
    // Use this for initialization
    void Start ()
	{
	    if (flagObject != null)
	    {
            InvokeRepeating("CheckCameraDistance", checkTime, checkTime);
        }
	    else
	        Debug.LogError("DisableClothWhenAway: flagObject = null on " + name);
	}

    void CheckCameraDistance()
    {
        if (Vector3.Distance(transform.position, Camera.main.transform.position) > distance)
        {
            // SetActive is called only when the state actually changes.
            if (flagObject.activeSelf)
            {
                flagObject.SetActive(false);
            }
        }
        else
        {
            if (!flagObject.activeSelf)
            {
                flagObject.SetActive(true);
            }
        }
    }
}
