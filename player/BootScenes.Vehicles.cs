using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The mission's AI vehicles: the map's PathMap (Route_1 a route), an APC prefab among the map's vehicle prefabs (wheels that
    /// drive it, a turret that fires its gun's rounds), the vehicle respawn's entry that sends it down Route_1, and the GunLoader
    /// that holds the APC's gun.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddMapVehicleParts(GameObject map)
        {
            map.AddComponent<PathMap>();
            map.transform.Find("Route_1").gameObject.AddComponent<Pathshoulder>();

            // The APC's gun: its rounds are a particle system that the turret switches on while it fires.
            var gun = Prefab("APCGun");
            Node("Rounds", gun.transform).AddComponent<ParticleSystem>();
            var guns = Node("GunLoader", map.transform).AddComponent<GunLoader>();
            guns.gunPrefabs = new[] { gun };

            var apc = Prefab("APC");
            apc.AddComponent<Rigidbody>().mass = 10f;
            var body = apc.AddComponent<BoxCollider>();
            body.size = new Vector3(3f, 2f, 7f);
            body.center = new Vector3(0f, 1.5f, 0f);
            var vehicle = apc.AddComponent<APCVehicle>();
            vehicle.aliveRoot = Node("Alive", apc.transform);
            vehicle.deadRoot = Node("Dead", apc.transform);
            vehicle.deadRoot.SetActive(false);
            // Its armour stops rifle rounds from every side.
            vehicle.armorFront = new ArmorValue();
            vehicle.armorSide = new ArmorValue();
            vehicle.armorBack = new ArmorValue();
            vehicle.armorTop = new ArmorValue();
            vehicle.shootHelicopters = true;
            vehicle.range = 1000f;
            var wheels = new WheelCollider[4];
            for (int i = 0; i < 4; i++)
            {
                wheels[i] = Node("Wheel" + i, apc.transform).AddComponent<WheelCollider>();
                wheels[i].transform.localPosition = new Vector3(i % 2 == 0 ? -1.5f : 1.5f, 0.5f, i < 2 ? 2.5f : -2.5f);
            }
            vehicle.steerWheels = new[] { wheels[0], wheels[1] };
            vehicle.motorWheels = wheels;
            var turret = apc.AddComponent<MovingTurretController>();
            turret.shootingRoot = Node("Turret", apc.transform).transform;
            turret.shootingRoot.localPosition = new Vector3(0f, 2.5f, 0f);
            turret.slots = new[] { Vector3.zero };
            turret.gunPrefabName = "APCGun";
            turret.horizontal = new Vector2(-180f, 180f);
            turret.vertical = new Vector2(-80f, 80f);
            turret.rotationSpeed = 360f;
            map.GetComponent<MapDescriptor>().vehiclePrefabs = new[] { apc };

            // An enemy APC comes down Route_1 from the respawn.
            var respawn = map.GetComponentInChildren<VehicleRespawn>();
            respawn.team = 2;
            var example = Node("APC", respawn.transform);
            example.transform.position = respawn.transform.position + Vector3.up;
            respawn.respawnees = new[] { new VehicleRespawn.Respawnee { life = 1, initialDelay = 1f, example = example.transform, routes = new[] { "Route_1" } } };
        }
    }
}
