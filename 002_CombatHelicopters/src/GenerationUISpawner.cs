/*
 * Manages a row of generation icons under this object. On first use it adopts any existing child
 * GenerationUI objects. SetGenerationIcons then grows the list by spawning the prefab, or shrinks
 * it by recycling from the end, until the list matches the number of values to show.
 */
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

public class GenerationUISpawner : ModernBehaviour
{
    #region Private data

    [SerializeField]
    private GameObject GenerationPrefab;

    private List<GenerationUI> GenerationIcons = new List<GenerationUI>();

    private bool Initialized;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// The Initialized guard makes Awake and the first SetGenerationIcons call collect children
    /// only once, whichever of them runs first.
    /// </summary>
    private void Init()
    {
        if (Initialized)
        {
            return;
        }

        foreach (Transform child in transform)
        {
            var gui = child.GetComponent<GenerationUI>();
            if (gui != null)
                GenerationIcons.Add(gui);
            else
                Debug.LogError("Wrong object inside GenerationUISpawner");
        }

        Initialized = true;
    }

    #endregion

    #region Public methods

    public void SetGenerationIcons(List<int> generations, bool showOnlyFirst = false)
    {
        Init();
        // Shows none for an empty list, one when showOnlyFirst is set, and otherwise one icon per
        // value.
        int AmountOfactiveIcons = generations.Empty() ? 0 : showOnlyFirst ? 1 : generations.Count;
        for (var i = 0; i < AmountOfactiveIcons; i++)
        {
            if (i == GenerationIcons.Count)
                GenerationIcons.Add(GenerationPrefab.Spawn(transform).GetComponent<GenerationUI>());

            var icon = GenerationIcons[i];
            icon.gameObject.SetActive(true);
            // Generations are one-based, so generation 3 uses sprite index 2.
            icon.SetGeneration(generations[i] - 1);
        }

        while (GenerationIcons.Count > AmountOfactiveIcons)
        {
            GenerationIcons.Last().Recycle();
            GenerationIcons.RemoveLast();
        }
    }

    #endregion
}
