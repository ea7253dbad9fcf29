/*
 * Succeeds the owning MissionAction when every vehicle deployed from the configured VehiclePoints
 * during the action has been destroyed. Each deployment adds the vehicle to Vehicles with a
 * destroyed listener and a map marker. Each destruction removes it, and success follows when the
 * list becomes empty. The list only holds vehicles deployed so far, so it can empty and succeed
 * before later deployments happen.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyVehiclesFrom : MonoBehaviour, IMissionAction
    {
        #region Editor Fields
        [SerializeField]
        private VehiclePoint[] VehiclePoints;
        #endregion

        #region Pavate Fields
        private MissionAction MissionAction;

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
            // Clears vehicles from an earlier run before listening again.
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

        #region Private Functions
        /// <summary>
        /// Any Vehicle type is accepted, unlike the boat-only arrival action.
        /// </summary>
        private void OnVehicleWasDeployed(Vehicle vehicle)
        {
            Debug.Log("DestroyVehiclesFrom.OnVehicleWasDeployed");

            vehicle.OnVehicleWasDestroyed.AddListener(OnVehicleWasDestroyed);

            Vehicles.Add(vehicle);

            MissionAction.AddPositionToMap(vehicle.transform);
        }

        private void OnVehicleWasDestroyed(Vehicle vehicle)
        {
            RemoveVehicle(vehicle);

            Debug.Log("DestroyVehiclesFrom.OnVehicleWasDestroyed Vehicles.Count=" + Vehicles.Count);

            // Example: with two vehicles deployed, destroying one leaves Count 1; the second
            // brings it to 0 and succeeds. If nothing deploys, success is never reached.
            if (Vehicles.Count == 0)
            {
                MissionAction.ActionSucceed();
            }
        }

        private void RemoveVehicle(Vehicle vehicle)
        {
            vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);

            Vehicles.Remove(vehicle);

            MissionAction.RemovePositionFromMap(vehicle.transform);
        }

        private void RemoveAllVehicles()
        {
            // Listeners and markers are removed during enumeration, and the list is cleared
            // afterwards to avoid modifying it mid-loop.
            foreach (var vehicle in Vehicles)
            {
                vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);

                MissionAction.RemovePositionFromMap(vehicle.transform);
            }

            Vehicles.Clear();
        }
        #endregion
    }
}
