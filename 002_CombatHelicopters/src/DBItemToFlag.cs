/*
 * Data asset whose entries are IDable items, each carrying one HatStickerItem flag and held in an
 * ArrayWithDictionary container.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[Skip]
public class DBItemToFlag : ScriptableObject
{
    [Serializable]
    public class Item : IDable
    {
        public HatStickerItem Flag;
    }

    [Serializable]
    public class Container : ArrayWithDictionary<Item>
    {
        
    }

    public Container Items = new Container();
}
