/*
 * Asset with a hat paint's texture and preview sprite.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatPaintItem : ScriptableObject
{
    public Texture2D Texture;
    public Sprite Preview;
}
