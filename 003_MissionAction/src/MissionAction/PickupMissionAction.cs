/*
 * Succeeds once every soldier found near the point at activation has been reported picked up. The
 * ids are captured once at start from Battlefield.GetSoldiersIDs, using the local player's id and
 * no team, so later soldiers are not tracked. Each pickup report removes its id, and an empty list
 * finishes the objective.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class PickupMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField] private Transform PointTransform;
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
            GameModeManager.Instance.OnTrooperWasPickedUpEvent.AddListener(OnTrooperWasPickedUp);
            // Uses this object's transform when no point is set, matching the removal in
            // OnActionFinished.
            MissionAction.AddPositionToMap(PointTransform != null ? PointTransform : gameObject.transform);            
            SaveTroopsIDs();
            // With no soldiers found, the objective succeeds immediately.
            DoTest();
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnTrooperWasPickedUpEvent.RemoveListener(OnTrooperWasPickedUp);
            MissionAction.RemovePositionFromMap(PointTransform != null ? PointTransform : gameObject.transform);
        }

        public void OnTrooperWasPickedUp(int trooperID)
        {
            // Pickups of soldiers outside the snapshot return false and leave the list untouched.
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
            int localPlayer = PhotonStarter.Ref.LocalPlayerId();
            // The returned list replaces any earlier one.
            SoldiersIDs = Battlefield.GetSoldiersIDs(localPlayer, null, position, Radius);
        }
    }
}
