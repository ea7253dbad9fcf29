/*
 * Asset holding one hat sticker texture.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatStickerItem : ScriptableObject
{
    public Texture2D Texture;
}
