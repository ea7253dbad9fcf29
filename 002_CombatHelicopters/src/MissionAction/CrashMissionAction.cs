/*
 * Succeeds the owning MissionAction when GameModeManager reports the helicopter's death. It
 * subscribes to OnHelicopterDeadEvent only between OnActionStarted and OnActionFinished. Both
 * steps use GameModeManager.Instance directly, so the manager must exist at those times.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CrashMissionAction : MonoBehaviour, IMissionAction
    {
        #region Private Fields
        private MissionAction MissionAction;
        #endregion

        #region MonoBehaviour Functions
        private void Awake()
        {
            MissionAction = GetComponent<MissionAction>();

            MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            MissionAction.DelAction(this);
        }
        #endregion

        #region IMissionAction Functions
        public void OnActionStarted()
        {
            GameModeManager.Instance.OnHelicopterDeadEvent.AddListener(OnHelicopterDead);
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnHelicopterDeadEvent.RemoveListener(OnHelicopterDead);
        }
        #endregion
        
        #region Public Functions
        /// <summary>
        /// Public so it can serve as the event listener; any death report while subscribed counts,
        /// since the event carries no helicopter to check.
        /// </summary>
        public void OnHelicopterDead()
        {
            Debug.Log("CrashMissionAction.OnHelicopterDead");

            MissionAction.ActionSucceed();
        }
        #endregion
    }
}
