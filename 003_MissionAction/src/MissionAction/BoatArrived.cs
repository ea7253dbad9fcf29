/*
 * Mission action that succeeds when a river patrol boat, deployed at one of VehiclePoints, reaches
 * one of the target Points. Awake registers it with the sibling MissionAction, and OnDestroy
 * unregisters it. OnActionStarted clears tracked boats and subscribes to every vehicle point's
 * deploy event. Each deployed PatrolBoatRiver gets destroy and point-reached listeners, is tracked
 * and is added to the map; other vehicles are ignored. A matching arrival reports success and
 * raises OnVehicleReady, and OnActionFinished unsubscribes and clears everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MissionAction
{
    [RequireComponent(typeof(MissionAction))]
    public class BoatArrived : MonoBehaviour, IMissionAction
    {
        [System.Serializable]
        public class VehicleReady : UnityEvent<Vehicle> { }

        [SerializeField]
        private VehiclePoint[] VehiclePoints;
        [SerializeField]
        private Transform[] Points;
        public VehicleReady OnVehicleReady = new VehicleReady();

        private MissionAction MissionAction;
        /// <summary>
        /// Boats that currently carry this component's listeners and map markers; both removal
        /// methods rely on it to detach them.
        /// </summary>
        private List<Vehicle> Vehicles = new List<Vehicle>();


        private void Awake()
        {
            MissionAction = GetComponent<MissionAction>();
            MissionAction.AddAction(this);
        }

        private void OnDestroy()
        {
            MissionAction.DelAction(this);
        }

        public void OnActionStarted()
        {
            // Drops anything left over from an earlier run before new deployments arrive.
            RemoveAllVehicles();

            for (int i = 0, n = VehiclePoints.Length; i < n; ++i)
            {
                VehiclePoints[i].OnVehicleWasDeployed.AddListener(OnVehicleWasDeployed);
            }
        }

        public void OnActionFinished(MissionActionResult result)
        {
            for (int i = 0, n = VehiclePoints.Length; i < n; ++i)
            {
                // Unsubscribing before clearing stops new boats from being added during cleanup.
                VehiclePoints[i].OnVehicleWasDeployed.RemoveListener(OnVehicleWasDeployed);
            }

            RemoveAllVehicles();
        }

        private void OnVehicleWasDeployed(Vehicle vehicle)
        {
            Debug.Log("BoatArrived.OnVehicleWasDeployed");
            var boat = vehicle as PatrolBoatRiver;
            if (null != boat)
            {
                boat.OnVehicleWasDestroyed.AddListener(OnVehicleWasDestroyed);
                boat.OnPointWasReached.AddListener(OnPointWasReached);
                Vehicles.Add(boat);
                MissionAction.AddPositionToMap(boat.transform);
            }
        }

        private void OnVehicleWasDestroyed(Vehicle vehicle)
        {
            Debug.Log("BoatArrived.OnVehicleWasDestroyed");
            RemoveVehicle(vehicle);
        }

        private void OnPointWasReached(Vehicle vehicle, Vector3 point)
        {
            for (int i = 0, n = Points.Length; i < n; ++i)
            {
                // Uses Unity's Vector3 equality, which tolerates only tiny differences, so the
                // reached point must coincide with a target's position.
                if (Points[i].position == point)
                {
                    Debug.Log("BoatArrived.OnPointWasReached success");
                    // Success is reported before listeners of OnVehicleReady run; the boat stays
                    // tracked afterwards.
                    MissionAction.ActionSucceed();
                    OnVehicleReady.Invoke(vehicle);
                    return;
                }
            }

            Debug.Log("BoatArrived.OnPointWasReached fail");
        }

        /// <summary>
        /// Removes one destroyed boat: listeners, list entry and map marker.
        /// </summary>
        private void RemoveVehicle(Vehicle vehicle)
        {
            vehicle.OnVehicleWasDestroyed.RemoveListener(OnVehicleWasDestroyed);
            RemovePointListener(vehicle);
            Vehicles.Remove(vehicle);
            MissionAction.RemovePositionFromMap(vehicle.transform);
        }

        private void RemoveAllVehicles()
        {
            // The list is cleared only after the loop, because removing items while iterating with
            // foreach would throw.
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
            // Only boats were given the point listener, so other vehicles are skipped.
            var boat = vehicle as PatrolBoatRiver;
            if (null != boat)
            {
                boat.OnPointWasReached.RemoveListener(OnPointWasReached);
            }
        }
    }
}
