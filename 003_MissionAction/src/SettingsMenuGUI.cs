/*
 * Calls MenuController's external open when enabled, passing false for overMenu, and its external
 * close when disabled, unless MenuController.Ref is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuGUI : ContentMenuBase
{
    void OnEnable()
    {
        bool overMenu = false;
        MenuController.Ref.OpenMenuExternal(overMenu);
    }

    void OnDisable()
    {
        if (MenuController.Ref != null)
        {
            MenuController.Ref.CloseMenuExternal();
        }
    }
}
