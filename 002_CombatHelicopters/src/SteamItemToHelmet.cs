/*
 * Data asset whose entries are IDable items, each pairing a HatModelItem with a HatPaintItem and
 * held in an ArrayWithDictionary container.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[Skip]
public class SteamItemToHelmet : ScriptableObject
{
    [Serializable]
    public class SteamItem : IDable
    {
        public HatModelItem Model;
        public HatPaintItem Paint;
    }

    [Serializable]
    public class SteamItems : ArrayWithDictionary<SteamItem>
    {
        
    }

    public SteamItems Items = new SteamItems();
}
