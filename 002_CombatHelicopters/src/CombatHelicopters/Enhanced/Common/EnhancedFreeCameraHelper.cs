/*
 * Keeps one live instance in a static property, which EnhancedFreeCamera uses to destroy it. Any
 * extra instance logs an error and destroys itself, and only the owning instance clears the
 * property.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    public sealed class EnhancedFreeCameraHelper : MonoBehaviour
    {
        public static EnhancedFreeCameraHelper ActiveInstance { get; private set; }
        private void Awake()
        {
            if (ActiveInstance == null)
                ActiveInstance = this;
            else
            {
                Debug.LogError("yikes");
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (ActiveInstance == this)
                ActiveInstance = null;
        }
    }
}
