/*
 * Drops troops at a spawn point and sends them toward a target point, by default on Start. Spawn
 * derives a flat facing and starts DropSoldier, which waits for CurrentHelicopterData. DropSoldier
 * then deploys through the current helicopter or calls Battlefield.LocalSoldierDrop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TroopSpawner : MonoBehaviour
{
    [SerializeField]
    private Transform SpawnPoint;

    [SerializeField]
    private Transform TargetPoint;

    [SerializeField]
    private bool IsSpawnByPlayer;

    [SerializeField]
    private int Team = 1;

    [SerializeField]
    private int Type = 2;

    [SerializeField]
    private bool SpawnOnStart = true;

    /// <summary>
    /// An unassigned SpawnPoint or TargetPoint falls back to this object's transform; the OnMap
    /// variants keep only x and z.
    /// </summary>
    private Vector3 SpawnPosition
    {
        get
        {
            var sp = (this.SpawnPoint != null) ? this.SpawnPoint : this.gameObject.transform;
            return sp.position;
        }
    }

    private Vector3 TargetPosition
    {
        get
        {
            var tp = (this.TargetPoint != null) ? this.TargetPoint : this.gameObject.transform;
            return tp.position;
        }
    }

    private Vector2 SpawnPositionOnMap
    {
        get
        {
            var sp = (this.SpawnPoint != null) ? this.SpawnPoint : this.gameObject.transform;
            return new Vector2(sp.position.x, sp.position.z);
        }
    }

    private Vector2 TargetPositionOnMap
    {
        get
        {
            var tp = (this.TargetPoint != null) ? this.TargetPoint : this.gameObject.transform;
            return new Vector2(tp.position.x, tp.position.z);
        }
    }

    public void Spawn()
    {
        Vector2 spawn_2d = this.SpawnPositionOnMap;
        Vector2 target_2d = this.TargetPositionOnMap;

        Quaternion rotation = Quaternion.identity;

        // Spawn (0, 0) and target (3, 4) give a look direction of (3, 0, 4). When the points
        // coincide the squared length is 0, so rotation stays identity instead of LookRotation
        // getting a zero vector.
        Vector2 guess_forward = target_2d - spawn_2d;
        if (0 < Vector2.SqrMagnitude(guess_forward))
        {
            rotation = Quaternion.LookRotation(new Vector3(guess_forward.x, 0f, guess_forward.y), Vector3.up);
        }

        // Positions are read now, so moving the points while the coroutine waits doesn't change
        // the drop.
        this.StartCoroutine(this.DropSoldier(this.SpawnPosition, this.TargetPosition, rotation, this.Team, this.Type));
    }

    private System.Collections.IEnumerator DropSoldier(Vector3 spawnPosition, Vector3 targetPosition, Quaternion rotation, int team, int type)
    {
        while(PhotonLauncher.Ref.CurrentHelicopterData == null)
        {
            yield return null;
        }
        
        // This branch uses neither rotation nor team; the trooper count comes from
        // HelicopterLoader for the type.
        if (this.IsSpawnByPlayer)
        {
            int count = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(type);

            GameModeManager.Instance.CurrentHelicopter.DeployTrooper(spawnPosition, type, targetPosition, count);
        }
        else
        {
            int playerId = -1;
            Battlefield.LocalSoldierDrop(spawnPosition, targetPosition, rotation, team, type, playerId);
        }
    }

    private void Start()
    {
        if (this.SpawnOnStart)
        {
            this.Spawn();
        }
    }
}
