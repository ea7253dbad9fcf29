/*
 * Keeps per-player match statistics in static maps keyed by actor id, one for players in the match
 * and one for players who have left. Calls follow a player's life: PlayerJoined creates the
 * record, PlayerSortie marks a helicopter chosen, PlayerFrag, PlayerCapture and PlayerDead update
 * it, and PlayerLeave moves it aside so FullRecords still includes departed players. Each update
 * goes through GetRecord, which searches only current players, so an event for an unknown or
 * departed id is logged and dropped. The three static actions let other code react to choices,
 * losses and renames, and Wipe resets both maps.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System.Collections.Generic;
using Dictionary = System.Collections.Generic.Dictionary<byte, object>;
using System;

public static class CombatStatistics
{
    /// <summary>
    /// Players currently in the match; the only map that lookups, team counts and updates read.
    /// </summary>
    private static Dictionary<int, PlayerRecord> currentRecords 
        = new Dictionary<int, PlayerRecord>();

    /// <summary>
    /// Records moved here by PlayerLeave and kept until Wipe, so final tallies can still show
    /// players who left.
    /// </summary>
    private static Dictionary<int, PlayerRecord> playersWhoLeft 
        = new Dictionary<int, PlayerRecord>();
	public static Dictionary<int, PlayerRecord> CombatRecords { get {return currentRecords;}}
	public static int FullRecordSize { get {return currentRecords.Count + playersWhoLeft.Count;}}

	/// <summary>
	/// Builds a new map on each call: departed players first, then current ones, so an id that left
	/// and rejoined shows its current record. The PlayerRecord objects are the same instances held
	/// in the static maps, so changes to them show up in both places.
	/// </summary>
	public static Dictionary<int, PlayerRecord> FullRecords 
	{ get
		{
			Dictionary<int, PlayerRecord> players = new Dictionary<int, PlayerRecord>();

			foreach(int i in playersWhoLeft.Keys)
			{
				players.Add(i, playersWhoLeft[i]);
			}

			foreach(int i in currentRecords.Keys)
			{
				if(players.ContainsKey(i))
					players[i] = currentRecords[i];
				else
					players.Add(i, currentRecords[i]);
			}

			return players;
		}
	}
	
	public static void Wipe()
	{
		currentRecords.Clear();
        playersWhoLeft.Clear();
	}

    /// <summary>
    /// Mutable stats for one actor. team stays 0 until the first sortie, and model is set to empty
    /// by PlayerDead.
    /// </summary>
    public class PlayerRecord
    {
        public int id;
        public string name;
        public string steamId = string.Empty;
        public int team;
        public int frag;
        public int capture;
        public int sortie;
        public string model;
        public bool alive;
        /// <summary>
        /// Counts sorties per model code. For example, two sorties in one code and one in another
        /// give two entries with counts 2 and 1.
        /// </summary>
        public Dictionary<string, int> sortieAmount = new Dictionary<string, int>();

        public PlayerRecord(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
        
        public void AddSortie(string model)
        {
            if (sortieAmount.ContainsKey(model))
                sortieAmount[model]++;
            else
                sortieAmount.Add(model, 1);
        }
    }

	/// <summary>
	/// Set to empty lambdas so callers can invoke them without a null check.
	/// </summary>
	public static Action<PlayerRecord> OnHelicopterWasChosen = (a) => {};
	public static Action<PlayerRecord> OnHelicopterWasLost = (a) => {};
	public static Action<PlayerRecord> OnPlayerNameUpdated = (a) => {};
	
    public static void PlayerNameUpdate(int id, string name)
	{		
		PlayerRecord pr = GetRecord(id);
		if(pr != null)
		{
			pr.name = name;
			OnPlayerNameUpdated(pr);
		}
    }

    public static void PlayerJoined(int id, string name)
	{
		PlayerRecord pr = GetRecord(id);

		// A duplicate join keeps the existing stats and only takes the new name.
		if(pr != null)
		{	
			Debug.LogErrorFormat("CombatStatistics.PlayerJoined(id={0}, name={1}) player already exists with name='{2}'", id, name, pr.name);
			pr.name = name;
			return;
		}
		
		Debug.LogFormat("CombatStatistics.PlayerJoined(id={0}, name={1}) add new player", id, name);
		currentRecords.Add(id, new PlayerRecord(id, name));
    } 

    public static void PlayerSteamId(int actorId, string steamId)
	{
		PlayerRecord pr = GetRecord(actorId);
    
		if(pr != null)
			pr.steamId = steamId;
	}

    public static void PlayerSortie(int id, string modelName, int team, string modelCode)
	{
		PlayerRecord pr = GetRecord(id);
		if(pr != null)
		{
			// Team, model and counters are set before OnHelicopterWasChosen fires, so listeners
			// see the new sortie. model holds the display name, while sortieAmount is keyed by the
			// model code.
			pr.model = modelName;
			pr.team = team;
			pr.sortie++;
            pr.AddSortie(modelCode);
            pr.alive = true;
            
            OnHelicopterWasChosen(pr);
		}
        else
            Debug.LogErrorFormat("CombatStatistics.PlayerSortie(id={0}, model={1}, team={2}) ERROR: Record not found!", id, modelName, team);
    }

    public static void PlayerFrag(int victimID, KillerData data)
	{
        // A killer id of zero or below, or a self-kill, changes no score.
        if (data.KillerID <= 0 || data.KillerID == victimID)
            return;

        PlayerRecord killerRecord = GetRecord(data.KillerID);

		if(killerRecord == null)
			return;

        PlayerRecord victimRecord = GetRecord(victimID);

        if(victimRecord == null)
        {
			Debug.LogErrorFormat("CombatStatistics.PlayerFrag: record of victim with id={0} not found!", victimID);
			return;
		}

        // Example: a killer on team 1 and a victim on team 2 give frag +1. If both are on team 1
        // the killer gets -1, unless the shot came from the ground, which leaves frag unchanged.
        bool teamKill = killerRecord.team == victimRecord.team;

        if (!teamKill)
            killerRecord.frag++;
        else if (!data.ShotFromGround) // no ground crew Team Kill punishment
            killerRecord.frag--;

        // Only marks the victim dead; OnHelicopterWasLost is raised by PlayerDead, not here.
        victimRecord.alive = false;
    }

    public static void PlayerDead(int id)
	{
        PlayerRecord pr = GetRecord(id);
        if (pr != null)
        {
            pr.alive = false;
            // The event fires before model is cleared, so listeners can still read which
            // helicopter was lost.
            OnHelicopterWasLost(pr);
            pr.model = string.Empty;
        }
        else
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerDead(id={0}): player not found!", id);
        }
    }

    public static void PlayerCapture(int id)
	{
        PlayerRecord pr = GetRecord(id);
        if (pr != null)
            pr.capture++;
        else
            Debug.LogErrorFormat("CombatStatistics.PlayerCapture(id={0}): player not found!", id);
    }

    //Hold the last players who left so the leaderboard isnt messed up
	public static void PlayerLeave(int id)
	{
        if (currentRecords.ContainsKey(id))
        {
            PlayerRecord pr = currentRecords[id];

            // An earlier departure under the same id is overwritten by the newer record.
            if (playersWhoLeft.ContainsKey(id))
                playersWhoLeft[id] = pr;
            else
                playersWhoLeft.Add(id, pr);

            currentRecords.Remove(id);
        }
	}
	/// <summary>
	/// Counts only current players. A player with no sortie yet has team 0, so they are counted
	/// only when teamnum is 0.
	/// </summary>
	public static int TeamSize(int teamnum)
	{
		int result = 0;
		foreach(PlayerRecord pr in currentRecords.Values)
			if(pr.team == teamnum)
				result++;

		return result;
    }
	public static int TeamAlive(int teamnum)
	{
		int result = 0;
		foreach(PlayerRecord pr in currentRecords.Values)
			if(pr.team == teamnum && pr.alive)
				result++;

		return result;
	}

    public static bool ContainsKey(int id)
	{
		return currentRecords.ContainsKey(id);
    }
	public static string GetName(int id)
	{
		PlayerRecord pr = GetRecord(id);
		if(pr != null)
			return pr.name;
		return string.Empty;
	}
	public static string GetModel(int id)
	{
		PlayerRecord pr = GetRecord(id);
		if(pr != null)
			return pr.model;
		return string.Empty;
	}
	
    /// <summary>
    /// Only current players are found. Each miss logs an error, including misses reached through
    /// GetName, GetModel and GetLastTeam.
    /// </summary>
    public static PlayerRecord GetRecord(int id)
	{
        PlayerRecord pr;
        if (currentRecords.TryGetValue(id, out pr))
            return pr;

        Debug.LogErrorFormat("CombatStatistics.GetRecord(id={0}): player not found!", id);
        return null;
    }

    /// <summary>
    /// Returns 0 for an unknown id, the same value a record has before its first sortie.
    /// </summary>
    public static int GetLastTeam(int id)
    {
        PlayerRecord pr = GetRecord(id);

        if(pr != null)
        {
            return pr.team;
        }
        else
        {
            return 0; // no team     
        }
    }

}
