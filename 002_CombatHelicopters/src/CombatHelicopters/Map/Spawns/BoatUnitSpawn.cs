/*
 * A vehicle spawn tied to a named boat route. Occupancy, enemy ownership and vehicle ids are all
 * read from Battlefield by that route. ProduceVehicles places one vehicle per prefab in a ring
 * around the spawn. It drops each vehicle onto whatever surface a downward ray hits and turns it
 * to face the route's first path position.
 */
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Mobs;
using UnityEngine;

namespace CombatHelicopters.Map.Spawns
{
    // ReSharper disable once InconsistentNaming
    [Beebyte.Obfuscator.SkipRename]
    public class BoatUnitSpawn : VehicleUnitSpawn
    {
        [Beebyte.Obfuscator.SkipRename]
        public string boatRoute;

        public override bool IsEmpty()
        {
            // GetVehicleTeamOnPath returns a team number for the route, and 0 is taken to mean no
            // vehicle is on it.
            return Battlefield.GetVehicleTeamOnPath(boatRoute) == 0;
        }

        public override bool IsTakenByEnemy(EnhancedNationTeam toTeam)
        {
            // Maps the asking team to the opposing team number used by GetVehicleTeamOnPath: TeamA
            // asks about 2, and any other team asks about 1.
            var enemyTeam = toTeam == EnhancedNationTeam.TeamA ? 2 : 1;
            return enemyTeam == Battlefield.GetVehicleTeamOnPath(boatRoute);
        }

        public override List<int> GetVehiclesAtSpawn()
        {
            var vehicles = Battlefield.GetVehiclesOnPath(boatRoute);
            // Returns a fresh empty list rather than null when the route has no vehicles.
            return vehicles != null && vehicles.Count > 0
                ? vehicles.ConvertAll(v => v.id).ToList()
                : new List<int>();
        }

        public override void ProduceVehicles(List<string> prefabs, EnhancedNationTeam team,
            float invulnerableTill = 0f, string path = "")
        {
            if (prefabs.Count == 0)
                return;

            // Prefabs are spread evenly around a full turn from a shared random start. With 4
            // prefabs, angleDelta is 90 and the offset falls in 0..90, so the angles are, for
            // example, 30, 120, 210 and 300.
            var angleDelta = 360f / prefabs.Count;
            var randomAngleOffset = Random.Range(0, angleDelta);

            var pathPositions = PathMap.GetPath(boatRoute);
            var pathEnd = pathPositions[0];
            var ownTransform = transform;
            Debug.DrawLine(ownTransform.position, ownTransform.position + 20f * Vector3.up, Color.blue,
                120f);
            for (int i = 0, j = prefabs.Count; i < j; i++)
            {
                var vehicleAngle = randomAngleOffset + i * angleDelta;

                // The distance from the spawn is random between a quarter of radius (at least 10)
                // and radius. With radius 100 that is 25 to 100.
                var minRadius = Mathf.Max(10f, 0.25f * radius);
                var randomDistance = Random.Range(minRadius, radius);

                // The ray starts 200 units above the ring point in the spawn's local space. With
                // the 300-unit check, it reaches 100 units below the spawn's plane.
                var offset = Quaternion.Euler(0f, vehicleAngle, 0f) * Vector3.forward * randomDistance +
                             Vector3.up * 200f;
                var offsetTransform = transform;
                var absoluteOffsetPosition = offsetTransform.TransformPoint(offset);

                const float checkDistance = 300f;

                if (Physics.Raycast(new Ray(absoluteOffsetPosition, Vector3.down), out var hit, checkDistance))
                {
                    Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);

                    // Faces the vehicle from its landing point toward the route's first path
                    // position.
                    var directionRotation = Quaternion.LookRotation(pathEnd - hit.point);
                    var hitPoint = hit.point;
                    var prefab = prefabs[i];
                    Vehicle veh = Battlefield.LocalDefensivePositionProduceVehicle(in hitPoint, in directionRotation,
                        in prefab, in team, in boatRoute);
                    if (invulnerableTill > 0f && veh != null)
                    {
                        veh.SetInvulnerabilityTill(invulnerableTill);
                    }
                }
                else
                {
                    // A ring point with no surface within range is skipped, so fewer vehicles than
                    // prefabs can appear.
                    Debug.Log("no hit!");
                }
            }
        }
    }
}
