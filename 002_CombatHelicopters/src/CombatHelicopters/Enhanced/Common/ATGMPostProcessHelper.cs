/*
 * Turns the post-processing volume on the same GameObject on or off; Awake starts it disabled, so
 * its effect only shows after SetActiveState(true).
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace CombatHelicopters.Enhanced.Common
{
    public sealed class ATGMPostProcessHelper : MonoBehaviour
    {
        public PostProcessVolume Volume { get; private set; }

        private ColorGrading _colorGrading;

        private void Awake()
        {
            Volume = GetComponent<PostProcessVolume>();
            Volume.enabled = false; // DEFAULTLY TURNED OFF
        }

        public void SetActiveState(in bool activeState)
        {
            // Fetches the volume again if it was never stored, since SetActiveState can run before
            // Awake.
            if (Volume == null)
                Volume = GetComponent<PostProcessVolume>();
            Volume.enabled = activeState;
        }
    }
}
