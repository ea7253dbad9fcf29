/*
 * Drives the tab-menu toggle that switches between the medal-promotion panel and the other panel,
 * and keeps one MedalProgress for each promoted award. Each OnEnable fetches the promoted-award
 * list and reconciles the medals dictionary: entries no longer promoted are destroyed, new ones
 * are spawned, and all are refreshed. In training flight, in offline play, or with no promoted
 * awards, the toggle is switched off and hidden and every entry is destroyed.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.TabMenu
{
	public class MedalPromotionHUD : MonoBehaviour
	{
		private void Awake()
		{
			// Removes any children left under the root and starts on the other panel.
			this.ClearChildren(this.medalsRoot);
			this.ShowPromotion(false);
			this.promotionButton.isOn = false;
		}

		private void OnEnable()
		{
			this.promotedAwards = GameData.GetPromotionAwards();
			this.RefreshPromotedAwards();
		}

		private void OnDisable()
		{
		}

		private void RefreshPromotedAwards()
		{
			if (JEMSingletonBehaviour<PhotonLauncher>.Instance.IsTrainingFlight() || JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay)
			{
				this.ShowPromotion(false);
				this.promotionButton.isOn = false;
				this.promotionButton.gameObject.SetActive(false);
				foreach (MedalProgress medalProgress in this.medals.Values)
				{
					UnityEngine.Object.Destroy(medalProgress.gameObject);
				}
				this.medals.Clear();
				return;
			}
			if (this.promotedAwards == null || this.promotedAwards.Count == 0)
			{
				this.ShowPromotion(false);
				this.promotionButton.isOn = false;
				this.promotionButton.gameObject.SetActive(false);
				foreach (MedalProgress medalProgress in this.medals.Values)
				{
					UnityEngine.Object.Destroy(medalProgress.gameObject);
				}
				this.medals.Clear();
				return;
			}
			// Copies the keys because removing from the dictionary while enumerating its Keys
			// would throw.
			List<int> medalIds = new List<int>(this.medals.Keys);
			foreach (int medalId in medalIds)
			{
				if (!this.promotedAwards.Contains(medalId))
				{
					UnityEngine.Object.Destroy(this.medals[medalId].gameObject);
					this.medals.Remove(medalId);
				}
			}
			foreach (int awardId in this.promotedAwards)
			{
				if (!this.medals.ContainsKey(awardId))
				{
					this.medals.Add(awardId, ObjectPoolExtensions.Spawn<MedalProgress>(this.medalPrefab, this.medalsRoot));
				}
				// Existing entries are refreshed too, so counts are current each time the menu
				// opens.
				this.medals[awardId].UpdateDataForMedal(awardId);
			}
			// The listener is re-added on every refresh. Clearing first keeps a single listener on
			// the toggle.
			this.promotionButton.onValueChanged.RemoveAllListeners();
			this.promotionButton.onValueChanged.AddListener(delegate(bool val)
			{
				this.ShowPromotion(val);
			});
			this.promotionButton.gameObject.SetActive(true);
		}

		private void ShowPromotion(bool val)
		{
			// Exactly one of the two roots is active at a time.
			this.promotionRoot.SetActive(val);
			this.otherRoot.SetActive(!val);
		}

		private void ClearChildren(Transform inside)
		{
			for (int i = inside.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(inside.GetChild(i).gameObject);
			}
		}

		public GameObject promotionRoot;

		public GameObject otherRoot;

		public Toggle promotionButton;

		public Transform medalsRoot;

		public MedalProgress medalPrefab;

		/// <summary>
		/// Maps an award id to its spawned progress entry.
		/// </summary>
		private Dictionary<int, MedalProgress> medals = new Dictionary<int, MedalProgress>();

		private List<int> promotedAwards;
	}
}
