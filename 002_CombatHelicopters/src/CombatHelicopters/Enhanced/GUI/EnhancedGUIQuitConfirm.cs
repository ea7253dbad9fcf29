/*
 * Shows a quit confirmation panel. Its continue button quits through PhotonLauncher.QuitGame, and
 * its cancel button hides the panel again. A static flag mirrors whether the panel is shown, so
 * other code can read it.
 */
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class EnhancedGUIQuitConfirm : JEMSingletonBehaviour<EnhancedGUIQuitConfirm>
    {
        public UIFadeAnimation confirmQuitPanel;
        
        public Button confirmQuitContinueButton;
        public Button confirmQuitCancelButton;

        /// <summary>
        /// Static, so it outlives the instance; it is reset in OnSingletonDestroyed so a destroyed
        /// panel never reads as shown.
        /// </summary>
        public static bool IsPanelShown { get; private set; } = false;
        
        protected override void OnAwake()
        {
            confirmQuitContinueButton.onClick.AddListener(PhotonLauncher.QuitGame);
            confirmQuitCancelButton.onClick.AddListener(() =>
            {
                SetQuitConfirmPanel(false);
            });
        }

        protected override void OnSingletonDestroyed()
        {
            IsPanelShown = false;
        }

        public void SetQuitConfirmPanel(in bool activeState)
        {
            IsPanelShown = activeState;
            confirmQuitPanel.SetActive(activeState);
        }
    }
}
