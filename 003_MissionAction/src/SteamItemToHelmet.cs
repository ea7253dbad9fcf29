/*
 * Asset mapping entries of an IDable type to a hat model and paint pair, kept in an
 * ArrayWithDictionary container.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class SteamItemToHelmet : ScriptableObject
{
    [System.Serializable]
    public class SteamItem : IDable
    {
        public HatModelItem Model;
        public HatPaintItem Paint;
    }

    [System.Serializable]
    public class SteamItems : ArrayWithDictionary<SteamItem>
    {
    }

    public SteamItems Items = new SteamItems();
}
