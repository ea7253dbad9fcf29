/*
 * Fills the fixed set of mode buttons with a map's game modes and reports the clicked mode to the
 * callback. Titles and descriptions come from localization keys built as "GameMode.<map>_<mode>",
 * with ".Description" added for the description. Only the first Choices.Length modes are shown,
 * and unused slots are hidden.
 */
using CombatHelicopters.HUD;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class GameModeChoicePanel : MonoBehaviour
    {
        public delegate void GameModeChoosed(string gameModeName);

        private GameModeChoosed OnChoiceMade;

        public GameObject[] Choices;

        public void Initialize(string mapname, List<string> gameModeNames, GameModeChoosed callback)
        {
            OnChoiceMade = callback;

            for (int i = 0, n = gameModeNames.Count; i < n && i < Choices.Length; i++)
            {
                // A fresh local in each iteration lets every button's lambda report its own mode.
                string gameMode = gameModeNames[i];
                Choices[i].transform.Find("TitleBackground").Find("Title").GetComponent<Text>().text = Localization.Get("GameMode." + mapname + "_" + gameMode);
                Choices[i].transform.Find("Description").GetComponent<Text>().text = Localization.Get("GameMode." + mapname + "_" + gameMode + ".Description");
                Choices[i].GetComponent<Button>().onClick.RemoveAllListeners();
                Choices[i].GetComponent<Button>().onClick.AddListener(() => ChoiceMade(gameMode));
                Choices[i].SetActive(true);
            }
            // Starts after the last mode, so nothing is hidden when there are at least as many
            // modes as slots.
            for (int i = gameModeNames.Count; i < Choices.Length; i++)
            {
                Choices[i].SetActive(false);
            }
        }

        private void ChoiceMade(string gameModeName)
        {
            Debug.Log("GameMode choice made, its " + gameModeName);
            OnChoiceMade(gameModeName);
        }
    }
}
