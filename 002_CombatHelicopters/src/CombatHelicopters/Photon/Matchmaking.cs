/*
 * Drives the client side of party matchmaking over Photon. Request methods (restore, create, join,
 * leave, queue, chat, ready response) send custom events through PhotonStarter. The
 * HandleMatchmaking* methods take server EventData, read values from ByteParameterCode keys and
 * update the properties and MatchmakingGUI. The static IsAwaitingForParty flag guards the three
 * party requests: it is set when one is sent and cleared by Reset or by
 * HandleMatchmakingReceiveParty. Reset runs on leaving, on a nonzero create or join error code and
 * on disconnect, while a successful ready end hands a PregameRoom to PhotonLauncher to load the
 * map and join.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Matchmaking;
using CombatHelicopters.Server;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.Events;
using UnityEngine;
using UnityEngine.Events;
using EventCaching = ExitGames.Client.Photon.LoadBalancing.EventCaching;

namespace CombatHelicopters.Photon
{
	public sealed class Matchmaking : JEMSingletonBehaviour<Matchmaking>
	{
		// Should tell when is the local player is the party owner.
		public bool IsPartyOwner { get; private set; }

		// Received SteamID64.
		public string PartyOwnerId { get; private set; }
		
		// Is the Leader is in game currently or not.
		public bool OwnerIsPresent { get; private set; }

		#region Properties
		
		/// <summary>
		/// Static, filled by HandleMatchmakingReadyBegin from the Map and Mode parameters of the
		/// ready begin event.
		/// </summary>
		public static string StartingGameMap { get; set; }
		public static string StartingGameMode { get; set; }

		/// <summary>
		/// Both hold 999999 until a server event overwrites them: HandleMatchmakingReadyCheck sets
		/// ReadyCheckTimeout in seconds, and HandleMatchmakingReadyBegin sets StartingGameTime.
		/// </summary>
		public static int ReadyCheckTimeout { get; set; } = 999999;
		public static int StartingGameTime { get; set; } = 999999;

		/// <summary>
		/// Static guard against sending a second party request before the first is answered; only
		/// this class can change it.
		/// </summary>
		public static bool IsAwaitingForParty { get; private set; }

		#endregion
		
		protected override void OnAwake()
		{
		}
		
		private void Start()
		{
			// A lost connection runs Reset, so the guard is cleared and the party resolution panel
			// comes back.
			PhotonLauncher.GameWasDisconnected.AddListener(OnDisconnectedFromLobby);
		}

		#region Party Handling

		public void TryRestoreParty()
		{
			// The flag stays set until Reset or HandleMatchmakingReceiveParty clears it, so
			// calling any of the three party requests again before the server answers throws here.
			if (IsAwaitingForParty) { throw new InvalidOperationException("Client is already awaiting other party."); }
			IsAwaitingForParty = true;
			
			// Unlike CreateParty and JoinParty, no panels are switched before this request goes
			// out.
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_TRY_RESTORE_PARTY);
		}
		
		public void CreateParty()
		{
			if (IsAwaitingForParty) { throw new InvalidOperationException("Client is already awaiting other party."); }
			IsAwaitingForParty = true;
			
			MatchmakingGUI.Instance.SetResolvePartyActive(false);
			MatchmakingGUI.Instance.SetPreparingLobbyActive(true);
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_CREATE_PARTY);
		}

		public void JoinParty(int partyId)
		{
			if (IsAwaitingForParty) { throw new InvalidOperationException("Client is already awaiting other party."); }
			IsAwaitingForParty = true;
			
			MatchmakingGUI.Instance.SetResolvePartyActive(false);
			MatchmakingGUI.Instance.SetPreparingLobbyActive(true);
			
			// The party id travels under the PartyIdentity key.
			Dictionary<byte, object> op = new Dictionary<byte, object>
			{
				{(byte) ByteParameterCode.PartyIdentity, partyId}
			};
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_JOIN_PARTY, op);
		}
		
		public void LeaveParty()
		{
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_LEAVE_PARTY);
			// Local state is reset at once, without waiting for the server;
			// HandleMatchmakingLeaveParty only logs.
			Reset();
		}
		
		public void EnterQueue()
		{
			// Only the party owner can put the party in the queue, and for other members the call
			// does nothing. ExitQueue has no such check.
			if (!IsPartyOwner) return;

			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_ENQUEUE);
		}

		public void ExitQueue()
		{
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_DEQUEUE);
		}

		public void SendPartyChatMessage(string message)
		{
			// Add nickname as prefix.
			String receivedName = JEMSingletonBehaviour<PhotonLauncher>.Instance.GetNickname();
			// For example, nickname Ace and message hi give "[Ace]: hi", which is the text party
			// members see in their chat.
			string fullMessage = "[" + receivedName + "]: " +  message;
			
			Dictionary<byte, object> op = new Dictionary<byte, object>
			{
				{(byte) ByteParameterCode.String, fullMessage}
			};
			// This is the only send in this class given a caching option, EventCaching.MergeCache.
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_SEND_PARTY_CHAT_MESSAGE, (byte) EventCaching.MergeCache, op);
		}

		public void SendReadyCheckResponse(bool accepted)
		{
			// The accepted flag is sent as a bool under the String key.
			Dictionary<byte, object> op = new Dictionary<byte, object>
			{
				{(byte) ByteParameterCode.String, accepted}
			};
			PhotonStarter.Ref.SendCustomEvent(MatchmakingEvents.CLIENT_READY_CHECK_RESPONSE, op);
		}

		/// <summary>
		/// Resets back to default state.
		/// </summary>
		private void Reset()
		{
			// The guard is cleared before the GUI check, so it is also reset when
			// MatchmakingGUI.Instance is null.
			IsAwaitingForParty = false;
			
			if (MatchmakingGUI.Instance == null) { return; }
			MatchmakingGUI.Instance.SetResolvePartyActive(true);
			MatchmakingGUI.Instance.SetPreparingLobbyActive(false);
			MatchmakingGUI.Instance.SetPartyLobbyActive(false);
			MatchmakingGUI.Instance.SetStartingGameActive(false);
		}

		#endregion
		
		internal void HandleMatchmakingCreateParty(EventData eventData)
		{
			// Take action depending on the keys we receive.
			byte errorCode = (byte)eventData.Parameters[(byte) ByteParameterCode.PartyIdentity];
			Debug.Log($"{nameof(this.HandleMatchmakingCreateParty)} errorCode={errorCode}");

			if (errorCode == 0) { return; }
			Reset();
		}
        
		public void HandleMatchmakingJoinParty(EventData eventData)
		{
			// Take action depending on the keys we receive.
			byte errorCode = (byte)eventData.Parameters[(byte) ByteParameterCode.PartyIdentity];
			Debug.Log($"{nameof(this.HandleMatchmakingJoinParty)} errorCode={errorCode}");
			
			// No error, nothing to reset.
			if (errorCode == 0) { return; }
			Reset();
		}
		
		internal void HandleMatchmakingLeaveParty(EventData eventData)
		{
			// Take action depending on the keys we receive.
			byte errorCode = (byte)eventData.Parameters[(byte) ByteParameterCode.PartyIdentity];
			Debug.Log($"{nameof(this.HandleMatchmakingLeaveParty)} errorCode={errorCode}");
		}
		
		internal void HandleMatchmakingReceiveParty(EventData eventData)
		{
			// Take action depending on the keys we receive.
			string ownerId = PartyOwnerId = (string) eventData.Parameters[(byte) ByteParameterCode.OwnerId];
			bool ownerIsPresent = OwnerIsPresent = (bool) eventData.Parameters[(byte) ByteParameterCode.String];
			
			// Ownership is decided by comparing the received owner id with the local Steam id
			// string.
			IsPartyOwner = ownerId == PhotonLauncher.GetSteamIdString();
			// The awaited party has arrived, so further party requests are allowed again.
			IsAwaitingForParty = false;

			MatchmakingGUI.Instance.SetPreparingLobbyActive(false);
			MatchmakingGUI.Instance.SetPartyLobbyActive(true);

			MatchmakingGUI.Instance.RefreshPartyState();
			Debug.Log($"Party received OwnerID={ownerId}, IsPresent={ownerIsPresent}");
			
			// An absent owner is still shown, in slot 0 and as a ghost.
			if (ownerIsPresent == false)
			{
				InternalReceivePlayer(ownerId, 0, true);
			}
		}

		internal void HandleMatchmakingPartyPlayerReceived(EventData eventData)
		{
			// Take action depending on the keys we receive.
			string userId = (string) eventData.Parameters[(byte) ByteParameterCode.OwnerId];
			// The slot index comes from the PartyIdentity key and the flag from the String key.
			int slotIndex = (int) eventData.Parameters[(byte) ByteParameterCode.PartyIdentity];
			bool wasGhost = (bool) eventData.Parameters[(byte) ByteParameterCode.String];
			
			// The received flag is negated before it becomes the ghost argument, so a received
			// false shows the slot as a ghost.
			InternalReceivePlayer(userId, slotIndex, !wasGhost);
		}

		/// <summary>
		/// Fills one party slot. userId must parse as a decimal unsigned 64-bit Steam id, so a
		/// value such as abc throws InvalidCastException before any GUI change.
		/// </summary>
		private void InternalReceivePlayer(string userId, int slotIndex, bool ghost)
		{
			Debug.Log($"Party player received UserID={userId}, SlotIndex={slotIndex}, Ghost={ghost}");
			
			// Ensure our UserID can be parsed.
			if(ulong.TryParse(userId, out ulong steamId) == false)
			{
				throw new InvalidCastException($"We failed to parse {userId} in to uint64.");
			}

			// The slot shows the name and avatar the platform gives for the id.
			Sprite avatar = EnhancedPlatform.GetController().GetUserAvatar(userId, out Texture2D texture) ? Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null;
			// The display name is the Steam persona name for the parsed id.
			MatchmakingGUI.Instance.SetPlayer(slotIndex, steamId, avatar, Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(steamId)), ghost);
		}
		
		internal void HandleMatchmakingPartyPlayerLost(EventData eventData)
		{
			// Take action depending on the keys we receive.
			string userId = (string) eventData.Parameters[(byte) ByteParameterCode.OwnerId];
			Debug.Log($"Party player lost UserID={userId}");
			
			// Unknown users are ignored. The name is read before Clear so that the chat line still
			// carries it.
			MMPlayerSlot slot = MatchmakingGUI.Instance.GetPlayer(userId);
			if (slot == null) { return; }
			
			// Update the GUI.
			MatchmakingGUI.Instance.AddChatMessage($"Player {slot.NameText.text} left the lobby.");
			slot.Clear();
		}
		
		internal void HandleMatchmakingPartyChatMessage(EventData eventData)
		{
			// Take action depending on the keys we receive.
			string message = (string) eventData.Parameters[(byte)ByteParameterCode.String];
			
			// Skip null or empty messages.
			if (string.IsNullOrEmpty(message)) { return; }
			Debug.Log($"Party chat message received={message}");
			
			// Update the GUI.
			MatchmakingGUI.Instance.AddChatMessage(message);
		}
		
		internal void HandleMatchmakingEnqueue(EventData eventData)
		{
			// Enqueue and dequeue events carry nothing read here; they only show or hide the queue
			// panel.
			MatchmakingGUI.Instance.SetQueueActive(true);
		}
		
		internal void HandleMatchmakingDequeue(EventData eventData)
		{
			MatchmakingGUI.Instance.SetQueueActive(false);
		}

		public void HandleMatchmakingReadyCheck(EventData eventData)
		{
			// A value of zero enables the ready check.
			bool isEnabled = (int) eventData.Parameters[(byte)ByteParameterCode.PartyIdentity] == 0;
			
			if (isEnabled)
			{
				int timeToTimeout = ((int)eventData.Parameters[(byte)ByteParameterCode.String]);
				// The server gives milliseconds under the String key, and the int cast truncates,
				// so 15500 ms becomes a 15 second timeout.
				ReadyCheckTimeout = (int) TimeSpan.FromMilliseconds(timeToTimeout).TotalSeconds;
			}
			
			// When disabled, the panel is hidden and ReadyCheckTimeout keeps its last value.
			MatchmakingGUI.Instance.SetReadyCheckActive(isEnabled);
		}

		public void HandleMatchmakingReadyCheckPeerAction(EventData eventData)
		{
			// Extracting.
			string userId = (string) eventData.Parameters[(byte)ByteParameterCode.OwnerId];
			// The ready flag is read as a bool from the PartyIdentity key.
			bool isReady = (bool) eventData.Parameters[(byte)ByteParameterCode.PartyIdentity];
			
			// Handling.
			MatchmakingGUI.Instance.SetReadyCheckPeer(userId, isReady);
		}
		
		public void HandleMatchmakingReadyBegin(EventData eventData)
		{
			// We are going to be playing a game soon.
			StartingGameMap = (string) eventData.Parameters[(byte) ByteParameterCode.Map];
			StartingGameMode = (string) eventData.Parameters[(byte) ByteParameterCode.Mode];
			// The start time comes from the GameID key.
			StartingGameTime = ((int) eventData.Parameters[(byte) ByteParameterCode.GameID]);
			Debug.Log($"MM_READY_BEGIN map={StartingGameMap}, mode={StartingGameMode}, time={StartingGameTime}");
			
			// Ensure the GUI is turned on such that we know the matchamking process is in progress.
			MatchmakingGUI.Instance.SetStartingGameActive(true);
		}
		
		public void HandleMatchmakingReadyEnd(EventData eventData)
		{
			// First check if it failed.
			if ((int) eventData.Parameters[(byte) ByteParameterCode.GameID] == 0)
			{
				MatchmakingGUI.Instance.SetStartingGameActive(false);
				
				Debug.Log($"{nameof(MatchmakingEvents.MM_READY_END)} FAILED.");
				return;
			}
			
			// So we must have been successful then?
			string sessionName = (string) eventData.Parameters[(byte) ByteParameterCode.Response];
			Debug.Log($"{nameof(MatchmakingEvents.MM_READY_END)} sessionName={sessionName}");

			// Cache the room.
			PregameRoom room = new PregameRoom(sessionName, eventData.Parameters);
			
			// Disconnect and join game.
			JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName = "";
			// Pregame state on PhotonLauncher is cleared before the map load and room join start.
			JEMSingletonBehaviour<PhotonLauncher>.Instance.PregameDetails = null;
			JEMSingletonBehaviour<PhotonLauncher>.Instance.PregamePublic = null;
			JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadMapThenJoinOrCreateRoom(sessionName, false, room);
		}

		private void OnDisconnectedFromLobby()
		{
			Reset();
		}
	}
}
