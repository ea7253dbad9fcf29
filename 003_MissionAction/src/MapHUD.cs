/*
 * Converts world positions into anchored positions on a minimap and a larger tactical map, and
 * into tenth-of-map grid cells on either. While a level is loading, setup waits for the
 * loading-completed event; otherwise it runs at once. Setup sizes both maps from their images and
 * takes the world extent from the kill bounds. Until MapHUDWasLoaded fires, MapSize, BigMapSize
 * and MapBounds are zero, so every transform depends on InitializeMap having run.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MapHUD : ModernBehaviour
{
	[SerializeField]
	private GameObject MinimapRoot = null;

	[SerializeField]
	private Image MapImage = null;

	[SerializeField]
	private Image BigMapImage = null;

	private Vector2 MapSize;
	private Vector2 BigMapSize;
	private Rect MapBounds;

	public UnityEvent MapHUDWasLoaded = new UnityEvent();

	private void Awake()
	{
		if (PhotonLauncher.Ref.levelIsLoading)
		{
			PhotonLauncher.Ref.LoadingWasCompleted.AddListener(InitializeMap);
		}
		else
		{
			InitializeMap();
		}
	}


	private void OnDestroy()
	{
		PhotonLauncher.Ref.LoadingWasCompleted.RemoveListener(InitializeMap);
	}

	public Vector2 GetMapSize()
	{
		return MapSize;
	}

	public Rect GetMapBounds()
	{
		return MapBounds;
	}


	private void InitializeMap()
	{
		Texture2D MapTexture = MinimapInfo.Ref.minimapTex;
		Sprite mapSprite = Sprite.Create(MapTexture, new Rect(0, 0, MapTexture.width, MapTexture.height), new Vector2(0.5f, 0.5f));
		MapImage.sprite = mapSprite;
		MapSize.y = MapImage.GetComponent<RectTransform>().rect.height;
		// Width keeps the sprite's aspect ratio at the rect's height: a 300-high rect with a
		// sprite twice as wide as tall gives MapSize (600, 300).
		MapSize.x = MapSize.y * mapSprite.bounds.size.x / mapSprite.bounds.size.y;
		// World extent in the X/Z plane; every UI position is a fraction of this rect.
		MapBounds = new Rect(
			MapBound.Kill.MinX, MapBound.Kill.MinZ,
			MapBound.Kill.MaxX - MapBound.Kill.MinX, MapBound.Kill.MaxZ - MapBound.Kill.MinZ
		);
		Debug.Log("MapSize = " + MapSize);

		BigMapImage.overrideSprite = GameData.GetTacticalMapPicture();
		Sprite bigMapSprite = BigMapImage.overrideSprite;
		BigMapSize.y = BigMapImage.GetComponent<RectTransform>().rect.height;
		BigMapSize.x = BigMapSize.y * bigMapSprite.bounds.size.x / bigMapSprite.bounds.size.y;
		Debug.Log("BigMapSize = " + BigMapSize);

		MapHUDWasLoaded.Invoke();
	}

	public void ShowMinimap(bool val)
	{
		MinimapRoot.SetActiveWithTest(val);
	}

	public Vector2 TransformToUI(Vector3 coord, bool big = false)
	{
		return TransformToUI(coord.GetXZ(), big);
	}

	private Vector2 TransformToUI(Vector2 coord, bool big = false)
	{
		// Offset from the bounds' minimum corner becomes a fraction, shifted by -0.5 so the map
		// centre is the UI origin. Example: bounds min (-500,-500), size 1000×1000, point (0,250)
		// gives fractions (0.5,0.75), so a 600×300 map yields (0,75).
		Vector2 delta = coord - MapBounds.min;

		if (big)
			return new Vector2(
			BigMapSize.x * (delta.x / MapBounds.width - 0.5f),
			BigMapSize.y * (delta.y / MapBounds.height - 0.5f)
			);
		else
			return new Vector2(
			MapSize.x * (delta.x / MapBounds.width - 0.5f),
			MapSize.y * (delta.y / MapBounds.height - 0.5f)
			);
	}

	public Vector2 GetMapGridCoordinates(Vector3 coord, bool big = false)
	{
		// Shifts to a corner origin with y flipped to grow downward, then counts tenth-of-map
		// cells with CeilToInt: columns 1–10, rows 10, 20, …, 100. Example: (0,75) on 600×300
		// becomes (300,75), cells 60×30, result (5,30).
		Vector2 uiCoords = TransformToUI(coord, big);
		uiCoords.x += 0.5f * (big ? BigMapSize.x : MapSize.x);
		uiCoords.y += 0.5f * (big ? BigMapSize.y : MapSize.y);
		uiCoords.y = (big ? BigMapSize.y : MapSize.y) - uiCoords.y;
		float tenCellWidth = big ? BigMapSize.x / 10.0f : MapSize.x / 10.0f;
		float tenCellHeight = big ? BigMapSize.y / 10.0f : MapSize.y / 10.0f;
		int x = Mathf.CeilToInt(uiCoords.x / tenCellWidth);
		int y = Mathf.CeilToInt(uiCoords.y / tenCellHeight);
		y *= 10;
		return new Vector2(x, y);
	}

	public List<Vector2> TransformToGridUIBlock(Vector3 coord, bool big = false)
	{
		// Holds the cell under the point, plus a neighbour on each axis where the point is over
		// 30% of a cell from the centre, and the diagonal when both are: one, two or four cells.
		// Example: 60-wide cells, x=115 snaps to 90, offset 25 exceeds 18, so 133 adds the cell
		// centred at 150.
		var cellsUI = new List<Vector2>();

		float width = big ? BigMapSize.x / 10.0f : MapSize.x / 10.0f;
		float height = big ? BigMapSize.y / 10.0f : MapSize.y / 10.0f;
		Vector2 uiPosition = TransformToUI(coord, big);
		Vector2 cellUIPosition = TransformToGridUI(uiPosition, big);
		cellsUI.Add(cellUIPosition);

		const float deltaEpsilonUI = 0.3f;

		bool addedX = false;
		bool addedY = false;

		float deltaX = uiPosition.x - cellUIPosition.x;
		float deltaY = uiPosition.y - cellUIPosition.y;
		if (Mathf.Abs(deltaX) > width * deltaEpsilonUI)
		{
			cellsUI.Add(TransformToGridUI(new Vector2(
				uiPosition.x + Mathf.Sign(deltaX) * width * deltaEpsilonUI,
				uiPosition.y
			), big));
			addedX = true;
		}

		if (Mathf.Abs(deltaY) > height * deltaEpsilonUI)
		{
			cellsUI.Add(TransformToGridUI(new Vector2(
				uiPosition.x,
				uiPosition.y + Mathf.Sign(deltaY) * height * deltaEpsilonUI
				), big));
			addedY = true;
		}

		if (addedX && addedY)
		{
			cellsUI.Add(TransformToGridUI(new Vector2(
				uiPosition.x + Mathf.Sign(deltaX) * width * deltaEpsilonUI,
				uiPosition.y + Mathf.Sign(deltaY) * height * deltaEpsilonUI
				), big));
		}

		return cellsUI;
	}

	public Vector2 TransformToGridUI(Vector2 uiPosition, bool big = false)
	{
		float width = big ? BigMapSize.x / 10.0f : MapSize.x / 10.0f;
		float height = big ? BigMapSize.y / 10.0f : MapSize.y / 10.0f;

		// FloorToInt keeps negative positions in the right cell: x=-10 with 60-wide cells gives
		// centre -30.
		return new Vector2(
			Mathf.FloorToInt(uiPosition.x / width) * width + width / 2.0f,
			Mathf.FloorToInt(uiPosition.y / height) * height + height / 2.0f
			);
	}
}
