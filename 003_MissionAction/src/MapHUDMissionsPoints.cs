/*
 * In single-player missions, mirrors GameModeManager.MissionsPointsPositions onto the map each
 * frame. It keeps one spawned icon per point, in list order, and moves each icon to its point's UI
 * position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapHUDMissionsPoints : MonoBehaviour
{
	[SerializeField]
	private MapHUD MapHUD;

	[SerializeField]
	private RectTransform MissionsPoints;

	[SerializeField]
	private GameObject MissionPrefab;

	private List<MissionsIcon> MissionsPointsIcons = new List<MissionsIcon>();

	private class MissionsIcon
	{
		public Image Image;

		public RectTransform Transform;

		public Vector3 GamePosition;

		public MissionsIcon(GameObject gameObject, Vector3 gamePosition)
		{
			Image = gameObject.GetComponent<Image>();
			Transform = gameObject.GetComponent<RectTransform>();
			GamePosition = gamePosition;
		}

		public Vector3 GetMapPosition(MapHUD map)
		{
			return map.TransformToUI(GamePosition);
		}
	}

	private void Update()
	{
		// Outside single-player missions the icons are left as they are, neither moved nor
		// removed.
		if (!GameModeManager.IsSinglePlayerMission)
		{
			return;
		}
		List<Transform> missionsPointsPositions = GameModeManager.MissionsPointsPositions;
		int num = 0;
		foreach (Transform item in missionsPointsPositions)
		{
			MissionsIcon missionsIcon = null;
			// Icons are reused by index. A new one is spawned only when the list runs short;
			// otherwise the existing icon takes the point's current position.
			if (num == MissionsPointsIcons.Count)
			{
				GameObject iconObject = MissionPrefab.Spawn(MissionsPoints);
				missionsIcon = new MissionsIcon(iconObject, item.position);
				MissionsPointsIcons.Add(missionsIcon);
			}
			else
			{
				missionsIcon = MissionsPointsIcons[num];
				missionsIcon.GamePosition = item.position;
			}
			num++;
			missionsIcon.Transform.anchoredPosition = missionsIcon.GetMapPosition(MapHUD);
		}
		// Extra icons are trimmed from the end: with 3 icons and 2 points, the third is recycled
		// and removed.
		while (num < MissionsPointsIcons.Count)
		{
			MissionsIcon missionsIcon2 = MissionsPointsIcons.Last();
			missionsIcon2.Image.gameObject.Recycle();
			MissionsPointsIcons.RemoveLast();
		}
	}
}
