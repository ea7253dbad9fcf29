/*
 * Publishes the local player's server, state, battle, helicopter and map to Steam rich presence,
 * and reads the same keys back for friends. Server, state and battle are kept in static fields and
 * drive two join paths. One is a base64 "connect" secret that Steam hands back through
 * OnSteamConnect. The other is a private Steam lobby created on demand, whose data mirrors those
 * three values and into which queued friends are invited. UpdateServer and UpdateBattle only store
 * and publish their values; the connect key is rebuilt only at the end of UpdateState, so state
 * should be set after the others change. Steam callbacks are routed to static handlers that pass
 * requests on to PhotonLauncher and SteamFriendsGUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Rewired;
using System.Text;
using System.IO;
using ExitGames.Client.Photon;

public class SteamRichPresence : Singleton<SteamRichPresence> {
  /// <summary>
  /// The most recent values passed to UpdateServer, UpdateState and UpdateBattle. Being static,
  /// they are shared by the connect secret and the lobby data.
  /// </summary>
  public static string LastServer = string.Empty;
  public static string LastState = string.Empty;
  public static string LastBattle = string.Empty;

  /// <summary>
  /// Friends waiting for an invite. They are kept until a lobby exists, then all are invited and
  /// the list is emptied.
  /// </summary>
  private static List<CSteamID> friendsToInvite = new List<CSteamID>();
  private static CSteamID currentLobby;
  private static bool hasLobby = false;

  public delegate void CallbackWithLobbyDetails( string server, string state, string battle );
  /// <summary>
  /// Holds a single callback slot. Each FindInfoAboutLobby call replaces the previous one.
  /// </summary>
  private static CallbackWithLobbyDetails ReportLobbyDataBack;


  /// <summary>
  /// The rich presence key names, also reused as Steam lobby data keys for server, state and
  /// battle.
  /// </summary>
  public string serverKey      = "h_server";
  public string stateKey        = "h_state";
  public string battleKey       = "h_battle";
  public string helicopterViewKey      = "h_hneat";
  public string helicopterKey      = "h_hname";
  public string armamentKey  = "h_harm";
  public string mapnameKey  = "h_mapname";

	public const string CONNECT_STRING_PREFIX = "+connect";

	public const string STATE_HANGAR = "hangar";
	public const string STATE_LOBBY = "lobby";
	public const string STATE_PVP = "pvp";
	public const string STATE_PVE = "pve";
	public const string STATE_CAMPAIGN = "campaign";

  /// <summary>
  /// Created in field initializers, so the handlers are registered when the singleton instance is
  /// constructed.
  /// </summary>
  private Callback<LobbyEnter_t> SteamLobbyEnterCallback = Callback<LobbyEnter_t>.Create( OnSteamLobbyEnter );
  private Callback<LobbyDataUpdate_t> SteamLobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create( OnSteamLobbyDataUpdate );
  private Callback<GameLobbyJoinRequested_t> SteamLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create( OnSteamLobbyJoinRequested );
  private Callback<LobbyInvite_t> SteamLobbyInvited = Callback<LobbyInvite_t>.Create( OnSteamLobbyInvite );

  private Callback<GameRichPresenceJoinRequested_t> SteamConnectRequested = Callback<GameRichPresenceJoinRequested_t>.Create( OnSteamConnect );

	/// <summary>
	/// Leaves any lobby still held when the object is destroyed.
	/// </summary>
	void OnDestroy() {
    if( hasLobby ) {
      LeaveSteamLobby();
    }
  }

	static string Base64Encode(string plainText) {
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}
	
	static string Base64Decode(string base64EncodedData) {
		var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}

	/// <summary>
	/// Logs an error and returns an empty string whenever LastServer or LastState is empty.
	/// </summary>
	public static string BuildConnectSecret() {
		string cs = string.Empty;
		if( BuildConnectString( SteamRichPresence.LastServer, SteamRichPresence.LastState, SteamRichPresence.LastBattle, out cs ) ) {
			return cs;
		}
		else
		{
			Debug.LogError( "SteamRichPresence failed to build connect secret!" );
			return string.Empty;
		}
	}

  /// <summary>
  /// Joins LastServer and LastState with colons, adding LastBattle only when it is non-empty, then
  /// base64-encodes the UTF-8 bytes. Example: "srv", "pvp" and "b7" give the encoded form of
  /// "srv:pvp:b7".
  /// </summary>
  private static bool BuildConnectString( string masterName, string state, string battleName, out string result ) {
    if( LastServer == string.Empty || LastState == string.Empty ) {
      result = string.Empty;
      return false;
    } 
    else {
			var connectString = string.Empty;
			if( LastBattle == string.Empty)
			{
				connectString = LastServer + ":" + LastState;
			}
			else
			{
				connectString = LastServer + ":" + LastState + ":" + LastBattle;
			}
      result = Base64Encode( connectString );
      return true;
    }
  }

  /// <summary>
  /// Reverses BuildConnectString. It returns true only for a decoded text with exactly two or three
  /// colon-separated parts, and on any failure sets all three outputs to empty.
  /// </summary>
  public static bool DecodeConnectSecret( string connectString, out string masterName, out string state, out string battleName ) {
    var connectRawString = string.Empty;
    try {
      connectRawString = Base64Decode( connectString );
    }
    catch( Exception e ) {
      Debug.LogError( "DecodeConnectSecret caught: " + e );
    }

    // A decode exception is caught above and leaves the text empty, so invalid base64 ends up here
    // too.
    if( string.Empty == connectRawString ) {
			Debug.Log("clearConnect == '" + connectRawString + "'");
      masterName = string.Empty;
      state = string.Empty;
      battleName = string.Empty;
      return false;
    }

    // Any colon inside a part adds a field. Four or more fields fall through to the failure path
    // below.
    var split = connectRawString.Split( new char[] { ':' } );
		if( split != null ) {
			if(split.Length == 2) {
				masterName = split[0];
				state = split[1];
				battleName = string.Empty;
				return true;
			} else if( split.Length == 3 ) {
				masterName = split[0];
				state = split[1];
				battleName = split[2];
				return true;
			}
		}

		Debug.Log("cant parse clearConnect == '" + connectRawString + "'");
		masterName = string.Empty;
		state = string.Empty;
		battleName = string.Empty;
		return false;
  }

	void UpdateConnectPresence() {
		// A joinable connect string is published only for the pve, pvp and lobby states with a
		// known server. Hangar, campaign and every other state clear it.
		if( LastServer != string.Empty && (( LastState == STATE_PVE ) || ( LastState == STATE_PVP ) || ( LastState == STATE_LOBBY ) ) ) {
			var connectSecret = BuildConnectSecret();
			if( connectSecret != string.Empty ) {
				SteamFriends.SetRichPresence( "connect", CONNECT_STRING_PREFIX + connectSecret );
			} else {
				SteamFriends.SetRichPresence( "connect", string.Empty );
			}
		} else {
			SteamFriends.SetRichPresence( "connect", string.Empty );
		}
	}

  /// <summary>
  /// Queues the friend first, so the invite is sent right away if a lobby exists, or later from
  /// OnSteamLobbyEnter once one is created.
  /// </summary>
  public void SendInviteToFriend( CSteamID friend ) {
    friendsToInvite.Add(friend);
		PrepareSteamLobby();
	}

	//everybody - once we join or create a game, we call this
	static void PrepareSteamLobby() {
		if( false == hasLobby ) {
			// The lobby is private with room for two members. Its ID is not returned here; the
			// code relies on OnSteamLobbyEnter to store it.
			SteamMatchmaking.CreateLobby( ELobbyType.k_ELobbyTypePrivate, 2 );
		}
		else {
			SetSteamLobbyParams();
			InviteSpecifiedFriendsToOurLobby();
		}
	}

  /// <summary>
  /// Stores the lobby and marks it held before pushing lobby data and sending invites, since both
  /// of those check or use currentLobby.
  /// </summary>
  static void OnSteamLobbyEnter( LobbyEnter_t data ) {
		Debug.Log("OnSteamLobbyEnter to " + data.m_ulSteamIDLobby);
		var lobbyCs = new CSteamID(data.m_ulSteamIDLobby);
    currentLobby = lobbyCs;
    hasLobby = true;
    SetSteamLobbyParams();
    InviteSpecifiedFriendsToOurLobby();
  }

	private static void InviteSpecifiedFriendsToOurLobby() {
		if( false == hasLobby ) {
			Debug.Log("InviteAllFriendsToOurLobby cant do, no lobby");
			return;
		}

		if( friendsToInvite.Count > 0) {
      // Each friend is invited inside the RemoveAll predicate, which always returns true. The list
      // is therefore emptied and the removed count is logged.
      Debug.Log("Sent invites to " + friendsToInvite.RemoveAll( friend => {
        SteamMatchmaking.InviteUserToLobby( currentLobby, friend );
        return true;
      }));
		}
	}

  /// <summary>
  /// Each of the three keys is written and logged on its own, so one failure does not stop the
  /// others.
  /// </summary>
  static void SetSteamLobbyParams() {
    if( SteamMatchmaking.SetLobbyData(currentLobby, Singleton<SteamRichPresence>.Instance.serverKey, LastServer ) ) {
      Debug.Log("SetSteamLobbyParams set " + Singleton<SteamRichPresence>.Instance.serverKey + " = " + LastServer + " for " + currentLobby );
		}
    else {
			Debug.Log("SetSteamLobbyParams failed to set for " + currentLobby );
		}

    if( SteamMatchmaking.SetLobbyData(currentLobby, Singleton<SteamRichPresence>.Instance.stateKey, LastState ) ) {
      Debug.Log("SetSteamLobbyParams set " + Singleton<SteamRichPresence>.Instance.stateKey + " = " + LastState + " for " + currentLobby );
		}
    else {
			Debug.Log("SetSteamLobbyParams failed to set for " + currentLobby );
		}

    if( SteamMatchmaking.SetLobbyData(currentLobby, Singleton<SteamRichPresence>.Instance.battleKey, LastBattle ) ) {
      Debug.Log("SetSteamLobbyParams set " + Singleton<SteamRichPresence>.Instance.battleKey +  " = " + LastBattle + " for " + currentLobby );
		}
    else {
			Debug.Log("SetSteamLobbyParams failed to set for " + currentLobby );
		}
  }

	static void LeaveSteamLobby() {
		if( hasLobby ) {
      SteamMatchmaking.LeaveLobby( currentLobby );
			hasLobby = false;
			Debug.Log("LeaveSteamLobby, left steam lobby");
		}
		else {
			Debug.Log("LeaveSteamLobby, there was no lobby");
		}
  }

  public static void FindInfoAboutLobby( ulong lobbySteamId, CallbackWithLobbyDetails callb = null ) {
    FindInfoAboutLobby( new CSteamID( lobbySteamId ), callb );
  }

  public static void FindInfoAboutLobby( CSteamID lobbySteam, CallbackWithLobbyDetails callb = null ) {
    // The callback fires from OnSteamLobbyDataUpdate, not here. A false return from
    // RequestLobbyData is only logged.
    ReportLobbyDataBack = callb;
    if( false == SteamMatchmaking.RequestLobbyData( lobbySteam ) ) {
      Debug.Log( "FindInfoAboutLobby failed for " + lobbySteam );
    }
  }

  /// <summary>
  /// Runs for every lobby data update that Steam delivers and forwards the three values to
  /// whichever callback was stored last.
  /// </summary>
  static void OnSteamLobbyDataUpdate( LobbyDataUpdate_t data ) {
    var lobbyCs = new CSteamID(data.m_ulSteamIDLobby);
    string server = SteamMatchmaking.GetLobbyData(lobbyCs, Singleton<SteamRichPresence>.Instance.serverKey);
    string state = SteamMatchmaking.GetLobbyData(lobbyCs, Singleton<SteamRichPresence>.Instance.stateKey);
    string battle = SteamMatchmaking.GetLobbyData(lobbyCs, Singleton<SteamRichPresence>.Instance.battleKey);
Debug.Log( "OnSteamLobbyDataUpdate of " + data.m_ulSteamIDLobby + ", success = " + data.m_bSuccess + " server = " + server + " state = " + state + " battle = " + battle );
		if( ReportLobbyDataBack != null ) {
      ReportLobbyDataBack(server, state, battle);
		}
  }

  static void OnSteamLobbyJoinRequested( GameLobbyJoinRequested_t data ) {
    Debug.LogFormat( "OnSteamLobbyJoinRequested from {0} to {1} ", data.m_steamIDFriend, data.m_steamIDLobby );
    // Passes the lobby to PhotonLauncher to join, then drops the matching pending invite from the
    // friends GUI when that GUI exists.
    PhotonLauncher.Ref.ExternalRequestToJoinSteamLobby( data.m_steamIDLobby );
    if( SteamFriendsGUI.Instance != null ) {
      SteamFriendsGUI.Instance.RemoveLobbyInvite( data.m_steamIDFriend, data.m_steamIDLobby );
    }
  }

  static void OnSteamLobbyInvite( LobbyInvite_t data ) {
		// Invites whose game ID differs from 433530 are ignored.
		if( data.m_ulGameID != 433530 ) return;
    Debug.LogFormat( "OnSteamLobbyInvited from {0} to {1} ", data.m_ulSteamIDUser, data.m_ulSteamIDLobby );
    if( SteamFriendsGUI.Instance != null ) {
      SteamFriendsGUI.Instance.AddLobbyInvite( new CSteamID( data.m_ulSteamIDUser ), new CSteamID( data.m_ulSteamIDLobby ) );
    }
  }

  static void OnSteamConnect( GameRichPresenceJoinRequested_t data ) {
		Debug.LogFormat( "OnSteamConnect from {0} connect = {1} ", data.m_steamIDFriend, data.m_rgchConnect );
    if( PhotonLauncher.Ref != null ) {
      // Strips the "+connect" prefix that UpdateConnectPresence puts in front of the secret,
      // leaving the base64 text for PhotonLauncher.
      var connectSecret = data.m_rgchConnect.Substring( CONNECT_STRING_PREFIX.Length );
  		PhotonLauncher.Ref.ExternalRequestToJoinSecret( connectSecret ); 
    }
  }


  //everybody, outgoing
  public void UpdateServer( string masterName ) {
    Debug.Log( "Changing LastServer to " + masterName );
    LastServer = masterName;
    SteamFriends.SetRichPresence( serverKey, masterName );
  }

  //everybody, outgoing
  public void UpdateBattle( string battleName ) {
    LastBattle = battleName;
    SteamFriends.SetRichPresence( battleKey, battleName );
  }

	//everybody, outgoing
	public void UpdateState( string stateValue ) {
		// LastState has to be assigned before UpdateConnectPresence runs at the end, since that
		// method reads it.
		LastState = stateValue;
		SteamFriends.SetRichPresence( stateKey, stateValue );

    if( stateValue == STATE_HANGAR ) {
      Steamworks.SteamFriends.SetRichPresence( "steam_display", "#InHangar" );
    }
    else if( stateValue == STATE_LOBBY ) {
      Steamworks.SteamFriends.SetRichPresence( "steam_display", "#InPregame" );
    }
    else if( stateValue == STATE_PVP || stateValue == STATE_PVE || stateValue == STATE_CAMPAIGN ) {
      Steamworks.SteamFriends.SetRichPresence( "steam_display", "#Flying" );
    }
    else {
      Steamworks.SteamFriends.SetRichPresence( "steam_display", "#Idling" );
    }

    // Rebuilds the connect key from the current server, state and battle.
    UpdateConnectPresence();
	}	

	//everybody, outgoing
	public void UpdateHelicopter( string heliModel, int armamentNum ) {
		SteamFriends.SetRichPresence( helicopterKey, heliModel );
		SteamFriends.SetRichPresence( armamentKey, armamentNum.ToString() );
    // The view key holds the English localized name from the helicopter's name code, whatever
    // language the player uses.
    SteamFriends.SetRichPresence( helicopterViewKey, Localization.GetFromLanguage( "english", GameData.GetHelicopterNameCode( heliModel, 0), null ) );
  }

	//everybody, outgoing
	public void UpdateMap( string mapname ) {
		SteamFriends.SetRichPresence( mapnameKey, mapname );
  }

  //everybody, incoming
  public string GetFriendServer( CSteamID friendId ) {
    return SteamFriends.GetFriendRichPresence( friendId, serverKey );
  }

  //everybody, incoming
  public string GetFriendState( CSteamID friendId ) {
    return SteamFriends.GetFriendRichPresence( friendId, stateKey );
  }
	
  //everybody, incoming
  public string GetFriendHelicopterName( CSteamID friendId ) {
    return SteamFriends.GetFriendRichPresence( friendId, helicopterKey );
  }
	
  //everybody, incoming
  public int GetFriendHelicopterArmament( CSteamID friendId ) {
    int armament;
    // TryParse leaves armament at 0 when the key is missing or not a number.
    int.TryParse(SteamFriends.GetFriendRichPresence( friendId, armamentKey ), out armament);
    return armament;
  }
	
  //everybody, incoming
  public string GetFriendMapname( CSteamID friendId ) {
    return SteamFriends.GetFriendRichPresence( friendId, mapnameKey );
  }
	
  //everybody, incoming
	public string GetFriendBattle( CSteamID friendId ) {
		return SteamFriends.GetFriendRichPresence( friendId, battleKey );
	}	
}
