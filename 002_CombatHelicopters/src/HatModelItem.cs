/*
 * Data asset holding one preview sprite and one prefab reference.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class HatModelItem : ScriptableObject
{
    public Sprite Preview;
    public GameObject Prefab;
}
