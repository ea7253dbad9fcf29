/*
 * Shows the post-battle report and then queued popups for a newly reached rank and for received
 * Steam items. ShowAfterBattleReport opens the report with AfterBattleReportClosed as its close
 * callback, and sets pending flags from the combat log. Update then opens each popup once the
 * other is not showing. Closing the report returns to the single-player menu in historic mode or
 * to the squadrons menu.
 */
using UnityEngine;

public class BattleResultGUI : ContentMenuBase
{
    [SerializeField]
    private MainMenuGUI MainMenu;

    [SerializeField]
    private GameObject ReportRoot;

    private AfterCombatGUI AfterCombatUI;
    public RankAchievedGUI RankAchieved;
    public ItemsReceivedGUI ItemsReceived;
	public static BattleResultGUI Instance;

	private bool showRankAchievedOnUpdate = false;
	private bool showReceivedItemsOnUpdate = false;

    public void ShowAfterBattleReport()
    {
        if (null == AfterCombatUI)
        {
            AfterCombatUI = ReportRoot.GetComponent<AfterCombatGUI>();
        }

        AfterCombatUI.ShowAfterCombatReport(AfterBattleReportClosed);
        ReportRoot.SetActiveWithTest(true);

        if (CombatLog.AnySteamItemsReceived())
		{
			this.showReceivedItemsOnUpdate = true;
		}

		if (CombatLog.IsNewRankAcquired())
		{
            this.showRankAchievedOnUpdate = true;
        }
    }

	/// <summary>
	/// The rank check runs first in a frame. Each pending popup is deferred while the other popup's
	/// Body is active, so one waits until the other is closed.
	/// </summary>
	private void Update()
	{
		if (this.showRankAchievedOnUpdate && this.ItemsReceived.IsShowing() == false)
		{
            this.showRankAchievedOnUpdate = false;
            this.ShowRankAchieved();
        }

        if (this.showReceivedItemsOnUpdate && this.RankAchieved.IsShowing() == false)
        {
            this.showReceivedItemsOnUpdate = false;
            this.ShowReceivedItems();
        }
    }

    /// <summary>
    /// A log from a historic battle reopens the single-player menu, set to start a historic run
    /// next.
    /// </summary>
    public void AfterBattleReportClosed()
    {
        ReportRoot.SetActiveWithTest(false);
        if (CombatLog.IsLogFromHistoric())
        {
            MainMenu.singlePlayerMenuScript.NextStartToHistoric();
            MainMenu.OpenMenu(MainMenu.singlePlayerMenuScript, true);
        } 
        else
        {
            MainMenu.OpenMenu(MainMenu.squadronsMenuScript, true);
        }
    }

    private void ShowReceivedItems()
	{
        this.ItemsReceived.Clear();
        this.ItemsReceived.gameObject.SetActive(true);
        this.ItemsReceived.StartShowing();
    }

    private void ShowRankAchieved()
	{
        this.RankAchieved.Prepare();
        this.RankAchieved.gameObject.SetActive(true);
    }

    public void NewRankAcquired()
    {
       this.showRankAchievedOnUpdate = true;
    }

	void Awake()
	{
		Instance = this;
        this.AfterCombatUI = this.ReportRoot.GetComponent<AfterCombatGUI>();
    }
}
