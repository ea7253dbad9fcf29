/*
 * Asset that pairs entries of an IDable type with a flag sticker, kept in an ArrayWithDictionary
 * container.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class DBItemToFlag : ScriptableObject
{
    [System.Serializable]
    public class Item : IDable
    {
        public HatStickerItem Flag;
    }

    [System.Serializable]
    public class Container : ArrayWithDictionary<Item>
    {
    }

    public Container Items = new Container();
}
