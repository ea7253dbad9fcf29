/*
 * Shows one medal's promotion progress: its name and icon, one row for each required award and
 * each stat-event criterion, an overall met-of-needed line, and how many of the medal the player
 * owns. The first UpdateDataForMedal call builds the rows through InitializeBasics and stores each
 * row's amount Text in eventConditions, keyed by award id or event id. Later calls only rewrite
 * those texts. Update repeats the refresh once a second for the remembered medal. Counts add what
 * CombatLog reports for the current combat to the totals from AwardsManager.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using AwardsManager = CombatHelicopters.WorldCommon.Managers.AwardsManager;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.TabMenu
{
	public class MedalProgress : MonoBehaviour
	{
		private const int ATGMKillsEvent = 13;

		private void Awake()
		{
			// The template row stays hidden. Each spawned copy is activated after its texts are
			// filled.
			this.exampleCondition.gameObject.SetActive(false);
		}

		private void Start()
		{
			// Clearing first leaves this toggle as the button's only listener.
			this.showConditions.onClick.RemoveAllListeners();
			this.showConditions.onClick.AddListener(delegate()
			{
				this.ToggleConditionPanel();
			});
		}

		private void ToggleConditionPanel()
		{
			// The panel is toggled first, so both icon lines below read its new state. Expand
			// shows while the panel is closed and Reduce while it is open.
			this.conditionPanel.SetActive(!this.conditionPanel.activeSelf);
			this.showConditions.transform.Find("Expand").gameObject.SetActive(!this.conditionPanel.activeSelf);
			this.showConditions.transform.Find("Reduce").gameObject.SetActive(this.conditionPanel.activeSelf);
		}

		private void Update()
		{
			if (Time.time < this.nextCheck)
			{
				return;
			}
			// Polls at most once per second. UpdateDataForMedal also resets nextCheck, so an
			// outside call pushes the next poll back.
			this.nextCheck = Time.time + 1f;
			// Zero means no medal has been given yet.
			if (this.initializedMedalId != 0)
			{
				this.UpdateDataForMedal(this.initializedMedalId);
			}
		}

		public void UpdateDataForMedal(int medalId)
		{
			// Zero is not stored, so Update keeps polling the previously set medal.
			if (medalId != 0)
			{
				this.initializedMedalId = medalId;
			}
			AwardCriteria award = GameData.GetAward(medalId);
			AwardData awardPresentation = JEMSingletonBehaviour<AwardsManager>.Instance.GetAwardPresentation(medalId);
			// Rows and names are built only for the first medal this component handles. Later ids
			// reuse them and must have matching keys in eventConditions.
			if (!this.basicsInitialized)
			{
				this.InitializeBasics(medalId, award, awardPresentation);
			}
			int conditionsMet = 0;
			if (award.RequiredAwards != null && award.RequiredAwards.Count > 0)
			{
				foreach (AwardAmount awardAmount in award.RequiredAwards)
				{
					int ownedAmount = JEMSingletonBehaviour<AwardsManager>.Instance.GetOwnAwardAmount(awardAmount.AwardId);
					// An award earned in this combat counts one extra, on top of the total
					// AwardsManager reports.
					if (CombatLog.IsAwardEarnedInCombat(awardAmount.AwardId))
					{
						ownedAmount++;
					}
					int amount = awardAmount.Amount;
					string key = "HUD.MedalPromotion.CriteriaCount";
					if (ownedAmount >= amount)
					{
						key = "HUD.MedalPromotion.CriteriaMet";
						conditionsMet++;
					}
					// The format receives owned and required, for example 1 and 2.
					this.eventConditions[awardAmount.AwardId].text = string.Format(Localization.Get(key, null), ownedAmount, amount);
				}
			}
			// Holds how many required awards were met, so the criteria met below can be separated
			// out and capped.
			int awardsMet = conditionsMet;
			using (List<StatEventAmount>.Enumerator criteriaEnumerator = award.Criteria.GetEnumerator())
			{
				while (criteriaEnumerator.MoveNext())
				{
					StatEventAmount statEventAmount = criteriaEnumerator.Current;
					// When this event's reward has not been reached, the row shows the current
					// series from GetATGMKillSerie against 8 instead of the reward count against
					// Amount.
					if (statEventAmount.Event == ATGMKillsEvent)
					{
						int rewardCount = CombatLog.GetReceivedReward(statEventAmount.Event);
						int amount = statEventAmount.Amount;
						string key = "HUD.MedalPromotion.CriteriaCount";
						if (rewardCount >= amount)
						{
							key = "HUD.MedalPromotion.CriteriaMet";
							conditionsMet++;
						}
						else
						{
							rewardCount = CombatLog.GetATGMKillSerie();
							amount = 8;
						}
						this.eventConditions[statEventAmount.Event].text = string.Format(Localization.Get(key, null), rewardCount, amount);
					}
					else
					{
						int rewardCount = CombatLog.GetReceivedReward(statEventAmount.Event);
						int amount = statEventAmount.Amount;
						string key = "HUD.MedalPromotion.CriteriaCount";
						if (rewardCount >= amount)
						{
							key = "HUD.MedalPromotion.CriteriaMet";
							conditionsMet++;
						}
						this.eventConditions[statEventAmount.Event].text = string.Format(Localization.Get(key, null), rewardCount, amount);
					}
				}
			}
			// Needed is PartialAmount when it is positive, otherwise every criterion, plus every
			// required award. Example: PartialAmount 2, three criteria and one required award give
			// needed = 3. If all four are met, met = 1 + min(3, 3 - 1) = 3, so extra criteria
			// never push the count past needed.
			int conditionsNeeded = ((award.PartialAmount > 0) ? award.PartialAmount : award.Criteria.Count) + ((award.RequiredAwards != null) ? award.RequiredAwards.Count : 0);
			conditionsMet = awardsMet + Math.Min(conditionsMet - awardsMet, conditionsNeeded - ((award.RequiredAwards != null) ? award.RequiredAwards.Count : 0));
			if (conditionsMet < conditionsNeeded)
			{
				this.fieldProgress.text = string.Format(Localization.Get("HUD.MedalPromotion.ConditionsMet", null), conditionsMet, conditionsNeeded);
			}
			else
			{
				this.fieldProgress.text = Localization.Get("HUD.MedalPromotion.Achieved", null);
			}
			// Adds one when the medal itself was earned in this combat.
			int medalCount = JEMSingletonBehaviour<AwardsManager>.Instance.GetOwnAwardAmount(medalId) + (CombatLog.IsAwardEarnedInCombat(medalId) ? 1 : 0);
			this.fieldCount.text = string.Concat(medalCount);
			this.nextCheck = Time.time + 1f;
		}

		private void InitializeBasics(int medalId, AwardCriteria awardCriteria, AwardData presentation)
		{
			this.fieldName.text = Localization.Get("Award.Name." + presentation.LocalizationID, null);
			this.fieldImage.overrideSprite = presentation.MipMapIcon;
			if (awardCriteria.RequiredAwards != null && awardCriteria.RequiredAwards.Count > 0)
			{
				foreach (AwardAmount awardAmount in awardCriteria.RequiredAwards)
				{
					// Rows come from the object pool under rootConditions. The template must have
					// "Amount" and "Text" children.
					Transform conditionRow = ObjectPoolExtensions.Spawn<Transform>(this.exampleCondition, this.rootConditions);
					Text amountText = conditionRow.Find("Amount").GetComponent<Text>();
					Text nameText = conditionRow.Find("Text").GetComponent<Text>();
					AwardData awardPresentation = JEMSingletonBehaviour<AwardsManager>.Instance.GetAwardPresentation(awardAmount.AwardId);
					nameText.text = Localization.Get("Award.Name." + awardPresentation.LocalizationID, null);
					// Award ids and event ids share one dictionary. Add throws on a key that is
					// already present, so the ids must be distinct across both lists.
					this.eventConditions.Add(awardAmount.AwardId, amountText);
					conditionRow.gameObject.SetActive(true);
				}
			}
			foreach (StatEventAmount statEventAmount in awardCriteria.Criteria)
			{
				Transform conditionRow = ObjectPoolExtensions.Spawn<Transform>(this.exampleCondition, this.rootConditions);
				Text amountText = conditionRow.Find("Amount").GetComponent<Text>();
				conditionRow.Find("Text").GetComponent<Text>().text = GameData.GetCombatEventPhrase(statEventAmount.Event);
				this.eventConditions.Add(statEventAmount.Event, amountText);
				conditionRow.gameObject.SetActive(true);
			}
			this.basicsInitialized = true;
		}

		private void ClearChildren(Transform inside)
		{
			for (int i = inside.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(inside.GetChild(i).gameObject);
			}
		}

		public Text fieldName;

		public Text fieldProgress;

		public Image fieldImage;

		public Text fieldCount;

		public Transform rootConditions;

		public Transform exampleCondition;

		public Button showConditions;

		public GameObject conditionPanel;

		/// <summary>
		/// The Time.time after which Update may refresh again.
		/// </summary>
		private float nextCheck;

		/// <summary>
		/// Maps an award id or event id to the Text that shows its count.
		/// </summary>
		private Dictionary<int, Text> eventConditions = new Dictionary<int, Text>();

		private bool basicsInitialized;

		private int initializedMedalId;
	}
}
