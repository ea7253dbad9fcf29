/*
 * When enabled, writes the key bound to actionCode into this object's Text. It asks for the
 * positive axis side unless only axisNegative is set, and an empty actionCode leaves the text
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace CombatHelicopters.HUD.PilotingTips
{
    public class UpdateTextToActionButton : MonoBehaviour
    {
        public string actionCode;
        public bool axisPositive = true;
        public bool axisNegative;

        private void OnEnable()
        {
            if (actionCode != "")
            {
                string key = GameKey.GetButtonOnlyKey(actionCode, axisPositive || !axisNegative);
                Text text = GetComponent<Text>();
                text.text = key;
            }
        }
    }
}
