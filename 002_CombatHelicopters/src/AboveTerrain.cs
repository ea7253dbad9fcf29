/*
 * Keeps ground, water and per-tag particle effects at the height of the surface below the object,
 * and lets only the set that matches that surface emit. Start collects every ParticleSystem under
 * each root into lists and indexes each tag root by its tag. Each frame, Update casts a ray
 * downward and moves every root to the hit height plus additionalY. It then picks the tag set if
 * the hit object's tag has one, and otherwise water or ground by layer; a miss switches emission
 * off. Once Dead has run, Update does nothing more.
 */
using System.Collections.Generic;
using CombatHelicopters.Photon;
using UnityEngine;
using Beebyte.Obfuscator;
using JEM.Unity.Extension;

[SkipRename]
public class AboveTerrain : MonoBehaviour
{
    [SkipRename, Header("Головной объект эффектов над землей")]
    public Transform stuff;
    /// <summary>
    /// Filled from stuff in Start; ProduceEffects switches this list and groundPE together with the
    /// ground flag.
    /// </summary>
    private List<ParticleSystem> groundPS = new List<ParticleSystem>();
    private List<ParticleSystem> groundPE = new List<ParticleSystem>();

    [SkipRename, Header("Головной объект эффектов над водой")]
    public Transform waterStuff;
    /// <summary>
    /// Filled from waterStuff in Start and switched, with waterPE and moreWaterStuff, by the water
    /// flag.
    /// </summary>
    private List<ParticleSystem> waterPS = new List<ParticleSystem>();
    private List<ParticleSystem> waterPE = new List<ParticleSystem>();

    public Suimono.Core.fx_EffectObject moreWaterStuff;

    [SkipRename, Header("Перечень объектов для тегов")]
    public AdditionalTerrainEffects[] tagEffects;

    /// <summary>
    /// Keyed by tag: Update checks it to choose a tag effect, and PositionRoots moves every root
    /// stored here.
    /// </summary>
    private Dictionary<string, Transform> tagRoot =
        new Dictionary<string, Transform>();
    private Dictionary<string, List<ParticleSystem>> tagPS =
        new Dictionary<string, List<ParticleSystem>>();
    private Dictionary<string, List<ParticleSystem>> tagPE =
        new Dictionary<string, List<ParticleSystem>>();

    [SkipRename, Header("Добавка высоты к точке эффекта")]
    public float additionalY = 0.5f;

    void Start()
    {
        AddParticleSystem(groundPS, stuff);
        AddParticleEmitter(groundPE, stuff);
        AddParticleSystem(waterPS, waterStuff);
        AddParticleEmitter(waterPE, waterStuff);

        // Dictionary.Add throws on a repeated key, so each tag may appear only once in tagEffects.
        if (tagEffects != null)
        {
            foreach (var ef in tagEffects)
            {
                var listPS = new List<ParticleSystem>();
                var listPE = new List<ParticleSystem>();
                AddParticleSystem(listPS, ef.head);
                AddParticleEmitter(listPE, ef.head);
                tagPS.Add(ef.tag, listPS);
                tagPE.Add(ef.tag, listPE);
                tagRoot.Add(ef.tag, ef.head);
            }
        }
    }

    /// <summary>
    /// Appends every ParticleSystem on tr, then recurses into each child depth-first, so the list
    /// covers the whole hierarchy under tr, as AddParticleSystem does.
    /// </summary>
    void AddParticleEmitter(List<ParticleSystem> list, Transform tr)
    {
        foreach (var so in tr.GetComponents<ParticleSystem>())
        {
            list.Add(so);
        }

        if (tr.childCount > 0)
        {
            foreach (Transform child in tr)
            {
                AddParticleEmitter(list, child);
            }
        }
    }

    void AddParticleSystem(List<ParticleSystem> list, Transform tr)
    {
        foreach (var so in tr.GetComponents<ParticleSystem>())
        {
            list.Add(so);
        }
        if (tr.childCount > 0)
        {
            foreach (Transform child in tr)
            {
                AddParticleSystem(list, child);
            }
        }
    }

    void Update()
    {
        if (!dead && stuff != null)
        {
            RaycastHit hit;
            // The ray starts 30 units above the object and reaches 55 units down, so it finds
            // surfaces from 30 above to 25 below the object.
            if (Physics.Raycast(
                    transform.position + Vector3.up * 30f,
                    -Vector3.up,
                    out hit,
                    55f,
                    Helper.ObstaclesLayers)
            ) {
                int aimedLayer = hit.collider.gameObject.layer;
                // All roots follow the surface whether or not they emit; with the default
                // additionalY of 0.5, a hit at y 12 puts them at 12.5.
                PositionRoots(hit.point.y + additionalY);
                string tag = hit.collider.gameObject.tag;
                // A tag match is checked before the layer test, so a tagged water surface plays
                // its tag effect rather than the water one.
                if (tagRoot.ContainsKey(tag))
                {
                    ProduceTagEffect(tag);
                }
                else if (!PhotonLauncher.IsWater(aimedLayer))
                {
                    ProduceGroundEffect();
                }
                else if (PhotonLauncher.IsWater(aimedLayer))
                {
                    ProduceWaterEffect();
                }
            }
            else
            {
                // No surface within the ray's reach: ground and water emission switch off, and so
                // does each tag list whose key differs from the name StopEffects passes.
                StopEffects();
            }
        }
    }


    void PositionRoots(float posY)
    {
        // Only Y is replaced; each root keeps its own x and z.
        stuff.position = new Vector3(
            stuff.position.x,
            posY,
            stuff.position.z);
        waterStuff.position = new Vector3(
            waterStuff.position.x,
            posY,
            waterStuff.position.z);

        foreach (var tagroot in tagRoot.Values)
        {
            tagroot.position = new Vector3(
                tagroot.position.x,
                posY,
                tagroot.position.z);
        }
    }

    void StopEffects()
    {
        ProduceEffects("", false, false);
    }

    void ProduceTagEffect(string tagName)
    {
        ProduceEffects(tagName, false, false);
    }

    void ProduceWaterEffect()
    {
        ProduceEffects("", false, true);
    }

    void ProduceGroundEffect()
    {
        ProduceEffects("", true, false);
    }

    /// <summary>
    /// Enables the tag list whose key equals tagName and disables the others, then sets the ground
    /// lists, the water lists and moreWaterStuff from the two flags. For example,
    /// ProduceGroundEffect turns ground on and water off.
    /// </summary>
    void ProduceEffects(string tagName, bool ground, bool water)
    {
        foreach (var tp in tagPS)
        {
            bool positive = tp.Key == tagName;
            ToggleList(tp.Value, positive);
        }
        ToggleList(groundPE, ground);
        ToggleList(groundPS, ground);
        ToggleList(waterPE, water);
        ToggleList(waterPS, water);
        if (moreWaterStuff != null)
        {
            moreWaterStuff.SetActive(water);
        }
    }

    void ToggleList(List<ParticleSystem> psl, bool val)
    {
        foreach (var ef in psl)
        {
            // Switching emission stops new particles only; particles already alive finish their
            // lifetime.
            ef.enableEmission = val;
        }
    }

    private void Dead()
    {
        // dead latches: only the first call stops the effects, and from then on Update skips its
        // work.
        if (!dead)
        {
            dead = true;
            StopEffects();
        }
    }

    bool dead;

    /// <summary>
    /// Inspector entry that pairs a root of effects with the tag of the surfaces that should
    /// trigger it.
    /// </summary>
    [System.Serializable]
    public class AdditionalTerrainEffects
    {
        [Header("Головной объект особого эффекта")]
        public Transform head;
        [Header("Тэг объектов для этого особого эффекта")]
        public string tag = "Tag";
    }
}
