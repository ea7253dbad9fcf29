/*
 * Singleton lobby control that confirms before leaving: OnAwake wires three buttons and hides the
 * panel, the ask button opens it, cancel closes it, and continue closes it and disconnects through
 * PhotonLauncher as a user-initiated disconnect.
 */
using CombatHelicopters.Photon;
using CombatHelicopters.GUI;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIQuitToMainMenu : JEMSingletonBehaviour<EnhancedGUIQuitToMainMenu>
    {
        public Button askToQuitButton;
        [Space]
        public UIFadeAnimation askToQuitPanel;
        public Button continueButton;
        public Button cancelButton;
        
        public GameObject serverDisconnectionWarning;

        protected override void OnAwake()
        {
            askToQuitButton.onClick.AddListener(OnAskToQuit);
            continueButton.onClick.AddListener(OnContinue);
            cancelButton.onClick.AddListener(OnCancel);
            
            askToQuitPanel.SetActive(false, true);
        }

        private void OnAskToQuit()
        {
            askToQuitPanel.SetActive(true);
            // The disconnection warning shows whenever the master status is anything other than
            // IsOffline.
            serverDisconnectionWarning.SetActive(EnhancedMaster.MasterStatus != EnhancedMasterStatus.IsOffline);
        }
        private void OnContinue()
        {
            askToQuitPanel.SetActive(false);
            
            // Passed to PhotonLauncher.Disconnect to mark the disconnect as requested by the user.
            bool disconnectedByUser = true;
            PhotonLauncher.Disconnect(disconnectedByUser);
        }
        private void OnCancel()
        {
            askToQuitPanel.SetActive(false);
        }
    }
}
