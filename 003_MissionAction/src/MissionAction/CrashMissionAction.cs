/*
 * Finishes the objective when the helicopter dies, listening to the manager's dead event only
 * while active. Setting IsNegative on the MissionAction turns the crash into a failure.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CrashMissionAction : MonoBehaviour, IMissionAction
    {
        private MissionAction MissionAction;

        void Awake()
        {
            MissionAction = GetComponent<MissionAction>();
            MissionAction.AddAction(this);
        }

        void OnDestroy()
        {
            MissionAction.DelAction(this);
        }

        //--------------------------------------------------------------------------------------------
        public void OnActionStarted()
        {
            // Requires GameModeManager.Instance to exist when the action starts.
            GameModeManager.Instance.OnHelicopterDeadEvent.AddListener(OnHelicopterDead);
        }
        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnHelicopterDeadEvent.RemoveListener(OnHelicopterDead);
        }

        /// <summary>
        /// A death reported before activation or after finishing is not heard, since the listener
        /// is attached only in between.
        /// </summary>
        public void OnHelicopterDead()
        {
            Debug.Log("CrashMissionAction.OnHelicopterDead");
            MissionAction.ActionSucceed();
        }
    }
}
