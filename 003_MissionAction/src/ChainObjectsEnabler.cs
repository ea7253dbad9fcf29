/*
 * Turns a list of child objects on and off together with this component. Null list entries are
 * logged and dropped once in Awake, so later toggling never touches a missing object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChainObjectsEnabler : ModernBehaviour
{
    [SerializeField]
	private List<GameObject> Objects;    
    
    private void Awake()
    {
        // Walking backwards keeps RemoveAt from shifting entries that are still to be checked.
        for (int i = Objects.Count - 1; i >= 0; i--)
        {
            if (Objects[i] == null)
            {
                Debug.LogError("Null objects on '" + gameObject.name + "' #" + i);
                Objects.RemoveAt(i);
            }
        }        
    }


    /// <summary>
    /// Unity calls Awake before the first OnEnable, so the list is already free of nulls here.
    /// </summary>
    private void OnEnable()
    {
        SetObjects(true);
    }


    private void OnDisable()
    {
        SetObjects(false);
    }


    private void SetObjects(bool enabled)
    {
        foreach (var item in Objects)
        {
            item.SetActive(enabled);
        }
    }
}
