/*
 * Terrain grid cell: its height, its 2D position, and whether it has been added.
 */
using UnityEngine;

public struct TerrainPathCell
{
    public float heightAtCell;
    public Vector2 position;
    public bool isAdded;
}
