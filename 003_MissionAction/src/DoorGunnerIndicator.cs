/*
 * Adds a door gunner mode label and a key-hint panel to the weapon indicator. SetMode writes the
 * same localized mode name into two text objects and shows only one of them. The active one is
 * shown when active is true or the mode is Auto, and the passive one otherwise. SetChangeModeKey
 * stores a key label and copies it into the tip text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DoorGunnerIndicator : WeaponIndicator
{
    [SerializeField]
    [Space(15)]
    private RectTransform TipPanel;
    [SerializeField]
    private Text TipText;
    [SerializeField]
    private Text ModeActiveText;
    [SerializeField]
    private Text ModePassiveText;

    private string ChangeModeKey = string.Empty;

    public bool ShowTipPanel
    {
        get { return TipPanel.gameObject.activeSelf; }
        set { SetTipPanelActive(value); }
    }

    public void SetMode(DoorGunnerController.ControlState mode, bool active)
    {
        ModeActiveText.text = Localization.Get("Combat.DoorGunner.Mode." + (int)mode);
        ModePassiveText.text = Localization.Get("Combat.DoorGunner.Mode." + (int)mode);

        bool showActiveSide = active || mode == DoorGunnerController.ControlState.Auto;

        PrepareTextObject(ModeActiveText, showActiveSide);
        PrepareTextObject(ModePassiveText, !showActiveSide);
    }

    public void SetChangeModeKey(string keyTag)
    {
        ChangeModeKey = keyTag;
        UpdateKeybind();
    }

    private void UpdateKeybind()
    {
        // A null or empty key is not written, so the tip keeps whatever label it had before.
        if (!string.IsNullOrEmpty(ChangeModeKey))
        {
            TipText.text = ChangeModeKey;
        }
    }

    private void SetTipPanelActive(bool value)
    {
        GameObjectExtensions.SetActiveWithTest(TipPanel.gameObject, value);
    }

    private void PrepareTextObject(Text to, bool val)
    {
        GameObjectExtensions.SetActiveWithTest(to.gameObject, val);
    }
}
