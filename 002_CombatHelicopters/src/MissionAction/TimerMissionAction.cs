/*
 * Succeeds a mission step TimerDuration seconds after it starts, using Unity's Invoke to schedule
 * the success. It can optionally show a HUD countdown while the step runs.
 */
using UnityEngine;

namespace MissionAction
{

    [RequireComponent(typeof(MissionAction))]

    public class TimerMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField]
        private float TimerDuration;
        [SerializeField]
        private bool IsTimerVisible = true;
        private MissionAction MissionAction;

        private void Awake()
        {
            Debug.Log("TimerMissionAction.Awake");
            this.MissionAction = GetComponent<MissionAction>();
            this.MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            this.MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {
            if (this.IsTimerVisible)
            {
                MissionHUD.SetTimer(TimerDuration);
            }

            // The string must match the InvokedMethod name. CancelInvoke in OnActionFinished stops
            // a pending call if the step ends early by cancel or failure.
            Invoke("InvokedMethod", TimerDuration);
        }

        public void OnActionFinished(MissionActionResult result)
        {
            if (this.IsTimerVisible)
            {
                MissionHUD.HideTimer();
            }

            CancelInvoke("InvokedMethod");
        }

        private void InvokedMethod()
        {
            Debug.Log("TimerMissionAction.InvokedMethod");
            this.MissionAction.ActionSucceed();
        }
    }
}
