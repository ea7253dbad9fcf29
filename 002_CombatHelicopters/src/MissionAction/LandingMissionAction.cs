/*
 * Succeeds the owning MissionAction when the helicopter lands, optionally within Radius of
 * PointTransform. While the action runs, it listens to GameModeManager's landed event and marks
 * the point on the map. Each landing compares the helicopter's and the point's horizontal x-z
 * positions. Without a PointTransform any landing counts, and a landing outside the radius is
 * ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class LandingMissionAction : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private float Radius = 10;

        [SerializeField]
        private Transform PointTransform;
        #endregion

        #region Private Fields
        private MissionAction MissionAction;

        /// <summary>
        /// Height is dropped so only horizontal distance matters; without a manager or helicopter,
        /// the origin is returned.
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
        /// The origin fallback is never reached from OnHelicopterLanded, which reads this only when
        /// PointTransform is set.
        /// </summary>
        private Vector2 PointPosition
        {
            get
            {
                if (PointTransform != null)
                {
                    Vector3 checkPointPosition = PointTransform.position;

                    return new Vector2(checkPointPosition.x, checkPointPosition.z);
                }

                return Vector2.zero;
            }
        }
        #endregion

        #region MonoBehaviour Functions
        private void Awake()
        {
            Debug.Log("LandingMissionAction.Awake");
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
            GameModeManager.Instance.OnHelicopterLandedEvent.AddListener(OnHelicopterLanded);

            if (PointTransform != null)
            {
                MissionAction.AddPositionToMap(PointTransform);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            GameModeManager.Instance.OnHelicopterLandedEvent.RemoveListener(OnHelicopterLanded);

            if (PointTransform != null)
            {
                MissionAction.RemovePositionFromMap(PointTransform);
            }
        }
        #endregion

        #region Public Functions
        public void OnHelicopterLanded()
        {
            Debug.Log("LandingMissionAction.OnHelicopterLanded");

            if (PointTransform != null)
            {
                Vector2 helicopter = HelicopterPosition;
                Vector2 point = PointPosition;

                // Example: with the default Radius of 10, a helicopter offset (6, 8) from the
                // point on x-z is exactly 10 away and still passes, because the test is inclusive.
                if (Vector2.Distance(helicopter, point) <= Radius)
                {
                    MissionAction.ActionSucceed();
                }
            }
            else
            {
                MissionAction.ActionSucceed();
            }
        }
        #endregion
    }
}
