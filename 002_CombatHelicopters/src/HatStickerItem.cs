/*
 * Data asset holding a single texture reference.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatStickerItem : ScriptableObject
{
    public Texture2D Texture;
}
