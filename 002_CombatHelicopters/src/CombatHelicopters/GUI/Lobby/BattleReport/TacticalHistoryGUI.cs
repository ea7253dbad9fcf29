/*
 * Replays a helicopter's recorded track from the last battle on a tactical map image. Prepare
 * loads the map bounds, the snapshot list and the map picture, and derives the on-screen map size.
 * Dragging the scrollbar shows the snapshot at that position. The auto-run button makes Update
 * step forward from there at eight snapshots per second. Prepare must run first, because both
 * paths read tacticalSnapshots and the map size.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using System.Collections.Generic;


using CombatHelicopters.HUD;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    public class TacticalHistoryGUI : MonoBehaviour
    {


        public Image mapImage;
        public RectTransform helicopter;
        public Transform eventRoot;
        public Scrollbar  timeScroll;
        public Button autoRun;

        Dictionary<int, CombatLog.TacticalEvent> tacticalEventStart = new Dictionary<int, CombatLog.TacticalEvent>();

        private void Start()
        {
            timeScroll.onValueChanged.RemoveAllListeners();
            timeScroll.onValueChanged.AddListener((float newVal) => TimeScrolledTo(newVal));

            autoRun.onClick.RemoveAllListeners();
            autoRun.onClick.AddListener(() => AutoRunRequested());
        }


        Vector2 MapSize;
        Rect MapBounds;
        List<CombatLog.TacticalSnapshot> tacticalSnapshots;


        public void Prepare()
        {
            MapBounds = CombatLog.GetLatestMapBounds().MapBounds;
            tacticalSnapshots = CombatLog.GetTacticalHistory();

            // One scrollbar step per snapshot, so the handle snaps to whole snapshots.
            timeScroll.numberOfSteps = tacticalSnapshots.Count;

            mapImage.overrideSprite = GameData.GetTacticalMapPicture(CombatLog.GetLatestMapBounds().Mapname);

            MapSize.y = mapImage.GetComponent<RectTransform>().rect.height;
            // Width follows the sprite's aspect ratio at the image's height: a 600-unit-high image
            // with a 2:1 sprite gives a map 1200 wide.
            MapSize.x = MapSize.y * mapImage.overrideSprite.bounds.size.x / mapImage.overrideSprite.bounds.size.y;
        }


        float lastTimescrollValue;
        bool doAutorun;
        int autorunStep;

        float autorunSpeedMin = 5f;

        float nextAutorunStep;


        void TimeScrolledTo(float timeVal)
        {
            lastTimescrollValue = timeVal;
            // Manual scrolling cancels any running auto-run.
            doAutorun = false;
            // With 10 snapshots, a value of 0.55 gives step 5. A value of 1.0 gives step 10, which
            // is past the end and ignored by ShowSituationAt.
            ShowSituationAt((int)(lastTimescrollValue * timeScroll.numberOfSteps));
        }

        void ShowSituationAt(int step)
        {
            if (step >= tacticalSnapshots.Count)
            {
                return;
            }

            var movement = tacticalSnapshots[step].movement;
            helicopter.anchoredPosition = TransformToUI(movement.position.GetXZ());
            // The direction is negated, so a positive recorded direction turns the icon clockwise
            // on screen.
            float heading = -movement.direction;
            helicopter.transform.localRotation = Quaternion.Euler(0, 0, heading);
        }


        Vector2 TransformToUI(Vector2 coord)
        {
            // World XZ is mapped onto a map centered on the image anchor: the bounds' minimum
            // lands at minus half MapSize, the maximum at plus half, and the bounds' center at
            // (0,0).
            var normalized = coord - MapBounds.min;

            return new Vector2(MapSize.x * (normalized.x / MapBounds.width - 0.5f), MapSize.y * (normalized.y / MapBounds.height - 0.5f));
        }

        private void AutoRunRequested()
        {
            doAutorun = true;
            // Auto-run resumes from the scrollbar's last position, or from step 0 if the bar was
            // never moved.
            autorunStep = (int)(lastTimescrollValue * timeScroll.numberOfSteps);
        }

        private void Update()
        {
            if (doAutorun)
            {
                // Advances at most one step per 1/8 second, and frames in between return early
                // without redrawing.
                if (Time.time > nextAutorunStep)
                {
                    autorunStep++;

                    nextAutorunStep = Time.time + 1f / 8f;
                }
                else
                {
                    return;
                }

                // After the last snapshot, auto-run stops and wraps to step 0, which is then shown
                // once.
                if (autorunStep >= timeScroll.numberOfSteps)
                {
                    doAutorun = false;
                    autorunStep = 0;
                }

                ShowSituationAt(autorunStep);
            }
        }
    }
}
