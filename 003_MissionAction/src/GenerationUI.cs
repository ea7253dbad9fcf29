/*
 * Shows one generation icon by picking a sprite from a serialized array with a zero-based index.
 */
using UnityEngine;

public class GenerationUI : GuiBehaviour
{
    [SerializeField]
    private Sprite[] Generations;

    public void SetGeneration(int generation)
    {
        Image.sprite = Generations[generation];
    }
}
