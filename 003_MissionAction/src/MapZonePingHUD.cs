using UnityEngine;
using UnityEngine.UI;

public class MapZonePingHUD : GuiBehaviour 
{
    [SerializeField] int PingRepeatTimes = 5;

    void Awake()
    {
        // Recycled after the clip has played PingRepeatTimes times, e.g. 0.4 s × 5 = 2 s.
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
