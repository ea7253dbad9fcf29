/*
 * Succeeds the owning MissionAction as soon as GameModeManager reports that the helicopter was
 * spotted. The listener is added in OnActionStarted and removed in OnActionFinished, both through
 * GameModeManager.Instance, so the manager must exist at those times.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class HelicopterSpottedMissionAction : MonoBehaviour, IMissionAction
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
            GameModeManager.Instance.OnHelicopterSpottedEvent.AddListener(OnHelicopterSpotted);
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnHelicopterSpottedEvent.RemoveListener(OnHelicopterSpotted);
        }
        #endregion
        
        #region Public Functions
        /// <summary>
        /// The spotted helicopter's transform is not used; any spotting report while subscribed
        /// counts.
        /// </summary>
        public void OnHelicopterSpotted(Transform helicopter)
        {
            Debug.Log("HelicopterSpottedMissionAction.OnHelicopterSpotted");

            MissionAction.ActionSucceed();
        }
        #endregion
    }
}
