/*
 * Succeeds the objective once every configured capture point belongs to Team. While active it
 * listens to each point's capture event and re-checks on every capture. It also checks right away
 * at start, so points already held count.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CapturePoints : MonoBehaviour, IMissionAction
    {
        [SerializeField] private CapturePoint[] Points;
        [SerializeField] private int Team = 1;

        private MissionAction MissionAction;

        private void Awake()
        {
            MissionAction = GetComponent<MissionAction>();
            MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {

            foreach (CapturePoint point in Points)
            {
                point.OnPointWasCaptured.AddListener(OnPointWasCaptured);
                MissionAction.AddPositionToMap(point.transform);
            }
            CheckWinConditions();
        }
        public void OnActionFinished(MissionActionResult result)
        {

            foreach (CapturePoint point in Points)
            {
                point.OnPointWasCaptured.RemoveListener(OnPointWasCaptured);
                MissionAction.RemovePositionFromMap(point.transform);
            }
        }
        public void OnPointWasCaptured(CapturePoint point, int team)
        {
            Debug.LogFormat("CapturePoints.OnPointWasCaptured '{0}' by {1} team", point.gameObject.name, team);
            CheckWinConditions();
        }

        /// <summary>
        /// Rebuilds the map markers on each call: all points are removed, then only those held by
        /// Team are added back. For example, with three points and two held, two markers return and
        /// the objective stays open.
        /// </summary>
        public void CheckWinConditions()
        {
            foreach (CapturePoint point in Points)
            {
                // Removing first keeps the shared list from collecting duplicates, because the
                // loop below adds again on every check.
                MissionAction.RemovePositionFromMap(point.transform);
            }
            bool result = true;
            foreach (CapturePoint point in Points)
            {
                if (point.GetTeam() != Team)
                {
                    result = false;
                    continue;
                }
                MissionAction.AddPositionToMap(point.transform);
            }
            // With an empty Points array the result stays true, so the objective succeeds as soon
            // as it starts.
            if (result)
            {
                MissionAction.ActionSucceed();
            }
        }

    }
}
