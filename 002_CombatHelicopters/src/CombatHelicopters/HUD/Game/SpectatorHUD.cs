/*
 * Controls the spectator overlay, where a toggle button switches full spectating on and off. Doing
 * so shows or hides the helicopter-switch buttons, a clickable screen area and a mode label.
 * Spectating itself is delegated to the SpectatorManager taken from the MatchLogic singleton in
 * Awake, so the other methods rely on Awake having run. The mode label is refreshed from the
 * camera controller's current spectate mode whenever no level is loading.
 */
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using JEM.Unity.Common;
using System.Collections;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

namespace CombatHelicopters.HUD.Game
{
    public class SpectatorHUD : ModernBehaviour
    {
        [SerializeField]
        private EnhancedUILocalizedText SpectateButtonText;

        [SerializeField]
        private GameObject SwitchHelicopterButtonsRoot;

        [SerializeField]
        private GameObject ScreenButton;

        [SerializeField]
        private EnhancedUILocalizedText CurrentModeText;

        [SerializeField]
        private string ButtonSpectateStartTag = "";

        [SerializeField]
        private string ButtonSpectateStopTag = "";

        [Space(10)]
        private float SpectatingAfterDeathPause = 20f;

        private CameraController.SpectateMode SpectateMode;

        private SpectatorManager SpectatorManager;

        private bool IsFirstLaunch = true;

        private void Awake()
        {
            SpectatorManager = JEMSingletonBehaviour<MatchLogic>.Instance.SpectatorManager;
            // IsSpectatingFully starts false, so this call hides all three spectating controls.
            UpdateButtonsState();
        }

        private void OnEnable()
        {
            // The first forced label refresh waits until PhotonLauncher reports that loading has
            // finished. Disabling the object stops this coroutine.
            StartCoroutine(OnEnableCoroutine());
        }

        private IEnumerator OnEnableCoroutine()
        {
            while (PhotonLauncher.LevelIsLoading)
            {
                yield return null;
            }

            if (IsFirstLaunch)
            {
                // Only the first enable forces the label, even if the mode still equals the cached
                // default.
                UpdateSpectateModeText(true);
            }

            if (IsFirstLaunch)
                IsFirstLaunch = false;
        }

        private void OnDisable()
        {
            // Spectating is stopped first. The toggle below then flips IsSpectatingFully back to
            // false, which restores the start tag and hides the controls.
            SpectatorManager.StopSpectating();

            // Экран обработки был включен вручную действием Spectate Start/Stop
            if (IsSpectatingFully)
                SpectateButtonPressed();
        }

        private void Update()
        {
            if (!PhotonLauncher.LevelIsLoading)
            {
                UpdateSpectateModeText();
            }
        }

        public bool IsSpectatingFully { get; private set; }

        public void SpectateButtonPressed()
        {
            // Turning full spectating off only updates the text and buttons here. StopSpectating
            // is called from OnDisable instead.
            IsSpectatingFully = !IsSpectatingFully;

            if (IsSpectatingFully && !SpectatorManager.IsSpectating)
            {
                SpectatorManager.StartSpectating();
            }

            SpectateButtonText.SetTagForce(IsSpectatingFully ? ButtonSpectateStopTag : ButtonSpectateStartTag);

            UpdateButtonsState();
        }

        private void UpdateButtonsState()
        {
            SwitchHelicopterButtonsRoot.SetActive(IsSpectatingFully);
            ScreenButton.SetActive(IsSpectatingFully);
            CurrentModeText.gameObject.SetActive(IsSpectatingFully);
        }

        public void ScreenClicked(PointerEventData data)
        {
            // A left click moves to the next helicopter, and any other button, including middle,
            // moves to the previous one.
            if (data.button == PointerEventData.InputButton.Left)
            {
                NextHeliButtonPressed();
            }
            else
            {
                PreviousHeliButtonPressed();
            }
        }

        public void NextHeliButtonPressed()
        {
            SpectatorManager.ChooseNextHeli();
        }

        public void PreviousHeliButtonPressed()
        {
            SpectatorManager.ChoosePreviousHeli();
        }

        private IEnumerator StartSpectatingAfterDeath()
        {
            // Starts spectating after SpectatingAfterDeathPause seconds, which is 20 by default.
            yield return new WaitForSeconds(SpectatingAfterDeathPause);
            SpectatorManager.StartSpectating();
        }

        private void UpdateSpectateModeText(bool force = false)
        {
            // Does nothing until both the manager and its camera controller exist.
            if (SpectatorManager == null || SpectatorManager.CameraController == null)
            {
                return;
            }

            // The label is reset only when forced or when the camera's mode differs from the
            // cached one. The tag is built from the mode's enum name and passed together with the
            // key bound to "Spectate Mode".
            if (force || SpectateMode != SpectatorManager.CameraController.CurrentSpecteMode)
            {
                SpectateMode = SpectatorManager.CameraController.CurrentSpecteMode;
                var tag = $"Combat.Spectator.Mode.{SpectateMode}";
                var key = GameKey.GetButtonKey ("Spectate Mode");
                CurrentModeText.SetTagForce (tag, key);
            }
        }
    }
}
