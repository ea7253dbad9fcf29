/*
 * Opens the main menu controller's external mode without a preview when this menu is enabled. It
 * closes that mode again when the menu is disabled, skipping the close once the controller
 * reference is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using JEM.Unity.Common;

namespace CombatHelicopters.GUI.Lobby
{
    public class SettingsMenuGUI : ContentMenuBase
    {
        private void OnEnable()
        {
            bool returnPreview = false;
            MenuController.Ref.OpenMenuExternal(returnPreview);
        }

        private void OnDisable()
        {
            if (MenuController.Ref != null)
            {
                MenuController.Ref.CloseMenuExternal();
            }
        }
    }
}
