/*
 * Registers itself upward at Start. After that, it sends LandingTouched or LandingLeft to itself
 * and its parents when its trigger starts or stops overlapping a collider on one of
 * Helper.GroundLayers; other layers are ignored.
 */
using System.Linq;
using UnityEngine;

public class LandingModuleBehaviour : MonoBehaviour
{
    private void Start()
    {
        SendMessageUpwards("RegisterLandingModule", this, SendMessageOptions.DontRequireReceiver);
    }

    private void OnTriggerEnter(Collider other)
    {
        int layer = other.gameObject.layer;
        if (!IsAceptableLayer(layer))
        {
            return;
        }

        
        // One message is sent per entering collider, so overlapping two ground colliders sends two
        // messages.
        SendMessageUpwards("LandingTouched", this, SendMessageOptions.DontRequireReceiver);
    }

    private void OnTriggerExit(Collider other)
    {
        int layer = other.gameObject.layer;
        if (!IsAceptableLayer(layer))
        {
            return;
        }
        
        SendMessageUpwards("LandingLeft", this, SendMessageOptions.DontRequireReceiver);
    }
    
    /*
     * Проверяет, подходит ли слой по списку приемлимых слоёв для посадки
     */
    private bool IsAceptableLayer(int layer)
    {
        return Helper.GroundLayers.Contains(layer);
    }
}
