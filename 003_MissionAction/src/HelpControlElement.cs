/*
 * Fills one help row with a localized action name and the name of the controller element bound to
 * it for Rewired player 0. A key is either a plain action name, resolved through the first element
 * map with that action, or has the form "label:axis+" or "label:axis-". In the second form, the
 * part after the colon, minus its last character, names the axis action, and the sign picks the
 * map with that axis contribution.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelpControlElement : MonoBehaviour
{
    [SerializeField] private Text ActionLabel;
    [SerializeField] private Text ButtonLabel;

    // Use this for initialization
    void Start()
    {

    }

    public void SetKeyBind(string key)
    {
        var player = Rewired.ReInput.players.GetPlayer(0);

        var id = string.Empty;
        var btn = string.Empty;
        if (key.Contains(":"))
        {
            id = key.Substring(0, key.IndexOf(":"));
            Debug.Log($"actionName = {id}, key = {key}");
            var raw = key.Substring(key.IndexOf(":") + 1,key.Length - key.IndexOf(":") - 1);
            Debug.Log($"key = {key}, raw = {raw}");
            // For example, "MoveRight:Horizontal+" gives the label "MoveRight", the action
            // "Horizontal" and the positive pole. Any last character other than '+' selects the
            // negative pole.
            var pole = raw.EndsWith("+") ? Rewired.Pole.Positive : Rewired.Pole.Negative;
            raw = raw.Substring(0, raw.Length - 1);
            var o = player.controllers.maps.ElementMapsWithAction(raw, true);
            if (o != null)
            {
                foreach (var w in o)
                {
                    if (w.axisContribution == pole)
                    {
                        btn = w.elementIdentifierName;
                        break;
                    }
                }
            }
        }
        else
        {
            id = key;
            var w = player.controllers.maps.GetFirstElementMapWithAction(id, true);
            if (w != null)
            {
                btn = w.elementIdentifierName;
            }

        }

        // If no element was found, the button label is left empty.
        ActionLabel.text = Localization.Get("Rewired.Actions." + id);
        ButtonLabel.text = btn;
    }
}
