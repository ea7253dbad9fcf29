/*
 * Turns the arrival of a river patrol boat at a chosen spot into success of the owning
 * MissionAction. While the action runs, it listens to every configured VehiclePoint. Each deployed
 * PatrolBoatRiver gets destroyed and point-reached listeners, is kept in Vehicles and is shown on
 * the map. When such a boat reports a point matching one of Points, the action succeeds and
 * OnVehicleReady is raised with that boat. Starting and finishing both clear the tracked boats,
 * removing their listeners and map markers.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class BoatArrived : MonoBehaviour, IMissionAction
    {
        #region Classes
        /// <summary>
        /// UnityEvent subclass so the event carrying the arrived Vehicle can be serialized and
        /// wired in the Inspector.
        /// </summary>
        [System.Serializable]
        public class VehicleReady : UnityEvent<Vehicle> { }
        #endregion


        #region Private Fields
        [SerializeField]
        private VehiclePoint[] VehiclePoints;

        /// <summary>
        /// Target spots; a reached point counts only if it equals the position of one of these
        /// transforms.
        /// </summary>
        [SerializeField]
        private Transform[] Points;

        private MissionAction MissionAction;
        #endregion

        #region Public Fields
        public VehicleReady OnVehicleReady = new VehicleReady();
        #endregion

        #region Private Fields
        /// <summary>
        /// Boats deployed during the current run; each holds this component's destroyed and
        /// point-reached listeners until it is removed.
        /// </summary>
        private List<Vehicle> Vehicles = new List<Vehicle>();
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
            // Drops any boats left from an earlier run before new deployments are accepted.
            RemoveAllVehicles();

            for (int i = 0, count = VehiclePoints.Length; i < count; ++i)
            {
                VehiclePoints[i].OnVehicleWasDeployed.AddListener(OnVehicleWasDeployed);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            for (int i = 0, count = VehiclePoints.Length; i < count; ++i)
            {
                VehiclePoints[i].OnVehicleWasDeployed.RemoveListener(OnVehicleWasDeployed);
            }

            RemoveAllVehicles();
        }
        #endregion

        #region Public Functions
        #endregion

        #region MonoBehaviour Functions
        private void OnVehicleWasDeployed(Vehicle vehicle)
        {
            Debug.Log("BoatArrived.OnVehicleWasDeployed");

            // Other vehicle types are ignored, so they never get listeners and never enter
            // Vehicles.
            if (vehicle as PatrolBoatRiver != null)
            {
                PatrolBoatRiver patrolBoat = vehicle as PatrolBoatRiver;
                patrolBoat.OnVehicleWasDestroyed.AddListener(OnVehicleWasDestroyed);
                patrolBoat.OnPointWasReached.AddListener(OnPointWasReached);

                Vehicles.Add(patrolBoat);

                MissionAction.AddPositionToMap(patrolBoat.transform);
            }
        }

        private void OnVehicleWasDestroyed(Vehicle vehicle)
        {
            Debug.Log("BoatArrived.OnVehicleWasDestroyed");

            RemoveVehicle(vehicle);
        }

        private void OnPointWasReached(Vehicle vehicle, Vector3 point)
        {
            for (int i = 0, count = Points.Length; i < count; ++i)
            {
                // Unity's Vector3 equality tolerates only tiny differences, so the reported point
                // must be essentially the same position as a configured transform.
                if (Points[i].position == point)
                {
                    Debug.Log("BoatArrived.OnPointWasReached success");

                    this.MissionAction.ActionSucceed();

                    // Raised after the success call, with the boat that arrived.
                    OnVehicleReady.Invoke(vehicle);

                    return;
                }
            }

            // A miss is only logged; the action is not failed.
            Debug.Log("BoatArrived.OnPointWasReached fail");
        }
        #endregion

        #region Private Functions
        private void RemoveVehicle(Vehicle vehicle)
        {
            vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);
            RemovePointListener(vehicle);

            Vehicles.Remove(vehicle);

            MissionAction.RemovePositionFromMap(vehicle.transform);
        }

        private void RemoveAllVehicles()
        {
            // Listeners and markers are removed inside the loop and the list is cleared after it,
            // because removing from a List while enumerating it would throw.
            foreach (var vehicle in Vehicles)
            {
                vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);
                RemovePointListener(vehicle);

                MissionAction.RemovePositionFromMap(vehicle.transform);
            }

            Vehicles.Clear();
        }

        private void RemovePointListener(Vehicle vehicle)
        {
            PatrolBoatRiver patrolBoat = vehicle as PatrolBoatRiver;
            if (patrolBoat != null)
            {
                patrolBoat.OnPointWasReached.RemoveListener(OnPointWasReached);
            }
        }
        #endregion
    }
}
