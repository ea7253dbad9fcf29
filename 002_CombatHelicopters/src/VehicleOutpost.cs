/*
 * Spawns and tracks vehicle convoys that leave from an outpost along attack routes toward landing
 * zones or along patrol routes. Attack routes take priority over patrol routes whenever any exist.
 * Queries look up vehicles on each route's path name through Battlefield. Spawning places one
 * vehicle per child of a route's spawnPositionsRoot, dropped onto the ground and turned toward the
 * first path point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Common;
using Beebyte.Obfuscator;

public class VehicleOutpost : UnitSpawn
{
    public List<InfantryOutpost.ConvoyRoute> patrolRoutes;
    public List<InfantryOutpost.AttackRoute> attackRoutes;

    /// <summary>
    /// Not read here.
    /// </summary>
    public bool NoAutoSpawn = false;

    List<Transform> _locations;
    List<Transform> Locations
    {
        get
        {
            if (_locations == null)
            {
                _locations = new List<Transform>(1 + transform.childCount);
                _locations.Add(this.transform);
                foreach (Transform tf in transform)
                    _locations.Add(tf);
            }
            return _locations;
        }
    }


    public bool IsAttackOutpost()
    {
        return attackRoutes != null && attackRoutes.Count > 0;
    }

    public bool IsPatrolOutpost()
    {
        return patrolRoutes != null && patrolRoutes.Count > 0;
    }

    public LandingZone GetConnectedLandingZone()
    {
        // Only the first attack route's target is reported, even when several routes exist.
        if (IsAttackOutpost())
            return attackRoutes[0].targetLZ;
        else
            return null;
    }

    public string GetConnectedLandingZoneAlias()
    {
        LandingZone lz = GetConnectedLandingZone();
        if (lz != null)
            return lz.Alias;
        else
            return "";
    }



    public bool HasConvoyOnTheMove()
    {
        if (attackRoutes != null && attackRoutes.Count > 0)
        {
            foreach (InfantryOutpost.AttackRoute route in attackRoutes)
            {
                // Any vehicle team on any attack or patrol path counts as a convoy on the move.
                if ((EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(route.route.name) != EnhancedNationTeam.Unknown)
                    return true;
            }
        }
        if (patrolRoutes != null && patrolRoutes.Count > 0)
        {
            foreach (InfantryOutpost.ConvoyRoute route in patrolRoutes)
            {
                if ((EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(route.route.name) != EnhancedNationTeam.Unknown)
                    return true;
            }
        }

        return false;
    }

    public bool HasConvoyBeforeHalfway()
    {
        // Only attack routes are checked, and only the first vehicle on each path.
        if (attackRoutes != null && attackRoutes.Count > 0)
        {
            foreach (InfantryOutpost.AttackRoute route in attackRoutes)
            {
                List<Vehicle> convoy = Battlefield.GetVehiclesOnPath(route.route.name);
                if (convoy != null && convoy.Count > 0)
                {
                    Vehicle v = convoy[0];
                    // Integer halving, e.g. a path of 11 points gives 5, so steps 0 to 4 count as
                    // before halfway.
                    if (v.path != "" && v.pathStep < PathMap.GetPath(v.path).Count / 2)
                        return true;
                }
            }
        }


        return false;
    }


    public List<int> GetOneConvoyOnTheMove()
    {
        // Returns the ids of the first occupied path, checking attack routes before patrol routes;
        // an empty list when none is occupied.
        if (attackRoutes != null && attackRoutes.Count > 0)
        {
            foreach (InfantryOutpost.AttackRoute route in attackRoutes)
            {
                List<Vehicle> convoy = Battlefield.GetVehiclesOnPath(route.route.name);
                if (convoy != null && convoy.Count > 0)
                {
                    return convoy.ConvertAll(veh => veh.id);
                }

            }
        }
        if (patrolRoutes != null && patrolRoutes.Count > 0)
        {
            foreach (InfantryOutpost.ConvoyRoute route in patrolRoutes)
            {
                List<Vehicle> convoy = Battlefield.GetVehiclesOnPath(route.route.name);
                if (convoy != null && convoy.Count > 0)
                {
                    return convoy.ConvertAll(veh => veh.id);
                }

            }
        }
        return new List<int>();
    }



    public void SpawnOneConvoyFromOutpost(List<string> convoyVehicles, EnhancedNationTeam team, LandingZone towardsLZ = null)
    {
        Debug.LogFormat("SpawnOneConvoyFromOutpost {0}, vehicles # = {1}, team = {2}, towardsLZ y/n = {3}",
            name, convoyVehicles == null ? -1 : convoyVehicles.Count, team, towardsLZ != null);
        string movingAlongPathAlias = "";
        Transform convoyStartingRoot = null;
        if (attackRoutes != null && attackRoutes.Count > 0)
        {
            // Without a target zone the attack route is chosen at random.
            if (towardsLZ == null)
            {
                InfantryOutpost.AttackRoute convoyRoute = attackRoutes.Random<InfantryOutpost.AttackRoute>();
                movingAlongPathAlias = convoyRoute.route.name;
                convoyStartingRoot = convoyRoute.spawnPositionsRoot;
            }
            else
            {
                // When several routes lead to towardsLZ, the last match wins; with no match the
                // alias stays empty and nothing is spawned.
                foreach (InfantryOutpost.AttackRoute route in attackRoutes)
                {
                    if (route.targetLZ == towardsLZ)
                    {
                        movingAlongPathAlias = route.route.name;
                        convoyStartingRoot = route.spawnPositionsRoot;
                    }
                }
            }

        }
        else if (patrolRoutes != null && patrolRoutes.Count > 0)
        {
            InfantryOutpost.ConvoyRoute convoyRoute = patrolRoutes.Random<InfantryOutpost.ConvoyRoute>();
            movingAlongPathAlias = convoyRoute.route.name;
            convoyStartingRoot = convoyRoute.spawnPositionsRoot;
        }

        if (movingAlongPathAlias == "" || convoyStartingRoot == null)
            return;

        // Random vehicles are removed from the caller's list until it fits the number of spawn
        // points.
        while (convoyVehicles != null && convoyVehicles.Count > convoyStartingRoot.childCount)
        {
            convoyVehicles.Remove(convoyVehicles.Random());
        }

        // This is the first point of the path, used as a position to face toward.
        Vector3 moveDir = PathMap.GetPath(movingAlongPathAlias)[0];
        for (int i = 0, count = convoyStartingRoot.childCount; convoyVehicles != null && i < count; i++)
        {
            if (i >= convoyVehicles.Count)
            {
                break;
            }

            RaycastHit hitInfo;
            // Casts from 100 units above each spawn point; a miss leaves that vehicle unspawned.
            Ray ray = new Ray(convoyStartingRoot.GetChild(i).position + Vector3.up * 100f, Vector3.down);
            if (Physics.Raycast(ray, out hitInfo, 300f))
            {
                Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 120f);
                Quaternion rotation = Quaternion.LookRotation(moveDir - hitInfo.point, hitInfo.normal);
                Battlefield.LocalDefensivePositionProduceVehicle(hitInfo.point, rotation, convoyVehicles[i], team, movingAlongPathAlias);
            }

        }
    }

}
