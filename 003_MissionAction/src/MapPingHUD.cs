/*
 * Plays a ping animation on the map, chosen by ping type, optionally plays a radio clip, and then
 * recycles the object. The type-to-settings table is static; the first instance to wake builds it
 * from its serialized list, and every later instance shares it. SetType needs Awake to have run,
 * and it schedules the recycle once the animation has repeated RepeatTimes times.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Animation))]
public class MapPingHUD : GuiBehaviour 
{
    #region Nested
    [System.Serializable]
    class PingTypeDataStorage
    {
        public PingData.Type Type;
        public PingTypeData Data;
    }

    [System.Serializable]
    class PingTypeData
    {
        public AudioClip Audio;
        public AnimationClip Clip;
        public int RepeatTimes = 1;
    }
    #endregion

    [SerializeField] List<PingTypeDataStorage> PingTypes;
    /// <summary>
    /// Because this is shared and built only once, the PingTypes lists of later instances are never
    /// read. A type listed twice makes Dictionary.Add throw.
    /// </summary>
    static Dictionary<PingData.Type, PingTypeData> PingData;

    Animation Animation;
    PingData.Type Type;
    
    void Awake()
    {
        Animation = GetComponent<Animation>();

        if(PingData == null)
        {
            PingData = new Dictionary<PingData.Type, PingTypeData>(PingTypes.Count);
            foreach(var dataStorage in PingTypes)
	        {
		        PingData.Add(dataStorage.Type, dataStorage.Data);
	        }
        }
    }
    
    void Update()
    {
        Image.SetAllDirty();
    }
    
    public void SetType(PingData.Type type, AudioClip clipToPlay)
    {
        Type = type;
        PingTypeData currentData;
        // An unknown type, or one mapped to null, falls back to the first entry in the
        // dictionary's enumeration order and logs an error.
        if(!PingData.TryGetValue(Type, out currentData) || currentData == null)
        {
            var enumerator = PingData.Values.GetEnumerator();
            enumerator.MoveNext();
            currentData = enumerator.Current;
            Debug.LogError("Couldn't find ping parameters in MapPingHUD for ping " + Type);
        }
        Animation.Play(currentData.Clip.name);
        // For example, a 0.5 s clip with RepeatTimes 3 is recycled 1.5 s after SetType.
        Invoke("DestroyObject", currentData.Clip.length * currentData.RepeatTimes);
        
        if(clipToPlay != null)
        {
            AudioInHUD.PlayRadioPingClip(clipToPlay);
        }
    }
    
    void DestroyObject()
    {
        gameObject.Recycle();
    }
}
