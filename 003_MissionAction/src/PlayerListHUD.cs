using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Scoreboard with a fixed pool of LinesAmount lines per team, refreshed every RefreshPeriod
/// seconds while enabled.
/// </summary>
public class PlayerListHUD : ModernBehaviour
{
	/// <summary>
	/// Enemy team score console line prefab.
	/// </summary>
	[SerializeField]
	[Space(10.0f)]
	private GameObject EnemyScorePrefab;
	/// <summary>
	/// Allied team score console line prefab.
	/// </summary>
	[SerializeField]
	private GameObject FriendScorePrefab;

	/// <summary>
	/// Parent to place enemy score lines.
	/// </summary>
	[SerializeField]
	[Space(10.0f)]
	private RectTransform EnemyScoreParent;

	/// <summary>
	/// Parent to place allied score lines.
	/// </summary>
	[SerializeField]
	private RectTransform FriendScoreParent;

	/// <summary>
	/// How many lines I can fit in the tab table (on each side).
	/// </summary>
	[SerializeField]
	private int LinesAmount = 10;

	/// <summary>
	/// The period of values refreshing.
	/// </summary>
	[SerializeField]
	private float RefreshPeriod = 1.0f;

	/// <summary>
	/// Player lines for enemy team.
	/// </summary>
	private List<PlayerTabLine> Enemies = new List<PlayerTabLine>();
	/// <summary>
	/// Player lines for allied team.
	/// </summary>
	private List<PlayerTabLine> Friends = new List<PlayerTabLine>();

    [SerializeField]
    private Text BattleMissionText;

    [SerializeField]
    private Text BattleTitleText;

	private void OnEnable ()
	{
        UpdateMissionText();
        UpdateValues();

        // An immediate update runs first so the table is filled before the first repeat fires.
        InvokeRepeating ("UpdateValues", RefreshPeriod, RefreshPeriod);
	}
	
	private void OnDisable ()
	{
		CancelInvoke ("UpdateValues");
	}


	private bool Initialized = false;
	
	private void InitializeLines()
	{
		if (Initialized)
			return;
	
		// Lines are created once and then reused; rows are cleared rather than destroyed when
		// players leave.
		for (int i = Friends.Count; i < LinesAmount; ++i)
		{
			Friends.Add(FriendScorePrefab.Spawn(FriendScoreParent).GetComponent<PlayerTabLine>());
		}
		for (int i = Enemies.Count; i < LinesAmount; ++i)
		{
			Enemies.Add(EnemyScorePrefab.Spawn(EnemyScoreParent).GetComponent<PlayerTabLine>());
		}
		
		Initialized = true;
	}


	/// <summary>
	/// Updates the values on tab table.
	/// </summary>
	public void UpdateValues()
	{
		InitializeLines();
		
		int currentPlayerTeam = PlayerData.CurrentTeam;
		int foundFriends = 0, foundEnemies = 0;
        var records = CombatStatistics.CombatRecords;
		foreach(var keyValue in records)
		{
            CombatStatistics.PlayerRecord record = keyValue.Value;

            // Records with team 0 are skipped and appear on neither side.
            if (record.team == 0) { continue; }
			// Any non-zero team other than the local player's counts as enemy.
			if (currentPlayerTeam == record.team)
			{
				// Add to allied list.
				AddToList(record, Friends, foundFriends++);
			}
			else
			{
				AddToList (record, Enemies, foundEnemies++);
			}
		}

		// Clear everything else.
		for (; foundFriends < Friends.Count; ++foundFriends)
		{
			Friends[foundFriends].Clear();
		}
		for (; foundEnemies < Enemies.Count; ++foundEnemies)
		{
			Enemies[foundEnemies].Clear();
		}
	}
	
	private void AddToList(CombatStatistics.PlayerRecord player, List<PlayerTabLine> list, int index)
	{
		if (index < list.Count)
		{
			list[index].SetParameters (player, OnPlayerDetailsRequested);
		}
		else
		{
			// Players beyond LinesAmount on one side are not shown; the counter still advances, so
			// the clearing loops start past the pool and clear nothing.
			Debug.LogError ("Can't add another player in tab menu");
		}
	}

	private void OnPlayerDetailsRequested(int playerId)
	{
		IngameHUD.Ref.ShowProfileDetails(playerId);
	}

    private void UpdateMissionText()
    {
        // Retries every 0.1 s until the map name is known.
        if (PhotonLauncher.Ref.LoadedMapName == string.Empty)
        {
            Invoke("UpdateMissionText", 0.1f);
        }
        else
        {
            CancelInvoke("UpdateMissionText");
            if (BattleMissionText != null)
            {
                BattleMissionText.text = Localization.Get("Combat.Mission." + PhotonLauncher.Ref.LoadedMapName);
            }

            // In historical mode the title text keeps whatever it already shows.
            if (!PlayerData.IsHistorical)
            {
                BattleTitleText.text = Localization.Get("Lobby.Map." + PhotonLauncher.Ref.LoadedMapName);
            }
        }
    }
}
