/*
 * Caches player profiles per actor and republishes them to listeners such as AwardsManager. The
 * local player's profile is always stored and announced under the alias -1, whatever its real
 * network ID. Profiles also go into a history keyed by SteamID, which outlives lobby resets. Each
 * lobby join clears the other actors' profiles and then either reloads the last saved local
 * profile when playing offline or requests a fresh one from PhotonStarter. Profiles arrive through
 * PhotonStarter.PlayerProfileReceived.
 */
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]
public class PlayersProfilesManager : Singleton<PlayersProfilesManager> {

    [System.Serializable]
    public class PlayerProfileEvent : UnityEvent<GameUserProfile, int> { }

    public PlayerProfileEvent PlayerProfileReceived = new PlayerProfileEvent();
    public UnityEvent ResetIsComing  = new UnityEvent();
    public UnityEvent OwnProfileUpdated  = new UnityEvent();

    private Dictionary<int, GameUserProfile> PlayersProfiles = new Dictionary<int, GameUserProfile>();
    /// <summary>
    /// Keyed by the profile's SteamID; entries are replaced, never removed.
    /// </summary>
    private Dictionary<string, GameUserProfile> HistoryBattleProfiles = new Dictionary<string, GameUserProfile>();

    public const int CurrentActorIDAlias = -1;

    /// <summary>
    /// Returns -1 when PhotonStarter is absent, which makes the real-to-alias remapping in the
    /// getters an identity.
    /// </summary>
    public static int CurrentActorIDReal { get  {
		        if (PhotonStarter.Ref != null)
            return PhotonStarter.Ref.LocalPlayerId();
        else
			    return CurrentActorIDAlias;
    } }

    private PhotonStarter PhotonStarter { get { return PhotonStarter.Ref; } }

    public GameUserProfile GetUserProfileFor(string steamId) {
        if (HistoryBattleProfiles.ContainsKey(steamId)) 
        {
            return HistoryBattleProfiles[steamId];
        }
        return null;
    }

    public int GetPlayerRank(int actorID = CurrentActorIDAlias)
    {
        // Lets callers pass either the real local ID or -1; both read the -1 entry. An unknown
        // actor gets rank 1.
        int actual_actorID = (actorID == CurrentActorIDReal) ? CurrentActorIDAlias : actorID;
		    if (PlayersProfiles.ContainsKey(actual_actorID))
		    {
			    return PlayersProfiles[actual_actorID].Rank;
		    }
		    return 1;
    }

    public int GetRankProgress(int actorID = CurrentActorIDAlias)
    {
		    // Same remapping as GetPlayerRank; an unknown actor gets progress 0.
		    int actual_actorID = (actorID == CurrentActorIDReal) ? CurrentActorIDAlias : actorID;
		    if (PlayersProfiles.ContainsKey(actual_actorID))
		    {
			    return PlayersProfiles[actual_actorID].RankProgress;
		    }
		    return 0;
    }

	  public GameUserProfile GetPlayerProfile(int actorID = CurrentActorIDAlias)
	  {
		  int actual_actorID = (actorID == CurrentActorIDReal) ? CurrentActorIDAlias : actorID;
		  if (PlayersProfiles.ContainsKey(actual_actorID))
			  return PlayersProfiles[actual_actorID];
		  return null;
	  }

	  private void Reinit()
    {
        // Fired before removal, so listeners such as AwardsManager can drop their per-actor data
        // while the local entry survives.
        ResetIsComing.Invoke();
		    int[] int_keys = PlayersProfiles.KeysToArray();
		    for (int i = 0, n = int_keys.N(); i < n; ++i)
		    {
			    int key = int_keys[i];
			    // Only the local entry under the alias is kept, so an offline session can keep
			    // using the profile already received.
			    if (key != CurrentActorIDAlias)
			    {
				    PlayersProfiles.Remove(key);
				    continue;
			    }
			    //using already received profile for offline play
		    }

        if (PhotonLauncher.Ref.IsOfflinePlay)
        {
            LoadLocalProfile();
        }
	      else
		        PhotonStarter.GetUserProfile(string.Empty);
    }

    private void OnPlayerProfileReceived(GameUserProfile profile, int actorID)
    {
	      // Remapping before storing and forwarding means listeners never see the real local ID;
	      // they always get -1.
	      int actual_actorID = (actorID == CurrentActorIDReal) ? CurrentActorIDAlias : actorID;
        if (PlayersProfiles.ContainsKey(actual_actorID))
        {
	          PlayersProfiles[actual_actorID] = profile;
        }
        else
        {
			    PlayersProfiles.Add(actual_actorID, profile);
        }

		    PlayerProfileReceived.Invoke(profile, actual_actorID);

	      if (actual_actorID == CurrentActorIDAlias)
	      {
		        OwnProfileUpdated.Invoke();
		        // Save our profile on our device
		        GameSettings.LastOwnProfile = GameUserProfile.GetJson(profile);
	      }

        // Every received profile also goes into the history, where it replaces any earlier full or
        // partial profile with the same SteamID.
        if(HistoryBattleProfiles.ContainsKey(profile.SteamID))
        {
            HistoryBattleProfiles[profile.SteamID] = profile;
        }
        else
        {
            HistoryBattleProfiles.Add(profile.SteamID, profile);
        }
    }

	  public void ReceivePregamePlayerProfile(Photon.LoadBalancing.GameCommon.DataClasses.PregameProfile profile, int team)
	  {
		  // The partial profile goes into the history only: it is not added to PlayersProfiles and
		  // raises no event, so the rank and profile getters do not see it.
		  GameUserProfile gameUserProfile = profile.GetPartialUserProfile(team);
		  if(HistoryBattleProfiles.ContainsKey(gameUserProfile.SteamID))
		  {
			  HistoryBattleProfiles[gameUserProfile.SteamID] = gameUserProfile;
		  }
		  else
		  {
			  HistoryBattleProfiles.Add(gameUserProfile.SteamID, gameUserProfile);
		  }
	  }

	  /// <summary>
	  /// Does the same as the local branch of OnPlayerProfileReceived, but does not rewrite the
	  /// saved JSON or touch the history.
	  /// </summary>
	  private void LoadOwnPlayerProfile(GameUserProfile profile)
	  {
		  int actual_actorID = CurrentActorIDAlias;
		  if (PlayersProfiles.ContainsKey(actual_actorID))
		  {
			  PlayersProfiles[actual_actorID] = profile;
		  }
		  else
		  {
			  PlayersProfiles.Add(actual_actorID, profile);
		  }

		  PlayerProfileReceived.Invoke(profile, actual_actorID);
		  OwnProfileUpdated.Invoke();
	  }


    void OnLobbyWasJoined()
    {
        Reinit();
    }
    public void LoadLocalProfile()
    {
        // Does nothing when no profile JSON has been stored.
        if (GameSettings.LastOwnProfile != string.Empty)
        {
            LoadOwnPlayerProfile(GameUserProfile.FromJson(GameSettings.LastOwnProfile));
        }
    }
    
	  void Start()
	  {
        PhotonLauncher.Ref.LobbyWasJoined.AddListener(OnLobbyWasJoined);
		PhotonStarter.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
	  }

	  void OnDestroy()
	  {
        // Unsubscribes only from publishers that still exist.
        if (PhotonLauncher.Ref != null)
        {
            PhotonLauncher.Ref.LobbyWasJoined.RemoveListener(OnLobbyWasJoined);
        }

		if(PhotonStarter != null)
		{
			PhotonStarter.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
		}
		base.OnDestroy();
	  }
}
