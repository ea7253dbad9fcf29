/*
 * Every checkTime seconds, after a first wait of the same length, this deactivates flagObject when
 * the main camera is farther than distance from this transform and reactivates it when nearer.
 * With the defaults, a camera at 401 units hides it. Without flagObject, the script logs an error
 * and never schedules checks.
 */
using UnityEngine;

public class DisableClothWhenAway : MonoBehaviour
{
    public GameObject flagObject;
    public float distance = 400f;
    public float checkTime = 1f;

    void Start()
    {
        if (flagObject != null)
        {
            InvokeRepeating(
                nameof(CheckCameraDistance),
                checkTime,
                checkTime);
        }
        else
        {
            Debug.LogError(
                $"{nameof(DisableClothWhenAway)}: flagObject = null on " +
                $"{name}");
        }
    }

    void CheckCameraDistance()
    {
        if (Vector3.Distance(
                transform.position,
                Camera.main.transform.position) > distance)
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
