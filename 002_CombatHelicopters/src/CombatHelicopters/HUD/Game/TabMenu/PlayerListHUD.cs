/*
 * Tab-menu scoreboard that splits combat records into friendly and enemy columns of pooled lines.
 * On enable it sets the mission texts, refreshes at once, and then refreshes every RefreshPeriod
 * seconds through InvokeRepeating until disabled. Lines are spawned once, up to LinesAmount per
 * column. Each refresh fills lines in record order and clears the ones left over. The mission
 * texts retry every 0.1 s until a map name is known.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.TabMenu
{
	public class PlayerListHUD : ModernBehaviour
	{
		private void OnEnable()
		{
			this.UpdateMissionText();
			this.UpdateValues();
			base.InvokeRepeating("UpdateValues", this.RefreshPeriod, this.RefreshPeriod);
		}

		private void OnDisable()
		{
			base.CancelInvoke("UpdateValues");
		}

		private void InitializeLines()
		{
			if (this.Initialized)
			{
				return;
			}
			// Starts at the current Count, so only missing lines are spawned. With Count 0 and
			// LinesAmount 10, ten lines are spawned.
			for (int i = this.Friends.Count; i < this.LinesAmount; i++)
			{
				this.Friends.Add(ObjectPoolExtensions.Spawn(this.FriendScorePrefab, this.FriendScoreParent).GetComponent<PlayerTabLine>());
			}
			for (int j = this.Enemies.Count; j < this.LinesAmount; j++)
			{
				this.Enemies.Add(ObjectPoolExtensions.Spawn(this.EnemyScorePrefab, this.EnemyScoreParent).GetComponent<PlayerTabLine>());
			}
			this.Initialized = true;
		}

		public void UpdateValues()
		{
			this.InitializeLines();
			EnhancedNationTeam currentTeam = PlayerData.CurrentTeam;
			int friendIndex = 0;
			int enemyIndex = 0;
			foreach (KeyValuePair<int, CombatStatistics.PlayerRecord> recordEntry in CombatStatistics.CombatRecords)
			{
				CombatStatistics.PlayerRecord playerRecord = recordEntry.Value;
				// Records without a team are skipped and do not take up a line.
				if (playerRecord.Team != EnhancedNationTeam.None)
				{
					// A record on the local player's team goes to the friends column, and every
					// other team goes to enemies.
					if (currentTeam == playerRecord.Team)
					{
						this.AddToList(playerRecord, this.Friends, friendIndex++);
					}
					else
					{
						this.AddToList(playerRecord, this.Enemies, enemyIndex++);
					}
				}
			}
			while (friendIndex < this.Friends.Count)
			{
				this.Friends[friendIndex].Clear();
				friendIndex++;
			}
			while (enemyIndex < this.Enemies.Count)
			{
				this.Enemies[enemyIndex].Clear();
				enemyIndex++;
			}
		}

		private void AddToList(CombatStatistics.PlayerRecord player, List<PlayerTabLine> list, int index)
		{
			// Players beyond the line count are logged and not shown. The caller still advances
			// its index, so the clearing loops then skip every line.
			if (index < list.Count)
			{
				list[index].SetParameters(player, new PlayerTabLine.PlayerIdCallback(this.OnPlayerDetailsRequested));
				return;
			}
			Debug.LogError("Can't add another player in tab menu");
		}

		private void OnPlayerDetailsRequested(int playerId)
		{
			IngameHUD.Ref.ShowProfileDetails(playerId);
		}

		private void UpdateMissionText()
		{
			// An empty map name means the map is not loaded yet, so this method retries in 0.1 s.
			if (JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName == "")
			{
				base.Invoke("UpdateMissionText", 0.1f);
				return;
			}
			// Cancels any retries still pending once the name is available.
			base.CancelInvoke("UpdateMissionText");
			if (this.BattleMissionText != null)
			{
				this.BattleMissionText.text = Localization.Get("Combat.Mission." + JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName, null);
			}
			// For historical missions the title text is left unchanged.
			if (!PlayerData.IsHistorical)
			{
				this.BattleTitleText.text = Localization.Get("Lobby.Map." + JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName, null);
			}
		}

		[SerializeField]
		[Space(10f)]
		private GameObject EnemyScorePrefab;

		[SerializeField]
		private GameObject FriendScorePrefab;

		[SerializeField]
		private int LinesAmount = 10;

		[SerializeField]
		[Space(10f)]
		private RectTransform EnemyScoreParent;

		[SerializeField]
		private RectTransform FriendScoreParent;

		[SerializeField]
		private Text BattleMissionText;

		[SerializeField]
		private Text BattleTitleText;

		/// <summary>
		/// Used both as the first delay and as the repeat interval.
		/// </summary>
		[SerializeField]
		private float RefreshPeriod = 1f;

		private List<PlayerTabLine> Enemies = new List<PlayerTabLine>();

		private List<PlayerTabLine> Friends = new List<PlayerTabLine>();

		/// <summary>
		/// Set once the lines are spawned, so later refreshes skip spawning.
		/// </summary>
		private bool Initialized;
	}
}
