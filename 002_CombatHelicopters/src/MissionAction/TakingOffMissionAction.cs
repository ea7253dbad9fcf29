/*
 * Succeeds a mission step when the helicopter take-off event fires while the step is active. The
 * listener is attached in OnActionStarted and removed in OnActionFinished, so take-offs outside
 * that window are ignored. Awake registers the component with the MissionAction on the same
 * object.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class TakingOffMissionAction : MonoBehaviour, IMissionAction
    {
        private MissionAction MissionAction;

        private void Awake()
        {
            Debug.Log("TakingOffMissionAction.Awake");
            this.MissionAction = GetComponent<MissionAction>();
            this.MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            this.MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {
            Debug.Log("TakingOffMissionAction.OnActionStarted");
            GameModeManager.Instance.OnHelicopterTakeOffEvent.AddListener(OnHelicopterTakeOff);
        }

        public void OnActionFinished(MissionActionResult result)
        {
            Debug.Log("TakingOffMissionAction.OnActionFinished");
            GameModeManager.Instance.OnHelicopterTakeOffEvent.RemoveListener(OnHelicopterTakeOff);
        }

        public void OnHelicopterTakeOff()
        {
            Debug.Log("TakingOffMissionAction.OnHelicopterTakeOff");
            // Finishing the step calls OnActionFinished, which unsubscribes this handler.
            this.MissionAction.ActionSucceed();
        }
    }
}
