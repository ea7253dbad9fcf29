/*
 * Spawn for patrol vehicles on the inherited specialPath route. Emptiness, enemy presence and
 * vehicle ids come from the vehicles Battlefield lists on that path. ProduceVehicles scatters one
 * vehicle per prefab in a ring, grounds each with a downward raycast and gives it a random
 * heading.
 */
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Mobs;
using UnityEngine;

namespace CombatHelicopters.Map.Spawns
{
    [Beebyte.Obfuscator.Skip]
    public class VehiclePatrolSpawn : VehicleUnitSpawn
    {
        public override bool IsEmpty()
        {
            // A null list and an empty list both count as empty.
            var vehicles = Battlefield.GetVehiclesOnPath(specialPath);
            return vehicles == null || vehicles.Count == 0;
        }

        public override bool IsTakenByEnemy(EnhancedNationTeam toTeam)
        {
            // Walks the vehicles on the path and returns true at the first one belonging to the
            // team opposite toTeam.
            var enemyTeam = toTeam == EnhancedNationTeam.TeamA
                ? EnhancedNationTeam.TeamB
                : EnhancedNationTeam.TeamA;

            var vehicles = Battlefield.GetVehiclesOnPath(specialPath);
            if (vehicles == null || vehicles.Count == 0)
            {
                return false;
            }

            foreach (Vehicle v in vehicles)
            {
                if (v.GetTeam() == enemyTeam)
                {
                    return true;
                }
            }

            return false;
        }

        public override List<int> GetVehiclesAtSpawn()
        {
            // Returns a fresh empty list rather than null when the path has no vehicles.
            var vehicles = Battlefield.GetVehiclesOnPath(specialPath);
            return vehicles != null && vehicles.Count > 0
                ? vehicles.ConvertAll(v => v.id).ToList()
                : new List<int>();
        }

        public override void ProduceVehicles(List<string> prefabs, EnhancedNationTeam team,
            float invulnerableTill = 0f, string path = "")
        {
            // An empty path argument falls back to specialPath, so callers can place vehicles on
            // another route by passing one.
            if (path == "")
            {
                path = specialPath;
            }

            // Even spacing from a shared random start: with 3 prefabs, angleDelta is 120 and a
            // random 0..120 is added to every angle.
            var angleDelta = 360f / prefabs.Count;
            var randomAngleOffset = Random.Range(0, angleDelta);

            var ownTransform = transform;
            Debug.DrawLine(ownTransform.position, ownTransform.position + 20f * Vector3.up, Color.blue,
                120f);
            for (int i = 0, j = prefabs.Count; i < j; i++)
            {
                var vehicleAngle = randomAngleOffset + i * angleDelta;

                // The distance band runs from max(10, radius/4) up to radius. With radius 40, that
                // is 10 to 40.
                var minRadius = Mathf.Max(10f, 0.25f * radius);
                var randomDistance = Random.Range(minRadius, radius);

                var offset = Quaternion.Euler(0f, vehicleAngle, 0f) * Vector3.forward * randomDistance +
                             Vector3.up * 200f;
                var offsetTransform = transform;
                var absoluteOffsetPosition = offsetTransform.TransformPoint(offset);

                const float checkDistance = 300f;

                // A ring point with no surface within 300 units below the ray start is skipped
                // without a vehicle.
                if (Physics.Raycast(new Ray(absoluteOffsetPosition, Vector3.down), out var hit, checkDistance))
                {
                    Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);

                    // The random yaw sets the forward direction, and the surface normal is passed
                    // as the up hint for the rotation.
                    var directionRotation =
                        Quaternion.LookRotation(Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward,
                            hit.normal);
                    var hitPoint = hit.point;
                    var prefab = prefabs[i];
                    // The vehicle is registered on path, which can differ from specialPath when
                    // the caller supplied one.
                    Vehicle veh = Battlefield.LocalDefensivePositionProduceVehicle(in hitPoint, in directionRotation,
                        in prefab, in team, in path);
                    // A positive invulnerableTill is passed to the vehicle, while 0 leaves the
                    // vehicle as produced.
                    if (invulnerableTill > 0f)
                    {
                        veh.SetInvulnerabilityTill(invulnerableTill);
                    }
                }
            }
        }
    }
}
