/*
 * Counts Time down by frame time and recycles the object once it reaches zero or below.
 */
using UnityEngine;

public class LifeTime : MonoBehaviour
{
    public float Time;

    private void Update()
    {
        if(0f < Time)
        {
            Time -= UnityEngine.Time.deltaTime;
        }
        else
        {
            gameObject.Recycle();
        }
    }
}
