/*
 * A parameterless bool delegate and a terrain path cell record.
 */
using UnityEngine;

public delegate bool Predicate();

[Beebyte.Obfuscator.Skip]
public struct TerrainPathCell
{
    public float heightAtCell;
    public Vector2 position;
    public bool isAdded;
}
