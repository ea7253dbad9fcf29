using UnityEngine;
using UnityEngine.UI;

public class MapZonePingHUD : GuiBehaviour 
{
    [SerializeField] int PingRepeatTimes = 5;

    void OnEnable()
    {
        // Recycled after the clip has played PingRepeatTimes times, e.g. 0.4 s × 5 = 2 s; scheduled
        // on each enable, so a pooled instance that is reused is recycled too.
        Invoke("DestroyObject", GetComponent<Animation>().clip.length * PingRepeatTimes);
    }
    
    void Update()
    {
        Image.SetAllDirty();
    }
    
    void DestroyObject()
    {
        gameObject.Recycle();
    }
}
