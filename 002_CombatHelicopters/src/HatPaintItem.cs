/*
 * Data asset holding one texture and one preview sprite.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatPaintItem : ScriptableObject
{
    public Texture2D Texture;
    public Sprite Preview;
}
