/*
 * Drops soldiers at a spawn point, facing a target point, once at Start by default. Spawn works
 * out a flat facing from the two points and starts a coroutine that waits for PhotonLauncher's
 * helicopter data. The coroutine then either has the player's current helicopter deploy troopers
 * or asks Battlefield for a local soldier drop using the configured team and type.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using System.Collections;
using UnityEngine;

public class TroopSpawner : MonoBehaviour
{
    [SerializeField]
    private int Team = 1;

    [SerializeField]
    private int Type = 2;

    [SerializeField]
    private Transform SpawnPoint;

    [SerializeField]
    private Transform TargetPoint;

    [SerializeField]
    private bool IsSpawnByPlayer;

    [SerializeField]
    private bool SpawnOnStart = true;

    private Vector3 SpawnPosition
    {
        get
        {
            // A missing SpawnPoint or TargetPoint falls back to this object's own position.
            return ((SpawnPoint != null) ? SpawnPoint : gameObject.transform).position;
        }
    }

    private Vector3 TargetPosition
    {
        get
        {
            return ((TargetPoint != null) ? TargetPoint : gameObject.transform).position;
        }
    }

    Vector2 SpawnPositionOnMap
    {
        get
        {
            var point = (SpawnPoint != null) ? SpawnPoint : gameObject.transform;
            return new Vector2(point.position.x, point.position.z);
        }
    }

    Vector2 TargetPositionOnMap
    {
        get
        {
            var point = (TargetPoint != null) ? TargetPoint : gameObject.transform;
            return new Vector2(point.position.x, point.position.z);
        }
    }

    public void Spawn()
    {
        var spawnPointOnMap = SpawnPositionOnMap;
        var targetPointOnMap = TargetPositionOnMap;
        Quaternion rotation = Quaternion.identity;
        // The heading uses only X and Z: spawn (0, 5, 0) to target (10, 0, 10) faces 45 degrees
        // between +Z and +X. When X and Z are equal for both points, the rotation stays at
        // identity, which avoids a zero look direction.
        if (0f < Vector2.SqrMagnitude(targetPointOnMap - spawnPointOnMap))
        {
            rotation = Quaternion.LookRotation(new Vector3(targetPointOnMap.x - spawnPointOnMap.x, 0f, targetPointOnMap.y - spawnPointOnMap.y), Vector3.up);
        }

        // The positions and rotation are captured now, so moving the points later does not change
        // a drop that is still waiting.
        StartCoroutine(DropSoldier(SpawnPosition, TargetPosition, rotation, Team, Type));
    }

    IEnumerator DropSoldier(Vector3 spawnPosition, Vector3 targetPosition, Quaternion rotation, int team, int type)
    {
        // Waits one frame at a time until helicopter data exists. The coroutine ends early if this
        // object is destroyed or deactivated.
        while (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentHelicopterData == null)
            yield return null;

        if (IsSpawnByPlayer)
        {
            int warriorsInPrefab = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(type);
            // This path needs a GameModeManager instance with a loaded helicopter, and it does not
            // pass the rotation on.
            GameModeManager.Instance.CurrentHelicopter.DeployTrooper(spawnPosition, type, targetPosition, warriorsInPrefab);
        }
        else
        {
            int targetID = -1;
            // team is cast to EnhancedNationTeam, and targetID -1 and the trailing zero arguments
            // go to Battlefield as they are.
            Battlefield.LocalSoldierDrop(spawnPosition, targetPosition, rotation, (EnhancedNationTeam)team, type, targetID, default(int), 0f, 0f);
        }
    }

    private void Start ()
	{
	    if (SpawnOnStart)
	    {
	        Spawn();
	    }
	}
}
