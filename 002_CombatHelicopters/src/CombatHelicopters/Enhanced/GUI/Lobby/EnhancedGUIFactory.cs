/*
 * Controls the lobby factory screen. On awake it subscribes to root navigation selections and to
 * master status changes, and starts with the offline notice hidden and the content shown.
 * Selecting the "factory" item resets and shows the main background, expands the social panel
 * after half a second, and returns the aerodrome camera to its default view. Offline handling
 * swaps the notice and the content. It is checked on reinitialization and on every status change
 * except IsStarting.
 */
using System.Collections;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Common.UI;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;

#pragma warning disable IDE1006
// ReSharper disable once InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIFactory : SystemSingleton<EnhancedGUIFactory>
	{
		public UIFadeAnimation offlineModeInfo;

		public UIFadeAnimation rootContentPanel;

		protected override void OnAwake()
		{
			base.OnAwake();

			EnhancedGUILobby.GetInstance().rootNavigation.OnItemSelected += OnRootNavigationChanged;
			EnhancedMaster.OnMasterStatusChanged += OnMasterStatusChanged;

			// Initialization

			offlineModeInfo.SetActive(false, true);

			rootContentPanel.SetActive(true, true);
		}

		/// <summary>
		/// Reads Instance and checks it for null rather than calling GetInstance, so teardown still
		/// works if the lobby is already gone.
		/// </summary>
		protected override void OnSingletonDestroyed()
		{
			base.OnSingletonDestroyed();

			EnhancedMaster.OnMasterStatusChanged -= OnMasterStatusChanged;

			if (EnhancedGUILobby.Instance != null)
			{
				EnhancedGUILobby.Instance.rootNavigation.OnItemSelected -= OnRootNavigationChanged;
			}
		}

		private void OnRootNavigationChanged(EnhancedUINavigationItem item)
		{
			// Matches the navigation item's name exactly; other items are ignored here.
			if (item.Name == "factory")
			{
				// Inform that we need to show main background
				EnhancedGUILobby.GetInstance().ShowMainBackground();
				EnhancedGUILobby.GetInstance().ResetMainBackgroundSprite();

				// The half-second delay lets the slide start after the screen switch; reselecting
				// while already expanded does nothing.
				EnhancedGUIExpandBySocial.GetInstance().Expand(activeState: true, delay: 0.5f);

				EnhancedAerodromeCamera.GetInstance().SwitchToDefault(true);
			}
		}

		protected override IEnumerator OnReinitializeFirstPhase()
		{
			AdjustOfflineMode();

			yield return null;
		}

		private void OnMasterStatusChanged(EnhancedMasterStatus status)
		{
			// Ignore starting for now, but something that could make the GUI blink
			if (status == EnhancedMasterStatus.IsStarting)
			{
				return;
			}

			AdjustOfflineMode();
		}

		private void AdjustOfflineMode()
		{
			// Only IsOffline counts as offline; any other status that reaches here shows the
			// content panel.
			bool isOfflineMode = EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline;

			offlineModeInfo.SetActive(isOfflineMode);
			rootContentPanel.SetActive(!isOfflineMode);

			if (GameSettings.DebugModeBool)
			{
				Debug.Log($"EnhancedGUIFactory.AdjustOfflineMode() isOfflineMode={isOfflineMode}");
			}
		}
	}
}
