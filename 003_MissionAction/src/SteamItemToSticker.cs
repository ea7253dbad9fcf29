/*
 * Asset mapping entries of an IDable type to a sticker, kept in an ArrayWithDictionary container.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class SteamItemToSticker : ScriptableObject
{
    [System.Serializable]
    public class SteamItem : IDable
    {
        public HatStickerItem Sticker;
    }

    [System.Serializable]
    public class SteamItems : ArrayWithDictionary<SteamItem>
    {
    }

    public SteamItems Items = new SteamItems();
}
