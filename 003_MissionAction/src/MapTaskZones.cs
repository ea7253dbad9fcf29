/*
 * Shows the areas of the current task as grid cells on both the small and the big map. The static
 * BuildTaskGrid turns world positions into UI grid cells through MapHUD and removes duplicate
 * cells. It respawns the cell objects only when a cell set has actually changed. The cell lists
 * are static and Start clears them, and calls made before any instance has started are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapTaskZones : MonoBehaviour
{
	/// <summary>
	/// These are static, so the last built cells outlive the instance until the next Start clears
	/// them.
	/// </summary>
	static List<Vector2> grid = new List<Vector2>();
	static List<Vector2> bigGrid = new List<Vector2>();

	public Transform GridRoot;
	public GameObject gridPrefab;

	public Transform BigGridRoot;
	public GameObject bigGridPrefab;

	public static MapTaskZones Instance = null;
	MapHUD MapHud = null;

	void Start()
	{
		MapHud = GetComponent<MapHUD>();
		Instance = this;
		ClearGrid();
	}

	public void ClearGrid()
	{
		grid.Clear();
		bigGrid.Clear();
		RebuildGrid();
	}

	public static void BuildTaskGrid(List<Vector3> positions)
	{
		if (Instance != null) Instance.BuildTaskGridLocal(positions);
	}

	public void BuildTaskGridLocal(List<Vector3> positions)
	{
		List<Vector2> newSmallGrid = BuildNewGrid(positions);
		List<Vector2> newBigGrid = BuildNewGrid(positions, true);
		
		bool IsDirty = false;

		// This compares the two sets regardless of order. For example, old {(1,2)} and new
		// {(1,2),(3,4)} differ because (3,4) is missing from the old set, while a reordered list
		// with the same cells leaves the grid unchanged.
		if (newSmallGrid.Exists(g => !grid.Exists(og => (og.x == g.x && og.y == g.y))) || grid.Exists(og => !newSmallGrid.Exists(g => (g.x == og.x && g.y == og.y))))
		{
			grid = newSmallGrid;
			IsDirty = true;
		}

		if (newBigGrid.Exists(g => !bigGrid.Exists(og => (og.x == g.x && og.y == g.y))) || bigGrid.Exists(og => !newBigGrid.Exists(g => (g.x == og.x && g.y == og.y))))
		{
			bigGrid = newBigGrid;
			IsDirty = true;
		}

		// When either set changed, both layers are rebuilt.
		if (IsDirty) RebuildGrid();
	}

	List<Vector2> BuildNewGrid(List<Vector3> positions, bool big = false)
	{
		var newGrid = new List<Vector2>();
		foreach (Vector3 pos in positions)
			newGrid.AddRange(MapHud.TransformToGridUIBlock(pos, big));

		var reducedGrid = new List<Vector2>();
		foreach (Vector2 elem in newGrid)
		{
			// Each cell is kept at its first occurrence, removing cells shared by nearby positions
			// at quadratic cost.
			if (!reducedGrid.Contains(elem))
			{
				reducedGrid.Add(elem);
			}
		}
		return reducedGrid;
	}

	void RebuildGrid()
	{
		// Destroy takes effect at the end of the frame, so the child loop sees every existing cell
		// while the new ones are spawned.
		foreach (Transform child in GridRoot)
		{
			Destroy(child.gameObject);
		}
		foreach (var pos in grid)
		{
			var spawn = gridPrefab.Spawn(GridRoot).transform;
			spawn.GetComponent<RectTransform>().anchoredPosition = pos;
		}

		foreach (Transform child in BigGridRoot)
		{
			Destroy(child.gameObject);
		}
		foreach (var pos in bigGrid)
		{
			var spawn = bigGridPrefab.Spawn(BigGridRoot).transform;
			spawn.GetComponent<RectTransform>().anchoredPosition = pos;
		}
	}
}
