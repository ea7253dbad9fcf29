/*
 * Finishes the objective at the first helicopter sighting while active. Turret sightings count
 * too, because the manager's turret notification also raises the generic spotted event.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class HelicopterSpottedMissionAction: MonoBehaviour, IMissionAction
    {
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
            // The listener is attached only while active, so sightings before activation are not
            // heard.
            GameModeManager.Instance.OnHelicopterSpottedEvent.AddListener(OnHelicopterSpotted);
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnHelicopterSpottedEvent.RemoveListener(OnHelicopterSpotted);
        }

        public void OnHelicopterSpotted(Transform helicopter)
        {
            Debug.Log("HelicopterSpottedMissionAction.OnHelicopterSpotted");
            // Any sighting is enough; the transform argument is not examined.
            MissionAction.ActionSucceed();
        }
    }
}
