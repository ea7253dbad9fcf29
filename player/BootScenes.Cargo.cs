using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The cargo of a map scene: its CargoSystem, which puts a crate on each empty cargo place, and the ammunition and
    /// repair crates it spawns (blank art).
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddMapCargoParts(GameObject map)
        {
            var cargo = Node("CargoSystem", map.transform).AddComponent<CargoSystem>();
            cargo.prefabAmmo = Crate("AmmoCrate");
            cargo.prefabRemkom = Crate("RepairCrate");
        }

        /// <summary>
        /// A crate, spawned lying on its side (its local up is the world's forward): a solid box and a trigger a little
        /// wider and lower that meets the ground first, its rope's connection point 8 m above it, upright, and its states.
        /// </summary>
        private static GameObject Crate(string name)
        {
            var crate = Prefab(name);
            crate.AddComponent<Rigidbody>();
            var container = crate.AddComponent<CargoContainer>();
            container.colliderRoot = Node("Colliders", crate.transform);
            Node("Box", container.colliderRoot.transform).AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
            var touch = Node("Touch", container.colliderRoot.transform).AddComponent<BoxCollider>();
            touch.isTrigger = true;
            touch.size = new Vector3(2.2f, 2.2f, 1.4f);
            touch.center = new Vector3(0f, 0f, -0.5f);
            container.connectionPoint = Node("ConnectionPoint", crate.transform).transform;
            container.connectionPoint.localPosition = new Vector3(0f, 0f, 8f);
            // Upright, as the helicopter's hook is: the rope hangs along its down axis.
            container.connectionPoint.localRotation = Quaternion.Euler(90f, 0f, 0f);
            container.deployedState = Node("Deployed", crate.transform);
            container.connectedState = Node("Connected", crate.transform);
            container.fallingState = Node("Falling", crate.transform);
            container.destroyedState = Node("Destroyed", crate.transform);
            return crate;
        }
    }
}
