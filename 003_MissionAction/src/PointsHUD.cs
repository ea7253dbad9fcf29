/*
 * Drives the match status HUD. It updates the countdown text, the friendly and enemy point
 * sliders, the completed and failed task icon rows, and the victory and defeat windows. Update
 * polls Battlefield every frame and picks a mode: sandbox, team points, or historic. Task counts
 * arrive from elsewhere through the static UpdateTaskCounter, which reaches the instance
 * registered in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PointsHUD : ModernBehaviour
{
    [SerializeField] private Slider EnemySlider;
    [SerializeField] private Slider FriendSlider;
    public GameObject CompletedTasksPanel;
    public Transform CompletedTasksRoot;
    public Text CompletedTasksText;
    public GameObject CompletedTaskPrefab;
    public GameObject FailedTasksPanel;
    public Transform FailedTasksRoot;
    public Text FailedTasksText;
    public GameObject FailedTaskPrefab;

    [SerializeField]
    private Text Timer;
    /// <summary>
    /// Last value shown on the timer. The text is rebuilt only when the remaining time differs from
    /// it.
    /// </summary>
    private TimeSpan LastTimerSpan;

    [SerializeField] private GameObject VictoryWindow;
    [SerializeField] private GameObject DefeatWindow;

    private bool IsResultsWindowShow;

    static private PointsHUD Instance;

    /// <summary>
    /// Does nothing until Start has registered an instance.
    /// </summary>
    static public void UpdateTaskCounter(int completed, int completedMax, int failed, int failedMax)
    {
        if (Instance != null)
        {
            Instance.UpdateTaskCounterLocal(completed, completedMax, failed, failedMax);
        }
    }

    public void UpdateTaskCounterLocal(int completed, int completedMax, int failed, int failedMax)
    {
        if (completedMax > 0)
        {
            // The root also holds the counter text as a child, hence the + 1. For completed = 3,
            // icons are spawned until there are 4 children. Icons are only added here, never
            // removed.
            if (CompletedTasksRoot.childCount < completed + 1)
            {
                while (CompletedTasksRoot.childCount < completed + 1)
                {
                    CompletedTaskPrefab.Spawn(CompletedTasksRoot);
                }
                // Keeps the counter text after the icons. The failed row below puts its text first
                // instead.
                CompletedTasksText.transform.SetAsLastSibling();
            }

            CompletedTasksText.text = "" + completed + " / " + completedMax;

            CompletedTasksPanel.gameObject.SetActiveWithTest(true);
        }
        else
        {
            CompletedTasksPanel.gameObject.SetActiveWithTest(false);
        }

        if (failedMax > 0)
        {
            if (FailedTasksRoot.childCount < failed + 1)
            {
                while (FailedTasksRoot.childCount < failed + 1)
                {
                    FailedTaskPrefab.Spawn(FailedTasksRoot);
                }
                FailedTasksText.transform.SetAsFirstSibling();
            }

            FailedTasksText.text = "" + failed + " / " + failedMax;

            FailedTasksPanel.gameObject.SetActiveWithTest(true);
        }
        else
        {
            FailedTasksPanel.gameObject.SetActiveWithTest(false);
        }
        
    }

    public void Clear()
    {
        // Resets the HUD directly with SetActive, then destroys every task icon while keeping the
        // two counter texts.
        Timer.text = "00:00";
        SetPoints(FriendSlider, 0);
        SetPoints(EnemySlider, 0);
        VictoryWindow.SetActive(false);
        DefeatWindow.SetActive(false);

        CompletedTasksPanel.gameObject.SetActive(false);
        FailedTasksPanel.gameObject.SetActive(false);
        ClearTasks();
    }

    private void ClearTasks()
    {
        foreach (Transform result in CompletedTasksRoot)
        {
            if (result != CompletedTasksText.transform)
            {
                Destroy(result.gameObject);
            }
        }
        foreach (Transform result in FailedTasksRoot)
        {
            if (result != FailedTasksText.transform)
            {
                Destroy(result.gameObject);
            }
        }
    }

    void Start()
    {
        Instance = this;
        ClearTasks();
    }

    void Update()
    {
        if (PhotonLauncher.Ref.IsTrainingFlight())
        {
            Timer.text = "--:--";
        }
        else
        {
            // Only the Minutes and Seconds parts of the TimeSpan are shown, so 1 h 5 min 9 s
            // displays as 05:09.
            TimeSpan time = Battlefield.BattleEndTime - DateTime.Now;
            if (time != LastTimerSpan)
            {
                Timer.text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
                LastTimerSpan = time;
            }
        }

        if (Battlefield.IsSandboxGame())
        {
            EnemySlider.gameObject.SetActiveWithTest(false);
            FriendSlider.gameObject.SetActiveWithTest(false);
            // In sandbox games the sliders are hidden, and each task panel is shown only when the
            // game can be lost or won by amount. The slider values are still kept in step.
            FailedTasksPanel.gameObject.SetActiveWithTest(Battlefield.IsSandboxCouldBeLostByAmount());
            CompletedTasksPanel.gameObject.SetActiveWithTest(Battlefield.IsSandboxCouldBeWonByAmount());
            float team1Percent = Battlefield.GetTeam1Percent();
            float team2Percent = Battlefield.GetTeam2Percent();
            int playerTeam = PlayerData.CurrentTeam;
            // Maps the team percentages onto the sliders from the player's side. On team 2, the
            // friend slider gets team 2 and the enemy slider gets team 1.
            SetPoints(FriendSlider, playerTeam == 1 ? team1Percent : team2Percent);
            SetPoints(EnemySlider, playerTeam == 1 ? team2Percent : team1Percent);
        }
        else if (Battlefield.ShouldShowTeamPoints() && !PhotonLauncher.Ref.IsTrainingFlight())
        {
            EnemySlider.gameObject.SetActiveWithTest(true);
            FriendSlider.gameObject.SetActiveWithTest(true);
            float team1Percent = Battlefield.GetTeam1Percent();
            float team2Percent = Battlefield.GetTeam2Percent();
            int playerTeam = PlayerData.CurrentTeam;
            SetPoints(FriendSlider, playerTeam == 1 ? team1Percent : team2Percent);
            SetPoints(EnemySlider, playerTeam == 1 ? team2Percent : team1Percent);
        }
        else if (PlayerData.IsHistoric)
        {
            EnemySlider.gameObject.SetActiveWithTest(false);
            FriendSlider.gameObject.SetActiveWithTest(false);
            float team1Percent = Battlefield.GetTeam1Percent();
            float team2Percent = Battlefield.GetTeam2Percent();
            int playerTeam = PlayerData.CurrentTeam;
            SetPoints(FriendSlider, playerTeam == 1 ? team1Percent : team2Percent);
            SetPoints(EnemySlider, playerTeam == 1 ? team2Percent : team1Percent);
        }

        UpdateResultsWindows();
    }

    void SetPoints(Slider slider, float points)
    {
        // Turns a percentage into a fraction, so 75 becomes 0.75. The value is written only when
        // it changes.
        points = points / 100;
        if (slider.value != points)
        {
            slider.value = points;
        }
    }

    private void UpdateResultsWindows()
    {
        var neutralSliderValue = FriendSlider.value;
        var enemySliderValue = EnemySlider.value;
        // Shows exactly one result window once the game has ended, and neither window before that.
        var gameEnded = Battlefield.IsGameEnded();
         if(gameEnded)
        {
            if (Battlefield.IsGameWon())
            {
                VictoryWindow.SetActiveWithTest(true);
                DefeatWindow.SetActiveWithTest(false);
            }
            else
            {
                VictoryWindow.SetActiveWithTest(false);
                DefeatWindow.SetActiveWithTest(true);
            }
        }
        else
        {
            DefeatWindow.SetActiveWithTest(false);
            VictoryWindow.SetActiveWithTest(false);
        }
    }
}
