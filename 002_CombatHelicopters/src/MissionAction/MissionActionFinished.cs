/*
 * Serializable UnityEvent carrying a MissionActionResult, so it can be configured in the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [System.Serializable]
    public class MissionActionFinished : UnityEvent<MissionActionResult> { }
}
