/*
 * Shows a setup panel that can be toggled, plus a count for each of four soldier types in a squad.
 * Start hides the panel and wires the toggle button. UpdateSquadInfo sums each soldier type over
 * all of the squad's helicopters and writes the totals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Squadron
{
    public class SoldiersInSquadronGUI : MonoBehaviour
    {
        public GameObject setupPanel;
        public Transform  soldierAmountRoot;
        public Button     toggleSetup;
        public Text priceText;
        private void Start()
        {
            setupPanel.SetActive(false);
            toggleSetup.onClick.RemoveAllListeners();
            toggleSetup.onClick.AddListener(() => { TogglePanel(); });
        }

        private void TogglePanel()
        {
            setupPanel.SetActive(!setupPanel.activeSelf);
        }

        /// <summary>
        /// For each type index 0..3, the amount is summed over the helicopters and written to child
        /// "&lt;index&gt;/Text". For example, 2 and 3 soldiers of type 1 show "x 5".
        /// soldierAmountRoot must have children named "0" to "3", each holding a "Text" child.
        /// </summary>
        public void UpdateSquadInfo(SquadData squad)
        {
            for (int i = 0, end = 4; i < end; i++)
            {
                int amount = 0;
                squad.Helicopters.ForEach(h => amount += h.GetSoldierTypeAmount(i));
                soldierAmountRoot.Find(i.ToString()).Find("Text").GetComponent<Text>().text = "x " + amount;
            }
        }
    }
}
