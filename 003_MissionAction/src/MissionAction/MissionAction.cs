/*
 * Holds the state of one mission objective and drives the components that decide it. Sibling
 * components implementing IMissionAction register in Awake through AddAction. ActivateAction
 * raises the Inspector start event and then starts every registered component. Components report
 * back with ActionSucceed or ActionFailed, and IsNegative swaps the outcome. Each finishing path
 * acts only while active and clears the flag first. It then tells the components through OnFinish
 * before raising the Inspector events, and except for cancel it updates the HUD objective.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [Serializable]
    public class MissionActionFinished : UnityEvent<MissionActionResult> { }

    public class MissionAction : MonoBehaviour
    {
        /// <summary>
        /// When true, a component's success becomes a failure and its failure a success; paired
        /// with CrashMissionAction, a crash fails the objective.
        /// </summary>
        [SerializeField] private bool IsNegative = false;
        /// <summary>
        /// Serialized, so it can start true from the Inspector. ActivateAction then raises no start
        /// events, while finishing calls still act.
        /// </summary>
        [SerializeField] private bool IsActivated = false;
        [SerializeField] 
        [Space(10)]
        private UnityEvent OnActionStartedEvent = new UnityEvent();
        [SerializeField] 
        private MissionActionFinished OnActionFinishedEvent = new MissionActionFinished();
        [SerializeField]
        [Space(10)]
        private UnityEvent OnActionSucceedEvent = new UnityEvent();
        [SerializeField] private UnityEvent OnActionCanceledEvent = new UnityEvent();
        [SerializeField] private UnityEvent OnActionFailedEvent = new UnityEvent();
        [SerializeField] private bool IsVisibleOnMap = true;
        [SerializeField] private int ObjectiveIndex = -1;

        /// <summary>
        /// Internal events carrying the registered components' callbacks, kept apart from the
        /// Inspector events above.
        /// </summary>
        private UnityEvent OnStart = new UnityEvent();
        private MissionActionFinished OnFinish = new MissionActionFinished();
        //--------------------------------------------------------------------------------------------
        public void AddAction(IMissionAction action)
        {
            OnStart.AddListener(action.OnActionStarted);
            OnFinish.AddListener(action.OnActionFinished);
        }

        public void DelAction(IMissionAction action)
        {
            OnStart.RemoveListener(action.OnActionStarted);
            OnFinish.RemoveListener(action.OnActionFinished);
        }
        //--------------------------------------------------------------------------------------------
        public void ActivateAction()
        {
            Debug.Log("MissionAction.ActivateAction IsActivated=" + IsActivated);
            // A second activation while active is ignored, so components are not started twice.
            if (!IsActivated)
            {
                IsActivated = true;
                OnActionStartedEvent.Invoke();
                OnStart.Invoke();
            }
        }
        public void ActionSucceed()
        {
            Debug.Log("MissionAction.ActionSucceed IsActivated=" + IsActivated);
            if (IsActivated)
            {
                // Clearing the flag before notifying makes any further finish call from inside the
                // listeners a no-op, so an objective ends only once.
                DeactivateAction();
                // Example: IsNegative false gives Success and the succeed event; IsNegative true
                // gives Failed and the failed event.
                MissionActionResult result = (IsNegative ? MissionActionResult.Failed : MissionActionResult.Success);
                OnFinish.Invoke(result);
                if (IsNegative)
                    OnActionFailedEvent.Invoke();
                else
                    OnActionSucceedEvent.Invoke();                
                OnActionFinishedEvent.Invoke(result);

                MissionHUD.ChangeObjectiveState(ObjectiveIndex, result == MissionActionResult.Success ? MissionHUD.ObjectiveStates.Successfull : MissionHUD.ObjectiveStates.Failed);
            }
        }
        public void CancelAction()
        {
            Debug.Log("MissionAction.CancelAction IsActivated=" + IsActivated);
            if (IsActivated)
            {
                DeactivateAction();
                // Cancel leaves the HUD objective state unchanged.
                OnFinish.Invoke(MissionActionResult.Cancel);
                OnActionCanceledEvent.Invoke();
                OnActionFinishedEvent.Invoke(MissionActionResult.Cancel);
            }
        }
        public void ActionFailed()
        {
            Debug.Log("MissionAction.ActionFailed IsActivated=" + IsActivated);
            if (IsActivated)
            {
                DeactivateAction();
                // The components finish before the public events, as in ActionSucceed.
                MissionActionResult result = (IsNegative ? MissionActionResult.Success : MissionActionResult.Failed);
                OnFinish.Invoke(result);
                if (IsNegative)
                {
                    OnActionSucceedEvent.Invoke();
                }
                else
                {
                    OnActionFailedEvent.Invoke();
                }
                OnActionFinishedEvent.Invoke(result);
                MissionHUD.ChangeObjectiveState(ObjectiveIndex, result == MissionActionResult.Success ? MissionHUD.ObjectiveStates.Successfull : MissionHUD.ObjectiveStates.Failed);
            }
        }
        //--------------------------------------------------------------------------------------------
        public void AddPositionToMap(Transform transform)
        {
            // When IsVisibleOnMap is false, adding and removing both do nothing, so the shared
            // list stays consistent.
            if (IsVisibleOnMap)
            {
                // A ping is sent only if the factory returns one, but the transform is listed
                // either way.
                PingData ping = PingFactory.SpotPing(transform.position);
                if (ping != null)
                {
                    Singleton<PingsManager>.Instance.SendPing(ping);
                }
                GameModeManager.MissionsPointsPositions.Add(transform);
            }            
        }

        public void RemovePositionFromMap(Transform transform)
        {
            if (IsVisibleOnMap)
            {
                // List.Remove takes out one occurrence, so a transform added twice stays listed
                // until it is removed twice.
                GameModeManager.MissionsPointsPositions.Remove(transform);
            }
        }
        //--------------------------------------------------------------------------------------------
        void DeactivateAction()
        {
            IsActivated = false;
        }
    }
}
