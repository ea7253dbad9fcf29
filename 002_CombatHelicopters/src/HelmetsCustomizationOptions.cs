/*
 * Data asset with a list of flag stickers and, for each side entry, a default model and paint plus
 * the available models and stickers, held in an ArrayWithDictionary.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[Skip]
public class HelmetsCustomizationOptions : ScriptableObject
{
    [Serializable]
    public class Side : IDable
    {
        public HatModelItem   DefaultModel;
        public HatPaintItem   DefaultPaint;

        public HatModelItem[] Models;
        public HatStickerItem[] Stickers;
    }

    [Serializable]
    public class SideMap : ArrayWithDictionary<Side>
    {
        
    }

    public HatStickerItem[] Flags;
    public SideMap Sides;
}
