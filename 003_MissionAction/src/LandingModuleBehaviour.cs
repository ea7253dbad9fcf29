/*
 * Reports a trigger's ground contact to its ancestors: Start registers it through
 * RegisterLandingModule, then each enter or exit of a collider on a layer in Helper.GroundLayers
 * sends LandingTouched or LandingLeft, with no receiver required.
 */
using UnityEngine;

public class LandingModuleBehaviour : MonoBehaviour {
	void Start() {
		SendMessageUpwards("RegisterLandingModule", this, SendMessageOptions.DontRequireReceiver);
	}
	
    void OnTriggerEnter(Collider other) {
        if(IsAceptableLayer(other.gameObject.layer)) {
            SendMessageUpwards("LandingTouched", this, SendMessageOptions.DontRequireReceiver);
        }
    }
	
    void OnTriggerExit(Collider other) {
        if(IsAceptableLayer(other.gameObject.layer)) {
            SendMessageUpwards("LandingLeft", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private bool IsAceptableLayer(int layer) {
        return Helper.GroundLayers.Contains(layer);
    }
}
