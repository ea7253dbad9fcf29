/*
 * Succeeds the owning MissionAction once all soldiers found near a point at start have been
 * destroyed. OnActionStarted snapshots the IDs of Team soldiers within Radius of PointTransform,
 * or of this object when no point is set, and tests immediately, so an empty area succeeds at
 * once. Each trooper-destroyed event removes its ID, and the test runs again only when that ID was
 * in the snapshot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyTroopsMissionAction : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private Transform PointTransform;

        [SerializeField]
        private int Team = 2;

        [SerializeField]
        private float Radius = 10;
        #endregion

        #region Private Fields
        private MissionAction MissionAction;

        private List<int> SoldiersIDs = new List<int>();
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
            GameModeManager.Instance.OnTrooperWasDestroyedEvent.AddListener(OnTrooperWasDestroyed);

            // Falls back to this object's transform; OnActionFinished makes the same choice, so
            // the matching marker is removed.
            MissionAction.AddPositionToMap(PointTransform != null ? PointTransform : gameObject.transform);

            SaveTroopsIDs();

            DoTest();
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnTrooperWasDestroyedEvent.RemoveListener(OnTrooperWasDestroyed);

            MissionAction.RemovePositionFromMap(PointTransform != null ? PointTransform : gameObject.transform);
        }
        #endregion

        #region Public Functions
        public void OnTrooperWasDestroyed(int trooperID, int terminatorID)
        {
            // List.Remove returns false for IDs outside the snapshot or already removed, so those
            // troopers don't trigger a test.
            if (SoldiersIDs.Remove(trooperID))
            {
                DoTest();
            }
        }
        #endregion

        #region Private Functions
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

            SoldiersIDs = Battlefield.GetSoldiersIDs(null, (CombatHelicopters.Common.EnhancedNationTeam)Team, position, Radius);
        }
        #endregion
    }
}
