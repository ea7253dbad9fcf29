/*
 * Succeeds the owning MissionAction when the current helicopter comes within Radius of
 * CheckPointTransform, measured on the horizontal x-z plane. The component disables itself in
 * Awake and is enabled only between OnActionStarted and OnActionFinished, so Update polls the
 * distance only while the action runs. Each frame in range calls ActionSucceed again.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CheckPointMissionAction : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private float Radius = 10;

        [SerializeField]
        private Transform CheckPointTransform;
        #endregion

        #region Private Fields
        private MissionAction MissionAction;

        /// <summary>
        /// Drops height (y) so altitude doesn't count; returns the origin when there is no manager
        /// or helicopter.
        /// </summary>
        private Vector2 HelicopterPosition
        {
            get
            {
                if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentHelicopter != null)
                {
                    Vector3 helicopterPosition = GameModeManager.Instance.CurrentHelicopter.transform.position;

                    return new Vector2(helicopterPosition.x, helicopterPosition.z);
                }

                return Vector2.zero;
            }
        }

        /// <summary>
        /// Also falls back to the origin when no transform is set, so if both fall back the
        /// distance is 0 and passes a non-negative Radius.
        /// </summary>
        private Vector2 CheckPointPosition
        {
            get
            {
                if (CheckPointTransform != null)
                {
                    Vector3 checkPointPosition = CheckPointTransform.position;

                    return new Vector2(checkPointPosition.x, checkPointPosition.z);
                }

                return Vector2.zero;
            }
        }
        #endregion

        #region IMissionActionAction Functions
        public void OnActionStarted()
        {
            enabled = true;

            if (CheckPointTransform != null)
            {
                MissionAction.AddPositionToMap(CheckPointTransform);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            enabled = false;

            if (CheckPointTransform != null)
            {
                MissionAction.RemovePositionFromMap(CheckPointTransform);
            }
        }
        #endregion

        #region MonoBehaviour Functions
        private void Awake()
        {
            MissionAction = GetComponent<MissionAction>();
            MissionAction.AddAction(this);

            // Starts disabled so Update does nothing until the action is started.
            enabled = false;
        }

        private void OnDestroy()
        {
            MissionAction.DelAction(this);
        }

        private void Update()
        {
            var helicopter = HelicopterPosition;
            var checkPoint = CheckPointPosition;

            // Example: a helicopter at (3, 50, 4) and a checkpoint at the origin are 5 apart on
            // x-z, inside the default Radius of 10.
            if (Vector2.Distance(helicopter, checkPoint) <= Radius)
            {
                MissionAction.ActionSucceed();
            }
        }
        #endregion
    }
}
