using System;
using UnityEngine;

namespace MissionAction {
    /// <summary>
    /// Действие миссии - Высадка новобранцев
    /// </summary>
    [RequireComponent(typeof(MissionAction))]
    public class TroopsDeploymentMissionAction : MonoBehaviour, IMissionAction {
        /// <summary>
        /// Типы новобранцев, которых нужно подождать
        /// </summary>
        [SerializeField] private int[] TroopersTypes=null;

        /// <summary>
        /// Трансформ, вокруг которого ждем людей
        /// </summary>
        [SerializeField] private Transform PointTransform=null;

        /// <summary>
        /// Позиция, вокруг которой ждем людей
        /// </summary>
        private Vector2 PointPosition { get {
                // Only X and Z are used, so distance is measured on the ground plane and height
                // differences are ignored.
                if(PointTransform!=null) {
                    Vector3 position3D = PointTransform.position;
                    return new Vector2(position3D.x, position3D.z);
                }
                // Without a point transform the check is made against the world origin.
                return Vector2.zero;
            } }
        
        private MissionAction MissionAction;
        /// <summary>
        /// Счетчик уже высадившихся
        /// </summary>
        private int CurrentTroopersCount=0;
        /// <summary>
        /// Целевое число высадившихся
        /// </summary>
        [SerializeField] private int TargetTroopersCount = 1;
        /// <summary>
        /// Радиус, в котором солдат считается высадившимся
        /// </summary>
        [SerializeField] private float Radius = 10;

        /// <summary>
        /// Старт
        /// </summary>
        private void Awake() {
            Debug.Log("TroopsDeploymentMissionAction.Awake");
            MissionAction=GetComponent<MissionAction>();
            MissionAction.AddAction(this);
        }
        /// <summary>
        /// Финиш
        /// </summary>
        private void OnDestroy() {
            MissionAction.DelAction(this);
        }

        /// <summary>
        /// Запуск действия
        /// </summary>
        public void OnActionStarted() {
            CurrentTroopersCount=0;
            GameModeManager.Instance.OnSoldierArrivedEvent.AddListener(OnSoldierArrived);
            if(PointTransform!=null) {
                // The point is shown on the map only for the life of the step and is removed in
                // OnActionFinished.
                MissionAction.AddPositionToMap(PointTransform);
            }
        }

        /// <summary>
        /// Прерывание действия
        /// </summary>
        public void OnActionFinished(MissionActionResult result) {
            GameModeManager.Instance.OnSoldierArrivedEvent.RemoveListener(OnSoldierArrived);
            if(PointTransform!=null) {
                MissionAction.RemovePositionFromMap(PointTransform);
            }
        }
        /// <summary>
        /// Солдат высадился
        /// </summary>
        ///<param name="type">Вид солдата</param>
        ///<param name="position">Позиция высадки солдата</param>
        public void OnSoldierArrived(int type,Vector3 position) {
            Debug.Log("TroopsDeploymentMissionAction.OnSoldierArrived");
            bool test=true;
            // An empty type list accepts soldiers of every type. Otherwise the arriving type must
            // be in the list.
            if(0<TroopersTypes.Length) {
                test = Array.Exists(TroopersTypes, (p) => { return p == type; });
            }
            if(test) {
                Vector2 soldierPosition=new Vector2(position.x,position.z);
                Vector2 pointPosition=PointPosition;
                // Example: a soldier at (3,0,4) and a point at the origin are 5 apart, which
                // counts with the default radius of 10. The boundary is inclusive.
                float distance = Vector2.Distance(soldierPosition, pointPosition);
                Debug.Log(
                    string.Format("TroopsDeploymentMissionAction.OnSoldierArrived test={0} radius={1} distance={2}",(distance<=Radius),Radius,distance));
                if(distance<=Radius) {
                    CurrentTroopersCount++;
                    // Equality, not >=, so success is reported once, when the count reaches the
                    // target. Later arrivals only raise the count. A target of 0 or less is never
                    // reached.
                    if(TargetTroopersCount==CurrentTroopersCount) {
                        MissionAction.ActionSucceed();
                    }
                }
            }
        }
    }
}
