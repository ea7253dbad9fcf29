/*
 * Shows one generation icon by taking a sprite from a serialized array at a zero-based index.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

public class GenerationUI : GUIBehaviour
{
    [SerializeField]
    private Sprite[] Generations;
    
    public void SetGeneration(int generation)
    {
        Image.sprite = Generations[generation];
    }
}
