/*
 * Finishes the objective when the manager reports Target destroyed, and marks Target on the map
 * while active. If OnlyByPlayer is set, destruction by anyone but the local player fails the
 * objective instead.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField]private GameObject Target;
        [SerializeField] bool OnlyByPlayer;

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
            GameModeManager.Instance.OnObjectWasDestroyedEvent.AddListener(OnObjectWasDestroyed);
            if (Target != null)
            {
                MissionAction.AddPositionToMap(Target.transform);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            // The listener is removed on any result, including Cancel, so later reports do not
            // reach a finished action.
            GameModeManager.Instance.OnObjectWasDestroyedEvent.RemoveListener(OnObjectWasDestroyed);
            if (Target != null)
            {
                MissionAction.RemovePositionFromMap(Target.transform);
            }
        }

        public void OnObjectWasDestroyed(GameObject gameObject, int terminatorID)
        {
            // The destroyed object is matched by reference; every other destruction is ignored.
            if (Target == gameObject)
            {
                // Example: with OnlyByPlayer false, any terminatorID succeeds. With it true, a
                // terminatorID equal to the local player's id succeeds and any other id fails.
                if(!OnlyByPlayer || (terminatorID == PhotonStarter.Ref.LocalPlayerId()))
                {
                    MissionAction.ActionSucceed();
                }
                else
                {
                    MissionAction.ActionFailed();
                }                
            }
        }

    }
}
