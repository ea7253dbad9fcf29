/*
 * Succeeds a mission step once TargetTroopersCount arriving soldiers of an accepted type have
 * landed within Radius of the point. Distance is measured on the horizontal plane only. On start
 * it resets the counter, subscribes to soldier arrivals and shows the point on the map. On finish
 * it undoes the subscription and the map entry.
 */
using JEM.Unity.Common;
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class TroopsDeploymentMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField]
        private int TargetTroopersCount = 1;
        /// <summary>
        /// When the array is empty, soldiers of any type are accepted.
        /// </summary>
        [SerializeField]
        private int[] TroopersTypes;
        [SerializeField]
        private Transform PointTransform;
        [SerializeField]
        private float Radius = 10f;
        private MissionAction MissionAction;

        private int CurrentTroopersCount = 0;

        /// <summary>
        /// Projects onto X and Z, ignoring height. Without a PointTransform the target is the world
        /// origin.
        /// </summary>
        private Vector2 PointPosition { get => PointTransform != null ? new Vector2(PointTransform.position.x, PointTransform.position.z) : Vector2.zero; }

        private void Awake()
        {
            Debug.Log("TroopsDeploymentMissionAction.Awake");
            this.MissionAction = GetComponent<MissionAction>();
            this.MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            this.MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {
            CurrentTroopersCount = 0;
            GameModeManager.Instance.OnSoldierArrivedEvent.AddListener(OnSoldierArrived);
            // Without a PointTransform nothing goes on the map, yet arrivals are still measured
            // against the origin.
            if (PointTransform != null)
            {
                this.MissionAction.AddPositionToMap(PointTransform);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnSoldierArrivedEvent.RemoveListener(OnSoldierArrived);
            if (PointTransform != null)
            {
                this.MissionAction.RemovePositionFromMap(PointTransform);
            }
        }

        public void OnSoldierArrived(int type, Vector3 position)
        {
            Debug.Log("TroopsDeploymentMissionAction.OnSoldierArrived");
            bool isAcceptedType = true;
            // An empty type list skips filtering, so any type is accepted.
            if (TroopersTypes.Length > 0)
            {
                isAcceptedType = System.Array.Exists(TroopersTypes, p => p == type);
            }
            if (isAcceptedType)
            {
                Vector2 soldierPosition = new Vector2(position.x, position.z);
                Vector2 pointPosition = this.PointPosition;
                // A soldier at (3, 50, 4) with the point at the origin drops its height and gives
                // a distance of 5, inside the default Radius of 10.
                float dist = Vector2.Distance(soldierPosition, pointPosition);
                Debug.Log(string.Format("TroopsDeploymentMissionAction.OnSoldierArrived test={0} radius={1} distance={2}", dist <= this.Radius, this.Radius, dist));
                if (dist <= this.Radius)
                {
                    CurrentTroopersCount++;
                    // Equality makes success fire once, when the count reaches the target.
                    // CurrentTroopersCount is reset when the step starts.
                    if (this.TargetTroopersCount == CurrentTroopersCount)
                    {
                        this.MissionAction.ActionSucceed();
                    }
                }
            }
        }
    }
}
