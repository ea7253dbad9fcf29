/*
 * Data asset whose entries are IDable items, each carrying one HatStickerItem and held in an
 * ArrayWithDictionary container.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[Skip]
public class SteamItemToSticker : ScriptableObject
{
    [Serializable]
    public class SteamItem : IDable
    {
        public HatStickerItem Sticker;
    }

    [Serializable]
    public class SteamItems : ArrayWithDictionary<SteamItem>
    {
        
    }

    public SteamItems Items = new SteamItems();
}
