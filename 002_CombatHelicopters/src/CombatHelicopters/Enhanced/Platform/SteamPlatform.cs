/*
 * Runs the platform layer on Steam: friends, achievements and RPC subsystems, login, user name,
 * language and avatars. The constructor creates the subsystems, and PrepareCritical stores the
 * platform base and registers the auth ticket callback; both must happen before Authorize, which
 * depends on that callback. Authorize waits up to 10 seconds for SteamManager to initialize, then
 * requests a session ticket into a byte buffer and waits up to 10 more seconds. Steam answers
 * through OnSteamAuthTicketResponse, which hex-encodes the ticket, passes a certificate to the
 * stored callback, and sets the flag that ends the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.WorldCommon.Steamworks;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace CombatHelicopters.Enhanced.Platform
{
    public sealed class SteamPlatform : IPlatformController
    {
        public const int GameIdentity = 433530;

        /// <summary>
        /// Kept so Destroy can dispose the registration; while alive it routes ticket responses to
        /// OnSteamAuthTicketResponse.
        /// </summary>
        private Callback<GetAuthSessionTicketResponse_t> _steamAuthTicketResponse;

        /// <summary>
        /// Caller's callback, kept between Authorize and the Steam response; it is cleared on
        /// timeout so a late response invokes nothing.
        /// </summary>
        private Action<EnhancedAuthorizationRespond, EnhancedAuthorizationCertificate> _authorizationRespond;

        /// <summary>
        /// Buffer that GetAuthSessionTicket fills; only the first _steamAuthKeyLength bytes hold
        /// the ticket.
        /// </summary>
        private byte[] _steamAuthKey;

        private uint _steamAuthKeyLength;

        /// <summary>
        /// Polled by Authorize and set by the response handler.
        /// </summary>
        private bool _isSteamResponseReceived;

        /// <summary>
        /// Handle from the ticket response; UnAuthorize cancels it unless it is still default.
        /// </summary>
        private HAuthTicket _steamAuthTicket;

        private EnhancedPlatform _platformBase;

        public string BackendName
        {
            get
            {
                return "Steam";
            }
        }

        IPlatformFriendsResolver IPlatformController.FriendsResolver =>
            _friendsResolver;

        IPlatformAchievementsResolver IPlatformController.AchievementsResolver =>
            _achievementsResolver;

        IPlatformRPCResolver IPlatformController.RPCResolver =>
            _rpcResolver;

        private readonly List<IPlatformSubSystem> _subSystems = new();

        private readonly IPlatformFriendsResolver    _friendsResolver;
        private readonly IPlatformAchievementsResolver _achievementsResolver;
        private readonly IPlatformRPCResolver        _rpcResolver;

        internal SteamPlatform()
        {
            var friends = new SteamFriends();
            
            _friendsResolver = AddSubSystem(friends);

            var achievements = new SteamAchievements();
            
            _achievementsResolver = AddSubSystem(achievements);

            var rpc = new SteamRPC();
            
            _rpcResolver = AddSubSystem(rpc);
        }

        [NotNull]
        private TSystem AddSubSystem<TSystem>([NotNull] in TSystem instance) where TSystem : IPlatformSubSystem
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            
            _subSystems.Add(instance);

            instance.OnCreate();
            
            return instance;
        }

        IEnumerator IPlatformController.PrepareCritical(EnhancedPlatform platformBase)
        {
            _platformBase = platformBase;

            _steamAuthTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnSteamAuthTicketResponse);

            yield return new WaitForEndOfFrame();
        }

        IEnumerator IPlatformController.Prepare()
        {
            // The result of the promo grant is discarded.
            SteamInventory.GrantPromoItems(out _);

            yield return new WaitForEndOfFrame();
        }

        void IPlatformController.Destroy()
        {
            for (var index = 0; index < _subSystems.Count; index++)
            {
                _subSystems[index].OnDestroy();
            }

            _steamAuthTicketResponse?.Dispose();
            _authorizationRespond = null;
        }

        IEnumerator IPlatformController.Authorize(Action<EnhancedAuthorizationRespond, EnhancedAuthorizationCertificate> onRespond)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("[STEAM] Will wait for steam to initialize.");
            }

            var timeStart = DateTime.Now;

            // Leaves the loop on success, on failure, or once 10 seconds pass; waiting per frame
            // keeps the coroutine from blocking the game.
            while ((!SteamManager.Initialized && !SteamManager.InitializationFailed) && (DateTime.Now - timeStart).TotalSeconds < 10)
            {
                yield return new WaitForEndOfFrame();
            }

            // A timeout is judged from elapsed time, so it is reported whenever 10 or more seconds
            // have passed, whatever Steam's state.
            var wasFixedTimeout = (DateTime.Now - timeStart).TotalSeconds >= 10;

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"[STEAM] Enough of wait. Is steam initialized? {SteamManager.Initialized}, " +
                          $"Was it internal fail? {SteamManager.InitializationFailed}, " +
                          $"wasFixedTimeout={wasFixedTimeout}");
            }

            if (wasFixedTimeout)
            {
                onRespond(EnhancedAuthorizationRespond.BackendInitializationFailed, default);
                yield break;
            }

            if (SteamManager.InitializationFailed)
            {
                onRespond(EnhancedAuthorizationRespond.BackendInitializationFailed, default);
                yield break;
            }

            _isSteamResponseReceived = false;
            // Fresh buffer for each attempt; the response handler reads it through
            // _steamAuthKeyLength.
            _steamAuthKey = new byte[1024];
            
            _authorizationRespond = onRespond;

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("[STEAM] Will request and wait for session authorization ticket.");
            }

            if (SteamManager.Initialized)
            {
                // Writes the ticket and its length at once, but the ticket counts as valid only
                // when the callback registered in PrepareCritical fires.
                SteamUser.GetAuthSessionTicket(_steamAuthKey, _steamAuthKey.Length, out _steamAuthKeyLength);
            }
            else
            {
                EnhancedEntry.CatchUnexpectedAndQuit("FAILED TO AUTHORIZE WITH STEAM. STEAM IS NOT INITIALIZED.");
                yield break;
            }

            timeStart = DateTime.Now;

            // On success this method itself never calls onRespond; the response handler does.
            while (!_isSteamResponseReceived && (DateTime.Now - timeStart).TotalSeconds < 10)
            {
                yield return new WaitForEndOfFrame();
            }

            wasFixedTimeout = (DateTime.Now - timeStart).TotalSeconds >= 10;

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"[STEAM] ok. wasFixedTimeout={wasFixedTimeout}");
            }

            if (wasFixedTimeout)
            {
                // Cleared before reporting so a response that arrives late cannot report Success
                // after this failure.
                _authorizationRespond = null;

                onRespond(EnhancedAuthorizationRespond.BackendInitializationFailed, default);
            }
        }

        IEnumerator IPlatformController.EnteringOffline()
        {
            yield return null;
        }

        void IPlatformController.UnAuthorize()
        {
            if (_platformBase.IsOffline)
                return;

            if (SteamManager.Initialized)
            {
                // A default handle means no ticket response arrived, so there is nothing to
                // cancel.
                if (!_steamAuthTicket.Equals(default))
                {
                    SteamUser.CancelAuthTicket(_steamAuthTicket);
                }
            }
        }

        string IPlatformController.GetUserName()
        {
            if (_platformBase.IsOffline)
                return "OfflinePilot";

            return Steamworks.SteamFriends.GetPersonaName();
        }

        string IPlatformController.GetUserID()
        {
            return SteamUser.GetSteamID().ToString();
        }

        string IPlatformController.GetLanguage()
        {
            if (SteamManager.Initialized)
            {
                var currentLanguage = SteamApps.GetCurrentGameLanguage();

                var setLanguage = EnhancedSettings.SettingsWorker.GetString("Localization.SteamLanguage", "english");

                // Stored languages change only when Steam's language differs from the one last
                // seen, so a language chosen in game survives until Steam's changes. Example:
                // stored "english" with Steam on "german" sets both keys to "german".
                if (!currentLanguage.Equals(setLanguage))
                {
                    EnhancedSettings.SettingsWorker.SetString("Localization.SteamLanguage", currentLanguage);
                    EnhancedSettings.SettingsWorker.SetString("Localization.CurrentLanguage", currentLanguage);
                }
            }

            return EnhancedSettings.SettingsWorker.GetString("Localization.CurrentLanguage", "english");
        }

        bool IPlatformController.GetUserAvatar(in string identity, out Texture2D avatarTexture)
        {
            // The identity must be a decimal ulong string, otherwise the parse throws; the texture
            // is flipped only on success.
            var result = SteamFriends.ResolveSteamAvatarTexture(SteamPlatformHelper.GetSteamID(identity), out avatarTexture);
            
            if (result)
            {
                avatarTexture = SteamFriends.FlipTexture(avatarTexture);
            }

            return result;
        }

        private void OnSteamAuthTicketResponse(GetAuthSessionTicketResponse_t response)
        {
            try
            {
                // This exception is caught below and handled like any other failure in the
                // handler.
                if (_platformBase.IsAuthorizedOrOffline)
                {
                    // ReSharper disable once NotResolvedInText
                    throw new InvalidOperationException("OnSteamAuthTickedResponse received while local client is already authorized.");
                }

                if (_steamAuthKey == null)
                {
                    EnhancedEntry.CatchUnexpectedAndQuit("Auth ticket response received but _steamAuthKey is not set to an instance of object.");
                    // Returning here skips setting _isSteamResponseReceived, so Authorize waits
                    // until its timeout.
                    return;
                }

                _steamAuthTicket = response.m_hAuthTicket;

                // Copies only the bytes Steam reported, excluding the unused tail of the 1024-byte
                // buffer.
                var keyCopy = new byte[_steamAuthKeyLength];
                
                Array.Copy(_steamAuthKey, keyCopy, _steamAuthKeyLength);

                var hexKeyBuilder = new System.Text.StringBuilder(keyCopy.Length * 2);

                for (int i = 0; i < keyCopy.Length; i++)
                {
                    var byteValue = keyCopy[i];

                    // x2 means 2 digit lowercase hexadecimal
                    hexKeyBuilder.AppendFormat("{0:x2}", byteValue);
                }

                // The hex string is twice the ticket length; for example, bytes 0x0A and 0xFF
                // become "0aff".
                var processedKey = hexKeyBuilder.ToString();

                if (GameSettings.DebugModeBool)
                {
                    Debug.Log($"processedKey to string ticket length={processedKey.Length}");
                }
                
                _authorizationRespond?.Invoke(EnhancedAuthorizationRespond.Success, 
                    PlatformControllerHelper.CreateNewCertificate(this, processedKey, SteamUser.GetSteamID().ToString()));
            }
            catch (Exception ex)
            {
                EnhancedEntry.CatchUnexpectedAndQuit(ex);
            }

            // Set after the try/catch so Authorize stops waiting even when the handler threw.
            _isSteamResponseReceived = true;

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("[STEAM] Respond to requested session authorization received.");
            }
        }
    }
}
