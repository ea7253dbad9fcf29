/*
 * Drives the connection to a master server or into offline mode, and shows its progress on a
 * startup panel. StartWithMaster and StartWithOfflineMode both require the status to be IsWaiting,
 * reset state through ClearMaster and start a worker coroutine that sets IsStarting, authorizes
 * with the platform and then asks PhotonLauncher to connect or to log in locally. The outcome
 * arrives later through ContinueAuthorizationProcess, which on success sets IsConnected or
 * IsOffline and plays the finishing-up fade. A timeout coroutine, the retry button and the
 * game-disconnect event all return the status to IsWaiting through ClearMaster. The status is
 * static, and every change raises OnMasterStatusChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced {
    public sealed class EnhancedMaster : JEMSingletonBehaviour<EnhancedMaster> {
        /// <summary>
        /// Seconds TimeoutWorker waits before it abandons an attempt that is still in IsStarting.
        /// </summary>
        public const int MasterConnectionTimeout = 9;

        public static event Action<EnhancedMasterStatus> OnMasterStatusChanged;
        public static EnhancedServerReference ServerReference {get; private set;}

        /// <summary>
        /// Every assignment raises OnMasterStatusChanged, even one that sets the same value again,
        /// so listeners see each transition made by the workers and by ClearMaster.
        /// </summary>
        public static EnhancedMasterStatus MasterStatus {
            get => _masterStatus;
            private set {
                _masterStatus = value;
                OnMasterStatusChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// True for offline mode as well as for a real master connection;
        /// ContinueAuthorizationProcess uses it to ignore responses once either state is reached.
        /// </summary>
        public static bool IsConnected => MasterStatus == EnhancedMasterStatus.IsOffline || MasterStatus == EnhancedMasterStatus.IsConnected;

        [Space]
        public UIFadeAnimation masterStartingPanel;
        public TextMeshProUGUI masterStartingText;
        public UIFadeAnimation masterStartingLoadingPanel;
        public UIFadeAnimation masterStartingFailedPanel;
        public Button masterStartingFailedButton;
        [Space]
        public UIFadeAnimation finishingUpBackground;
        public UIFadeAnimation finishingUpForeground;

        private Coroutine _timeoutRoutine;
        private Coroutine _workerRoutine;
        /// <summary>
        /// Set by the worker that started the attempt and read on a Success response to choose
        /// IsOffline over IsConnected.
        /// </summary>
        private bool _isRequestingOfflineMode;

        private static EnhancedMasterStatus _masterStatus;

        protected override void OnAwake() {
            // Every panel starts hidden except the finishing-up foreground, which FinishUp shows
            // again and then fades out after a successful connection.
            masterStartingPanel.SetActive(false, true);
            masterStartingLoadingPanel.SetActive(false, true);
            masterStartingFailedPanel.SetActive(false, true);
            finishingUpBackground.SetActive(false, true);
            finishingUpForeground.SetActive(true, true);
            masterStartingFailedButton.onClick.AddListener(OnRetryMasterConnection);

            // Removed again in OnSingletonDestroyed; while subscribed, a dropped game connection
            // resets the master state through ClearMaster.
            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);
        }

        protected override void OnSingletonDestroyed() {
            PhotonLauncher.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
        }

        public void StartWithMaster(in EnhancedServerReference server) {
            if (MasterStatus != EnhancedMasterStatus.IsWaiting)
                throw new InvalidOperationException($"Unable to start connection with master. MasterStatus={MasterStatus}");

            // Stops any leftover timeout or worker coroutine and clears the server reference
            // before the new attempt begins.
            ClearMaster();

            _workerRoutine = StartCoroutine(StartWithMasterWorker(server));
        }

        private IEnumerator StartWithMasterWorker(EnhancedServerReference server) {
            MasterStatus = EnhancedMasterStatus.IsStarting;

            masterStartingPanel.SetActive(true);
            masterStartingLoadingPanel.SetActive(true);

            var message = Localization.Get("Preparing.Status.Platform.PrepareMasterConnection");
            ReportStatus(in message);

            _isRequestingOfflineMode = false;

            var platform = EnhancedPlatform.GetInstance();

            // Authorization is tried once; if the platform is still unauthorized afterwards, the
            // attempt ends with a fatal message and the status goes back to IsWaiting so that the
            // retry path can start over.
            if (!platform.IsAuthorized) {
                yield return platform.Authorize();

                if (!platform.IsAuthorized) {
                    Debug.LogError("Unable to connect with master (photon). Authorization with local platform failed.");
                    message = Localization.Get("Preparing.Status.Platform.UnableToStartMasterConnection");
                    ReportStatus(in message, true);

                    MasterStatus = EnhancedMasterStatus.IsWaiting;
                    yield break;
                }
            }

            // Connect.

            ServerReference = server;
            // The reference is stored before connecting, so later code can read which server was
            // chosen; ClearMaster resets it to default.
            PhotonLauncher.SetServerAddress(server.Address, server.Name);

            // Started only after authorization has passed, so the nine-second window covers the
            // connect attempt and not platform authorization.
            _timeoutRoutine = StartCoroutine(TimeoutWorker());

            message = Localization.Get("Preparing.Status.Platform.StartingMasterConnection");
            ReportStatus(in message);

            var platformCert = EnhancedPlatform.GetInstance().AuthorizationCertificate;

            // A false return means the connect could not begin at all; on true this worker ends,
            // and the result is expected through ContinueAuthorizationProcess. The timeout keeps
            // running in both cases, but after a false return the status is already IsWaiting, so
            // it does nothing.
            if (!PhotonLauncher.Starter.PhotonConnectThroughSteam(platformCert.Identity, platformCert.Ticket)) {
                message = Localization.Get("Preparing.Status.Platform.UnableToStartMasterConnection");
                ReportStatus(in message, true);

                MasterStatus = EnhancedMasterStatus.IsWaiting;
                yield break;
            }

            message = Localization.Get("Preparing.Status.Platform.ConnectingToMaster");
            ReportStatus(in message);
        }

        private IEnumerator TimeoutWorker() {
            yield return new WaitForSeconds(MasterConnectionTimeout);

            // Acts only if no response has moved the status on. After a Success it is IsConnected
            // or IsOffline, and after ClearMaster or a failed start it is IsWaiting, so the check
            // is skipped in those cases.
            if (MasterStatus == EnhancedMasterStatus.IsStarting) {
                var message = Localization.Get("Preparing.Status.Platform.UnableToConnectWithMaster.Timeout");
                ReportStatus(in message, true);

                // Ensure disconnection.
                PhotonLauncher.Disconnect(true);

                ClearMaster();
            }

            _timeoutRoutine = null;
        }

        // ------------------------------------------------------

        public void StartWithOfflineMode() {
            if (MasterStatus != EnhancedMasterStatus.IsWaiting)
                throw new InvalidOperationException($"Unable to start offline mode. MasterStatus={MasterStatus}");

            ClearMaster();

            _workerRoutine = StartCoroutine(StartWithOfflineModeWorker());
        }

        private IEnumerator StartWithOfflineModeWorker() {
            MasterStatus = EnhancedMasterStatus.IsStarting;

            masterStartingPanel.SetActive(true);
            masterStartingLoadingPanel.SetActive(true);

            var message = Localization.Get("Preparing.Status.Platform.PrepareOfflineMode");
            ReportStatus(in message);

            // Set after the status change, so that a Success response becomes IsOffline rather
            // than IsConnected.
            _isRequestingOfflineMode = true;

            var platform = EnhancedPlatform.GetInstance();

            // Unlike the master path, a failed offline authorization throws here instead of
            // reporting a fatal message. A platform that is already authorized skips
            // AuthorizeOffline entirely.
            if (!platform.IsAuthorized) {
                yield return platform.AuthorizeOffline();

                if (!platform.IsOffline)
                    throw new InvalidOperationException("Offline mode requested but IsOffline does not equals True.");
            }

            // Offline mode has no server, and no timeout routine is started for it.
            ServerReference = default;

            message = Localization.Get("Preparing.Status.Platform.StartingOfflineMode");
            ReportStatus(in message);

            // The local login leads into the same ContinueAuthorizationProcess path as a master
            // connection, told apart only by _isRequestingOfflineMode.
            PhotonLauncher.TryLoginLocal();

            yield return null;
        }

        internal void ContinueAuthorizationProcess(EnhancedMasterRespond respond) {
            // Rejects values outside the enum before any state check, so an integer cast to an
            // undefined member fails loudly.
            if (!Enum.IsDefined(typeof(EnhancedMasterRespond), respond))
                throw new InvalidEnumArgumentException(nameof(respond), (int) respond, typeof(EnhancedMasterRespond));

            if (IsConnected)
                return;

            // Responses are accepted only while an attempt is in IsStarting. After a timeout or a
            // retry the status is IsWaiting, so the response is logged and dropped.
            if (MasterStatus != EnhancedMasterStatus.IsStarting) {
                Debug.LogError($"Master connection respond received but MasterStatus is not equals IsStarting ({MasterStatus}).");
                return;
            }

            StartCoroutine(ContinueAuthorizationProcessWorker(respond));
        }

        private IEnumerator ContinueAuthorizationProcessWorker(EnhancedMasterRespond respond) {
            switch (respond) {
                // Success sets the final status before the 0.4 s pause and platform preparing. The
                // pending timeout check therefore already sees the new state while the panel still
                // shows progress.
                case EnhancedMasterRespond.Success: {
                    EnhancedAudio.PlayUI(EnhancedAudio.GetInstance().UISuccessNoise);

                    var message = Localization.Get("Preparing.Status.Platform.ConnectionSuccessful");
                    ReportStatus(in message);

                    MasterStatus = _isRequestingOfflineMode ? EnhancedMasterStatus.IsOffline : EnhancedMasterStatus.IsConnected;

                    yield return new WaitForSeconds(0.4f);

                    message = Localization.Get("Preparing.Status.ApplyingSystems");
                    ReportStatus(in message);

                    // The progress callback passed to PerformPlatformPreparing is ignored, and
                    // FinishUp starts only after preparing has finished.
                    yield return EnhancedPlatform.GetInstance().PerformPlatformPreparing(_ => { });

                    StartCoroutine(FinishUp());
                    break;
                }

                // The failure cases only report a fatal message, which swaps in the failed panel
                // and its retry button. The status stays IsStarting until the timeout or a retry
                // clears it.
                case EnhancedMasterRespond.Failed: {
                    var message = Localization.Get("Preparing.Status.Platform.ConnectionFailed");
                    ReportStatus(in message, true);
                    break;
                }

                case EnhancedMasterRespond.InvalidVersion: {
                    var message = Localization.Get("Preparing.Status.Platform.ConnectionFailedInvalidVersion");
                    ReportStatus(in message, true);
                    break;
                }

                case EnhancedMasterRespond.CantReach: {
                    var message = Localization.Get("Preparing.Status.Platform.ConnectionFailedCantReach");
                    ReportStatus(in message, true);
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException(nameof(respond), respond, null);
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Brings the cover in, hides the startup panel beneath it, then removes the foreground and
        /// the background, for about 0.4 + 1.5 + 0.4 = 2.3 s in total.
        /// </summary>
        private IEnumerator FinishUp() {
            finishingUpBackground.SetActive(true, true);
            finishingUpForeground.SetActive(true, true);

            yield return new WaitForSeconds(0.4f);
            masterStartingPanel.SetActive(false);

            yield return new WaitForSeconds(1.5f);
            finishingUpForeground.SetActive(false);

            yield return new WaitForSeconds(0.4f);
            finishingUpBackground.SetActive(false);
        }

        // ------------------------------------------------------

        private void ClearMaster() {
            if (GameSettings.DebugModeBool)
                Debug.Log("EnhancedMaster.ClearMaster");

            // The status is reset first, which raises OnMasterStatusChanged with IsWaiting. Both
            // coroutines are then stopped and their handles set to null, so a later call finds
            // nothing to stop.
            MasterStatus = EnhancedMasterStatus.IsWaiting;
            _isRequestingOfflineMode = false;

            ServerReference = default;

            if (_timeoutRoutine != null)
                StopCoroutine(_timeoutRoutine);

            _timeoutRoutine = null;

            if (_workerRoutine != null)
                StopCoroutine(_workerRoutine);

            _workerRoutine = null;
        }

        // ------------------------------------------------------

        private void OnRetryMasterConnection() {
            // Returns the user to server selection with every panel hidden and the status set to
            // IsWaiting, which StartWithMaster requires.
            ClearMaster();

            masterStartingPanel.SetActive(false);
            masterStartingLoadingPanel.SetActive(false);

            EnhancedGUIMainMenu.GetInstance().SetServerSelectionActive(true);
        }

        private void OnGameWasDisconnected() {
            ClearMaster();
        }

        private void ReportStatus([NotNull] in string status) {
            ReportStatus(status, false);
        }

        private void ReportStatus([NotNull] in string status, in bool fatal) {
            if (status == null)
                throw new ArgumentNullException(nameof(status));

            // Fatal text is wrapped in a red TextMeshPro rich-text color tag.
            masterStartingText.text = fatal ? $"<color=red>{status}</color>" : status;

            // A fatal report swaps the loading panel for the failed panel with the retry button. A
            // normal report hides the failed panel but does not show the loading panel again.
            if (fatal) {
                EnhancedAudio.PlayUI(EnhancedAudio.GetInstance().UIErrorNoise);

                masterStartingLoadingPanel.SetActive(false);
                masterStartingFailedPanel.SetActive(true);
            } else
                masterStartingFailedPanel.SetActive(false);
        }
    }
}
