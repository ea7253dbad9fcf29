/*
 * Keeps a static registry of team helipads that every BaseHelipad component in the scene shares.
 * On Start, each component registers its position, team and facing: team 1 is red and team 2 is
 * blu. Each registration recomputes that team's base centre as the mean of its listed pads, and
 * IsInsideBaseImmunity measures distance from that centre. Two tracks of state run side by side:
 * the per-team lists and takenPads serve TakeHelipad(int) and ReleaseHelipad(int, Vector3), while
 * helipadsTaken and timed reservations serve HelipadToTake. Destroying any one component clears
 * every table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// --------------------////////
// List of available helipads at the beginning
// Take a location than save it as Taken
// Query time to time if helipad is still reserved/Taken by another player
// Release when pilot is destroyed (respawning at HQ)
// --------------------////////
[Beebyte.Obfuscator.SkipRename]
public class BaseHelipad : MonoBehaviour
{
    /// <summary>
    /// Free pads per team in registration order; TakeHelipad(int) hands out index 0 and removes it
    /// from the list.
    /// </summary>
    public static List<Vector3> redHelipads = new List<Vector3>();
    public static List<Vector3> bluHelipads = new List<Vector3>();
    public static Dictionary<Vector3, float> helipadDirections = new Dictionary<Vector3, float>();
    /// <summary>
    /// Maps each registered position to its team, including team 0 pads from components with
    /// neither flag set.
    /// </summary>
    private static Dictionary<Vector3, int> helipads = new Dictionary<Vector3, int>();
    private static Dictionary<Vector3, bool> helipadsTaken = new Dictionary<Vector3, bool>();
    /// <summary>
    /// Holds the Time.time at which each reservation expires.
    /// </summary>
    private static Dictionary<Vector3, float> helipadsReserved = new Dictionary<Vector3, float>();
    /// <summary>
    /// Pads handed out from the team lists, kept with their team so ReleaseHelipad(int, Vector3)
    /// can return them.
    /// </summary>
    private static Dictionary<Vector3, int> takenPads = new Dictionary<Vector3, int>();

    /// <summary>
    /// Both centres stay at this distant point until a pad of that team is registered.
    /// </summary>
    private static Vector3 redBaseCenter = new Vector3(30000, 0, 0);
    private static Vector3 bluBaseCenter = new Vector3(30000, 0, 0);
    public static readonly float BaseImmunityRange = 300f;
    public static Vector3 lastTakenHelipad;
    private static float helipadReserveTime = 30f;
    [Beebyte.Obfuscator.SkipRename]
    public bool red;
    [Beebyte.Obfuscator.SkipRename]
    public bool blu = true;
	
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

    void Start()
    {
        // Red wins when both flags are set, and blu defaults to true; a component with neither
        // flag registers as team 0, which AddHelipad records but logs as an error.
        AddHelipad(red ? 1 : blu ? 2 : 0, transform.position, transform.eulerAngles.y);
    }
    public static bool IsInsideBaseImmunity(int team, Vector3 pos)
    {
        // Historic mode grants no immunity, and mission mode grants it only to the current team.
        if (PlayerData.IsHistoric || (PlayerData.IsMission && team != PlayerData.CurrentTeam))
            return false;
        if (team == 1)
            return Vector2.Distance(redBaseCenter.GetXZ(), pos.GetXZ()) < BaseImmunityRange;
        if (team == 2)
            return Vector2.Distance(bluBaseCenter.GetXZ(), pos.GetXZ()) < BaseImmunityRange;
        return false;
    }

    public static float GetHelipadYDirection(Vector3 hpad)
    {
        return helipadDirections.ContainsKey(hpad) ? helipadDirections[hpad] : 0;
    }

    public static Vector3 HelipadToTake(Vector3 padPos, int team)
    {
        List<Vector3> toRemoveList = new List<Vector3>();
        // Expired keys are gathered first and removed afterwards, because removing from a
        // Dictionary while enumerating its keys throws.
        foreach (Vector3 pad in helipadsReserved.Keys)
        {
            float timeRemaining = helipadsReserved[pad];
            if (timeRemaining < Time.time)
                toRemoveList.Add(pad);
        }
        // Release pads queried by someone but time is finished
        foreach (Vector3 dItem in toRemoveList)
        {
            helipadsReserved.Remove(dItem);
        }

        // The requested pad is granted directly if it belongs to the team and is neither taken nor
        // reserved, and it is reserved for helipadReserveTime seconds.
        if (helipads.ContainsKey(padPos) && helipads[padPos] == team && !helipadsTaken[padPos] && !helipadsReserved.ContainsKey(padPos))
        {
            helipadsReserved[padPos] = Time.time + helipadReserveTime;
            return (padPos);
        }

        List<Vector3> choices = new List<Vector3>();
        foreach (KeyValuePair<Vector3, int> orig in helipads)
        {
            Vector3 hpad = orig.Key;
            int tm = orig.Value;
            if (tm != team)
                continue;
            if (helipadsTaken[hpad])
                continue;
            if (helipadsReserved.ContainsKey(hpad))
                continue;
            choices.Add(hpad);
        }

        if (choices.Count > 0)
        {
            // Ranks by XZ distance from the world origin, not from padPos; unlike the direct match
            // above, the pad returned here is not reserved.
            choices.Sort((p1, p2) => Vector2.Distance(p1.GetXZ(), Vector2.zero).CompareTo(Vector2.Distance(p2.GetXZ(), Vector2.zero)));
            return choices[0];
        }
        Debug.LogError("BaseHelipad: HelipadToTake NO AVAILABLE PAD FOUND FOR TEAM " + team);
        // Vector3.zero is the "no pad" result.
        return (Vector3.zero);
    }

    public static bool IsCloseToAnyHelipad(Vector3 pos)
    {
        foreach (Vector3 rh in redHelipads)
        {
            // A full 3D distance under 6 units counts as close.
            if (Vector3.Distance(rh, pos) < 6)
                return true;
        }
        foreach (Vector3 bh in bluHelipads)
        {
            if (Vector3.Distance(bh, pos) < 6)
                return true;
        }
        return false;
    }


    public static void ReserveHelipad(Vector3 pad)
    {
        // Creates the entry or refreshes its expiry to 30 seconds from now.
        if (!helipadsReserved.ContainsKey(pad))
            helipadsReserved.Add(pad, 0);
        helipadsReserved[pad] = Time.time + helipadReserveTime;
    }

    public static void TakeHelipad(Vector3 pos)
    {
        Vector3 pad = Vector3.zero;
        // Matches on x and z only, with the last match winning; with no match, the key
        // Vector3.zero is the one marked taken.
        foreach (Vector3 hpad in helipads.Keys)
        {
            if (hpad.x == pos.x && hpad.z == pos.z)
            {
                pad = hpad;
            }
        }

        // The matched pad is marked taken, and lastTakenHelipad and the reservation removal use
        // the same pad.
        helipadsTaken[pad] = true;
        lastTakenHelipad = pad;
        if (helipadsReserved.ContainsKey(pad))
        {
            helipadsReserved.Remove(pad);
        }
    }

    public static void NetworkHelipadTaken(Vector3 pos)
    {
        // Starts from pos rather than zero, so an unmatched position gets its own entry; unlike
        // TakeHelipad(Vector3), this does not touch lastTakenHelipad.
        Vector3 pad = pos;
        foreach (Vector3 hpad in helipads.Keys)
        {
            if (hpad.x == pos.x && hpad.z == pos.z)
            {
                pad = hpad;
            }
        }
        helipadsTaken[pad] = true;
        if (helipadsReserved.ContainsKey(pad))
        {
            helipadsReserved.Remove(pad);
        }
    }

    public static void ReleaseHelipad(Vector3 position)
    {
        Vector3 pad = Vector3.zero;
        // The first x/z match wins here.
        foreach (Vector3 hpad in helipads.Keys)
        {
            if (hpad.x == position.x && hpad.z == position.z)
            {
                pad = hpad;
                break;
            }
        }
        // Clears only the taken flag; any reservation is left as it is.
        helipadsTaken[pad] = false;
    }

    public static void ReleaseHelipad(int team, Vector3 position)
    {
        Vector3 pad = Vector3.zero;
        // Searches takenPads, so only pads handed out by TakeHelipad(int) or
        // NetworkHelipadTaken(int, Vector3) can be returned this way.
        foreach (Vector3 hpad in takenPads.Keys)
        {
            if (hpad.x == position.x && hpad.z == position.z)
            {
                pad = hpad;
                break;
            }
        }
        // The pad goes back into the team list through AddHelipad, which overwrites its entries in
        // helipads, helipadsTaken and helipadDirections. Its stored facing is kept.
        if (takenPads.ContainsKey(pad))
        {
            AddHelipad(team, pad, GetHelipadYDirection(pad));
            takenPads.Remove(pad);
        }
    }

    public static Vector3 TakeHelipad(int team)
    {
        //on jours remove car sinon déja pris....
        if (team == 1)
        {
            if (redHelipads.Count > 0)
            {
                Vector3 position = redHelipads[0];
                // Removing the pad from the free list and recording it in takenPads keeps it from
                // being handed out twice.
                redHelipads.Remove(position);
                InnerTakeHelipad(team, position);
                return (position);
            }
            Debug.LogError("ALL HELIPAD TAKEN for team " + team);
            return Vector3.zero;
        }
        if (team == 2)
        {
            if (bluHelipads.Count > 0)
            {
                Vector3 position = bluHelipads[0];
                bluHelipads.Remove(position);
                InnerTakeHelipad(team, position);
                return (position); //on jours remove car sinon déja pris....
            }
            Debug.LogError("ALL HELIPAD TAKEN for team " + team);
            return Vector3.zero;
        }
        Debug.Log("UNKNOWN TEAM ON TakeHelipad = " + team);
        return Vector3.zero;
    }

    private static void InnerTakeHelipad(int team, Vector3 pos)
    {
        // Dictionary.Add throws if the position is already in takenPads.
        takenPads.Add(pos, team);
    }

    static void AddHelipad(int team, Vector3 position, float yDirection = 0)
    {
        // Every table is keyed by exact position, so an existing entry is overwritten here.
        helipads[position] = team;
        helipadsTaken[position] = false;
        helipadDirections[position] = yDirection;
        if (team == 1)
        {
            redHelipads.Add(position);
            // Example: pads at (0,0,0) and (20,0,0) give a centre of (10,0,0); removals from the
            // list do not recompute the centre.
            redBaseCenter = FindAverage(redHelipads);
        }
        else
            if (team == 2)
        {
            bluHelipads.Add(position);
            bluBaseCenter = FindAverage(bluHelipads);
        }
        else
            Debug.LogError("HELIPAD ERROR!!! Unknown team " + team + " on helipad at " + position);

    }

    /// <summary>
    /// Called only right after an Add, so Count is at least 1 and the division is defined.
    /// </summary>
    static Vector3 FindAverage(List<Vector3> pads)
    {
        Vector3 average = Vector3.zero;
        pads.ForEach(p => average += p);
        average = average / pads.Count;
        return average;
    }

    public static void NetworkHelipadTaken(int team, Vector3 pos)
    {
        Vector3 pad = Vector3.zero;
        if (team == 1)
        {
            foreach (Vector3 hpad in redHelipads)
            {
                if (hpad.x == pos.x && hpad.z == pos.z)
                {
                    pad = hpad;
                    break;
                }
            }
            // With no match, pad stays Vector3.zero, and that key is what goes into takenPads
            // below.
            redHelipads.Remove(pad);

        }
        if (team == 2)
        {
            foreach (Vector3 hpad in bluHelipads)
            {
                if (hpad.x == pos.x && hpad.z == pos.z)
                {
                    pad = hpad;
                    break;
                }
            }
            bluHelipads.Remove(pad);
        }
        // Runs for any team value and throws if the pad is already recorded as taken.
        takenPads.Add(pad, team);
    }

    private void OnDrawGizmosSelected()
    {
        // Blu is checked first here, while Start gives red priority.
        Gizmos.color = blu ? Color.blue : red ? Color.red : Color.white;
        Gizmos.DrawWireSphere(transform.position, 3f);
    }
}
