/*
 * Runs one mission step through a guarded lifecycle. ActivateAction sets IsActivated and fires the
 * inspector start event, then the start callbacks of attached components. ActionSucceed,
 * ActionFailed and CancelAction act only while the step is activated, and each clears the flag
 * before notifying anyone. IsNegative swaps the meaning of success and failure for every
 * notification and for the HUD objective. AddPositionToMap and RemovePositionFromMap let attached
 * components put their location on the shared mission points list and send a ping.
 */
using JEM.Unity.Common;
using UnityEngine;

namespace MissionAction
{
    /// <summary>
    /// One mission step. Components on the same object attach through AddAction, and the inspector
    /// events fire alongside them. Succeeding, failing and cancelling each invoke OnFinish, so attached
    /// components get OnActionFinished with the result.
    /// </summary>
    public class MissionAction : MonoBehaviour
    {
        /// <summary>
        /// When set, ActionSucceed reports Negative and fires the failed event, and ActionFailed
        /// reports Success and fires the succeed event.
        /// </summary>
        [SerializeField]
        private bool IsNegative = false;
        /// <summary>
        /// Guards the lifecycle: activation runs only when this is false, and the finish methods
        /// run only when it is true, so repeated calls are ignored.
        /// </summary>
        [SerializeField]
        private bool IsActivated = false;

        /// <summary>
        /// Not serialized and filled only by AddAction at runtime; wiring made in the inspector
        /// goes to OnActionStartedEvent instead.
        /// </summary>
        private UnityEngine.Events.UnityEvent OnStart = new UnityEngine.Events.UnityEvent();
        [Space(10)]
        [SerializeField]
        private UnityEngine.Events.UnityEvent OnActionStartedEvent = new UnityEngine.Events.UnityEvent();
        /// <summary>
        /// Runtime-only channel to attached components, filled by AddAction; OnActionFinishedEvent
        /// is its inspector counterpart.
        /// </summary>
        private MissionActionFinished OnFinish = new MissionActionFinished();
        [SerializeField]
        private MissionActionFinished OnActionFinishedEvent = new MissionActionFinished();
        [Space(10)]
        [SerializeField]
        private UnityEngine.Events.UnityEvent OnActionSucceedEvent = new UnityEngine.Events.UnityEvent();
        [SerializeField]
        private UnityEngine.Events.UnityEvent OnActionCanceledEvent = new UnityEngine.Events.UnityEvent();
        [SerializeField]
        private UnityEngine.Events.UnityEvent OnActionFailedEvent = new UnityEngine.Events.UnityEvent();

        [SerializeField]
        private bool IsVisibleOnMap = true;
        /// <summary>
        /// Passed unchanged to MissionHUD.ChangeObjectiveState on success or failure; cancelling
        /// never uses it.
        /// </summary>
        [SerializeField]
        private int ObjectiveIndex = -1;

        /// <summary>
        /// Wraps the component's callbacks in new delegates; DelAction can remove them with fresh
        /// delegates because delegates over the same target and method compare equal.
        /// </summary>
        public void AddAction(IMissionAction action)
        {
            this.OnStart.AddListener(new UnityEngine.Events.UnityAction(action.OnActionStarted));
            this.OnFinish.AddListener(new UnityEngine.Events.UnityAction<MissionActionResult>(action.OnActionFinished));
        }

        public void DelAction(IMissionAction action)
        {
            this.OnStart.RemoveListener(new UnityEngine.Events.UnityAction(action.OnActionStarted));
            this.OnFinish.RemoveListener(new UnityEngine.Events.UnityAction<MissionActionResult>(action.OnActionFinished));
        }

        /// <summary>
        /// The flag is set before any event fires, so an attached component may finish the step
        /// from inside its own start callback.
        /// </summary>
        public void ActivateAction()
        {
            Debug.Log("MissionAction.ActivateAction IsActivated=" + IsActivated);
            if (!this.IsActivated)
            {
                this.IsActivated = true;
                this.OnActionStartedEvent.Invoke();
                this.OnStart.Invoke();
            }
        }

        public void ActionSucceed()
        {
            Debug.Log("MissionAction.ActionSucceed IsActivated=" + IsActivated);
            if (this.IsActivated)
            {
                // Clearing the flag first means a listener that calls a finish method again during
                // these events is ignored.
                this.DeactivateAction();
                // With IsNegative true, a success becomes Negative and fires OnActionFailedEvent,
                // and because Negative is not Success the HUD shows Failed.
                MissionActionResult result = IsNegative ? MissionActionResult.Negative : MissionActionResult.Success;
                this.OnFinish.Invoke(result);
                if (this.IsNegative)
                {
                    this.OnActionFailedEvent.Invoke();
                }
                else
                {
                    this.OnActionSucceedEvent.Invoke();
                }
                this.OnActionFinishedEvent.Invoke(result);

                MissionHUD.ObjectiveStates state = result == MissionActionResult.Success ? MissionHUD.ObjectiveStates.Complete : MissionHUD.ObjectiveStates.Failed;
                MissionHUD.ChangeObjectiveState(ObjectiveIndex, state);

            }
        }

        public void CancelAction()
        {
            Debug.Log("MissionAction.CancelAction IsActivated=" + IsActivated);
            if (this.IsActivated)
            {
                this.DeactivateAction();
                // Unlike success and failure, cancelling leaves the HUD objective state unchanged.
                this.OnFinish.Invoke(MissionActionResult.Cancel);
                this.OnActionCanceledEvent.Invoke();
                this.OnActionFinishedEvent.Invoke(MissionActionResult.Cancel);
            }
        }

        public void ActionFailed()
        {
            Debug.Log("MissionAction.ActionFailed IsActivated=" + IsActivated);
            if (this.IsActivated)
            {
                this.DeactivateAction();
                // Inverted mapping: when a negative step fails, the result is Success and the HUD
                // shows Complete.
                MissionActionResult result = IsNegative ? MissionActionResult.Success : MissionActionResult.Failed;
                this.OnFinish.Invoke(result);
                if (IsNegative)
                {
                    this.OnActionSucceedEvent.Invoke();
                }
                else
                {
                    this.OnActionFailedEvent.Invoke();
                }
                this.OnActionFinishedEvent.Invoke(result);

                MissionHUD.ObjectiveStates state = result == MissionActionResult.Success ? MissionHUD.ObjectiveStates.Complete : MissionHUD.ObjectiveStates.Failed;
                MissionHUD.ChangeObjectiveState(ObjectiveIndex, state);
            }
        }

        /// <summary>
        /// Does nothing when IsVisibleOnMap is false. Otherwise a ping is sent only if the factory
        /// returns one, but the transform is added to the shared list either way.
        /// </summary>
        public void AddPositionToMap(Transform transform)
        {
            if (this.IsVisibleOnMap)
            {
                PingData ping = PingFactory.SpotPing(transform.position);
                if (ping != null)
                {
                    CombatHelicopters.Pings.PingsManager.Instance.SendPing(ping);
                }
                GameModeManager.MissionsPointsPositions.Add(transform);
            }
        }

        /// <summary>
        /// Guarded by the same flag as AddPositionToMap, so a hidden step never touches the list.
        /// </summary>
        public void RemovePositionFromMap(Transform transform)
        {
            if (this.IsVisibleOnMap)
            {
                GameModeManager.MissionsPointsPositions.Remove(transform);
            }
        }

        private void DeactivateAction()
        {
            this.IsActivated = false;
        }
    }
}
