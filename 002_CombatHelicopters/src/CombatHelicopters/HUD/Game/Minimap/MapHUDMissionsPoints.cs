/*
 * In single-player missions only, mirrors the list of mission point transforms with a pool of map
 * icons. Existing icons are reused by index, new ones are spawned when the list grows, and surplus
 * icons are recycled from the end when it shrinks. Positions are projected again every frame, so
 * icons follow moving points.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.Minimap;

public class MapHUDMissionsPoints : MonoBehaviour
{
    [SerializeField]
    private MapHUD MapHUD;

    [SerializeField]
    private RectTransform MissionsPoints;

    [SerializeField]
    private GameObject MissionPrefab;

    /// <summary>
    /// The icon at position i always belongs to mission point i.
    /// </summary>
    private readonly List<MissionsIcon> _missionsPointsIcons = new();

    private void Update()
    {
        if (!GameModeManager.IsSinglePlayerMission)
            return;

        List<Transform> missionsPoints = GameModeManager.MissionsPointsPositions;
        var index = 0;
        for (var i = 0; i < missionsPoints.Count; i++) {
            Transform missionPoint = missionsPoints[i];

            MissionsIcon icon;
            // Reaching the pool size means there is no icon yet for this point, so one is spawned
            // and appended.
            if (index == _missionsPointsIcons.Count)
            {
                icon = new MissionsIcon(MissionPrefab.Spawn(MissionsPoints), missionPoint.position);
                _missionsPointsIcons.Add(icon);
            }
            else
            {
                icon = _missionsPointsIcons[index];
                icon.GamePosition = missionPoint.position;
            }

            index++;

            icon.Transform.anchoredPosition = icon.GetMapPosition(MapHUD);
        }

        // For example, with 3 icons and 2 points, index ends at 2, so one pass recycles the last
        // icon.
        while (index < _missionsPointsIcons.Count) {
            _missionsPointsIcons.Last().Image.gameObject.Recycle();
            _missionsPointsIcons.RemoveLast();
        }
    }

    private class MissionsIcon
    {
        public readonly Image Image;
        public readonly RectTransform Transform;

        public Vector3 GamePosition;

        public MissionsIcon(GameObject gameObject, Vector3 gamePosition)
        {
            Image = gameObject.GetComponent<Image>();
            Transform = gameObject.GetComponent<RectTransform>();
            GamePosition = gamePosition;
        }

        public Vector3 GetMapPosition(MapHUD map)
        {
            // Uses the minimap projection, not the tactical one.
            return map.TransformToUI(GamePosition, false);
        }
    }
}
