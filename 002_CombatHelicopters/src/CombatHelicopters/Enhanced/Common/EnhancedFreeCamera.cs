/*
 * Toggles a free-flying camera with keypad 7. Turning it on stores and disables the main camera,
 * then spawns the FreeCamera prefab at that camera's position with identity rotation. Turning it
 * off re-enables the stored camera and destroys the spawned object found through
 * EnhancedFreeCameraHelper.ActiveInstance.
 */
using JEM.Unity.Extension;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    public class EnhancedFreeCamera : MonoBehaviour
    {
        [Space] 
        public GameObject FreeCamera;

        private Camera _lastCamera;
        private bool _freeActive;

        private void Update()
        {
            if (_freeActive)
            {
                if (Input.GetKeyDown(KeyCode.Keypad7))
                {
                    _freeActive = false;
                    if (_lastCamera != null)
                        _lastCamera.SetActive(true);
                    if (EnhancedFreeCameraHelper.ActiveInstance != null)
                        Destroy(EnhancedFreeCameraHelper.ActiveInstance.gameObject);
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.Keypad7))
                {
                    _freeActive = true;
                    // The camera is stored before it is switched off so the next press can restore
                    // it. With no main camera, the prefab keeps its default position.
                    _lastCamera = Camera.main;
                    if (_lastCamera != null)
                        _lastCamera.SetActive(false);
                    GameObject instance = Instantiate(FreeCamera);
                    if (_lastCamera != null)
                        instance.transform.position = _lastCamera.transform.position;
                    instance.transform.rotation = Quaternion.identity;
                }
            }
        }
    }
}
