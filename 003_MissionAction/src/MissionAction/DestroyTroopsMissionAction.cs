/*
 * Succeeds once every soldier of Team found within Radius of the point at activation has been
 * destroyed. The ids are captured once at start, so soldiers arriving later are not tracked. Each
 * destroyed report removes its id, and the list becoming empty finishes the objective.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyTroopsMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField] private Transform PointTransform;
        [SerializeField] private int Team = 2;
        [SerializeField] private float Radius = 10f;

        private MissionAction MissionAction;
        private List<int> SoldiersIDs = new List<int>();

        //--------------------------------------------------------------------------------------------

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
            GameModeManager.Instance.OnTrooperWasDestroyedEvent.AddListener(OnTrooperWasDestroyed);
            // Falls back to this object's transform when no point is set. OnActionFinished makes
            // the same choice, so the same marker is removed.
            MissionAction.AddPositionToMap(PointTransform != null ? PointTransform : gameObject.transform);            
            SaveTroopsIDs();            
            // Checking at once means an area with no matching soldiers succeeds immediately.
            DoTest();
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnTrooperWasDestroyedEvent.RemoveListener(OnTrooperWasDestroyed);
            MissionAction.RemovePositionFromMap(PointTransform != null ? PointTransform : gameObject.transform);
        }

        public void OnTrooperWasDestroyed(int trooperID, int terminatorID)
        {
            // Remove returns false for ids outside the snapshot, so unrelated deaths never trigger
            // the test.
            bool result = SoldiersIDs.Remove(trooperID);
            if (result)
            {
                DoTest();
            }
        }

        private void DoTest()
        {
            if (SoldiersIDs.Count == 0)
            {
                MissionAction.ActionSucceed();
            }
        }

        private void SaveTroopsIDs()
        {
            Vector3 position = (PointTransform != null ? PointTransform.position : gameObject.transform.position);
            // The returned list replaces any earlier snapshot.
            SoldiersIDs = Battlefield.GetSoldiersIDs(null, Team, position, Radius);
        }
    }
}
