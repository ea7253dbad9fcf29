/*
 * Holds two GameObject arrays and two Renderer arrays, assigned in the inspector, with no
 * behaviour of its own.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.Editor
{
    public sealed class LightDisabler : MonoBehaviour
    {
        public GameObject[] ObjectsLightsOn;
        public GameObject[] ObjectsLightsOff;

        [Space] public Renderer[] RenderersLightsOn;

        public Renderer[] RenderersLightsOff;
    }
}
