/*
 * Drives the in-match score HUD each frame: a mm:ss countdown to Battlefield.BattleEndTime, two
 * sliders for the player's team and the opposing team, completed and failed task counters built
 * from spawned icons, and the victory and defeat windows. Update reads Battlefield, PlayerData and
 * PhotonLauncher state every frame and rewrites these widgets, so Clear only holds its reset state
 * until the next frame. The static _instance, set in Start, lets other code push task counts
 * through UpdateTaskCounter without a reference to the component.
 */
using System;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game
{
    public class PointsHUD : ModernBehaviour
    {
        [SerializeField]
        private Slider EnemySlider;
        [SerializeField]
        private Slider FriendSlider;
        [Space]
        public GameObject CompletedTasksPanel;
        public Transform CompletedTasksRoot;
        public TextMeshProUGUI CompletedTasksText;
        public GameObject CompletedTaskPrefab;

        [Space]
        public GameObject FailedTasksPanel;
        public Transform FailedTasksRoot;
        public TextMeshProUGUI FailedTasksText;
        public GameObject FailedTaskPrefab;

        // Timer
        [Space]
        [SerializeField]
        private TextMeshProUGUI Timer;
        private TimeSpan _lastTimerSpan;

        // Results windows
        [Space]
        [SerializeField]
        private UIFadeAnimation VictoryWindow;
        [SerializeField]
        private UIFadeAnimation DefeatWindow;
        private bool _isResultsWindowShow;

        /// <summary>
        /// Holds the most recently started instance. UpdateTaskCounter forwards to it and does
        /// nothing while it is null.
        /// </summary>
        private static PointsHUD _instance;

        void Start()
        {
            _instance = this;
            ClearTasks();
        }

        void Update()
        {
            if (PhotonLauncher.GetInstance().IsTrainingFlight())
                Timer.text = "--:--";
            else
            {
                // Minutes and Seconds are components of the span, not totals, so 1 h 5 min 30 s
                // shows as "05:30". Once the end time has passed, both components are negative and
                // print with a minus sign.
                var  span = Battlefield.BattleEndTime - DateTime.Now;
                if (span != _lastTimerSpan)
                {
                    Timer.text = $"{span.Minutes:00}:{span.Seconds:00}";
                    _lastTimerSpan = span;
                }
            }

            // Sandbox games hide both sliders but still set their values. Each task panel is shown
            // according to IsSandboxCouldBeLostByAmount or IsSandboxCouldBeWonByAmount, and
            // because this runs every frame it overrides the panel visibility that
            // UpdateTaskCounterLocal sets.
            if (Battlefield.IsSandboxGame())
            {
                EnemySlider.gameObject.SetActive(false);
                FriendSlider.gameObject.SetActive(false);

                FailedTasksPanel.gameObject.SetActive(Battlefield.IsSandboxCouldBeLostByAmount());
                CompletedTasksPanel.gameObject.SetActive(Battlefield.IsSandboxCouldBeWonByAmount());

                var team1 = Battlefield.GetTeam1Percent();
                var team2 = Battlefield.GetTeam2Percent();
                EnhancedNationTeam team = PlayerData.CurrentTeam;

                // The friendly slider takes team1's percentage when the player is on TeamA and
                // team2's otherwise, and the enemy slider takes the other value.
                SetPoints(FriendSlider, (team == EnhancedNationTeam.TeamA ? team1 : team2));
                SetPoints(EnemySlider, (team == EnhancedNationTeam.TeamA ? team2 : team1));
            }
            else if (Battlefield.ShouldShowTeamPoints() && !PhotonLauncher.Instance.IsTrainingFlight())
            {
                EnemySlider.gameObject.SetActive(true);
                FriendSlider.gameObject.SetActive(true);

                var team1 = Battlefield.GetTeam1Percent();
                var team2 = Battlefield.GetTeam2Percent();
                EnhancedNationTeam team = PlayerData.CurrentTeam;

                SetPoints(FriendSlider, (team == EnhancedNationTeam.TeamA ? team1 : team2));
                SetPoints(EnemySlider, (team == EnhancedNationTeam.TeamA ? team2 : team1));
            }
            else if (PlayerData.IsHistoric)
            {
                // Historic games keep both sliders hidden while still keeping their values
                // current.
                EnemySlider.gameObject.SetActive(false);
                FriendSlider.gameObject.SetActive(false);

                var team1 = Battlefield.GetTeam1Percent();
                var team2 = Battlefield.GetTeam2Percent();
                EnhancedNationTeam team = PlayerData.CurrentTeam;

                SetPoints(FriendSlider, (team == EnhancedNationTeam.TeamA ? team1 : team2));
                SetPoints(EnemySlider, (team == EnhancedNationTeam.TeamA ? team2 : team1));
            }

            UpdateResultsWindows();
        }

        // TaskCounter
        public void UpdateTaskCounterLocal(int completed, int completedMax, int failed, int failedMax)
        {
            if (completedMax > 0)
            {
                // The root holds the counter text plus one icon per task, so it needs completed +
                // 1 children. For example, with completed 3 and only the text and one icon present
                // (2 children), two icons are spawned. Icons are only added here and are never
                // removed when the count drops.
                if (CompletedTasksRoot.childCount < completed + 1) // TextMeshProUGUI + completed
                {
                    while (CompletedTasksRoot.childCount < completed + 1)
                    {
                        ObjectPoolExtensions.Spawn(CompletedTaskPrefab, CompletedTasksRoot);
                    }

                    // Spawned icons land after the text, so the text is moved back to the last
                    // sibling position.
                    CompletedTasksText.transform.SetAsLastSibling();
                }

                CompletedTasksText.text = $"{completed} / {completedMax}";
                CompletedTasksPanel.gameObject.SetActive(true);
            }
            else
                CompletedTasksPanel.gameObject.SetActive(false);

            if (failedMax > 0)
            {
                if (FailedTasksRoot.childCount < failed + 1) // TextMeshProUGUI + failed
                {
                    while (FailedTasksRoot.childCount < failed + 1)
                    {
                        ObjectPoolExtensions.Spawn(FailedTaskPrefab, FailedTasksRoot);
                    }

                    // For failed tasks, the text is moved to the front instead, ahead of the
                    // icons.
                    FailedTasksText.transform.SetAsFirstSibling();
                }

                FailedTasksText.text = $"{failed} / {failedMax}";
                FailedTasksPanel.gameObject.SetActive(true);
            }
            else
                FailedTasksPanel.gameObject.SetActive(false);

        }

        public void Clear()
        {
            Timer.text = "00:00";
            SetPoints (FriendSlider, 0f);
            SetPoints (EnemySlider, 0f);

            VictoryWindow.SetActive (false, instant: false);
            DefeatWindow.SetActive (false, instant: false);

            CompletedTasksPanel.gameObject.SetActive(false);
            FailedTasksPanel.gameObject.SetActive(false);

            ClearTasks();
        }

        /// <summary>
        /// Destroys every child of both roots except the counter texts. Unity's Destroy takes
        /// effect at the end of the frame, so childCount still includes these icons until then.
        /// </summary>
        void ClearTasks()
        {
            foreach (Transform child in CompletedTasksRoot)
            {
                if (child != CompletedTasksText.transform)
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in FailedTasksRoot)
            {
                if (child != FailedTasksText.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        private void UpdateResultsWindows ()
        {
            // Shows victory when the game has ended and was won, and defeat when it ended any
            // other way. Both windows are hidden while the game is still running.
            if (Battlefield.IsGameEnded())
            {
                if (Battlefield.IsGameWon())
                {
                    VictoryWindow.SetActive (true, instant: false);
                    DefeatWindow.SetActive (false, instant: false);
                }
                else
                {
                    VictoryWindow.SetActive (false, instant: false);
                    DefeatWindow.SetActive (true, instant: false);
                }
            }
            else
            {
                DefeatWindow.SetActive (false, instant: false);
                VictoryWindow.SetActive (false, instant: false);
            }
        }

        // SetPoints
        private static void SetPoints(Slider slider, float points)
        {
            // Percentages arrive on a 0–100 scale and are mapped to the slider's 0–1 range; for
            // example, 75 becomes 0.75.
            points /= 100f;
            float difference = Math.Abs(slider.value - points);
            // The slider is written only when the value moves by more than float.Epsilon, so an
            // unchanged percentage leaves it untouched every frame.
            if (difference > float.Epsilon)
                slider.value = points;
        }

        public static void UpdateTaskCounter(int completed, int completedMax, int failed, int failedMax)
        {
            if (_instance != null)
                _instance.UpdateTaskCounterLocal(completed, completedMax, failed, failedMax);
        }

    }
}
