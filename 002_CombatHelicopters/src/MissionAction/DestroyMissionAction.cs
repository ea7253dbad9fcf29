/*
 * Decides the owning MissionAction's outcome from the destruction of one Target object. While the
 * action runs, it listens to GameModeManager's object-destroyed event and shows Target on the map.
 * Destroying other objects is ignored. Destroying Target succeeds, unless OnlyByPlayer is set and
 * the destroyer's ID differs from the local player's, in which case the action fails.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyMissionAction : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private GameObject Target;

        /// <summary>
        /// When false, any destroyer of Target counts as success.
        /// </summary>
        [SerializeField]
        private bool OnlyByPlayer = false;
        #endregion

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
            GameModeManager.Instance.OnObjectWasDestroyedEvent.AddListener(OnObjectWasDestroyed);

            if (Target != null)
            {
                MissionAction.AddPositionToMap(Target.transform);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnObjectWasDestroyedEvent.RemoveListener(OnObjectWasDestroyed);

            if (Target != null)
            {
                MissionAction.RemovePositionFromMap(Target.transform);
            }
        }
        #endregion

        #region Public Functions
        public void OnObjectWasDestroyed(GameObject destroyedObject, int terminatorID)
        {
            if (Target == destroyedObject)
            {
                // Example: with OnlyByPlayer set, a terminatorID equal to LocalPlayerId() succeeds
                // and any other ID fails; with it cleared, the ID is not read.
                if (!OnlyByPlayer || terminatorID == CombatHelicopters.Photon.PhotonStarter.Ref.LocalPlayerId())
                {
                    MissionAction.ActionSucceed();
                }
                else
                {
                    MissionAction.ActionFailed();
                }
            }
        }
        #endregion
    }
}
