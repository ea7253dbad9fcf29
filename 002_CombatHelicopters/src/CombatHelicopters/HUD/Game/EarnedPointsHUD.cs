/*
 * Shows the player's earned points. Start registers the component as the static Instance so
 * UpdateAmountGlobal can reach it, and that call does nothing until Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game
{
    public class EarnedPointsHUD : MonoBehaviour
    {
        public GameObject contentsRoot;
        public Text earnedAmountText;

        private static EarnedPointsHUD Instance;

        private void Start()
        {
            Instance = this;
            earnedAmountText.text = "";
        }

        public void Show(bool val)
        {
            contentsRoot.SetActive(val);
        }

        public void UpdateAmount(int newAmount)
        {
            this.earnedAmountText.text = newAmount.ToString();
        }

        public static void UpdateAmountGlobal(int newAmount)
        {
            // Calls before Start, or with no component present, are ignored.
            if (Instance != null)
            {
                Instance.UpdateAmount(newAmount);
            }
        }
    }
}
