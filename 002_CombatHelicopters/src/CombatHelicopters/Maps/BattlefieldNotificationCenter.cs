/*
 * Static event hub for battlefield changes. Game code calls the internal On... methods, and each
 * one raises its matching public static event, doing nothing when no handler is attached. The
 * events cover warriors, turrets, cargo, helicopters, landing zones, vehicles, shooting, and
 * player damage and death. Because the events are static, subscriptions belong to the class rather
 * than the singleton instance and stay until they are removed. A shared pool supplies reusable
 * ShootingData objects for shooting events.
 */
using System;
using CombatHelicopters.Common;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.Maps
{
    /// <summary>
    /// Describes one shot for ShootingWasStarted. Direction is nullable, so a shot can carry a
    /// target transform, a direction, both or neither.
    /// </summary>
    public class ShootingData
    {
        public Transform Shooter;
        public Vector3? Direction;
        public Transform Target;

        /// <summary>
        /// Clears every field so that an instance reused from ShootingDataPool carries no shooter,
        /// direction or target from its previous use.
        /// </summary>
        public void Reset()
        {
            Shooter = null;
            Direction = null;
            Target = null;
        }
    }

    /// <summary>
    /// The singleton instance adds no setup on awake, and all notification state is static.
    /// </summary>
    public sealed class BattlefieldNotificationCenter : JEMSingletonBehaviour<BattlefieldNotificationCenter>
    {
        protected override void OnAwake()
        {
        }

        #region Warrior

        /// <summary>
        /// The four warrior events share the WarriorWasChangedEvent delegate, and each receives the
        /// WarriorController passed to its raiser.
        /// </summary>
        public static event WarriorWasChangedEvent WarriorWasAdded;

        public static event WarriorWasChangedEvent WarriorWasDeleted;

        public static event WarriorWasChangedEvent WarriorWasPainted;

        public static event WarriorWasChangedEvent WarriorPaintWasRemoved;

        /// <summary>
        /// With no subscribers, the null-conditional invoke does nothing. A handler that throws
        /// stops the remaining handlers, and the exception reaches the caller.
        /// </summary>
        internal static void OnWarriorWasAdded(WarriorController warrior)
        {
            WarriorWasAdded?.Invoke(warrior);
        }

        internal static void OnWarriorWasDeleted(WarriorController warrior)
        {
            WarriorWasDeleted?.Invoke(warrior);
        }

        internal static void OnWarriorWasPainted(WarriorController warrior)
        {
            WarriorWasPainted?.Invoke(warrior);
        }

        internal static void OnWarriorPaintWasRemoved(WarriorController warrior)
        {
            WarriorPaintWasRemoved?.Invoke(warrior);
        }

        #endregion Warrior

        #region Turret

        /// <summary>
        /// The turret events mirror the warrior ones and carry the DynamicTurret given to each
        /// raiser.
        /// </summary>
        public static event TurretWasChangedEvent TurretWasAdded;

        public static event TurretWasChangedEvent TurretWasDeleted;

        public static event TurretWasChangedEvent TurretWasPainted;

        public static event TurretWasChangedEvent TurretPaintWasRemoved;

        internal static void OnTurretWasAdded(DynamicTurret turret)
        {
            TurretWasAdded?.Invoke(turret);
        }

        internal static void OnTurretWasDeleted(DynamicTurret turret)
        {
            TurretWasDeleted?.Invoke(turret);
        }

        internal static void OnTurretWasPainted(DynamicTurret turret)
        {
            TurretWasPainted?.Invoke(turret);
        }

        internal static void OnTurretPaintWasRemoved(DynamicTurret turret)
        {
            TurretPaintWasRemoved?.Invoke(turret);
        }

        #endregion Turret

        #region Cargo

        /// <summary>
        /// Deploy and undeploy notifications, each passing the CargoBehaviour involved.
        /// </summary>
        public static event CargoChangedEvent CargoWasDeployed;

        public static event CargoChangedEvent CargoWasUndeployed;

        internal static void OnCargoWasDeployed(CargoBehaviour cargo)
        {
            CargoWasDeployed?.Invoke(cargo);
        }

        internal static void OnCargoWasUndeployed(CargoBehaviour cargo)
        {
            CargoWasUndeployed?.Invoke(cargo);
        }

        #endregion Cargo

        #region Helicopter

        /// <summary>
        /// Every helicopter event except HelicopterWasDeleted passes the helicopter and its team.
        /// HelicopterWasDeleted passes only a Transform, so its handlers get no team.
        /// </summary>
        public static event HelicopterEvent HelicopterWasAdded;

        public static event TransformEvent HelicopterWasDeleted;

        public static event HelicopterEvent HelicopterWasShootdown;

        public static event HelicopterEvent HelicopterGoneRepairing;

        public static event HelicopterEvent HelicopterSentChatter;

        internal static void OnHelicopterWasAdded(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
        {
            HelicopterWasAdded?.Invoke(helicopter, team);
        }

        internal static void OnHelicopterWasDeleted(Transform t)
        {
            HelicopterWasDeleted?.Invoke(t);
        }

        internal static void OnHelicopterWasShootdown(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
        {
            HelicopterWasShootdown?.Invoke(helicopter, team);
        }

        internal static void OnHelicopterGoneRepairing(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
        {
            HelicopterGoneRepairing?.Invoke(helicopter, team);
        }

        internal static void OnHelicopterSentChatter(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
        {
            HelicopterSentChatter?.Invoke(helicopter, team);
        }

        /// <summary>
        /// A separate pair for the local player's helicopter. Deletion is a parameterless Action,
        /// so subscribers that need the helicopter must keep their own reference from the add
        /// event.
        /// </summary>
        public static event PhotonLocalHelicopterEvent PhotonLocalHelicopterWasAdded;

        public static event Action PhotonLocalHelicopterWasDeleted;

        internal static void OnPhotonLocalHelicopterWasAdded(PhotonLocalHelicopter localHelicopter)
        {
            PhotonLocalHelicopterWasAdded?.Invoke(localHelicopter);
        }

        internal static void OnPhotonLocalHelicopterWasDeleted()
        {
            PhotonLocalHelicopterWasDeleted?.Invoke();
        }

        #endregion Helicopter

        #region LandingZone

        /// <summary>
        /// Landing zone events pass the LandingZone itself for add, change and delete alike.
        /// </summary>
        public static event LandingZoneEvent LandingZoneWasAdded;

        public static event LandingZoneEvent LandingZoneWasChanged;

        public static event LandingZoneEvent LandingZoneWasDeleted;

        internal static void OnLandingZoneWasAdded(LandingZone landingZone)
        {
            LandingZoneWasAdded?.Invoke(landingZone);
        }

        internal static void OnLandingZoneWasChanged(LandingZone landingZone)
        {
            LandingZoneWasChanged?.Invoke(landingZone);
        }

        internal static void OnLandingZoneWasDeleted(LandingZone landingZone)
        {
            LandingZoneWasDeleted?.Invoke(landingZone);
        }

        #endregion LandingZone


        #region ImpDemoPak2020

        /// <summary>
        /// Vehicle events each pass the Vehicle handed to their raiser, covering addition,
        /// deletion, state changes, painting, paint expiry and final stop.
        /// </summary>
        public static event VehicleEvent VehicleWasAdded;

        public static event VehicleEvent VehicleWasDeleted;

        public static event VehicleEvent VehicleStateChanged;

        public static event VehicleEvent VehicleWasPainted;

        public static event VehicleEvent VehiclePaintExpired;

        public static event VehicleEvent VehicleFinalStop;

        internal static void OnVehicleWasAdded(Vehicle vehicle)
        {
            VehicleWasAdded?.Invoke(vehicle);
        }

        internal static void OnVehicleWasDeleted(Vehicle vehicle)
        {
            VehicleWasDeleted?.Invoke(vehicle);
        }

        internal static void OnVehicleStateChanged(Vehicle vehicle)
        {
            VehicleStateChanged?.Invoke(vehicle);
        }

        internal static void OnVehicleWasPainted(Vehicle vehicle)
        {
            VehicleWasPainted?.Invoke(vehicle);
        }

        internal static void OnVehiclePaintExpired(Vehicle vehicle)
        {
            VehiclePaintExpired?.Invoke(vehicle);
        }

        internal static void OnVehicleFinalStop(Vehicle vehicle)
        {
            VehicleFinalStop?.Invoke(vehicle);
        }

        #endregion ImpDemoPak2020

        #region ShootingEvents

        public static event ShootEvent ShootingWasStarted;

        /// <summary>
        /// A pool of ShootingData objects created on demand by the factory lambda. The field is
        /// readonly, so the pool instance itself is never replaced.
        /// </summary>
        public static readonly ClassObjectPool<ShootingData> ShootingDataPool
            = new ClassObjectPool<ShootingData>(() => new ShootingData());

        /// <summary>
        /// Handlers receive the caller's ShootingData object itself, not a copy.
        /// </summary>
        internal static void OnShootingWasStarted(ShootingData shootingData)
        {
            ShootingWasStarted?.Invoke(shootingData);
        }

        #endregion ShootingEvents

        #region Player

        /// <summary>
        /// PlayerWasDamaged gives only a Transform, while PlayerWasKilled gives the victim's
        /// integer identity plus a KillerData.
        /// </summary>
        public static event TransformEvent PlayerWasDamaged;

        public static event KillEvent PlayerWasKilled;

        internal static void OnPlayerWasDamaged(Transform t)
        {
            PlayerWasDamaged?.Invoke(t);
        }

        internal static void OnPlayerWasKilled(int victimIdentity, KillerData killerData)
        {
            PlayerWasKilled?.Invoke(victimIdentity, killerData);
        }

        #endregion Player
    }
}
