/*
 * Runs a practice flight from the lobby and then restores the lobby. LaunchTrainingFlight starts
 * one worker coroutine, which marks the lobby as in a training flight and records the selected
 * navigation item, whether the editor was open, and the current aerodrome camera. The worker then
 * switches to the play camera, prepares Photon and loads the helicopter into the hangar HUD.
 * StopTrainingFlight runs when called directly or through PhotonLauncher.TrainingFlightFinished.
 * It cleans up and uses the recorded state to return either to the editor or to the previous
 * navigation item and camera.
 */
using System.Collections;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.Enhanced
{
    public sealed class EnhancedTrainingFlight : JEMSingletonBehaviour<EnhancedTrainingFlight>
    {
        /// <summary>
        /// Non-null while the launch worker runs; it is the re-entry guard and lets
        /// StopTrainingFlight cancel a launch in progress.
        /// </summary>
        private Coroutine _launchTrainingFlightRoutine;
        private string _activeNavigationItem;
        private bool _wasEditor;
        private AerodromeCameraName _previousCamera;

        protected override void OnAwake()
        {
        }

        public void LaunchTrainingFlight(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
        {
            // A second launch request made while one is in progress is dropped silently, not
            // queued.
            if (_launchTrainingFlightRoutine != null)
            {
                return;
            }

            _launchTrainingFlightRoutine = StartCoroutine(LaunchTrainingFlightWorker(fromBase, model, armament, gunners, flares, camo));
        }

        private IEnumerator LaunchTrainingFlightWorker(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
        {
            var gui = EnhancedGUILobby.GetInstance();
            gui.SetTrainingFlightActive(true);

            var camera = EnhancedAerodromeCamera.GetInstance();
            _activeNavigationItem = EnhancedGUILobby.GetInstance().rootNavigation.SelectedItem.Name;
            _wasEditor = EnhancedGUIEditor.GetInstance().IsActive;
            _previousCamera = camera.CurrentCamera;
            camera.SwitchToPlay();

            // Polls every 0.1 s for the camera to reach CameraPlay and gives up after 5 seconds;
            // the launch continues even if the switch never completed.
            var maxTime = Time.time + 5f;
            while (Time.time < maxTime && camera.CurrentCamera != AerodromeCameraName.CameraPlay)
            {
                yield return new WaitForSeconds(0.1f);
            }

            PhotonLauncher.GetInstance().PrepareForTrainingFlight();
            // StopTrainingFlight removes itself from this event, so each launch leaves at most one
            // listener.
            PhotonLauncher.TrainingFlightFinished.AddListener(StopTrainingFlight);

            yield return new WaitForSeconds(0.1f);

            HangarHUD.Ref.LoadTrainingHelicopter(fromBase, model, armament, gunners, flares, camo);

            yield return new WaitForEndOfFrame();
            // Cleared only after the helicopter is loaded and the frame ends, so a new launch is
            // refused until then.
            _launchTrainingFlightRoutine = null;
        }

        public void StopTrainingFlight()
        {
            if (_launchTrainingFlightRoutine != null)
            {
                StopCoroutine(_launchTrainingFlightRoutine);
                _launchTrainingFlightRoutine = null;
            }

            HangarHUD.Ref.CleanUpTrainingFlight();

            // The editor flag wins: when the editor was open, the navigation item and camera are
            // not restored.
            if (_wasEditor)
            {
                var editor = EnhancedGUIEditor.GetInstance();
                editor.SetEditorWindow(true, true);
                EnhancedGUIEditor.GetInstance().squadronEditorRoot.SetActive(true, false);
            }
            else
            {
                EnhancedGUILobby.GetInstance().rootNavigation.Select(_activeNavigationItem);
                EnhancedAerodromeCamera.GetInstance().SwitchCamera(_previousCamera, true);
            }

            PhotonLauncher.TrainingFlightFinished.RemoveListener(StopTrainingFlight);
            // The lobby's training-flight flag is turned off 0.5 s after the restore steps above,
            // not immediately.
            StartCoroutine(DumbDelayedTrainingFlightUIAdjust());
        }

        private IEnumerator DumbDelayedTrainingFlightUIAdjust()
        {
            yield return new WaitForSeconds(0.5f);

            var gui = EnhancedGUILobby.GetInstance();
            gui.SetTrainingFlightActive(false);
        }
    }
}
