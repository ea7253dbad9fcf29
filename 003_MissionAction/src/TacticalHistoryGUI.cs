/*
 * Replays the recorded helicopter track over a tactical map. Prepare must run first: it loads the
 * map bounds, snapshots and picture, and sizes the map from its height and sprite aspect. Dragging
 * the scrollbar shows the snapshot at that step and stops autorun. The autorun button plays on
 * from the scrollbar's last position at one step per 0.125 s.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TacticalHistoryGUI : MonoBehaviour
{
    public Image mapImage;
    public RectTransform helicopter;
    public Transform eventRoot;
    public Scrollbar timeScroll;
    public Button autoRun;

    private Vector2 MapSize;
    private Rect MapBounds;
    private List<CombatLog.TacticalSnapshot> tacticalSnapshots;
    private Dictionary<int, CombatLog.TacticalEvent> tacticalEventStart = new Dictionary<int, CombatLog.TacticalEvent>();

    private float lastTimescrollValue;
    private bool doAutorun = false;
    private int autorunStep;
    private float nextAutorunStep;
    private float autorunSpeedMin = 5f;

    void Start()
    {
        timeScroll.onValueChanged.RemoveAllListeners();
        timeScroll.onValueChanged.AddListener((float newVal) =>
        {
            TimeScrolledTo(newVal);
        });

        autoRun.onClick.RemoveAllListeners();
        autoRun.onClick.AddListener(() =>
        {
            AutoRunRequested();
        });
    }

    public void Prepare()
    {
        MapBounds = CombatLog.GetLatestMapBounds().MapBounds;
        tacticalSnapshots = CombatLog.GetTacticalHistory();
        // The scrollbar gets one step per snapshot, so each step of the bar is one recorded
        // moment.
        timeScroll.numberOfSteps = tacticalSnapshots.Count;
        mapImage.overrideSprite = GameData.GetTacticalMapPicture(CombatLog.GetLatestMapBounds().Mapname);
        MapSize.y = mapImage.GetComponent<RectTransform>().rect.height;
        MapSize.x = MapSize.y * mapImage.overrideSprite.bounds.size.x / mapImage.overrideSprite.bounds.size.y;
    }

    private void TimeScrolledTo(float timeVal)
    {
        lastTimescrollValue = timeVal;
        doAutorun = false;
        // The value is scaled by the step count and truncated. With 10 steps, 0.55 gives step 5,
        // and 1.0 gives 10, which ShowSituationAt ignores.
        ShowSituationAt((int)(lastTimescrollValue*timeScroll.numberOfSteps));
    }

    private void ShowSituationAt(int step)
    {
        if (step >= tacticalSnapshots.Count)
        {
            return;
        }
        CombatLog.HeloMovement mv = tacticalSnapshots[step].movement;
        helicopter.anchoredPosition = TransformToUI(mv.position.GetXZ());
        float turn = -mv.direction;
        helicopter.localRotation = Quaternion.Euler(0f, 0f, turn);
    }

    /// <summary>
    /// Maps world X/Z inside MapBounds to UI coordinates centred on the map. With bounds from 0 to
    /// 1000 and a 500 by 500 map, (750, 250) becomes (125, -125).
    /// </summary>
    Vector2 TransformToUI(Vector2 coord)
    {
        Vector2 delta = coord - MapBounds.min;
        return new Vector2(MapSize.x * (delta.x / MapBounds.width - 0.5f),
                           MapSize.y * (delta.y / MapBounds.height - 0.5f));
    }

    private void AutoRunRequested()
    {
        doAutorun = true;
        autorunStep = (int)(lastTimescrollValue * timeScroll.numberOfSteps);
    }

    private void Update()
    {
        if (doAutorun)
        {
            // шаг для воспроизведения
            if (Time.time > nextAutorunStep)
            {
                autorunStep++;
                nextAutorunStep = Time.time + 0.125f;
            }
            else
            {
                return;
            }

            // вернуться в начало
            if (autorunStep >= timeScroll.numberOfSteps)
            {
                doAutorun = false;
                autorunStep = 0;
            }

            ShowSituationAt(autorunStep);
        }
    }
}
