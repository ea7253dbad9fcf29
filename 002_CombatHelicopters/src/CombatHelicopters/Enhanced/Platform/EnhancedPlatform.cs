/*
 * Tracks whether the player is signed in through the platform backend and drives the sign-in
 * screen. A readonly certificate struct carries the ticket, identity and platform name that the
 * controller returns. On awake, EnhancedPlatform creates a SteamPlatform controller and runs its
 * critical preparation before Photon. Later, PerformPlatformPreparing runs the controller's own
 * preparation, then Photon's post-platform step, then every singleton's AfterPlatform event.
 * PlatformStatus moves from UnAuthorized to IsAuthorizing and then IsAuthorized, or straight to
 * IsOffline; a failure, UnAuthorize or a Photon disconnect returns it to UnAuthorized.
 */
using System;
using System.Collections;
using System.ComponentModel;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace CombatHelicopters.Enhanced.Platform
{
    public readonly struct EnhancedAuthorizationCertificate
    {
        /// <summary>
        /// All three values are required and a null throws ArgumentNullException, but a default
        /// instance still holds nulls.
        /// </summary>
        public EnhancedAuthorizationCertificate([NotNull] string ticket, [NotNull] string identity, [NotNull] string platform)
        {
            Ticket = ticket ?? throw new ArgumentNullException(nameof(ticket));
            Identity = identity ?? throw new ArgumentNullException(nameof(identity));
            Platform = platform ?? throw new ArgumentNullException(nameof(platform));
        }

        public string Identity { get; }
        public string Ticket { get; }
        public string Platform { get; }

        public override string ToString()
        {
            // The "N/A" fallbacks cover a default certificate, which prints as
            // "AuthCertN/A-N/A@N/A"; platform "pc", identity "42" and ticket "t" print as
            // "AuthCertPC-42@t".
            return $"AuthCert{(Platform ?? "N/A").ToUpper()}-{Identity ?? "N/A"}@{Ticket ?? "N/A"}";
        }
    }

    public sealed class EnhancedPlatform : SystemSingleton<EnhancedPlatform>
    {
        [Header("UI")] public UIFadeAnimation authorizingPanel;
        public TextMeshProUGUI authorizingText;
        public UIFadeAnimation authorizationLoadingAnimation;
        public UIFadeAnimation authorizationFailedPanel;
        public Button authorizationFailedButton;

        /// <summary>
        /// Used as the value of a TextMeshPro color tag wrapped around fatal messages, so it takes
        /// a color name.
        /// </summary>
        [Space] public string authorizationErrorColor = "red";

        private Coroutine _authorizationWorker;

        public EnhancedPlatformStatus PlatformStatus { get; private set; }

        [Obsolete("Use PlatformStatus instead.")]
        public bool IsAuthorizing => PlatformStatus == EnhancedPlatformStatus.IsAuthorizing;

        [Obsolete("Use PlatformStatus instead.")]
        public bool IsAuthorized => PlatformStatus == EnhancedPlatformStatus.IsAuthorized;

        [Obsolete("Use PlatformStatus instead.")]
        public bool IsOffline => PlatformStatus == EnhancedPlatformStatus.IsOffline;

        /// <summary>
        /// True in exactly the two states from which UnAuthorize is allowed.
        /// </summary>
        public bool IsAuthorizedOrOffline => PlatformStatus == EnhancedPlatformStatus.IsAuthorized || PlatformStatus == EnhancedPlatformStatus.IsOffline;
        public IPlatformController Controller { get; private set; }
        public EnhancedAuthorizationCertificate AuthorizationCertificate { get; private set; }

        /// <summary>
        ///     Indicates whether platform preparing was done or not.
        /// </summary>
        public static bool WasPlatformPreparingPerformed { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            // The controller is always a SteamPlatform; GetController and every authorization step
            // go through it.
            Controller = new SteamPlatform();
            authorizingPanel.SetActive(false, false);
            authorizationLoadingAnimation.SetActive(false, false);
            authorizationFailedPanel.SetActive(false, false);
            // The failure panel offers no retry; its button quits the application.
            authorizationFailedButton.onClick.AddListener(EnhancedEntry.Quit);
            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);
        }

        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();

            PhotonLauncher.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
        }

        private void OnApplicationQuit()
        {
            // Only an authorized session is un-authorized on quit; in offline mode the controller
            // is destroyed without that call.
            if (IsAuthorized)
            {
                UnAuthorize();
            }

            Controller.Destroy();
        }

        protected override IEnumerator OnPrepareBeforePhoton()
        {
            yield return Controller.PrepareCritical(this);
        }

        /// <summary>
        /// Must run as a coroutine starting from UnAuthorized; any other status throws on the first
        /// step, before the UI changes.
        /// </summary>
        public IEnumerator Authorize()
        {
            if (IsOffline)
            {
                throw new InvalidOperationException("You can't authorize while offline mode is active.");
            }

            if (IsAuthorized)
            {
                throw new InvalidOperationException("You can't run new authorization request because you're already authorized!");
            }

            if (IsAuthorizing)
            {
                throw new InvalidOperationException("You are trying to run another authorization request while previous is still running.");
            }

            // Resets status and certificate before the status is moved to IsAuthorizing.
            ClearAuthorizationState();

            authorizingPanel.SetActive(true, false);

            var i = EnhancedPlatformStatus.IsAuthorizing;
            ReportPlatformStatus(in i);
            {
                var s = CombatHelicopters.HUD.Localization.GetFormat("Preparing.Status.Platform.AuthorizingWithTarget", Controller.BackendName.ToUpper());
                yield return ReportPlatformStatusToUI(in s);
            }

            // The callback writes these captured locals; they keep Failed and a default
            // certificate unless the controller calls back.
            var waitingForAuthorizationRespond = true;
            var receivedRespond = EnhancedAuthorizationRespond.Failed;
            EnhancedAuthorizationCertificate receivedCertificate = default;

            Debug.Log("Requesting platform authorization.");
            yield return Controller.Authorize((EnhancedAuthorizationRespond respond, EnhancedAuthorizationCertificate certificate) =>
            {
                waitingForAuthorizationRespond = false;
                receivedRespond = respond;
                receivedCertificate = certificate;
            });

            // The controller must invoke the callback before its routine finishes; otherwise this
            // throws instead of waiting.
            while (waitingForAuthorizationRespond)
            {
                throw new InvalidOperationException("Authorization routine ended without proper respond.");
            }

            Debug.Log($"Respond to authorization request on active platform received ({receivedRespond}, {receivedCertificate}).");

            switch (receivedRespond)
            {
                case EnhancedAuthorizationRespond.Success:
                {
                    i = EnhancedPlatformStatus.IsAuthorized;
                    ReportPlatformStatus(in i);
                    // The certificate is stored only on Success; both failure branches reset it to
                    // default.
                    AuthorizationCertificate = receivedCertificate;

                    if (AuthorizationCertificate.Equals(null))
                    {
                        throw new InvalidOperationException("Authorization went successful but certificate has been not provided by active platform controller.");
                    }

                    {
                        var s = CombatHelicopters.HUD.Localization.Get("Preparing.Status.Platform.AuthorizationSuccessful", null);
                        yield return ReportPlatformStatusToUI(in s);
                    }

                    // Keeps the success message visible for 0.4 s before the panel is hidden.
                    yield return new WaitForSeconds(0.4f);
                    authorizingPanel.SetActive(false, false);
                    break;
                }
                case EnhancedAuthorizationRespond.Failed:
                    // Status is back to UnAuthorized before the fatal message shows, so
                    // IsAuthorizedOrOffline is false while the failure panel is up.
                    ClearAuthorizationState();
                    yield return ReportPlatformStatusToUI(CombatHelicopters.HUD.Localization.Get("Preparing.Status.Platform.AuthorizationFailed", null), true);
                    break;
                case EnhancedAuthorizationRespond.BackendInitializationFailed:
                    ClearAuthorizationState();
                    yield return ReportPlatformStatusToUI(CombatHelicopters.HUD.Localization.GetFormat("Preparing.Status.Platform.AuthorizationFailed.UnableToInitBackend", Controller.BackendName.ToUpper()), true);
                    break;
                default:
                    // Any respond value other than the three handled ones throws.
                    throw new ArgumentOutOfRangeException(nameof(receivedRespond), receivedRespond, null);
            }
        }

        public IEnumerator AuthorizeOffline()
        {
            if (IsOffline)
            {
                throw new InvalidOperationException("You can't go offline mode while offline mode is already active.");
            }

            if (IsAuthorized)
            {
                throw new InvalidOperationException("You can't run new authorization request because you're already authorized! (OFFLINE MODE REQUESTED)");
            }

            if (IsAuthorizing)
            {
                throw new InvalidOperationException("You are trying to run another authorization request while previous is still running. (OFFLINE MODE REQUESTED)");
            }

            // Set directly rather than through ReportPlatformStatus, and before EnteringOffline
            // runs, so IsAuthorizedOrOffline is already true during that routine.
            PlatformStatus = EnhancedPlatformStatus.IsOffline;
            yield return Controller.EnteringOffline();
        }

        public void UnAuthorize()
        {
            if (IsAuthorizing)
            {
                throw new InvalidOperationException("You can't un-authorize while client is currently running authorization process.");
            }

            if (!IsAuthorizedOrOffline)
            {
                throw new InvalidOperationException("You are trying to un-authorize while client is not even authorized.");
            }

            // The controller is told first, then the local status and certificate are reset.
            Controller.UnAuthorize();
            ClearAuthorizationState();
        }

        private void ClearAuthorizationState()
        {
            PlatformStatus = EnhancedPlatformStatus.UnAuthorized;
            AuthorizationCertificate = default;

            // Stops any coroutine held in _authorizationWorker before the handle is dropped.
            if (_authorizationWorker != null)
            {
                StopCoroutine(_authorizationWorker);
            }

            _authorizationWorker = null;
        }

        internal void ReportPlatformStatus(in EnhancedPlatformStatus platformStatus)
        {
            // Rejects values cast from integers that match no member, such as
            // (EnhancedPlatformStatus)99.
            if (!Enum.IsDefined(typeof(EnhancedPlatformStatus), platformStatus))
            {
                throw new InvalidEnumArgumentException(nameof(platformStatus), (int)platformStatus, typeof(EnhancedPlatformStatus));
            }

            PlatformStatus = platformStatus;
        }

        internal IEnumerator ReportPlatformStatusToUI([NotNull] in string status)
        {
            // This overload always reports a non-fatal status.
            return ReportPlatformStatusToUI(status, false);
        }

        internal IEnumerator ReportPlatformStatusToUI([NotNull] string status, bool fatal)
        {
            if (status == null) throw new ArgumentNullException(nameof(status));
            // With the default color, a fatal "Failed" becomes "<color=red>Failed</color>".
            authorizingText.text = fatal ? $"<color={authorizationErrorColor}>{status}</color>" : status;

            // Yields once after the text is set, before the fatal panels are switched.
            yield return authorizingText.text;

            if (fatal)
            {
                // A fatal report stops the loading animation and shows the failure panel, while
                // the authorizing panel stays open.
                authorizationLoadingAnimation.SetActive(false, false);
                authorizationFailedPanel.SetActive(true, false);
            }
        }

        internal IEnumerator PerformPlatformPreparing([CanBeNull] Action<string> onBeforeInstanceExecution)
        {
            yield return Controller.Prepare();
            yield return PhotonLauncher.GetInstance().PrepareAfterPlatform();
            // onBeforeInstanceExecution is passed to the event runner unchanged and may be null.
            yield return SingletonSystemPreparing.ExecuteAllEvents("APPLY PLATFORM", reference => reference.AfterPlatform, onBeforeInstanceExecution);

            // Set only after all three steps finish; if one throws, it stays false.
            WasPlatformPreparingPerformed = true;
        }

        private void OnGameWasDisconnected()
        {
            // A Photon disconnect resets local status to UnAuthorized without calling the
            // controller's UnAuthorize.
            ClearAuthorizationState();
        }

        public static IPlatformController GetController()
        {
            var controller = GetInstance().Controller;

            if (controller == null)
            {
                // Throws rather than returning null when no controller has been assigned.
                throw new NullReferenceException("No IPlatformController is present.");
            }

            return controller;
        }
    }
}
