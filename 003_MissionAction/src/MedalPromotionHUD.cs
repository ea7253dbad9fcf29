/*
 * Keeps one MedalProgress row per promotion award in a dictionary and switches between the
 * promotion view and the other view through the toggle. Each enable refetches the award list and
 * reconciles the rows: stale ones are destroyed, missing ones are spawned and all are refreshed.
 * Training flights, offline play or an empty list remove every row and hide the toggle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MedalPromotionHUD : MonoBehaviour {
	public GameObject promotionRoot;
	public GameObject otherRoot;
	public Toggle promotionButton;

	public Transform medalsRoot;
	public MedalProgress medalPrefab;

	private Dictionary<int, MedalProgress> medals = new Dictionary<int, MedalProgress>();

	private List<int> promotedAwards;

	private void Awake ()
	{
		// Removes whatever already sits under medalsRoot, so only rows tracked in medals remain.
		ClearChildren(medalsRoot);

		ShowPromotion (false);
		promotionButton.isOn = false;
	}
	
	private void OnEnable ()
	{
		promotedAwards = GameData.GetPromotionAwards();
		RefreshPromotedAwards();
	}
	
	private void OnDisable ()
	{
	}
	
	private void RefreshPromotedAwards ()
	{
        if (PhotonLauncher.Ref.IsTrainingFlight() || PhotonLauncher.Ref.IsOfflinePlay)
		{
			ShowPromotion (false);
			promotionButton.isOn = false;
			promotionButton.gameObject.SetActiveWithTest(false);
			foreach (var medal in medals.Values)
			{
				Destroy (medal.gameObject);
			}
			medals.Clear();
			return;
		}
		
		if (promotedAwards == null || promotedAwards.Count == 0)
		{
			ShowPromotion (false);
			promotionButton.isOn = false;
			promotionButton.gameObject.SetActiveWithTest(false);
			foreach (var medal in medals.Values)
			{
				Destroy (medal.gameObject);
			}
			medals.Clear();
			return;
		}
		
		// Iterates a copy of the keys, because removing from the dictionary while enumerating it
		// directly would throw.
		foreach (var actualMedal in new List<int>(medals.Keys))
		{
			if (!promotedAwards.Contains(actualMedal))
			{
				Destroy (medals[actualMedal].gameObject);
				medals.Remove(actualMedal);
			}
		}
		
		foreach (var medalId in promotedAwards)
		{
			if (!medals.ContainsKey(medalId))
			{
				medals.Add(medalId, medalPrefab.Spawn(medalsRoot));
			}
			
			var newMedalRow = medals[medalId];
			newMedalRow.UpdateDataForMedal(medalId);
		}
		
		// Listeners are cleared first so that repeated enables leave exactly one handler on the
		// toggle.
		promotionButton.onValueChanged.RemoveAllListeners();
		promotionButton.onValueChanged.AddListener((bool val) => 
			{
				ShowPromotion (val);
			});
		
		promotionButton.gameObject.SetActiveWithTest(true);
	}
	
	private void ShowPromotion(bool val)
	{
		promotionRoot.SetActiveWithTest(val);
		otherRoot.SetActiveWithTest(!val);
	}
	
	private void ClearChildren(Transform inside)
	{
		for (int i = inside.childCount-1; i >=0; i-- )
		{
			Destroy(inside.GetChild(i).gameObject);
		}
	}
}
