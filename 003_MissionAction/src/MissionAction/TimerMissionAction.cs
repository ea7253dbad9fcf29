/*
 * Completes a mission action after TimerDuration seconds and can show a countdown in the HUD.
 * Awake registers the component with the MissionAction on the same GameObject. OnActionStarted
 * schedules InvokedMethod through Unity's Invoke. OnActionFinished cancels that call and hides the
 * timer, so an action that finishes before the delay ends never succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionAction {
    /// <summary>
    /// Действие миссии - Таймер
    /// </summary>
    [RequireComponent(typeof(MissionAction))]   
    public class TimerMissionAction : MonoBehaviour, IMissionAction {
        /// <summary>
        /// Длительность таймера
        /// </summary>
        [SerializeField] private float TimerDuration = 0f;

        private MissionAction MissionAction;

        /// <summary>
        /// ТАймер отображается в HUD
        /// </summary>
        [SerializeField] private bool IsTimerVisible=true;

        /// <summary>
        /// Старт
        /// </summary>
        private void Awake() {
            Debug.Log("TimerMissionAction.Awake");
            MissionAction=GetComponent<MissionAction>();
            MissionAction.AddAction(this);
        }
        
        /// <summary>
        /// Финиш
        /// </summary>
        private void OnDestroy() {
            MissionAction.DelAction(this);
        }
        
        /// <summary>
        /// Запуск действия
        /// </summary>
        public void OnActionStarted() {
            if(IsTimerVisible) {
                MissionHUD.SetTimer(TimerDuration);
            }
            // Invoke finds the method by its name string, so renaming InvokedMethod breaks the
            // call without a compile error.
            Invoke("InvokedMethod",TimerDuration);
        }

        /// <summary>
        /// Финиш действия
        /// </summary>
        public void OnActionFinished(MissionActionResult result) {
            if(IsTimerVisible) {
                MissionHUD.HideTimer();
            }
            // This must use the same name string as the Invoke call, or the pending success call
            // is not cancelled.
            CancelInvoke("InvokedMethod");
        }

        private void InvokedMethod() {
            Debug.Log("TimerMissionAction.InvokedMethod");
            MissionAction.ActionSucceed();
        }
    }
}
