/*
 * Puts a confirmation panel in front of requests to open external URLs before they go to the
 * system browser. TryToAskToOpenURL adds each distinct URL to a static queue and shows the panel.
 * With no singleton instance it opens the URL at once. The Continue handler wired in OnAwake hides
 * the panel, opens the queued URLs in order and empties the queue.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Data;
using JetBrains.Annotations;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Open external URL
    /// </summary>
    public sealed class EnhancedGUIOpenExternalURL : JEMSingletonBehaviour<EnhancedGUIOpenExternalURL>
    {
        #region Cache

        /// <summary>
        /// Open queue URLs
        /// </summary>
        private static List<string> OpenQueue { get; } = new List<string>();

        #endregion

        #region Scene Inspector

        /// <summary>
        /// Main panel
        /// </summary>
        public UIFadeAnimation panel;

        /// <summary>
        /// Continue button
        /// </summary>
        public Button buttonContinue;

        /// <summary>
        /// Cancel button
        /// </summary>
        public Button buttonCancel;

        #endregion

        /// <inheritdoc />
        protected override void OnAwake()
        {
            buttonContinue.onClick.AddListener(() =>
            {
                panel.SetActive(false);

                // One try wraps the whole loop, so an exception from one URL skips the URLs after
                // it.
                try
                {
                    for (var i = 0; i < OpenQueue.Count; i++)
                    {
                        var openURL = OpenQueue[i];
                        Application.OpenURL(openURL);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }

                // The queue is emptied even after an exception, so skipped URLs are dropped.
                OpenQueue.Clear();
            });

            // Cancel leaves the queue intact, so these URLs still open on a later Continue.
            buttonCancel.onClick.AddListener(() => { panel.SetActive(false); });
        }

        /// <summary>
        /// Try to show ask to open URL
        /// </summary>
        /// <param name="url">Target URL</param>
        public static void TryToAskToOpenURL([NotNull] string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));

            // Send to browser
            if (Instance == null)
            {
                // With no panel instance to confirm through, the URL is opened immediately and
                // never queued.
                Application.OpenURL(url);
                return;
            }

            // Bind URL
            if (!OpenQueue.Contains(url))
                OpenQueue.Add(url);

            Instance.panel.SetActive(true);
        }
    }
}
