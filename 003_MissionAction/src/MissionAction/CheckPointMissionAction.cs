/*
 * Succeeds when the current helicopter comes within Radius of the checkpoint. Distance is measured
 * on the horizontal x-z plane, so altitude is ignored. The component disables itself in Awake, so
 * Update polls the distance only between OnActionStarted and OnActionFinished. Those two methods
 * also add and remove the checkpoint marker.
 */
using UnityEngine;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class CheckPointMissionAction : MonoBehaviour, IMissionAction
    {
        [SerializeField] private Transform CheckPointTransform;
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
                // Without a manager or a loaded helicopter this yields (0, 0), so the distance is
                // then measured from the world origin.
                return Vector2.zero;
            }
        }

        Vector2 CheckPointPosition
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

        //--------------------------------------------------------------------------------------------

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

        void Awake()
        {
            MissionAction = GetComponent<MissionAction>();
            MissionAction.AddAction(this);
            // Keeps Update from running before the objective is activated.
            enabled = false;
        }

        void OnDestroy()
        {
            MissionAction.DelAction(this);
        }

        void Update()
        {
            Vector2 helicopterPosition = HelicopterPosition;
            Vector2 checkPointPosition = CheckPointPosition;
            // Example: a helicopter at (3, 50, 4) and a checkpoint at (0, 0, 0) give a distance of
            // 5, which passes a Radius of 10 despite the height of 50.
            float distance = Vector2.Distance(helicopterPosition, checkPointPosition);
            if(distance <= Radius)
            {
                // Succeeding calls OnActionFinished, which disables this component, so the test
                // does not repeat.
                MissionAction.ActionSucceed();
            }
        }
    }
}
