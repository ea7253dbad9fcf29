/*
 * Keeps a static, per-match tally of players keyed by network id. The join, sortie, frag, death,
 * capture and leave calls each look up a PlayerRecord in the current table and update its
 * counters, alive flag, model or team. GetRecord sees only players who are still present, while
 * PlayerLeave moves a record into a separate table of departed players, and FullRecords merges
 * both tables. A record has to exist through PlayerJoined before the other calls affect it;
 * otherwise they log an error or do nothing. Three events let other code react to sorties, losses
 * and renames, and Wipe empties both tables.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using UnityEngine;

public static class CombatStatistics
{
    /// <summary>
    /// Per-player counters for one match. Frag can drop below zero because team kills subtract from
    /// it.
    /// </summary>
    public class PlayerRecord
    {
        public int ID;
        public string Name;
        public EnhancedNationTeam Team;
        public int Frag;
        public int Capture;
        public int Sortie;
        public string Model;
        public bool alive;

        public string SteamId = "";

        /// <summary>
        /// Counts sorties per model code, so flying the same code twice gives it 2, while Sortie
        /// holds the total over all codes.
        /// </summary>
        public Dictionary<string,int> sortieAmount = new Dictionary<string,int>();
        
        public PlayerRecord(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public void AddSortie(string model)
        {
            if (sortieAmount.ContainsKey(model))
            {
                sortieAmount[model]++;
            }
            else
            {
                sortieAmount.Add(model, 1);
            }
        }
    }
    /// <summary>
    /// Returns the live table itself, so changes made through it change the stored records.
    /// </summary>
    public static Dictionary<int, PlayerRecord> CombatRecords => currentRecords;

    public static int FullRecordSize => currentRecords.Count + playersWhoLeft.Count;
    
    /// <summary>
    /// Builds a new dictionary on every read, adding departed players first and then current ones,
    /// so an id that left and rejoined shows its current record.
    /// </summary>
    public static Dictionary<int, PlayerRecord> FullRecords
    {
        get
        {
            var result = new Dictionary<int, PlayerRecord>();
            foreach (var key in playersWhoLeft.Keys)
            {
                result.Add(key, playersWhoLeft[key]);
            }
            foreach (var key in currentRecords.Keys)
            {
                if (result.ContainsKey(key))
                {
                    result[key] = currentRecords[key];
                }
                else
                {
                    result.Add(key, currentRecords[key]);
                }
            }

            return result;
        }
    }

    private static Dictionary<int, PlayerRecord> currentRecords = new Dictionary<int, PlayerRecord>();
    private static Dictionary<int, PlayerRecord> playersWhoLeft = new Dictionary<int, PlayerRecord>();

    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public static event Action<PlayerRecord> OnHelicopterWasChosen = a => { };
    public static event Action<PlayerRecord> OnHelicopterWasLost = a => { };
    public static event Action<PlayerRecord> OnPlayerNameUpdated = a => { };
    
    public static void Wipe()
    {
        currentRecords.Clear();
        playersWhoLeft.Clear();
    }

    public static void PlayerNameUpdate(int id, string name)
    {
        var record = GetRecord(id);
        if (record != null)
        {
            record.Name = name;
            OnPlayerNameUpdated(record);
        }
    }

    public static void PlayerJoined(int id, string name)
    {
        // A duplicate join keeps the existing counters and only replaces the name.
        var record = GetRecord(id);
        if (record != null)
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerJoined(id={0}, name={1}) player already exists with name='{2}'", id, name, record.Name);
            record.Name = name;
        }
        else
        {
            Debug.LogFormat("CombatStatistics.PlayerJoined(id={0}, name={1}) add new player", id, name);
            currentRecords.Add(id, new PlayerRecord(id, name));
        }
    }

    public static void PlayerSteamId(int actorId, string steamId)
    {
        var record = GetRecord(actorId);
        if (record != null)
        {
            record.SteamId = steamId;
        }
    }
    
    /// <summary>
    /// Sets Team from the raw int and marks the player alive, so later team counts and frag checks
    /// use the team of the latest sortie.
    /// </summary>
    public static void PlayerSortie(int id, string modelName, int team, string modelCode)
    {
        var record = GetRecord(id);
        if (record != null)
        {
            record.Model = modelName;
            record.Team = (EnhancedNationTeam) team;
            record.Sortie++;
            record.AddSortie(modelCode);
            record.alive = true;
            OnHelicopterWasChosen(record);
        }
        else
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerSortie(id={0}, model={1}, team={2}) ERROR: Record not found!", 
                id, modelName, team);
        }
    }

    public static void PlayerFrag(int victimId, KillerData killerData)
    {
        // Kills with no killer id (zero or negative) and self-kills change nothing, not even the
        // victim's alive flag.
        if (killerData.KillerID <= 0 || killerData.KillerID == victimId)
        {
            return;
        }
        var killer = GetRecord(killerData.KillerID);
        if (killer == null)
        {
            Debug.LogError("CombatRecords.PlayerFrag: we doesnt have " + victimId + " record!");
            return;
        }

        var victim = GetRecord(victimId);
        
        if (victim == null)
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerFrag: record of victim with id={0} not found!", victimId);
            return;
        }

        // An enemy kill adds a frag. A same-team kill subtracts one unless ShotFromGround is set,
        // in which case the score is unchanged.
        if (killer.Team != victim.Team)
        {
            killer.Frag++;
        }
        else if (killerData.ShotFromGround == false)
        {
            killer.Frag--;
        }

        victim.alive = false;
    }
    
    public static void PlayerDead(int id)
    {
        var record = GetRecord(id);
        if (record != null)
        {
            record.alive = false;
            // Raised before Model is cleared so that handlers can still read the lost helicopter's
            // model name.
            OnHelicopterWasLost(record);      
            record.Model = "";
        }
        else
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerDead(id={0}): player not found!", id);
        }
    }

    public static void PlayerCapture(int id)
    {
        var record = GetRecord(id);
        if (record != null)
        {
            record.Capture++;
        }
        else
        {
            Debug.LogErrorFormat("CombatStatistics.PlayerCapture(id={0}): player not found!", id);
        }
    }
    
    /// <summary>
    /// Moves the record out of the live table, replacing any earlier departed entry for the same
    /// id. After this every lookup by that id returns null until a new join creates a fresh record.
    /// </summary>
    public static void PlayerLeave(int id)
    {
        if (currentRecords.ContainsKey(id))
        {
            var record = currentRecords[id];
            if (playersWhoLeft.ContainsKey(id))
            {
                playersWhoLeft[id] = record;
            }
            else
            {
                playersWhoLeft.Add(id, record);
            }
            
            currentRecords.Remove(id);
        }
    }

    /// <summary>
    /// Counts only players still present, by the team of their latest sortie.
    /// </summary>
    public static int TeamSize(int teamnum)
    {
        var counter = 0;
        foreach (var record in currentRecords.Values)
        {
            if ((int)record.Team == teamnum)
            {
                counter++;
            }
        }

        return counter;
    }

    public static int TeamAlive(int teamnum)
    {
        var counter = 0;
        foreach (var record in currentRecords.Values)
        {
            if ((int)record.Team == teamnum && record.alive)
            {
                counter++;
            }
        }

        return counter;
    }
    
    /// <summary>
    /// Also logs a message for each id that is not present.
    /// </summary>
    public static bool ContainsKey(int id)
    {
        var contains = currentRecords.ContainsKey(id);
        if (!contains)
        {
            Debug.Log("not for " + id);
        }

        return contains;
    }

    public static string GetName(int id)
    {
        var record = GetRecord(id);
        return record != null ? record.Name : string.Empty;
    }

    public static string GetModel(int id)
    {
        var record = GetRecord(id);
        return record != null ? record.Model : string.Empty;
    }

    public static PlayerRecord GetRecord(int id)
    {
        PlayerRecord record;
        if (currentRecords.TryGetValue(id, out record))
        {
            return record;
        }

        return null;
    }

    /// <summary>
    /// Returns Unknown for absent players, including players who have left.
    /// </summary>
    public static EnhancedNationTeam GetLastTeam(int id)
    {
        var record = GetRecord(id);
        return record != null ? record.Team : EnhancedNationTeam.Unknown;
    }
}
