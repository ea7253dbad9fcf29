/*
 * Completes a mission action when the helicopter takes off. On Awake the component registers with
 * the MissionAction on the same GameObject, which RequireComponent guarantees. While the action
 * runs, it listens to GameModeManager's take-off event and reports success through ActionSucceed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction {
    /// <summary>
    /// Действие миссии - Взлет вертолета
    /// </summary>
    [RequireComponent(typeof(MissionAction))]
    public class TakingOffMissionAction : MonoBehaviour,IMissionAction {
        private MissionAction MissionAction;

        /// <summary>
        /// Старт
        /// </summary>
        private void Awake() {
            Debug.Log("TakingOffMissionAction.Awake");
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
        /// Реализация действия
        /// </summary>
        public void OnActionStarted() {
            Debug.Log("TakingOffMissionAction.OnActionStarted");
            // The listener is attached only here, so take-offs before the action starts are not
            // counted.
            GameModeManager.Instance.OnHelicopterTakeOffEvent.AddListener(OnHelicopterTakeOff);
        }

        /// <summary>
        /// Реализация завершения действия
        /// </summary>
        public void OnActionFinished(MissionActionResult result) {
            Debug.Log("TakingOffMissionAction.OnActionFinished");
            // Removing the listener stops later take-offs from reporting success again after the
            // action has finished.
            GameModeManager.Instance.OnHelicopterTakeOffEvent.RemoveListener(OnHelicopterTakeOff);
        }

        /// <summary>
        /// Проверка результата
        /// </summary>
        public void OnHelicopterTakeOff() {
            Debug.Log("TakingOffMissionAction.OnHelicopterTakeOff");
            MissionAction.ActionSucceed();
        }
    }
}
