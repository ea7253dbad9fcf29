/*
 * Draws task highlight cells on the minimap grid at two scales. The sibling MapHUD converts world
 * positions into small and big cell positions, which are deduplicated and compared with the
 * current sets; UI children are rebuilt only when a set changed. The cell lists are static and
 * Instance is the last started component, so BuildTaskGrid does nothing until one has started.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.Minimap
{
	public class MapTaskZones : MonoBehaviour
	{
		public Transform GridRoot; // Small grids
		public GameObject gridPrefab;
		public Transform BigGridRoot; // Big grids
		public GameObject bigGridPrefab;

		public static MapTaskZones Instance;

		/// <summary>
		/// Static lists shared across instances; Start clears both and rebuilds the display.
		/// </summary>
		static List<Vector2> grid = new List<Vector2>();
		static List<Vector2> bigGrid = new List<Vector2>();

		private MapHUD MapHud;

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
			if (Instance != null)
			{
				Instance.BuildTaskGridLocal(positions);
			}
		}

		public void BuildTaskGridLocal(List<Vector3> positions)
		{
			List<Vector2> newSmallGrid = BuildNewGrid(positions);
			List<Vector2> newBigGrid = BuildNewGrid(positions, true);
			
			bool needRebuild = false;

			// Compares the sets both ways, ignoring order. Old {(1,2)} and new {(1,2),(3,4)}
			// counts as a change, while the same cells in another order does not.
			bool hasNewSmallFields = newSmallGrid.Exists(g =>
				!grid.Exists(og => og.x == g.x && og.y == g.y)
			);
			bool hasOldSmallFields = grid.Exists(og =>
				!newSmallGrid.Exists(g => g.x == og.x && g.y == og.y)
			);
			if (hasNewSmallFields || hasOldSmallFields)
			{
				grid = newSmallGrid;
				needRebuild = true;
			}

			bool hasNewBigFields = newBigGrid.Exists(g =>
				!bigGrid.Exists(og => og.x == g.x && og.y == g.y)
			);
			bool hasOldBigFields = bigGrid.Exists(og =>
				!newBigGrid.Exists(g => g.x == og.x && g.y == og.y)
			);
			if (hasNewBigFields || hasOldBigFields)
			{
				bigGrid = newBigGrid;
				needRebuild = true;
			}

			if (needRebuild)
			{
				RebuildGrid();
			}
		}
		
		private List<Vector2> BuildNewGrid(List<Vector3> positions, bool big = false)
		{
			List<Vector2> tempTasks = new List<Vector2>();

			foreach (Vector3 position in positions)
			{
				// Each position can yield several cells, and neighbouring positions often share
				// cells.
				tempTasks.AddRange(MapHud.TransformToGridUIBlock(position, big));
			}

			List<Vector2> newGrid = new List<Vector2>();
			
			foreach (Vector2 point in tempTasks)
			{
				// Removes duplicates so each cell is spawned once.
				if (!newGrid.Contains(point)) newGrid.Add(point);
			}

			return newGrid;
		}

		private void RebuildGrid()
		{
			// Every existing child is removed before the current cells are spawned, so the display
			// always matches the lists.
			foreach (Transform child in GridRoot)
			{
				Destroy(child.gameObject);
			}

			foreach (Vector2 point in grid)
			{
				gridPrefab.Spawn(GridRoot).transform.GetComponent<RectTransform>().anchoredPosition = point;
			}

			foreach (Transform child in BigGridRoot)
			{
				Destroy(child.gameObject);
			}

			foreach (Vector2 point in bigGrid)
			{
				bigGridPrefab.Spawn(BigGridRoot).transform.GetComponent<RectTransform>().anchoredPosition = point;
			}
		}
	}
}
