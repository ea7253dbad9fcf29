/*
 * Fills a pair of labels for one key-bind string: the localized action name, and the name of the
 * input element bound for Rewired player 0.
 */
using CombatHelicopters.HUD;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class HelpControlElement : MonoBehaviour
{
    [SerializeField]
    private Text ActionLabel;
    [SerializeField]
    private Text ButtonLabel;

    private void Start()
    {
    }

    public void SetKeyBind(string key)
    {
        var player = ReInput.players.GetPlayer(0);
        string actionName = "";
        string actionInput = "";
        //this is axis control
        if (key.Contains(":"))
        {
            actionName = key.Substring(0, key.IndexOf(":"));
            Debug.Log("actionName = " + actionName + ", key = " + key);
            string raw = key.Substring(key.IndexOf(":") + 1, key.Length - (key.IndexOf(":") + 1));
            Debug.Log("key = " + key + ", raw = " + raw);
            Pole pole = raw.EndsWith("+") ? Pole.Positive : Pole.Negative;
            raw = raw.Substring(0, raw.Length - 1);


            var maps = player.controllers.maps.ElementMapsWithAction(raw, true);

            if(maps != null)
            {
                foreach (var m in maps)
                {
                    // The first map whose axis contribution matches the pole wins. If none
                    // matches, the button label stays empty.
                    if (m.axisContribution == pole)
                    {
                        actionInput = m.elementIdentifierName;
                        break;
                    }
                }
            }
        }
        else
        {
            actionName = key;
            // For a plain key, the same string is both the label key and the Rewired action name.
            // With no mapping, the button label stays empty.
            var emap = player.controllers.maps.GetFirstElementMapWithAction(actionName, true);
            if (emap != null)
                actionInput = emap.elementIdentifierName;
        }

        ActionLabel.text = Localization.Get("Rewired.Actions." + actionName);
        ButtonLabel.text = actionInput;
    }
}
