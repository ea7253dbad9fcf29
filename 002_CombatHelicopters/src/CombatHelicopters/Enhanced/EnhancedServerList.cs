/*
 * Downloads the server list as JSON over HTTP and answers name-to-address lookups from it. The
 * download starts during the before-Photon preparing stage without being waited on, and
 * RefreshServerList can restart it while no download is running. IsDownloading, IsDownloaded and
 * IsFailed report progress: a failed download is retried once after one second before IsFailed is
 * set.
 */
using System;
using System.Collections;
using CombatHelicopters.Enhanced.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace CombatHelicopters.Enhanced {
    public sealed class EnhancedServerList : SystemSingleton<EnhancedServerList> {
        private const string ServersUrl = "http://media.gamehost.example/heliborne/enhanced_tests/servers.json";

        public bool IsDownloading      {get; private set;}
        public bool IsDownloaded       {get; private set;}
        public bool IsFailed           {get; private set;}
        public EnhancedServerListCollection Collection {get; private set;}

        /// <summary>
        /// With Attempts = 1 and _attempts starting at 0, the first failure retries and the second
        /// sets IsFailed, so at most two requests are made. _attempts is never reset, so a later
        /// failed refresh sets IsFailed at once.
        /// </summary>
        public const int Attempts = 1;

        private int _attempts;
        private Coroutine _routine;

        protected override IEnumerator OnPrepareBeforePhoton() {
            if (_routine != null)
                StopCoroutine(_routine);

            _routine = StartCoroutine(DownloadServerList());

            // Yields for one frame only; the download keeps running on its own coroutine after
            // this stage returns.
            yield return null;
        }

        [Pure] public bool GetServer([NotNull] string serverName, out string serverAddress) {
            if (serverName == null)
                throw new ArgumentNullException(nameof(serverName));

            serverAddress = null;

            // A linear search by exact, case-sensitive name, where the first match wins. No match
            // returns false with a null address.
            if (Collection.Servers != null) {
                foreach (var entry in Collection.Servers) {
                    if (entry.Name != serverName)
                        continue;

                    serverAddress = entry.Address;
                    return true;
                }
            }

            return false;
        }

        public void RefreshServerList() {
            if (IsDownloading)
                return;

            if (_routine != null)
                StopCoroutine(_routine);

            _routine = StartCoroutine(DownloadServerList());
        }

        private IEnumerator DownloadServerList() {
            IsDownloading = true;
            IsDownloaded  = false;
            IsFailed      = false;

            var webRequest = UnityWebRequest.Get(ServersUrl);

            yield return webRequest.SendWebRequest();

            if (string.IsNullOrEmpty(webRequest.error)) {
                if (!string.IsNullOrEmpty(webRequest.downloadHandler.text)) {
                    // A deserialization error is logged and leaves collection at its default,
                    // which then fails the emptiness check below.
                    var collection = default(EnhancedServerListCollection);

                    try {
                        collection = JsonConvert.DeserializeObject<EnhancedServerListCollection>(webRequest.downloadHandler.text);
                    } catch (Exception e) {
                        Debug.LogError("An unexcepted error has been thrown while deserializing server json data. " + e.Message, this);
                    }

                    yield return collection;

                    Collection = collection;

                    if (Collection.Equals(null) || Collection.Servers == null || Collection.Servers.Count == 0)
                        Debug.LogError($"We received server collection but server list was empty or not initialized.");
                    else
                        IsDownloaded = true;
                } else
                    Debug.LogErrorFormat("EnhancedServerList.DownloadServerList ({0}) error: {1}", ServersUrl, "DownloadHandler returned null or empty text data.");
            } else
                Debug.LogErrorFormat("EnhancedServerList.DownloadServerList ({0}) error: {1}", ServersUrl, webRequest.error);

            // Only a non-empty list counts as success; every other outcome falls through to the
            // retry logic.
            if (IsDownloaded) {
                IsDownloading = false;
                _routine      = null;
                yield break;
            }

            if (_attempts >= Attempts) {
                IsFailed        = true;
                IsDownloading   = false;
                _routine           = null;
            } else {
                _attempts++;
                yield return new WaitForSeconds(1f);
                // The retry runs as a new coroutine and replaces _routine, so RefreshServerList
                // and OnPrepareBeforePhoton can still stop it.
                _routine = StartCoroutine(DownloadServerList());
            }
        }
    }
}
