/*
 * Succeeds when the helicopter lands, listening to the manager's landed event while active. With
 * PointTransform set, only a landing within Radius of it on the horizontal x-z plane counts, and
 * the point is marked on the map. Without a point, any landing succeeds. A landing too far away
 * leaves the objective open for the next one.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class LandingMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField] private Transform PointTransform;
        [SerializeField] private float Radius = 10f;

        private MissionAction MissionAction;

        Vector2 HelicopterPosition
        {
            get
            {
                if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentHelicopter != null)
                {
                    Vector3 helicopterPosition = GameModeManager.Instance.CurrentHelicopter.transform.position;
                    return new Vector2(helicopterPosition.x, helicopterPosition.z);
                }
                // Without a manager or a loaded helicopter this yields (0, 0), so the check then
                // measures from the world origin.
                return Vector2.zero;
            }
        }

        Vector2 PointPosition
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

        //--------------------------------------------------------------------------------------------

        void Awake()
        {
            Debug.Log("LandingMissionAction.Awake");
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

        public void OnHelicopterLanded()
        {
            Debug.Log("LandingMissionAction.OnHelicopterLanded");
            if(PointTransform != null)
            {
                Vector2 helicopterPosition = HelicopterPosition;
                Vector2 checkPointPosition = PointPosition;
                float distance = Vector2.Distance(helicopterPosition, checkPointPosition);
                // Example: a point at (100, 0, 100), Radius 10 and a landing at (106, 0, 108) give
                // a distance of exactly 10. That passes because the test is inclusive, while a
                // landing at (111, 0, 100) is ignored.
                if (distance <= Radius)
                {
                    MissionAction.ActionSucceed();
                }
                // Returning here keeps a far landing from reaching the unconditional success
                // below.
                return;
            }            
            // Reached only when no point is configured.
            MissionAction.ActionSucceed();            
        }
    }
}
