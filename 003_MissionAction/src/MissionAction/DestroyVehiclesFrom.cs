/*
 * Tracks vehicles deployed by the configured VehiclePoints after activation, and succeeds when a
 * destruction leaves none of them alive. Each deployed vehicle gets a destroyed listener and a map
 * marker. Both are removed when the vehicle is destroyed or the action finishes. Success is
 * checked only on destruction, so if no vehicle is deployed the objective never completes here.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class DestroyVehiclesFrom: MonoBehaviour, IMissionAction
    {
        [SerializeField] private VehiclePoint[] VehiclePoints;

        private MissionAction MissionAction;
        private List<Vehicle> Vehicles = new List<Vehicle>();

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
            // Drops anything left from an earlier activation before listening again.
            RemoveAllVehicles();
            for (int i = 0, l = VehiclePoints.Length; i < l; i++)
            {
                VehiclePoints[i].OnVehicleWasDeployed.AddListener(OnVehicleWasDeployed);
            }            
        }

        public void OnActionFinished(MissionActionResult result)
        {
            for (int i = 0, l = VehiclePoints.Length; i < l; i++)
            {
                VehiclePoints[i].OnVehicleWasDeployed.RemoveListener(OnVehicleWasDeployed);
            }
            // On cancel or failure this detaches the vehicles still alive and removes their
            // markers.
            RemoveAllVehicles();
        }

        //--------------------------------------------------------------------------------------------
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
            // Example: with two vehicles deployed, destroying the first leaves a count of 1.
            // Destroying the second leaves 0 and the objective succeeds.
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
            // The list is cleared after the loop rather than changed inside it, because modifying
            // a List during foreach throws.
            foreach (var vehicle in Vehicles)
            {
                vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);
                MissionAction.RemovePositionFromMap(vehicle.transform);
            }
            Vehicles.Clear();
        }

    }
}
