/*
 * Fills a fixed row of choice buttons with localized game-mode titles and descriptions for a map,
 * and reports the picked mode through the callback given to Initialize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameModeChoicePanel : MonoBehaviour
{
	public GameObject[] Choices;

	private GameModeChoosed OnChoiceMade;

	/// <summary>
	/// Modes beyond Choices.Length are ignored, and slots without a mode are hidden.
	/// </summary>
	public void Initialize(string mapname, List<string> gameModeNames, GameModeChoosed callback)
	{
		OnChoiceMade = callback;
		int i;
		for (i = 0; i < gameModeNames.Count; i++)
		{
			string gameMode = gameModeNames[i];
			Choices[i].transform.Find("TitleBackground").Find("Title").GetComponent<Text>()
				.text = Localization.Get("GameMode." + mapname + "_" + gameMode);
			Choices[i].transform.Find("Description").GetComponent<Text>().text = Localization.Get("GameMode." + mapname + "_" + gameMode + ".Description");
			Choices[i].GetComponent<Button>().onClick.RemoveAllListeners();
			Choices[i].GetComponent<Button>().onClick.AddListener(delegate
			{
				ChoiceMade(gameMode);
			});
			Choices[i].SetActive(true);
			// When the last slot is filled, i is advanced before breaking so the hiding loop
			// starts past the end. For example, with 3 slots and 5 modes, i becomes 3 and nothing
			// is hidden.
			if (i + 1 >= Choices.Length)
			{
				i++;
				break;
			}
		}
		for (; i < Choices.Length; i++)
		{
			Choices[i].SetActive(false);
		}
	}

	private void ChoiceMade(string gameModeName)
	{
		Debug.Log("GameMode choice made, its " + gameModeName);
		OnChoiceMade(gameModeName);
	}

	public delegate void GameModeChoosed(string gameModeName);
}
