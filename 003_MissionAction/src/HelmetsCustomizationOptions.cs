/*
 * Asset listing helmet options: flags available to all sides, plus per-side default model and
 * paint, model choices and stickers, keyed through a SideMap.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HelmetsCustomizationOptions : ScriptableObject
{
    [System.Serializable]
    public class Side : IDable
    {
        public HatModelItem DefaultModel;
        public HatPaintItem DefaultPaint;
        public HatModelItem[] Models;
        public HatStickerItem[] Stickers;
    }

    [System.Serializable]
    public class SideMap : ArrayWithDictionary<Side>
    {
    }

    public HatStickerItem[] Flags;
    public SideMap Sides;
}
