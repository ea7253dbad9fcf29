/*
 * Shows the post-battle report when this lobby component starts, if one was requested beforehand
 * through the static ShowAfterBattleReport. Closing the report sends the lobby to the map list.
 */
using UnityEngine;
using CombatHelicopters.GUI.Lobby.BattleReport;

public class StatsGUI : MonoBehaviour
{
	public static StatsGUI Instance = null;
	
	[Header("Корень послебоевого отчета")]
	public GameObject afterCombatReportRoot;

	private static bool showAfterBattle;
	private static AfterCombatGUI afterCombatUI;

	void Start()
	{
		Instance = this;

		afterCombatUI = afterCombatReportRoot.GetComponent<AfterCombatGUI>();
		if (showAfterBattle)
		{
			// The flag is cleared before the report is shown, so one request produces one report.
			showAfterBattle = false;
			afterCombatUI.ShowAfterCombatReport(AfterBattleReportClosed);
		}
	}

	void OnEnable()
	{
		Instance = this;

		afterCombatUI = afterCombatReportRoot.GetComponent<AfterCombatGUI>();
	}

	/// <summary>
	/// Only records the request; the report appears when Start next runs on a StatsGUI.
	/// </summary>
	public static void ShowAfterBattleReport()
	{
		showAfterBattle = true;
	}

	public void AfterBattleReportClosed()
	{
		LobbyGUI.SwitchToMapList();
	}
}
