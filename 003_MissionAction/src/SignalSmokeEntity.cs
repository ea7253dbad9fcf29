/*
 * Keeps a static list of live signal smoke effects, and places or stops smoke by position.
 * EnsureSmokeIn drops new smoke only when no listed smoke lies within the radius. DropSmokeIn
 * finds the ground under a point, and SpawnSmoke puts the prefab there with a seven-minute
 * timeout. Each instance joins the list in Start and stops itself in Update once that time passes;
 * StopSmoke removes it from the list and turns off emission across its hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cypher;
using UnityEngine;
using Random = UnityEngine.Random;

public class SignalSmokeEntity : MonoBehaviour {

    protected static List<SignalSmokeEntity> Smokes = new List<SignalSmokeEntity>();

    /// <summary>
    /// -1 means no timeout is set, and Update then never stops the smoke.
    /// </summary>
    private float deathTime = -1f;
    public static float MaximumSmokeTimeout = 7 * 60f; // 7 minutes later will surely have faded away

    public void SetDeathTimeTo(float t) {
        deathTime = t;
    }

    void Start() {
        RegisterSmoke(this);
    }

    void Update() {
        if (deathTime != -1f && Time.time > deathTime) {
            StopSmoke();
        }
    }

    public void StopSmoke() {
        UnregisterSmoke(this);
        RecursiveStop(transform);
        // This removes only this component, 15 seconds later; the GameObject itself is not
        // destroyed here.
        Destroy(this, 15f);
    }

    private void RecursiveStop(Transform tr) {
        ParticleEmitter p = tr.GetComponent<ParticleEmitter>();
        if (p != null) {
            p.emit = false;
        }

        ParticleSystem p2 = tr.GetComponent<ParticleSystem>();
        if (p2 != null) {
            p2.enableEmission = false;
        }

        foreach (Transform c in tr) {
            RecursiveStop(c);
        }
    }

    protected static void RegisterSmoke(SignalSmokeEntity smk) {
        // Destroyed components compare equal to null in Unity, so stale entries are purged before
        // each lookup.
        Smokes.RemoveAll((sm) => sm == null);
        // The existence check keeps one entry per instance even if this is called more than once.
        if (!Smokes.Exists(s => s == smk)) {
            Smokes.Add(smk);
        }
    }

    protected static void UnregisterSmoke(SignalSmokeEntity smk) {
        Smokes.Remove(smk);
    }

    // Removes all signal smoke around a position
    public static void RemoveSmokeAround(List<Vector3> positionList) {
        foreach (var pl in positionList) {
            RemoveSmokeAround(pl, 30f);
        }
    }
    public static void RemoveSmokeAround(Vector3 pos, float radius = 30f) {
        Smokes.RemoveAll((sm) => sm == null);

        // FindAll returns a separate list, so StopSmoke can remove entries from Smokes while this
        // loop runs over the copy.
        var sameArea = Smokes.FindAll((smk) => Vector3.Distance(smk.transform.position, pos) <= radius);
        if (sameArea != null && sameArea.Count > 0) {
            sameArea.ForEach(smk => {
                smk.StopSmoke();
            });
        }
    }

    public static void EnsureSmokeIn(Vector3 pos, float radius = 30f, GameObject customPrefab = null) {
        Smokes.RemoveAll((sm) => sm == null);
        var sameArea = Smokes.Exists((smk) => Vector3.Distance(smk.transform.position, pos) <= radius);
        if (!sameArea) {
            DropSmokeIn(pos, customPrefab);
        }
    }

    public static void EnsureSmokeIn(List<Vector3> pos, float radius = 30f, GameObject customPrefab = null) {
        foreach (var p in pos) {
            EnsureSmokeIn(p, radius, customPrefab);
        }
    }

    public static void DropSmokeIn(Vector3 pos, GameObject customPrefab = null) {
        var destination = new Vector3(pos.x, 1000f, pos.z);
        var destinationBelow = new Vector3(pos.x, 995f, pos.z);
        RaycastHit hit;
        // A capsule of radius 6 is cast straight down from height 1000 for 2000 units, so it finds
        // ground down to y = -1000 and is less likely to slip through small gaps.
        if (Physics.CapsuleCast(destination, destinationBelow, 6f, Vector3.down, out hit, 2000f, (int)Helper.GroundLayers)) {
            // The hit collider's layer is checked again against the ground layers before any smoke
            // is spawned.
            if (Helper.GroundLayers.Contains(hit.collider.gameObject.layer)) {
                SpawnSmoke(hit.point, hit.normal, customPrefab);
            } else {
                Debug.LogErrorFormat("Cannot spawn smoke at {0} - not groun layer {1}", pos, hit.collider.gameObject.layer);
            }

        } else {
            Debug.LogErrorFormat("Cannot spawn smoke at {0} - found no ground", pos);
        }
    }

    protected static void SpawnSmoke(Vector3 at, Vector3 normal, GameObject smokePrefab = null) {
        // Without a custom prefab, the shared rescue smoke prefab is used; if that is missing too,
        // nothing spawns.
        var prefab = smokePrefab == null ? HelicopterLoader.Ref.rescueSignalSmoke : smokePrefab;
        if (prefab == null) {
            Debug.LogErrorFormat("No signal smoke entity prefab found");
            return;
        }

        GameObject go = prefab.Spawn(
            Helper.EffectsRoot,
            at,
            Quaternion.LookRotation(Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward, normal)
        );
        SignalSmokeEntity se = go.GetComponent<SignalSmokeEntity>();
        if (se == null) {
            // Adding the component when the prefab lacks it means every spawned smoke joins the
            // list and gets the timeout.
            se = go.AddComponent<SignalSmokeEntity>();
        }

        // The death time is now + 420 seconds, which Update compares against each frame.
        se.SetDeathTimeTo(Time.time + SignalSmokeEntity.MaximumSmokeTimeout);
    }


}
