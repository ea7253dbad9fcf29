/*
 * Publishes the local player's game status to Steam as rich-presence keys and reads the same keys
 * back for friends. It turns invites, overlay join requests and connect secrets into a Photon join
 * or server switch. Each update stores the last server, state and battle in static fields, which
 * feed both the connect secret and the data written on a private Steam lobby. Inviting a friend
 * queues their Steam ID and creates that lobby if none exists. When Steam reports the lobby as
 * entered, the stored values are written to it and the queued invites are sent. On the invited
 * side, the lobby data is requested, and the reply carries server, state and battle into
 * OnSteamLobbyDetailsArrived.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Steamworks;
using ExitGames.Client.Photon.LoadBalancing;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
	public sealed class SteamRPC : IPlatformRPCResolver
	{
		/// <summary>
		/// An incoming lobby invite is only logged when its game ID equals this constant; any other
		/// invite is ignored.
		/// </summary>
		private const ulong SteamAppId = 0UL;

		/// <summary>
		/// Callback handles are kept in fields so OnDestroy can dispose them and stop Steam from
		/// calling back into this instance.
		/// </summary>
		private Callback<LobbyEnter_t> _steamLobbyEnterCallback;
		private Callback<LobbyDataUpdate_t> _steamLobbyDataUpdate;
		private Callback<GameLobbyJoinRequested_t> _steamLobbyJoinRequested;
		private Callback<LobbyInvite_t> _steamLobbyInvited;
		private Callback<GameRichPresenceJoinRequested_t> _steamConnectRequested;
		
		/// <summary>
		/// Last values sent to rich presence, shared statically: SteamFriends reads LastBattle, and
		/// these three feed both the connect secret and the lobby data.
		/// </summary>
		public static string LastServer = "";
		public static string LastState = "";
		public static string LastBattle = "";

		void IPlatformSubSystem.OnCreate()
		{
			_steamLobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnSteamLobbyEnter);
			_steamLobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnSteamLobbyDataUpdate);
			_steamLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnSteamLobbyJoinRequested);
			_steamLobbyInvited = Callback<LobbyInvite_t>.Create(OnSteamLobbyInvite);
			_steamConnectRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnSteamRPCJoinRequested);
		}

		/// <summary>
		/// The lobby is left before the callbacks are disposed, so Steam sees the player leave.
		/// </summary>
		void IPlatformSubSystem.OnDestroy()
		{
			if (_hasLobby)
				LeaveSteamLobby();
			
			_steamLobbyEnterCallback?.Dispose();
			_steamLobbyDataUpdate?.Dispose();
			_steamLobbyJoinRequested?.Dispose();
			_steamLobbyInvited?.Dispose();
			_steamConnectRequested?.Dispose();
		}

		/// <summary>
		/// Invites are not sent here directly. The friend is queued, and they go out either right
		/// away when a lobby already exists, or from OnSteamLobbyEnter once the new lobby is
		/// created.
		/// </summary>
		void IPlatformRPCResolver.SendInviteToFriend(in IPlatformFriend friend)
		{
			CSteamID steamifiedFriend = SteamPlatformHelper.GetSteamIDFromFriend(friend);
			FriendsToInvite.Add(steamifiedFriend);
			
			PrepareSteamLobby();
		}

		/// <summary>
		/// Joins using the friend's published rich presence (server, state, battle) rather than a
		/// Steam lobby; a friend with no h_server is skipped.
		/// </summary>
		void IPlatformRPCResolver.RequestJoinToPlayer([NotNull] in IPlatformFriend friend)
		{
			if (friend == null)
				throw new ArgumentNullException(nameof(friend));
			
			//Check if we can actually do so
			string server = GetFriendServer(friend.Identity);
			if (string.IsNullOrEmpty(server))
			{
				Debug.LogFormat($"JoinFriendRequested for {friend} cannot proceed, no server info");
				return;
			}

			string state = GetFriendState(friend.Identity);
			OnSteamLobbyDetailsArrived(server, state, GetFriendBattle(friend.Identity));
		}
		
		/// <summary>
		/// Returns an empty string when LastServer or LastState is empty, since BuildConnectString
		/// refuses to encode without both.
		/// </summary>
		public string ResolveConnectSecret()
		{
			if (SteamRPCHelper.BuildConnectString(LastServer, LastState, LastBattle, out var result))
				return result;

			Debug.LogError($"SteamRichPresence failed to build connect secret!");

			return string.Empty;
		}

		void IPlatformRPCResolver.ConnectViaIdentity(in string lobbyIdentity)
		{
			var lobby = SteamPlatformHelper.GetSteamID(lobbyIdentity);
			ExternalRequestToJoinSteamLobby(lobby);
		}

		/// <summary>
		/// The join is asynchronous: the callback is stored and only runs when
		/// OnSteamLobbyDataUpdate reports success for this lobby.
		/// </summary>
		private void ExternalRequestToJoinSteamLobby(CSteamID lobby)
		{
			var callback = new CallbackWithLobbyDetails(OnSteamLobbyDetailsArrived);
			FindInfoAboutLobby(lobby, callback);
		}

		public void ConnectViaSecret(in string secret)
		{
			Debug.Log($"ConnectViaSecret, secretCode = {secret}");
			if (SteamRPCHelper.DecodeConnectSecret(in secret, out var server, out var state, out var battle))
			{
				OnSteamLobbyDetailsArrived(server, state, battle);
			}
			else
			{
				Debug.LogError($"ConnectViaSecret failed to decode secret");
			}
		}

		/// <summary>
		/// If we are in the Photon lobby of the same master server, the game is joined directly. If
		/// we are not on a game server, a coroutine reconnects to the target server and then joins.
		/// If we are already connected to a game server, the request is dropped.
		/// </summary>
		private void OnSteamLobbyDetailsArrived(string server, string state, string battle)
		{
			Debug.LogFormat($"OnSteamLobbyDetailsArrived: {server}, {state}, {battle}");

			if (PhotonLauncher.GetInstance().MasterName == server && PhotonLauncher.Starter.GetState() == ClientState.JoinedLobby)
			{
				PhotonLauncher.ExternalJoinGame(state, battle);
			}
			else if (PhotonLauncher.Starter.GetState() != ClientState.ConnectedToGameserver)
			{
				var launcher = PhotonLauncher.GetInstance();
				launcher.StartCoroutine(launcher.ReconnectToAnotherServerAndJoinGame(server, state, battle));
			}
			else
			{
				Debug.LogFormat($"OnSteamLobbyDetailsArrived: not proceeding, because we are in the ongoing game");
			}
		}

		/// <summary>
		/// Steam IDs waiting for an invite; cleared by SendInvitesToSelectedFriends once a lobby
		/// exists.
		/// </summary>
		private static readonly List<CSteamID> FriendsToInvite = new List<CSteamID>();

		/// <summary>
		/// Like the other Update methods, this does nothing if Steam is not initialized, so the
		/// static Last values also stay unchanged.
		/// </summary>
		void IPlatformRPCResolver.UpdateServer(in string masterName)
		{
			if (!SteamManager.Initialized)
				return;
			Debug.Log($"Changing LastServer to {masterName}");
			LastServer = masterName;
			Steamworks.SteamFriends.SetRichPresence("h_server", masterName);
		}

		void IPlatformRPCResolver.UpdateBattle(in string battleName)
		{
			if (!SteamManager.Initialized)
				return;
			LastBattle = battleName;
			Steamworks.SteamFriends.SetRichPresence("h_battle", battleName);
		}

		/// <summary>
		/// Besides storing the raw state under h_state, this maps it to a steam_display token for
		/// the Steam client and refreshes the connect key; unknown states show as idling.
		/// </summary>
		void IPlatformRPCResolver.UpdateState(in string stateValue)
		{
			if (!SteamManager.Initialized)
				return;

			LastState = stateValue;
			Steamworks.SteamFriends.SetRichPresence("h_state", stateValue);
			switch (stateValue)
			{
				case "hangar":
					Steamworks.SteamFriends.SetRichPresence("steam_display", "#InHangar");
					break;
				case "lobby":
					Steamworks.SteamFriends.SetRichPresence("steam_display", "#InPregame");
					break;
				case "pvp":
				case "pve":
				case "campaign":
					Steamworks.SteamFriends.SetRichPresence("steam_display","#Flying");
					break;
				default:
					Steamworks.SteamFriends.SetRichPresence("steam_display", "#Idling");
					break;
			}

			//Enables "Join game" button from the steam overlay
			if (!String.IsNullOrEmpty(LastServer) && (LastState == "pve" || LastState == "pvp" || LastState == "lobby"))
			{
				// The connect key is set only for lobby, pvp and pve states on a known server,
				// which is what lets the Steam overlay offer a join.
				var connectSecret = ResolveConnectSecret();
				if (!String.IsNullOrEmpty(connectSecret))
				{
					// The "+connect" prefix added here is stripped again in
					// OnSteamRPCJoinRequested before the secret is decoded.
					Steamworks.SteamFriends.SetRichPresence("connect", "+connect" + connectSecret);
				}
				else
				{
					//This should not happen in case of normal operation, still we need to clear last state
					Steamworks.SteamFriends.SetRichPresence("connect", String.Empty);
				}
			}
			else
			{
				//We're not connected to a specific server yet, do not show this option
				Steamworks.SteamFriends.SetRichPresence("connect", String.Empty);
			}
		}

		void IPlatformRPCResolver.UpdateHelicopter(in string helicopterModelName, in int armamentNum)
		{
			if (!SteamManager.Initialized)
				return;
			
			Steamworks.SteamFriends.SetRichPresence("h_hname", helicopterModelName);
			Steamworks.SteamFriends.SetRichPresence("h_harm", "" + armamentNum);
			// The display name is looked up in English with armament 0, so h_hneat ignores the
			// stored armament number, while h_harm keeps it.
			var helicopterName = Localization.GetFromLanguage("english", GameData.GetHelicopterNameCode(helicopterModelName, 0));
			
			Steamworks.SteamFriends.SetRichPresence("h_hneat", helicopterName);
		}

		void IPlatformRPCResolver.UpdateMap(in string mapName)
		{
			if (!SteamManager.Initialized)
				return;
			
			Steamworks.SteamFriends.SetRichPresence("h_mapname", mapName);
		}

		void IPlatformRPCResolver.ConnectViaSecret(in string secret)
		{
			ConnectViaSecret(secret);
		}

		/// <summary>
		/// Pending lookup state: only one lobby-data request is tracked at a time, and a new
		/// request overwrites the previous callback and target.
		/// </summary>
		private static CallbackWithLobbyDetails _reportLobbyDataBack;
		private static bool _hasLobby;
		private static CSteamID _currentLobby;
		private static CSteamID _requestedLobby;

		/// <summary>
		/// These getters read a friend's rich-presence key, and callers treat an empty result as
		/// the friend having published nothing.
		/// </summary>
		public string GetFriendServer(in string friendIdentity)
		{
			return Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_server");
		}

		public string GetFriendState(in string friendIdentity)
		{
			return Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_state");
		}

		public string GetFriendHelicopterName(in string friendIdentity)
		{
			return Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_hname");
		}

		public int GetFriendHelicopterArmament(in string friendIdentity)
		{
			// A missing or non-numeric value leaves the TryParse result at 0.
			int.TryParse(Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_harm"), out var armament);
			return armament;
		}

		public string GetFriendMapName(in string friendIdentity)
		{
			return Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_mapname");
		}

		public string GetFriendBattle(in string friendIdentity)
		{
			return Steamworks.SteamFriends.GetFriendRichPresence(SteamPlatformHelper.GetSteamID(friendIdentity), "h_battle");
		}

		/// <summary>
		/// Fires after CreateLobby succeeds; the stored server, state and battle are written to the
		/// lobby before the queued invites go out, so invitees read current data.
		/// </summary>
		private void OnSteamLobbyEnter(LobbyEnter_t data)
		{
			Debug.Log($"OnSteamLobbyEnter to {data.m_ulSteamIDLobby}");
			_currentLobby = SteamPlatformHelper.GetSteamID(data.m_ulSteamIDLobby);
			_hasLobby = true;
			
			AdjustSteamLobbyData();
			SendInvitesToSelectedFriends();
		}

		/// <summary>
		/// Steam sends this for any lobby whose data changes, so the lobby ID check keeps unrelated
		/// updates from triggering a join.
		/// </summary>
		private void OnSteamLobbyDataUpdate(LobbyDataUpdate_t data)
		{
			var lobbyId = SteamPlatformHelper.GetSteamID(data.m_ulSteamIDLobby);
			var server = SteamMatchmaking.GetLobbyData(lobbyId, "h_server");
			var state = SteamMatchmaking.GetLobbyData(lobbyId, "h_state");
			var battle = SteamMatchmaking.GetLobbyData(lobbyId, "h_battle");
			Debug.Log($"OnSteamLobbyDataUpdate of {data.m_ulSteamIDLobby}, " +
					  $"success={data.m_bSuccess}, " +
					  "server="+server+", state="+state+", battle="+battle);
			// Only the update for the lobby we asked about calls the stored callback, and only
			// once. A failed lookup drops the callback without calling it.
			if (_reportLobbyDataBack == null || lobbyId != _requestedLobby)
				return;
			var callback = _reportLobbyDataBack;
			_reportLobbyDataBack = null;
			if (data.m_bSuccess != 0)
				callback.Invoke(server, state, battle);
		}

		/// <summary>
		/// Raised when the player accepts a lobby invite through Steam; the lobby's data is looked
		/// up before any join.
		/// </summary>
		private void OnSteamLobbyJoinRequested(GameLobbyJoinRequested_t data)
		{
			Debug.LogFormat($"OnSteamLobbyJoinRequested from {data.m_steamIDFriend} to {data.m_steamIDLobby} ");

			ExternalRequestToJoinSteamLobby(data.m_steamIDLobby);
		}

		private void OnSteamLobbyInvite(LobbyInvite_t data)
		{
			if (data.m_ulGameID != SteamAppId)
				return; //Not our invite

			Debug.LogFormat($"OnSteamLobbyInvited from {data.m_ulSteamIDUser} to {data.m_ulSteamIDLobby} ");
		}

		/// <summary>
		/// The connect string carries the "+connect" prefix set in UpdateState, which is removed to
		/// recover the Base64 secret.
		/// </summary>
		private void OnSteamRPCJoinRequested(GameRichPresenceJoinRequested_t data)
		{
			Debug.LogFormat($"OnSteamRPCJoinRequested from {data.m_steamIDFriend} connect={data.m_rgchConnect} ");
			var secret = data.m_rgchConnect.Substring("+connect".Length);
			ConnectViaSecret(secret);
		}

		/// <summary>
		/// If the request cannot be sent, the callback stays stored but no update arrives for it
		/// until another request replaces it.
		/// </summary>
		private static void FindInfoAboutLobby(in CSteamID lobbySteam, in CallbackWithLobbyDetails callback = null)
		{
			_reportLobbyDataBack = callback;
			_requestedLobby = lobbySteam;
			if (SteamMatchmaking.RequestLobbyData(lobbySteam))
				return;
			Debug.Log($"FindInfoAboutLobby failed for {lobbySteam}");
		}

		/// <summary>
		/// Each of the three keys is written separately, so one failure is logged and the others
		/// are still tried.
		/// </summary>
		private static void AdjustSteamLobbyData()
		{
			if (!_hasLobby)
			{
				Debug.Log($"AdjustSteamLobbyData can't work. We currently do not have a lobby.");
				return;
			}

			if (SteamMatchmaking.SetLobbyData(_currentLobby, "h_server", LastServer))
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) set h_server={LastServer}");
			}
			else
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) failed to set h_server");
			}

			if (SteamMatchmaking.SetLobbyData(_currentLobby, "h_state", LastState))
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) set h_state={LastState}");
			}
			else
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) failed to set h_state");
			}

			if (SteamMatchmaking.SetLobbyData(_currentLobby, "h_battle", LastBattle))
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) set h_battle={LastBattle}");
			}
			else
			{
				Debug.Log($"AdjustSteamLobbyData({_currentLobby}) failed to set h_battle");
			}
		}

		private static void SendInvitesToSelectedFriends()
		{
			if (!_hasLobby)
			{
				Debug.Log($"InviteAllFriendsToOurLobby cant do, no lobby");
				return;
			}

			if (FriendsToInvite.Count <= 0)
			{
				return;
			}

			// RemoveAll calls the lambda once per queued friend, sending an invite and removing
			// every entry; its return value is the number sent.
			var totalSent = FriendsToInvite.RemoveAll((friend) =>
			{
				SteamMatchmaking.InviteUserToLobby(_currentLobby, friend);
				return true;
			});

			Debug.Log($"Sent invites to {totalSent}");
		}

		/// <summary>
		/// Creates a private lobby with room for two members; the invites wait for
		/// OnSteamLobbyEnter. An existing lobby is refreshed and used right away.
		/// </summary>
		private static void PrepareSteamLobby()
		{
			if (!_hasLobby)
			{
				SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 2);
			}
			else
			{
				AdjustSteamLobbyData();
				SendInvitesToSelectedFriends();
			}
		}

		/// <summary>
		/// Clears _hasLobby so the next invite creates a fresh lobby; _currentLobby keeps its old
		/// value but is not used while the flag is false.
		/// </summary>
		private static void LeaveSteamLobby()
		{
			if (_hasLobby)
			{
				SteamMatchmaking.LeaveLobby(_currentLobby);
				_hasLobby = false;
				Debug.Log($"LeaveSteamLobby, left steam lobby");
			}
			else
			{
				Debug.Log($"LeaveSteamLobby, there was no lobby");
			}
		}
	}
}
