/*
 * Builds the help screen. It clones a hidden template group once per KeysGroup, parents each clone
 * to this RectTransform, and stacks the clones downward from the template's y position.
 */
using UnityEngine;

public class HelpControlFiller : MonoBehaviour
{
	[SerializeField] private ControlSettingsObject ControlSettings;
	[SerializeField] private HelpControlGroup ControlGroupExample;
	private HelpControlGroup[] ControlGroups;
	[SerializeField] private float SpaceBetweenGroups = 1;

	private void Start()
	{
		ControlGroupExample.gameObject.SetActive(false);

		if (ControlGroups != null)
		{
			for (int i = 0, imax = ControlGroups.Length; i < imax; i++)
			{
				Destroy(ControlGroups[i]);
			}
			ControlGroups = null;
		}

		var rect = GetComponent<RectTransform>();
		var groups = ControlSettings.KeysGroups;
		var cnt = groups.Length;
		ControlGroups = new HelpControlGroup[groups.Length];

		var yPos = ControlGroupExample.GetComponent<RectTransform>().localPosition.y;
		for (int i = 0; i < cnt; i++)
		{
			var g = groups[i];
			var btn = Instantiate(ControlGroupExample);
			if (btn != null)
			{
				btn.SetGroupData(g);
				var groupRect = btn.GetComponent<RectTransform>();
				// Passing false keeps the clone's local values, so the y set next is relative to
				// this panel.
				groupRect.SetParent(rect, false);
				var lastPos = groupRect.localPosition;
				lastPos.y = yPos;
				groupRect.localPosition = lastPos;
				// The next group starts below this one by its height plus the spacing. For
				// example, a template at y=0 with heights 100 and 80 and spacing 1 places groups
				// at 0 and then -101.
				yPos -= groupRect.sizeDelta.y + SpaceBetweenGroups;
				btn.gameObject.SetActive(true);

				ControlGroups[i] = btn;
			}
		}
	}
}
