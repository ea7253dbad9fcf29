/*
 * Singleton that links a lobby button to the settings screen: OnAwake adds a click listener that
 * calls MenuController.Ref.OpenSettings.
 */
using CombatHelicopters.GUI;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUISettingsProxy : JEMSingletonBehaviour<EnhancedGUISettingsProxy>
    {
        public Button askForSettings;

        protected override void OnAwake()
        {
            askForSettings.onClick.AddListener(OnAskForSettings);
        }

        private void OnAskForSettings()
        {
            MenuController.Ref.OpenSettings();
        }
    }
}
