/*
 * Counts calls to OnMissionActionSuccess and succeeds when the count reaches CountToWin. Starting
 * and finishing do nothing, and the count is never reset.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class GroupOfMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField] private int CountToWin = 1;

        private MissionAction MissionAction;
        private bool IsActivated;
        private int CurrentCount;

        void Awake()
        {
            Debug.Log("GroupOfMissionAction.Awake");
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
        }

        public void OnActionFinished(MissionActionResult result)
        {
        }

        public void OnMissionActionSuccess()
        {
            CurrentCount++;
            Debug.LogFormat("GroupOfMissionAction.OnMissionActionSuccess {0}/{1}", CurrentCount, CountToWin);
            // Equality means only the call that reaches the target finishes. With CountToWin 3,
            // the third call succeeds and later ones do not. Calls made before activation still
            // count, while ActionSucceed ignores them.
            if (CurrentCount == CountToWin)
            {
                MissionAction.ActionSucceed();
            }
        }
    }
}
