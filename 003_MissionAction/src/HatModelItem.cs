/*
 * Asset with a hat model's preview sprite and prefab.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatModelItem : ScriptableObject
{
    public Sprite Preview;
    public GameObject Prefab;
}
