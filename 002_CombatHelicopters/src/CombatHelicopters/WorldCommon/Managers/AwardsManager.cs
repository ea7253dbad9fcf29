/*
 * Tracks which awards each player shows on their player card, and the full owned-award counts for
 * the local player. PlayersProfilesManager sends profile arrivals here. Each arrival rebuilds that
 * actor's public list and, for the local full profile, also rebuilds the owned counts. Each change
 * raises PlayersAwardsUpdated with the actor ID. The local player's entry lives under -1:
 * SetPublicityForAward edits that list and flags it, so a later Save call sends its award IDs
 * through PhotonStarter. Opponents' lists are dropped when a reset is announced.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using UnityEngine;

#endregion


// ReSharper disable once CheckNamespace
namespace CombatHelicopters.WorldCommon.Managers {
[SkipRename] public sealed class AwardsManager : JEMSingletonBehaviour<AwardsManager> {
	#region Sinleton implementating routine
	/// <summary>
	/// Subscribes to static events on PlayersProfilesManager, which outlive this instance, so
	/// OnSingletonDestroyed must remove the same handlers or a destroyed manager would still be
	/// called.
	/// </summary>
	protected override void OnAwake() {
		PlayersProfilesManager.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
		PlayersProfilesManager.ResetIsComing.AddListener(OnResetIsComing);
	}//OnAwake

	protected override void OnSingletonDestroyed() {
		PlayersProfilesManager.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
		PlayersProfilesManager.ResetIsComing.RemoveListener(OnResetIsComing);
	}//OnSingletonDestroyed
	#endregion



	/// <summary>
	/// Max counts of award which will shuwn in player card.
	/// </summary>
	public int PublicAwardsMaxCount = 5;
	
	/// <summary>
	/// Shown awards per actor as (award ID, count) pairs in display order, with key -1 holding the
	/// local player; each profile arrival replaces an actor's list wholesale.
	/// </summary>
	private readonly Dictionary<int, List<Tuple<int /*AwardID*/, int /*AwardCount*/>>> _publicAwardsByActorID
	= new Dictionary<int, List<Tuple<int /*AwardID*/, int /*AwardCount*/>>>();


	public global::Awards Ranks;
	public global::Awards Strips;
	public global::Awards Medals;
	public global::Awards LifetimeAchievements;
	public UnityEventExtensions.Int PlayersAwardsUpdated = new UnityEventExtensions.Int();
	
	/// <summary>
	/// Value will be setuped from network player profile updates.
	/// </summary>
	public Dictionary<int/*ID*/, int/*Count*/> CurrentPlayerAllAwards = new Dictionary<int, int>();

	/// <summary>
	/// Searches Strips, then Medals, then LifetimeAchievements and returns the first match. Ranks
	/// is not consulted, unset collections are skipped, and an ID found nowhere yields null.
	/// </summary>
	public AwardData GetAwardPresentation(int awardId) {
		if(Strips != null && Strips.Data.ContainsKey(awardId)) {
			return Strips.Data[awardId];
		}
		if(Medals != null && Medals.Data.ContainsKey(awardId)) {
			return Medals.Data[awardId];
		}
		if(LifetimeAchievements != null && LifetimeAchievements.Data.ContainsKey(awardId)) {
			return LifetimeAchievements.Data[awardId];
		}
		return null;
		
	}//GetAwardPresentation

	/// <summary>
	/// TryGetValue leaves amount at 0 on a miss, so an unowned award reads as zero instead of
	/// throwing.
	/// </summary>
	public int GetOwnAwardAmount(int awardId) {
		int amount;
		CurrentPlayerAllAwards.TryGetValue(awardId, out amount);
		return amount;
	}//GetOwnAwardAmount



	/// <summary>
	/// If actorID is -1 then owner actorID will be setuped.
	/// </summary>
	public List<Tuple<int, int>> GetPublicAwards(int actorID) {
		// Folds the local player's real Photon ID into the -1 key; e.g. with local ID 3, both 3
		// and -1 read the own list. The stored list itself is returned, so callers see later
		// edits.
		var actorIDReal = actorID == PlayersProfilesManager.CurrentActorIDReal? -1 : actorID;
		
		if(_publicAwardsByActorID.TryGetValue(actorIDReal, out var items)) {
			return items;
		}
		Debug.LogFormat("AwardsManager.GetPublicAwards({0}) awards not found", actorIDReal);
		return null;
	}//GetPublicAwards

	public void SetPublicityForAward(int awardID, bool isPublic) {
		Debug.LogFormat("AwardsManager.SetPublicityForAward({0}, {1})", awardID, isPublic);
		var ownActorID = -1;
		var wasChanges = false;

		// Only awards with a nonzero owned count can be shown, and the count read here is stored
		// with the public entry.
		var ownedCount = CurrentPlayerAllAwards.Get(awardID, 0);
		if(ownedCount == 0) {
			Debug.LogErrorFormat("AwardsManager.SetPublicityForAward({0}, {1}) ERROR: award did not find", awardID, isPublic);
			return;
		}

		if(_publicAwardsByActorID.TryGetValue(ownActorID, out var items)) {
			if(isPublic) {
				// New entries go to the end, and anything past PublicAwardsMaxCount is dropped
				// from the front; e.g. with a cap of 5, adding a sixth award evicts the first.
				if(!items.Exists(p => p.Item1 == awardID)) {
					items.Add(new Tuple<int, int>(awardID, ownedCount));
					while(PublicAwardsMaxCount < items.Count) {
						items.RemoveAt(0);
					}
					wasChanges = true;
				}
			} else {
				// Hiding marks a change even when the award was not in the list, so the save flag
				// and event still fire.
				items.RemoveAll(p => p.Item1 == awardID);
				wasChanges = true;
			}
		}
		else {
			// With no own list yet, only making an award public creates one; hiding is a no-op.
			if(isPublic) {
				items = new List<Tuple<int, int>> { new Tuple<int, int>(awardID, ownedCount) };
				_publicAwardsByActorID.Add(ownActorID, items);
				wasChanges = true;
			}
		}

		// Flags the list for the next Save call and notifies listeners with the -1 key.
		if(wasChanges) {
			_needToSave = true;
			PlayersAwardsUpdated.Invoke(ownActorID);
		}
	}//SetPublicityForAward

	/// <summary>
	/// Checks only the local player's -1 list.
	/// </summary>
	public bool IsPublicAward(int awardID) {
		return _publicAwardsByActorID.TryGetValue(-1, out var items) && items.Exists(p => p.Item1 == awardID);
	}//IsPublicAward

	

	/// <summary>
	/// Set by SetPublicityForAward and cleared after Save sends, so repeated Save calls send
	/// nothing until the next change.
	/// </summary>
	private bool _needToSave;
	public void Save() {
		if(!_needToSave) {
			return;
		}
		int[] favsIDs;
		// Only award IDs are sent, in list order; a missing own list sends an empty array.
		if(_publicAwardsByActorID.TryGetValue(-1, out var items)) {
			var itemsN = items.Count;
			favsIDs = new int[itemsN];
			for(var i = 0; i < itemsN; i++) {
				favsIDs[i] = items[i].Item1;
			}
		}
		else {
			favsIDs = new int[0];
		}
		PhotonStarter.Ref.SaveFavouriteAwards(favsIDs);
		_needToSave = false;
	}//Save
	
	

	

	/// <summary>
	/// Actor IDs arrive already normalized by PlayersProfilesManager, so the local player comes in
	/// as -1. The actor's previous list is discarded and rebuilt from the profile's favourite
	/// awards in their order.
	/// </summary>
	private void OnPlayerProfileReceived(GameUserProfile profile, int actorID) {
		if(_publicAwardsByActorID.ContainsKey(actorID)) {
			_publicAwardsByActorID.Remove(actorID);
		}

		var favs = new List<Tuple<int, int>>();
		for(int i = 0, imax = profile.FavouriteAwards.N(); i < imax; i++) {
			var favouriteAward = profile.FavouriteAwards[i];
			favs.Add(new Tuple<int, int>(favouriteAward.Id, favouriteAward.Num));
		}
		_publicAwardsByActorID.Add(actorID, favs);

		// Owned counts are rebuilt only for the local player's full profile, so a partial one
		// leaves earlier counts in place. A repeated ID keeps its first count and logs an error.
		if(actorID == -1 && profile.IsFullProfile) {
			CurrentPlayerAllAwards.Clear();

			for(int i = 0, imax = profile.Awards.N(); i < imax; i++) {
				var award = profile.Awards[i];

				if(CurrentPlayerAllAwards.ContainsKey(award.Id)) {
					Debug.LogErrorFormat("AwardsManager.OnPlayerProfileReceived - find a dublicate with index={0} id={1} count={2}", i, award.Id, award.Num);
				} else {
					CurrentPlayerAllAwards.Add(award.Id, award.Num);
				}
			}//for all profile.Awards
		}//profile is owned
		
		PlayersAwardsUpdated.Invoke(actorID);
	}//OnPlayerProfileReceived

	private void OnResetIsComing() {
		// Keys are copied with ToArray before removal, since changing a Dictionary while
		// enumerating its Keys throws; the -1 entry is kept.
		foreach(var actorID in _publicAwardsByActorID.Keys.Where(p => p != -1).ToArray()) {
			_publicAwardsByActorID.Remove(actorID);
		}
	}//OnResetIsComing
}//AwardsManager
}//namespace
