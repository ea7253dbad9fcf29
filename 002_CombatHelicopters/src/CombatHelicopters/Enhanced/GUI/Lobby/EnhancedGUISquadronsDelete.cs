/*
 * Confirmation dialog for deleting a squadron. ShowPanel records the squadron and an optional
 * callback and opens the panel. Continue deletes the squadron from PlayerData, calls
 * ClearAndBroadcastSquadron on the multiplayer lobby when its broadcast squadron has the same
 * name, closes the panel and runs the callback. Cancel only closes the panel.
 */
using System;
using CombatHelicopters.Enhanced.Aerodrome;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUISquadronsDelete : JEMSingletonBehaviour<EnhancedGUISquadronsDelete>
    {
        public UIFadeAnimation deleteSquadronPanel;
        public Button deleteSquadronContinueButton;
        public Button deleteSquadronCancelButton;

        private SquadData _squadronToDelete;

        protected override void OnAwake()
        {
            deleteSquadronCancelButton.onClick.AddListener(OnCancel);
            deleteSquadronContinueButton.onClick.AddListener(OnContinue);
            
            deleteSquadronPanel.SetActive(false, true);
        }
        
        private Action _onContinueEvent;
        
        private void OnContinue()
        {
            if (_squadronToDelete != null)
            {
                PlayerData.DeleteSquad(_squadronToDelete);

                // Clear multiplayer lobby selection.
                var lobbyRequestUI = JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance();

                // The broadcast squadron is matched by name, not by reference.
                if (lobbyRequestUI.BroadcastedSquadron != null &&
                    lobbyRequestUI.BroadcastedSquadron.Name == _squadronToDelete.Name)
                {
                    lobbyRequestUI.ClearAndBroadcastSquadron();
                }
            }

            deleteSquadronPanel.SetActive(false, false);
            _onContinueEvent?.Invoke();
        }
        
        private void OnCancel()
        {
            deleteSquadronPanel.SetActive(false, false);
        }

        public void ShowPanel([NotNull] SquadData squadronToDelete, [CanBeNull] Action onContinueCallback = null)
        {
            if (squadronToDelete == null)
                throw new ArgumentNullException(nameof(squadronToDelete));

            _squadronToDelete = squadronToDelete;
            // Replaces any callback from an earlier ShowPanel, so only the latest caller is
            // notified.
            _onContinueEvent = onContinueCallback;
            
            deleteSquadronPanel.SetActive(true, false);
        }
    }
}
