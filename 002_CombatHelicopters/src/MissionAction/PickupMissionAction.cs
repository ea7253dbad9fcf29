/*
 * Succeeds a mission step once every soldier ID captured at the start has been reported as picked
 * up. On start it subscribes to the pickup event, shows the point on the map, and takes a snapshot
 * of the IDs that Battlefield.GetSoldiersIDs returns for the local player id, the point and
 * Radius. It then checks at once, so an empty snapshot succeeds immediately. Each matching pickup
 * removes one ID and checks again.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using System.Collections.Generic;
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class PickupMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField]
        private Transform PointTransform;
        [SerializeField]
        private float Radius = 10f;
        private MissionAction MissionAction;
        /// <summary>
        /// Replaced at every start; soldiers that arrive later are never added.
        /// </summary>
        private List<int> SoldiersIDs = new List<int>();

        private void Awake()
        {
            this.MissionAction = GetComponent<MissionAction>();
            this.MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            this.MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {
            GameModeManager.Instance.OnTrooperWasPickedUpEvent.AddListener(OnTrooperWasPickedUp);
            this.MissionAction.AddPositionToMap(PointTransform != null ? PointTransform : this.gameObject.transform);

            SaveTroopsIDs();
            DoTest();
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnTrooperWasPickedUpEvent.RemoveListener(OnTrooperWasPickedUp);
            this.MissionAction.RemovePositionFromMap(PointTransform != null ? PointTransform : this.gameObject.transform);
        }

        public void OnTrooperWasPickedUp(int trooperID)
        {
            // Remove returns false for IDs that are not in the snapshot, so unrelated or repeated
            // pickups trigger no check.
            if (SoldiersIDs.Remove(trooperID))
            {
                DoTest();
            }
        }

        private void DoTest()
        {
            if (SoldiersIDs.Count == 0)
            {
                this.MissionAction.ActionSucceed();
            }
        }

        private void SaveTroopsIDs()
        {
            Vector3 position = PointTransform != null ? PointTransform.position : this.gameObject.transform.position;
            int id = PhotonStarter.Ref.LocalPlayerId();
            SoldiersIDs = Battlefield.GetSoldiersIDs(id, null, position, Radius);
        }
    }
}
