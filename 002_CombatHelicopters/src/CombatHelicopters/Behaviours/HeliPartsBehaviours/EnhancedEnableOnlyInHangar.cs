/*
 * Holds one serialized Yes flag, true by default, and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.Behaviours.HeliPartsBehaviours
{
    public sealed class EnhancedEnableOnlyInHangar : MonoBehaviour
    {
        [Header("The object on which this script hangs will be included only in the hangar")] 
        [FormerlySerializedAs("yes")]
        public bool Yes = true;
    }
}
