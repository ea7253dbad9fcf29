/*
 * Keeps a row of generation icons under this transform in step with a list of generation numbers.
 * Existing children are collected once, missing icons are spawned from the prefab, and surplus
 * ones are recycled.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenerationUISpawner : ModernBehaviour
{
    [SerializeField]
    private GameObject GenerationPrefab;

    private List<GenerationUI> GenerationIcons = new List<GenerationUI>();
    private bool Initialized;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// The guard lets SetGenerationIcons run before Awake while collecting the children only once.
    /// </summary>
    private void Init()
    {
        if (Initialized)
        {
            return;
        }
        foreach (Transform t in transform)
        {
            GenerationUI gui = t.GetComponent<GenerationUI>();
            if (gui != null)
            {
                GenerationIcons.Add(gui);
            }
            else
            {
                Debug.LogError("Wrong object inside GenerationUISpawner");
            }
        }
        Initialized = true;
    }

    public void SetGenerationIcons(List<int> generations, bool showOnlyFirst = false)
    {
        Init();
        // With showOnlyFirst only the first entry is drawn. An empty list gives 0, which removes
        // every icon.
        int max = generations.Empty() ? 0 : (showOnlyFirst ? 1 : generations.Count);
        for (int i = 0; i < max; i++)
        {
            if (i == GenerationIcons.Count)
            {
                GenerationIcons.Add(GenerationPrefab.Spawn(transform).GetComponent<GenerationUI>()); 
            }

            GenerationUI gui = GenerationIcons[i];
            gui.gameObject.SetActive(true);
            // Generation numbers start at 1, so generation 2 shows sprite index 1.
            gui.SetGeneration(generations[i] - 1);
        }

        while (GenerationIcons.Count > max)
        {
            GenerationIcons.Last().Recycle();
            GenerationIcons.RemoveLast();
        }
    }
}
