/*
 * Caches player profiles in two ways: by Photon actor ID, with the local player under -1, and by
 * SteamID for battle history. Profiles arrive from PhotonStarter, are stored, and are re-broadcast
 * through static events that AwardsManager and others listen to. Joining a lobby starts a reset
 * that announces ResetIsComing and drops opponents' profiles. It then reloads the own profile,
 * from saved JSON when offline or by request through PhotonStarter otherwise. Each network arrival
 * of the own profile is saved as JSON in GameSettings, which offline loading reads back.
 */
#region

using System;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.Events;

#endregion

namespace CombatHelicopters.WorldCommon.Managers {


	public sealed class PlayersProfilesManager : JEMSingletonBehaviour<PlayersProfilesManager> {
		#region Singleton routine
		protected override void OnAwake() {
			PhotonLauncher.LobbyWasJoined.AddListener(OnLobbyWasJoined);
			PhotonStarter.PlayerProfileReceived.AddListener( OnPlayerProfileReceived );
		}//OnAwake
		
		protected override void OnSingletonDestroyed() {
			PhotonLauncher.LobbyWasJoined.RemoveListener(OnLobbyWasJoined);
			PhotonStarter.PlayerProfileReceived.RemoveListener( OnPlayerProfileReceived );
		}//OnSingletonDestroyed
		#endregion
		
		// ReSharper disable once MemberHidesStaticFromOuterClass
		private readonly Dictionary<int /*ActorID*/, GameUserProfile> _playersProfiles
		= new Dictionary<int /*ActorID*/, GameUserProfile>();

		/// <summary>
		/// Keyed by SteamID and never cleared here, so entries outlast lobby resets. Pregame
		/// partial profiles and full ones share entries, and the latest write wins.
		/// </summary>
		private readonly Dictionary<string/*SteamID*/, GameUserProfile> _historyBattleProfiles = new Dictionary<string, GameUserProfile>();

		[Serializable] public class PlayerProfileEvent : UnityEvent<GameUserProfile, int> { }

		/// <summary>
		/// -1 is the key used for the local player. CurrentActorIDReal falls back to it when
		/// PhotonStarter.Ref is not set, so lookups by -1 still resolve to the own entry.
		/// </summary>
		public const int CurrentActorIDAlias = -1;
		public static int CurrentActorIDReal => PhotonStarter.Ref != null? PhotonStarter.Ref.LocalPlayerId() : CurrentActorIDAlias;



		public static PlayerProfileEvent PlayerProfileReceived = new PlayerProfileEvent();
		public static UnityEvent ResetIsComing = new UnityEvent();
		public static UnityEvent OwnProfileUpdated = new UnityEvent();

		private static PhotonStarter PhotonStarter => PhotonStarter.Ref;
		
		[CanBeNull] public GameUserProfile GetUserProfileFor([NotNull] string steamId) {
			if (steamId == null) {
				throw new ArgumentNullException(nameof(steamId));
			}

			if(!_historyBattleProfiles.ContainsKey(steamId)) {
				return null;
			}

			return _historyBattleProfiles[steamId];
		}//GetUserProfileFor
		
		
		/// <summary>
		/// An ID equal to the local player's real ID is folded into -1 before lookup, and an
		/// unknown actor reads as rank 1.
		/// </summary>
		public int GetPlayerRank(int actorID = CurrentActorIDAlias) {
			var actorIDReal = actorID == CurrentActorIDReal ? -1 : actorID;

			if (!_playersProfiles.ContainsKey(actorIDReal)) {
				return 1;
			}
			return _playersProfiles[actorIDReal].Rank;
		}//GetPlayerRank
		
		/// <summary>
		/// Same folding as GetPlayerRank; an unknown actor reads as zero progress.
		/// </summary>
		public int GetRankProgress(int actorID = CurrentActorIDAlias) {
			var actorIDReal = actorID == CurrentActorIDReal ? -1 : actorID;
			if(!_playersProfiles.ContainsKey(actorIDReal)) {
				return 0;
			}
			return _playersProfiles[actorIDReal].RankProgress;
		}//GetRankProgress
		

		/// <summary>
		/// Returns profile by actorID. If -1 owner profile will be returned. 
		/// </summary>
		[CanBeNull] public GameUserProfile GetPlayerProfile(int actorID = CurrentActorIDAlias) {
			var actorIDReal = actorID == CurrentActorIDReal ? -1 : actorID;
			if(!_playersProfiles.ContainsKey(actorIDReal)) {
				return null;
			}
			return _playersProfiles[actorIDReal];
		}//GetPlayerProfile




		/// <summary>
		/// Order matters: ResetIsComing fires first so listeners such as AwardsManager drop
		/// opponents' data before profiles reload. Keys are copied to an array so removing entries
		/// does not disturb enumeration.
		/// </summary>
		private void Reinit() {
			ResetIsComing.Invoke();

			// remove all profiles of an opponents, except owner`s profile
			var actorsIDs = _playersProfiles.KeysToArray();
			foreach(var actorsID in actorsIDs) {
				if(actorsID != CurrentActorIDAlias) {
					_playersProfiles.Remove(actorsID);
				}
			}

			if(JEMSingletonBehaviour<PhotonLauncher>.Instance.IsOfflinePlay) {
				LoadLocalProfile();
				return;
			}
			PhotonStarter.GetUserProfile("");
		}//Reinit

		/// <summary>
		/// Folds the local player's real ID into -1 before storing and broadcasting, so every
		/// PlayerProfileReceived listener sees the own profile under -1.
		/// </summary>
		private void OnPlayerProfileReceived(GameUserProfile profile, int actorID) {
			actorID = actorID ==  CurrentActorIDReal? -1 : actorID;

			if(_playersProfiles.ContainsKey(actorID)) {
				_playersProfiles[actorID] = profile;
			}
			else {
				_playersProfiles.Add(actorID, profile);
			}
			
			PlayerProfileReceived.Invoke(profile, actorID);
			if(actorID == CurrentActorIDAlias) {
				OwnProfileUpdated.Invoke();
				// Persisted so LoadLocalProfile can restore the own profile in offline play.
				GameSettings.LastOwnProfile = GameUserProfile.GetJson(profile);
			}

			if(_historyBattleProfiles.ContainsKey(profile.SteamID)) {
				_historyBattleProfiles[profile.SteamID] = profile;
			}
			else {
				_historyBattleProfiles.Add(profile.SteamID, profile);
			}
		}//OnPlayerProfileReceived



		/// <summary>
		/// Pregame data only fills the SteamID history map; it makes no actor entry and fires no
		/// event.
		/// </summary>
		public void ReceivePregamePlayerProfile(PregameProfile profile, int team) {
			var partsProfile = profile.GetPartialUserProfile(team);

			if(_historyBattleProfiles.ContainsKey(partsProfile.SteamID)) {
				_historyBattleProfiles[partsProfile.SteamID] = partsProfile;
			}
			else {
				_historyBattleProfiles.Add(partsProfile.SteamID, partsProfile);
			}
		}//ReceivePregamePlayerProfile
		


		/// <summary>
		/// Offline path: stores and announces the own profile like a network arrival, but neither
		/// saves JSON nor touches the SteamID map.
		/// </summary>
		private void LoadOwnPlayerProfile(GameUserProfile profile) {
			var actorID = -1;
			if(_playersProfiles.ContainsKey(actorID)) {
				_playersProfiles[actorID] = profile;
			}
			else {
				_playersProfiles.Add(actorID, profile);
			}
			PlayerProfileReceived.Invoke(profile, actorID);
			OwnProfileUpdated.Invoke();
		}//LoadOwnPlayerProfile

		private void OnLobbyWasJoined() {
			Reinit();
		}//OnLobbyWasJoined
		
		private void LoadLocalProfile()	{
			// Loads only when some JSON text has been stored earlier.
			if(GameSettings.LastOwnProfile != "") {
				LoadOwnPlayerProfile(GameUserProfile.FromJson(GameSettings.LastOwnProfile));
			}
		}//LoadLocalProfile
	}//PlayersProfilesManager
}//namespace
