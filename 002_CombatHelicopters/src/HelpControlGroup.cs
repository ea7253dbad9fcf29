/*
 * Fills one help group by setting its localized heading, cloning a template row for each key bind
 * under this object, stacking the rows downward, and then resizing this group to fit them.
 * HelpControlFiller calls it on each new group clone and reads the resulting height.
 */
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.UI;

public class HelpControlGroup : MonoBehaviour
{
    [SerializeField]
    private Text				 HeadLabel;
    [SerializeField]
    private HelpControlElement   ControlElementExample;
    [SerializeField]
    private float                SpaceBetweenElements = 1f;


    public void SetGroupData(ControlSettingsObject.KeysGroup group)
    {
		// The lookup key is the group name prefixed with Keybind.Group.
		HeadLabel.text = Localization.Get("Keybind.Group."+group.GroupName);

        ControlElementExample.gameObject.SetActive(false);

        RectTransform          root      = GetComponent<RectTransform>();
        string[]               keyBinds  = group.KeyBinds;
        int                    count     = keyBinds.Length;
        // Get position of root position of first elements.
        float relativeY = ControlElementExample.GetComponent<RectTransform>().localPosition.y;
        for (int i = 0; i < count; i++)
        {
            string keyBind = keyBinds[i];

            HelpControlElement element = Instantiate(ControlElementExample);
            if (element != null)
            {
                // Fill.
                element.SetKeyBind(keyBind);

                //  Setup UI.
                RectTransform t = element.GetComponent<RectTransform>();
                t.SetParent   (root, false);
                Vector3 localPosition = t.localPosition;
                localPosition.y = relativeY;
                t.localPosition = localPosition;
                relativeY -= t.sizeDelta.y + SpaceBetweenElements;

                element.gameObject.SetActive(true);
            }
        }

        // Auto size group.
        Vector2 sizeDelta = root.sizeDelta;
        // relativeY ends below the last row, so its negation is used as the height, trailing gap
        // included. With the template at y 0, two rows 20 high and a gap of 1, relativeY ends at
        // -42 and the height is 42. With no key binds, the height is minus the template's y.
        sizeDelta.y = -relativeY;
        root.sizeDelta = sizeDelta;
    }
}
