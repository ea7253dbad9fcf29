/*
 * Keeps a static registry of helipad positions. Every pad fills it in its Start, and callers then
 * query and change it without an instance. Each position is a key across the team, taken,
 * reservation and direction maps, and also sits in a per-team list whose average becomes that
 * team's base centre for the immunity check. Pads are handed out in two ways: by position, through
 * HelipadToTake's timed reservation and TakeHelipad(Vector3), or by team number, through
 * TakeHelipad(int), which moves the pad into takenPads until ReleaseHelipad(team, position)
 * registers it again. Destroying any pad clears the whole registry.
 */
using CombatHelicopters.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.SkipRename]
public class BaseHelipad : MonoBehaviour
{
    [Beebyte.Obfuscator.SkipRename]
    public bool red;
    [Beebyte.Obfuscator.SkipRename]
    public bool blu = true;
    /// <summary>
    /// Per-team lists of the pads still offered by TakeHelipad(int); that method and
    /// NetworkHelipadTaken(int, Vector3) remove entries, and AddHelipad appends them.
    /// </summary>
    public static List<Vector3> redHelipads = new List<Vector3>();
    public static List<Vector3> bluHelipads = new List<Vector3>();
    public static Dictionary<Vector3, float> helipadDirections = new Dictionary<Vector3, float>();
    /// <summary>
    /// Keyed by exact position. AddHelipad fills helipads and helipadsTaken together and
    /// ReleaseHelipad removes from both, so any key found in helipads can index helipadsTaken.
    /// </summary>
    private static Dictionary<Vector3, EnhancedNationTeam> helipads = new Dictionary<Vector3, EnhancedNationTeam>();
    private static Dictionary<Vector3, bool> helipadsTaken = new Dictionary<Vector3, bool>();
    /// <summary>
    /// Maps a pad to the Time.time at which its reservation lapses; HelipadToTake purges expired
    /// entries before it does anything else.
    /// </summary>
    private static Dictionary<Vector3, float> helipadsReserved = new Dictionary<Vector3, float>();
    /// <summary>
    /// Pads handed out by team number, mapped to that number.
    /// </summary>
    private static Dictionary<Vector3, int> takenPads = new Dictionary<Vector3, int>();
    /// <summary>
    /// Replaced by the mean of the team's pads as soon as one registers; until then only positions
    /// within BaseImmunityRange of this starting value count as inside.
    /// </summary>
    private static Vector3 redBaseCenter = new Vector3(30000f, 0, 0);
    private static Vector3 bluBaseCenter = new Vector3(30000f, 0, 0);
    public static readonly float BaseImmunityRange = 300;
    /// <summary>
    /// Seconds a reservation lasts from when it is made or renewed.
    /// </summary>
    private static float helipadReserveTime = 30;
    public static Vector3 lastTakenHelipad;

    /// <summary>
    /// The statics outlive the instance, so the registry is emptied here. This runs for each
    /// destroyed pad and also drops the entries of pads that still exist.
    /// </summary>
    private void OnDestroy()
    {
        ClearEverything();
    }

    public static void ClearEverything()
    {
        redHelipads.Clear();
        bluHelipads.Clear();
        takenPads.Clear();
        helipads.Clear();
        helipadsTaken.Clear();
        helipadsReserved.Clear();
        helipadDirections.Clear();
        lastTakenHelipad = Vector3.zero;
    }

    private void Start()
    {
        // Red wins when both flags are set. Because blu defaults to true, an unedited pad
        // registers as TeamB, and one with both flags cleared goes in as NoTeam and logs an error.
        AddHelipad(red ? EnhancedNationTeam.TeamA : (blu ? EnhancedNationTeam.TeamB : EnhancedNationTeam.NoTeam), 
            transform.position, transform.eulerAngles.y);
    }

    public static bool IsInsideBaseImmunity(EnhancedNationTeam team, Vector3 pos)
    {
        // && binds tighter than ||, so historic play never grants immunity, and in missions only
        // the current team gets it.
        if (PlayerData.IsHistoric || PlayerData.IsMission && team != PlayerData.CurrentTeam)
        {
            return false;
        }
        switch (team)
        {
            case EnhancedNationTeam.TeamA:
                // Distance is measured on the XZ plane, so height is ignored. Example: TeamA pads
                // at (0,0,0) and (100,0,0) give the centre (50,0,0); the position (300,80,0) is
                // 250 away, inside the 300 range.
                return Vector2.Distance(redBaseCenter.GetXZ(), pos.GetXZ()) < BaseImmunityRange;
            case EnhancedNationTeam.TeamB:
                return Vector2.Distance(bluBaseCenter.GetXZ(), pos.GetXZ()) < BaseImmunityRange;
        }
        return false;
    }

    public static float GetHelipadYDirection(Vector3 hpad)
    {
        if(!helipadDirections.ContainsKey(hpad))
        {
            return 0;
        }
        return helipadDirections[hpad];
    }

    public static Vector3 HelipadToTake(Vector3 padPos, EnhancedNationTeam team)
    {
        // Expired keys are collected first and removed afterwards, because removing from a
        // Dictionary while enumerating its keys throws.
        List<Vector3> updatedReserved = new List<Vector3>();
        foreach (Vector3 reserved in helipadsReserved.Keys)
        {
            if (helipadsReserved[reserved] < Time.time)
            {
                updatedReserved.Add(reserved);
            }
        }

        foreach (Vector3 expired in updatedReserved)
        {
            helipadsReserved.Remove(expired);
        }

        // The requested pad is granted only if it belongs to the team, is not taken and has no
        // live reservation; it is then reserved for helipadReserveTime seconds.
        if (helipads.ContainsKey(padPos) && helipads[padPos] == team && 
            !helipadsTaken[padPos] && !helipadsReserved.ContainsKey(padPos))
        {
            helipadsReserved[padPos] = Time.time + helipadReserveTime;
            return padPos;
        }

        // Otherwise the free, unreserved pads of the team are collected, and this path returns one
        // of them without reserving it.
        List<Vector3> availablePads = new List<Vector3>();
        foreach (KeyValuePair<Vector3, EnhancedNationTeam> entry in helipads)
        {
            Vector3 pad = entry.Key;
            if (entry.Value == team && !helipadsTaken[pad] && !helipadsReserved.ContainsKey(pad))
            {
                availablePads.Add(pad);
            }
        }
        if(availablePads.Count > 0)
        {
            // Sorting is by XZ distance from the world origin, not from padPos, so the pad nearest
            // the origin is returned. Example: free pads at (10,0,0) and (0,0,5) give (0,0,5).
            availablePads.Sort((Vector3 p1, Vector3 p2) => Vector2.Distance(p1.GetXZ(), Vector2.zero).CompareTo(Vector2.Distance(p2.GetXZ(), Vector2.zero)));
            return availablePads[0];
        }
        
        Debug.LogError("BaseHelipad: HelipadToTake NO AVAILABLE PAD FOUND FOR TEAM " + team);
        // Callers receive Vector3.zero when the team has no free pad.
        return Vector3.zero;
    }

    public static bool IsCloseToAnyHelipad(Vector3 pos)
    {
        // Uses full 3D distance with a 6-unit radius and checks only the team lists, so pads
        // already removed by TakeHelipad(int) are not tested.
        foreach (Vector3 redHelipad in redHelipads)
        {
            if (Vector3.Distance(redHelipad, pos) < 6f)
            {
                return true;
            }
        }
        foreach (Vector3 bluHelipad in bluHelipads)
        {
            if (Vector3.Distance(bluHelipad, pos) < 6f)
            {
                return true;
            }
        }
        return false;
    }

    public static void ReserveHelipad(Vector3 pad)
    {
        if (!helipadsReserved.ContainsKey(pad))
        {
            helipadsReserved.Add(pad, 0);
        }
        // Calling this again on a reserved pad pushes its expiry to the current time plus
        // helipadReserveTime.
        helipadsReserved[pad] = Time.time + helipadReserveTime;
    }

    /// <summary>
    /// Matches on X and Z only, so height differences are tolerated. If several pads match, the
    /// last one wins. Note that the taken flag is written and the reservation is cleared under
    /// the matched key.
    /// </summary>
    public static void TakeHelipad(Vector3 pos)
    {
        Vector3 helipad = Vector3.zero;
		foreach (Vector3 pad in helipads.Keys)
		{
			if (pad.x == pos.x && pad.z == pos.z)
			{
				helipad = pad;
			}
		}
        // If no pad matched, the flag and lastTakenHelipad are set for Vector3.zero, and the
        // indexer adds that key.
        helipadsTaken[helipad] = true;
        lastTakenHelipad = helipad;
        if (helipadsReserved.ContainsKey(helipad))
        {
            helipadsReserved.Remove(helipad);
        }
    }

    public static void NetworkHelipadTaken(Vector3 pos)
    {
        // Starts from pos rather than Vector3.zero, so an unmatched position is marked taken under
        // itself. Unlike TakeHelipad(Vector3), this leaves lastTakenHelipad unchanged.
        Vector3 helipad = pos;
        foreach (Vector3 pad in helipads.Keys)
        {
            if (pad.x == pos.x && pad.z == pos.z)
            {
                helipad = pad;
            }
        }
        helipadsTaken[helipad] = true;
        if (helipadsReserved.ContainsKey(helipad))
        {
            helipadsReserved.Remove(helipad);
        }
    }

    public static void ReleaseHelipad(Vector3 position)
    {
        Vector3 helipad = Vector3.zero;
        // Stops at the first X/Z match; an unmatched position clears the flag stored under
        // Vector3.zero.
        foreach (Vector3 pad in helipads.Keys)
        {
            if (pad.x == position.x && pad.z == position.z)
            {
                helipad = pad;
                break;
            }
        }
        helipadsTaken[helipad] = false;
    }

    /// <summary>
    /// Re-registers the pad through AddHelipad. Its existing entries are dropped first, because
    /// Dictionary.Add rejects duplicate keys; its direction is kept.
    /// </summary>
    public static void ReleaseHelipad(EnhancedNationTeam team, Vector3 position)
    {
        Vector3 helipad = Vector3.zero;
        foreach (Vector3 pad in takenPads.Keys)
        {
            if (pad.x == position.x && pad.z == position.z)
            {
                helipad = pad;
                break;
            }
        }
        // Handles the no-match case, where helipad stays Vector3.zero; nothing changes then unless
        // that point is itself a taken pad.
        if (takenPads.ContainsKey(helipad))
        {
            float yDirection = GetHelipadYDirection(helipad);
            helipads.Remove(helipad);
            helipadsTaken.Remove(helipad);
            helipadDirections.Remove(helipad);
            // AddHelipad also appends the pad to a team list and recomputes that base centre, so
            // TakeHelipad(int) offers the pad again, under the team passed here.
            AddHelipad(team, helipad, yDirection);
            takenPads.Remove(helipad);
        }
    }

    public static Vector3 TakeHelipad(int team)
    {
        // Team 1 draws from the red list and team 2 from the blue list. Each call hands out the
        // first remaining pad and removes it, so pads go out in list order.
        if (team == 1)
        {
            if (redHelipads.Count > 0)
            {
                Vector3 result = redHelipads[0];
                redHelipads.Remove(result);
                InnerTakeHelipad(team, result);
                return result;
            }
            Debug.LogError("ALL HELIPAD TAKEN for team " + team);
            return Vector3.zero;
        }
        if (team == 2)
        {
            if (bluHelipads.Count > 0)
            {
                Vector3 result = bluHelipads[0];
                bluHelipads.Remove(result);
                InnerTakeHelipad(team, result);
                return result;
            }
            Debug.LogError("ALL HELIPAD TAKEN for team " + team);
            return Vector3.zero;
        }
        Debug.Log("UNKNOWN TEAM ON TakeHelipad = " + team);
        return Vector3.zero;
    }

    private static void InnerTakeHelipad(int team, Vector3 pos)
    {
        // Dictionary.Add throws on a position that is already recorded.
        takenPads.Add(pos, team);
    }

    private static void AddHelipad(EnhancedNationTeam team, Vector3 position, float yDirection = 0f)
    {
        // Dictionary.Add throws on a duplicate position, so two pads at exactly the same point
        // cannot both register. A NoTeam pad is still stored in the three maps; only the team
        // lists skip it.
        helipads.Add(position, team);
        helipadsTaken.Add(position, false);
        helipadDirections.Add(position, yDirection);
        switch (team)
        {
            case EnhancedNationTeam.TeamA:
                redHelipads.Add(position);
                redBaseCenter = FindAverage(redHelipads);
                return;
            case EnhancedNationTeam.TeamB:
                bluHelipads.Add(position);
                bluBaseCenter = FindAverage(bluHelipads);
                return;
        }
        Debug.LogError("HELIPAD ERROR!!! Unknown team " + team + " on helipad at " + position);
    }

    private static Vector3 FindAverage(List<Vector3> pads)
    {
        Vector3 average = Vector3.zero;
        // Takes the component-wise mean, including Y; the list is not empty here because
        // AddHelipad appends before calling.
        pads.ForEach(p => average += p);
        average /= pads.Count;
        return average;
    }

    public static void NetworkHelipadTaken(int team, Vector3 pos)
    {
        Vector3 helipad = Vector3.zero;
		// Teams 1 and 2 search their own list. With no match, helipad stays Vector3.zero and is
		// recorded in takenPads under that key; any other team number is recorded without touching
		// a list.
		if (team == 1)
		{
			foreach (Vector3 pad in redHelipads)
			{
				if (pad.x == pos.x && pad.z == pos.z)
				{
					helipad = pad;
					break;
				}
			}
			redHelipads.Remove(helipad);
		}
		if (team == 2)
		{
            foreach (Vector3 pad in bluHelipads)
            {
                if (pad.x == pos.x && pad.z == pos.z)
                {
                    helipad = pad;
                    break;
                }
            }
            bluHelipads.Remove(helipad);
		}
        takenPads.Add(helipad, team);
    }

    private void OnDrawGizmosSelected()
    {
        // Blue is checked first; white marks a pad with neither flag set.
        Gizmos.color = blu ? Color.blue : (red ? Color.red : Color.white);
        Gizmos.DrawWireSphere(transform.position, 3f);
    }
}
