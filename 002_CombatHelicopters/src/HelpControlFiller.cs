/*
 * Builds the controls help panel at start by cloning a template group once for each key group in
 * the control settings and stacking the clones downward under this object's RectTransform. Each
 * clone is filled through HelpControlGroup.SetGroupData, which also sets the clone's height. That
 * height then decides how far down the next group is placed.
 */
using UnityEngine;

public class HelpControlFiller : MonoBehaviour
{
    [SerializeField]
    private ControlSettingsObject ControlSettings;
    [SerializeField]
    private HelpControlGroup      ControlGroupExample;
    [SerializeField]
    private float                 SpaceBetweenGroups = 1f;

    private HelpControlGroup[]    ControlGroups;


    private void Start()
    {
        // Deactivating the template first means every Instantiate copy starts inactive, so each
        // clone stays hidden until it is filled and placed; the template itself also stays hidden.
        ControlGroupExample.gameObject.SetActive(false);

        // Clear old control groups.
        if (ControlGroups != null)
        {
            for (int i = 0, iCount = ControlGroups.Length; i < iCount; i++)
            {
                Destroy(ControlGroups[i]);
            }
            ControlGroups = null;
        }

        // Fill new control groups.
        RectTransform            root = GetComponent<RectTransform>();
        ControlSettingsObject.KeysGroup[] groups = ControlSettings.KeysGroups;
        int                      count = groups.Length;
        ControlGroups                  = new HelpControlGroup[groups.Length];
        // Get position of root position of first group.
        float relativeY = ControlGroupExample.GetComponent<RectTransform>().localPosition.y;
        for (int i = 0; i < count; i++)
        {
            ControlSettingsObject.KeysGroup group = groups[i];

            HelpControlGroup groupView = Instantiate(ControlGroupExample);
            if (groupView != null)
            {
                // Fill.
                groupView.SetGroupData(group);
                //  Setup UI.
                RectTransform t = groupView.GetComponent<RectTransform>();
                t.SetParent   (root, false);
                Vector3 localPosition = t.localPosition;
                localPosition.y = relativeY;
                t.localPosition = localPosition;
                // Moves the cursor down by this group's height, already set by SetGroupData, plus
                // the gap. With the template at y 0, heights of 100 and a gap of 1, groups land at
                // 0, -101 and -202.
                relativeY -= t.sizeDelta.y + SpaceBetweenGroups;

                groupView.gameObject.SetActive(true);
                ControlGroups[i] = groupView;
            }
        }
    }
}
