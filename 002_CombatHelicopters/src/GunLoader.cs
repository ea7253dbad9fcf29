/*
 * Serves as a scene-wide registry of gun and bullet prefabs looked up by name, shared ricochet
 * tuning and day/night material pairs. Start publishes the instance in the static Ref and rebuilds
 * the static material dictionaries from NightMaterials, so the static ricochet members and
 * ChangeToNightMaterial rely on Start having run. Ricochet odds combine a per-surface modifier
 * with a chance that falls linearly to zero at bounceZeroAngle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;
using CombatHelicopters.Photon;

/// <summary>
/// Загрузчик всех пушек и патронов в игре
/// </summary>
public class GunLoader : MonoBehaviour
{
    /// <summary>
    /// Список всех существующих патронов
    /// </summary>
    public GameObject[] gunPrefabs;

    public static GunLoader Ref;

    //
    // Общие параметры
    //

    [Header("Префаб рикошета для всех патронов")]
    public GameObject ricochetPrefab = null;

    [Tooltip("Шанс рикошета при угле атаке 0 градусов")]
    public float bounceFlatChance = 0.25f;

    [Tooltip("Угол атаки после которого шанс рикошета становится ноль")]
    public float bounceZeroAngle = 25f;

    [Tooltip("Модификатор рикошета от брони")]
    public float bounceArmorModifier = 1.0f;

    [Tooltip("Модификатор рикошета от земли")]
    public float bounceGroundModifier = 0.75f;

    [Tooltip("Модификатор рикошета от воды")]
    public float bounceWaterModifier = 0.1f;

    void Start()
    {
        Ref = this;

        // The dictionaries are static and outlive this instance, so they are emptied before
        // refilling; two entries sharing a day or night material make Add throw.
        NightSubstitutes.Clear();
        DayOriginals.Clear();
        NightMaterials.ForEach((NightMaterialSubstitute nm) =>
        {
            NightSubstitutes.Add(nm.dayMaterial, nm.nightMaterial);
            DayOriginals.Add(nm.nightMaterial, nm.dayMaterial);
        });
    }

    /// <summary>
    /// Возвращает префаб патрона/пушки по ее имени
    /// </summary>
    /// <param name="name">Имя патрона</param>
    public GameObject GetPrefab(string name)
    {
        // The first prefab whose name matches wins, and a miss logs and yields null.
        foreach (GameObject prefab in gunPrefabs)
        {
            if (prefab.name == name)
                return prefab;
        }

        Debug.Log("GunLoader no " + name + " in GunLoader!");
        return null;
    }

    public static GameObject RicochetPrefab
    {
        get
        {
            return Ref.ricochetPrefab;
        }
    }
    
    /// <summary>
    /// Расчет результатов рикошета
    /// </summary>
    /// <param name="attackAngle">Угол атаки к поверхности в градусах</param>
    /// <param name="surfaceLayer">Слой поверхности при попадании</param>
    public static bool CalculateRicochetFromSurface(float attackAngle, int surfaceLayer)
    {
        // No ricochet is reported when no loader has started or no ricochet effect is assigned.
        if (Ref == null) return false;
        if (Ref.ricochetPrefab == null) return false;

        float modifier = 0.0f;

        // Hard or metal layers are checked before water, and every other layer counts as ground.
        if (Helper.MetallOrHardLayers.Contains(surfaceLayer))
        {
            modifier = Ref.bounceArmorModifier;
        }
        else if (PhotonLauncher.IsWater(surfaceLayer))
        {
            modifier = Ref.bounceWaterModifier;
        }
        else
        {
            modifier = Ref.bounceGroundModifier;
        }

        if (attackAngle > Ref.bounceZeroAngle)
            return false;

        // Example: angle 10, zero angle 25, armor modifier 1 and flat chance 0.25 give 0.25 × 0.6
        // = 0.15; over water the same hit gives 0.015.
        float chance = modifier * Ref.bounceFlatChance * (1.0f - (attackAngle / Ref.bounceZeroAngle));

        // At exactly bounceZeroAngle the chance is 0 and is rejected; otherwise a roll at or below
        // the chance ricochets.
        if (chance == 0.0f || UnityEngine.Random.Range(0.0f, 1.0f) > chance)
        {
            return false;
        }

        return true;
    }

    [Serializable]
    public class NightMaterialSubstitute
    {
        public Material dayMaterial;
        public Material nightMaterial;
    }

    public List<NightMaterialSubstitute> NightMaterials = new List<NightMaterialSubstitute>();

    private static Dictionary<Material, Material> NightSubstitutes = new Dictionary<Material, Material>();
    private static Dictionary<Material, Material> DayOriginals = new Dictionary<Material, Material>();

    public static void ChangeToNightMaterial([CanBeNull] in Renderer render)
    {
        if (render == null || render.sharedMaterial == null)
        {
            return;
        }

        // On night maps day materials are swapped for their night pairs, otherwise night materials
        // are swapped back; materials in neither map stay as they are.
        if (Battlefield.IsNightMap())
        {
            if (NightSubstitutes.ContainsKey(render.sharedMaterial))
            {
                render.material = NightSubstitutes[render.sharedMaterial];
            }
        }
        else
        {
            if (DayOriginals.ContainsKey(render.sharedMaterial))
            {
                render.material = DayOriginals[render.sharedMaterial];
            }
        }
    }
}
