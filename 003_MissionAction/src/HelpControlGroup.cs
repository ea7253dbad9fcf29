/*
 * Lays out one group. It sets the localized heading, clones the hidden element template for each
 * key bind, and stacks the clones downward. It then sets its own height to the space used, so the
 * filler can stack groups below it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpControlGroup : MonoBehaviour
{
    [SerializeField] private Text HeadLabel;
    [SerializeField] private HelpControlElement ControlElementExample;
	[SerializeField] private float SpaceBetweenElements = 1;

	public void SetGroupData(ControlSettingsObject.KeysGroup group)
    {
        HeadLabel.text = Localization.Get("Keybind.Group." + group.GroupName);
        ControlElementExample.gameObject.SetActive(false);

	    var rect = GetComponent<RectTransform>();
        var binds = group.KeyBinds;

        var cnt = binds.Length;

	    var yPos = ControlElementExample.GetComponent<RectTransform>().localPosition.y;
	    for (int i = 0; i < cnt; i++)
		{
			var b = binds[i];
            var btn = Instantiate( ControlElementExample);
			if (btn != null)
            {
                btn.SetKeyBind(b);
                var elemRect = btn.GetComponent<RectTransform>();
                elemRect.SetParent(rect, false);
                var lastPos = elemRect.localPosition;
                lastPos.y = yPos;
                elemRect.localPosition = lastPos;
				yPos -= elemRect.sizeDelta.y + SpaceBetweenElements;
				btn.gameObject.SetActive(true);
            }
		}

        var lastSize = rect.sizeDelta;
	    // yPos is negative after stacking, so negating it gives the height used. For example,
	    // starting at 0 with two rows of 30 and spacing 1 ends at -62, giving a height of 62.
	    lastSize.y = -yPos;
	    rect.sizeDelta = lastSize;
	}
}
