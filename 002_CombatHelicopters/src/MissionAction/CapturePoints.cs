/*
 * Succeeds the owning MissionAction once every configured CapturePoint belongs to Team. On start
 * it subscribes to each point's capture event, marks all points on the map and checks at once, so
 * the action can succeed immediately if the points are already held. Each check rebuilds the map
 * markers so that only the points Team holds stay shown.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CapturePoints : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private int Team = 1;

        [SerializeField]
        private CapturePoint[] Points;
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
            foreach (var point in Points)
            {
                point.OnPointWasCaptured.AddListener(OnPointWasCaptured);

                MissionAction.AddPositionToMap(point.transform);
            }

            CheckWinConditions();
        }

        public void OnActionFinished(MissionActionResult result)
        {
            foreach (var point in Points)
            {
                point.OnPointWasCaptured.RemoveListener(OnPointWasCaptured);

                MissionAction.RemovePositionFromMap(point.transform);
            }
        }
        #endregion

        #region Public Functions
        public void OnPointWasCaptured(CapturePoint point, int team)
        {
            Debug.LogFormat("CapturePoints.OnPointWasCaptured '{0}' by {1} team", point.gameObject.name, team);

            CheckWinConditions();
        }

        /// <summary>
        /// Clears all markers first, then re-adds only the points owned by Team. With two points of
        /// which one is held, one marker stays and the action is not succeeded. An empty Points
        /// array counts as all captured.
        /// </summary>
        public void CheckWinConditions()
        {
            foreach (var point in Points)
            {
                MissionAction.RemovePositionFromMap(point.transform);
            }

            bool allCaptured = true;
            foreach (var point in Points)
            {
                if ((int)point.GetTeam() != Team)
                {
                    allCaptured = false;
                }
                else
                {
                    MissionAction.AddPositionToMap(point.transform);
                }
            }

            if (allCaptured)
            {
                MissionAction.ActionSucceed();
            }
        }
        #endregion
    }
}
