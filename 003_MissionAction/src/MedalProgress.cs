/*
 * Displays one promotion medal's progress: its name, icon, how many times it is held, and one row
 * per condition with the current and needed amounts. The first UpdateDataForMedal call builds the
 * condition rows from the award criteria and keeps each row's amount Text in eventConditions;
 * later calls only rewrite those texts. Update repeats the refresh about once a second for the
 * last nonzero medal id given, and the Start listener shows or hides the condition panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using ServerCommon.DataClasses;

public class MedalProgress : MonoBehaviour {
	public Text fieldName;
	public Text fieldProgress;
	public Image fieldImage;
	public Text fieldCount;
	public Transform rootConditions;
	public Transform exampleCondition;
	public Button showConditions;

	public GameObject conditionPanel;
	
	/// <summary>
	/// Maps both required-award ids and combat event ids to their row's amount Text, so the two id
	/// sets must not repeat or share a key, or Add in InitializeBasics throws.
	/// </summary>
	private Dictionary<int, Text> eventConditions = new Dictionary<int, Text>();
	/// <summary>
	/// Time.time after which Update may refresh again; UpdateDataForMedal also moves it one second
	/// ahead, so direct calls delay the next poll.
	/// </summary>
	private float nextCheck;
	
	private bool basicsInitialized;
	private int initializedMedalId;
	
	void Awake()
	{
		// The template row stays hidden; InitializeBasics clones it for each condition and
		// activates only the clones.
		exampleCondition.gameObject.SetActiveWithTest(false);
	}

	private void Start()
	{
		showConditions.onClick.RemoveAllListeners();
		showConditions.onClick.AddListener(() =>
			{
				ToggleConditionPanel();
			});

	}

	private void ToggleConditionPanel()
	{
		bool reduceActivity = true;
		conditionPanel.SetActiveWithTest(!conditionPanel.activeSelf);
		// Read after the toggle above, so Expand is shown while the panel is hidden and Reduce
		// while it is visible.
		showConditions.transform.Find("Expand").gameObject.SetActiveWithTest(!conditionPanel.activeSelf);
		showConditions.transform.Find("Reduce").gameObject.SetActiveWithTest(conditionPanel.activeSelf == reduceActivity);

	}	
	
	void Update ()
	{
		if (Time.time < nextCheck)
		{
			return;
		}
		nextCheck = Time.time + 1.0f;
		
		// Zero means no medal id has been given yet, so nothing is polled.
		if (initializedMedalId != 0)
		{
			UpdateDataForMedal(initializedMedalId);
		}
	}
	
	public void UpdateDataForMedal (int medalId)
	{
		if (medalId != 0)
		{
			initializedMedalId = medalId;
		}
		
		AwardCriteria awardCriteria = GameData.GetAward(medalId);
		AwardData presentation = AwardsManager.Instance.GetAwardPresentation(medalId);
		
		// Rows are built only once, so later calls must use a medal whose award ids and events
		// were registered by the first call; the dictionary indexers below throw for unknown keys.
		if (!basicsInitialized)
		{
			InitializeBasics(medalId, awardCriteria, presentation);
		}
		
		int conditionsMet = 0;
		if (awardCriteria.RequiredAwards != null && awardCriteria.RequiredAwards.Count > 0)
		{
			foreach (var requiredAward in awardCriteria.RequiredAwards)
			{
				int playerHas = AwardsManager.Instance.GetOwnAwardAmount (requiredAward.AwardId);
				// An award earned in the current combat counts as one more than the stored amount.
				if (CombatLog.IsAwardEarnedInCombat(requiredAward.AwardId))
				{
					playerHas++;
				}
				int playerNeeds = requiredAward.Amount;
				
				string conditionTextPhrase = "HUD.MedalPromotion.CriteriaCount";
				if (playerHas >= playerNeeds)
				{
					conditionTextPhrase = "HUD.MedalPromotion.CriteriaMet";
					conditionsMet++;
				}
				
				eventConditions[requiredAward.AwardId].text = string.Format(Localization.Get(conditionTextPhrase), playerHas, playerNeeds);
			}
		}
		
		// Keeps the number of met required awards so the cap below can separate them from met
		// event criteria.
		int awardConditionsMet = conditionsMet;
		foreach (var criteria in awardCriteria.Criteria)
		{
            if(criteria.Event == (int)CombatEvent.ATGM)
            {
                int playerHasReward = CombatLog.GetReceivedReward(criteria.Event);
                int playerNeedsAmount = criteria.Amount;
                
                string conditionText = "HUD.MedalPromotion.CriteriaCount";
                if (playerHasReward >= playerNeedsAmount)
                {
                    conditionText = "HUD.MedalPromotion.CriteriaMet";
                    conditionsMet++;
                }
                else
                {
                    // When the ATGM criterion is not met yet, the row shows the current ATGM kill
                    // series against a fixed 8 instead of the reward count.
                    playerHasReward = CombatLog.GetATGMKillSerie();
                    playerNeedsAmount = 8;
                }
                eventConditions[criteria.Event].text = string.Format(Localization.Get(conditionText), playerHasReward, playerNeedsAmount);

            }
            else
            {
                int playerHasReward = CombatLog.GetReceivedReward(criteria.Event);
                int playerNeedsAmount = criteria.Amount;
                
                string conditionText = "HUD.MedalPromotion.CriteriaCount";
                if (playerHasReward >= playerNeedsAmount)
                {
                    conditionText = "HUD.MedalPromotion.CriteriaMet";
                    conditionsMet++;
                }
                eventConditions[criteria.Event].text = string.Format(Localization.Get(conditionText), playerHasReward, playerNeedsAmount);
            }
		}
		
		// The total is PartialAmount when positive, otherwise the criteria count, plus the
		// required awards; the next line caps met criteria at that first part. Example: 2 required
		// awards, 5 criteria and PartialAmount 3 give 3 + 2 = 5; with both awards held and 4
		// criteria met, met becomes 2 + min(4, 3) = 5, so the medal reads as achieved.
		int conditionsTotal = (awardCriteria.PartialAmount>0?awardCriteria.PartialAmount:awardCriteria.Criteria.Count) + ( awardCriteria.RequiredAwards != null?awardCriteria.RequiredAwards.Count:0);
		conditionsMet = awardConditionsMet + Math.Min(conditionsMet - awardConditionsMet, conditionsTotal - (awardCriteria.RequiredAwards != null ? awardCriteria.RequiredAwards.Count : 0));
		if (conditionsMet < conditionsTotal)
		{
		    fieldProgress.text = string.Format(Localization.Get("HUD.MedalPromotion.ConditionsMet"), conditionsMet, conditionsTotal);
		}
		else
		{
			fieldProgress.text = Localization.Get("HUD.MedalPromotion.Achieved");
		}
		
		// The shown count adds one when the medal was earned during this combat, the same rule
		// used for required awards.
		int amountOfMedal = AwardsManager.Instance.GetOwnAwardAmount(medalId) + (CombatLog.IsAwardEarnedInCombat(medalId)?1:0);
		fieldCount.text = string.Empty + amountOfMedal;

		nextCheck = Time.time + 1.0f;
	}
	
	private void InitializeBasics (int medalId, AwardCriteria awardCriteria, AwardData presentation)
	{
		fieldName.text = Localization.Get("Award.Name." + presentation.LocalizationID);
		fieldImage.overrideSprite = presentation.MipMapIcon;
		
		
		if (awardCriteria.RequiredAwards != null && awardCriteria.RequiredAwards.Count > 0)
		{
			foreach (var requiredAward in awardCriteria.RequiredAwards)
			{
				// Each cloned row needs Amount and Text children; Text gets the label once here,
				// and Amount is kept for the counts written on every refresh.
				Transform newRow = exampleCondition.Spawn(rootConditions);
				Text amountField = newRow.Find ("Amount").GetComponent<Text>();
				Text textField = newRow.Find ("Text").GetComponent<Text>();
				
				AwardData requiredAwardPres = AwardsManager.Instance.GetAwardPresentation(requiredAward.AwardId);
				textField.text = Localization.Get("Award.Name." + requiredAwardPres.LocalizationID);
				
				eventConditions.Add(requiredAward.AwardId, amountField);
				newRow.gameObject.SetActiveWithTest(true);
			}
		}
		
		foreach (var combatEvent in awardCriteria.Criteria)
		{
			Transform newRow = exampleCondition.Spawn(rootConditions);
			Text amountField = newRow.Find ("Amount").GetComponent<Text>();
			Text textField = newRow.Find ("Text").GetComponent<Text>();
			
            textField.text = GameData.GetCombatEventPhrase(combatEvent.Event);
			
			eventConditions.Add(combatEvent.Event, amountField);
			newRow.gameObject.SetActiveWithTest(true);
		}

		basicsInitialized = true;
	}
	
	private void ClearChildren(Transform inside)
	{
		for (int i = inside.childCount-1; i >=0; i-- )
		{
			Destroy(inside.GetChild(i).gameObject);
		}
	}
}
