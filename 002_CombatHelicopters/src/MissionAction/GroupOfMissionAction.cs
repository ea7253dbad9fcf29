/*
 * Counts successes reported through OnMissionActionSuccess and succeeds the owning MissionAction
 * when the count reaches CountToWin. Starting and finishing the action do nothing, so the count is
 * never reset between runs.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class GroupOfMissionAction : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private int CountToWin = 1;
        #endregion

        #region Private Fields
        private MissionAction MissionAction;

        private bool IsActivated = false;
        
        private int CurrentCount = 0;
        #endregion

        #region MonoBehaviour Functions
        private void Awake()
        {
            Debug.Log("GroupOfMissionAction.Awake");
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
        }

        public void OnActionFinished(MissionActionResult result)
        {
        }
        #endregion

        #region Public Functions
        public void OnMissionActionSuccess()
        {
            // The check is exact equality, so only the call that reaches CountToWin succeeds and
            // later calls do not. A CountToWin of 0 or less is never reached.
            CurrentCount++;

            Debug.LogFormat("GroupOfMissionAction.OnMissionActionSuccess {0}/{1}", CurrentCount, CountToWin);

            if (CurrentCount == CountToWin)
            {
                MissionAction.ActionSucceed();
            }
        }
        #endregion
    }
}
