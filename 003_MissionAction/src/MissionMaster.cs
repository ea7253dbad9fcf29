/*
 * Sets up a mission's battlefield: it finds the unit spawn points in the scene, assigns landing
 * zones to teams, fills spawns with vehicles or infantry, and places soldier groups around landing
 * zones and along convoy routes. Parsed spawns are kept in the shared `spawns` list; the position
 * lookups read it, so `ParseUnitSpawns` has to run before them. The per-side post setups come from
 * the abstract `Setting`, which subclasses supply. Team ids, sandbox difficulty and battle
 * generation are read from `PlayerData` on each call, so the amounts and soldier mixes follow the
 * current values. Subclasses override the virtual hooks, whose base versions return null, zero or
 * false, or do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Beebyte.Obfuscator.SkipRename]
public abstract partial class MissionMaster : MonoBehaviour {
	[Beebyte.Obfuscator.SkipRename]
	public MapDescriptor mapDescriptor;									// reference to the map descriptor of the selected battlefield
	
	#region Unit spawn setup
	[Beebyte.Obfuscator.SkipRename]
	public Transform unitSpawnRoot;										// reference to the parent gameObject that holds all unit spawn points
	/// <summary>
	/// Stays null until ParseUnitSpawns runs; every position lookup below iterates it.
	/// </summary>
	protected List<UnitSpawn> spawns;									// the parsed (found) list of unit spawns

	/// <summary>
	/// Supplied by the subclass; its `units` list is searched by `side` to get each team's post
	/// setups.
	/// </summary>
	public abstract DifficultySetting Setting { get; set; }
		
	/// <summary>
	/// Read from PlayerData on every access, not cached, so it follows any change of the current
	/// team.
	/// </summary>
	public int PlayerTeam {
		get { return PlayerData.CurrentTeam; }
	}
	
	public int EnemyTeam {
		get { return PlayerData.CurrentEnemyTeam; }
	}


	/// <summary>
	/// Forwards to Battlefield's evacuation counter; nothing is counted here.
	/// </summary>
	protected int GetEvacuatedAmount() {
		return Battlefield.GetEvacuatedCount ();
	}
	
	#endregion
	/// <summary>
	/// Ring width around a landing zone used by the spawn helpers below; by default taken from the
	/// current Setting.
	/// </summary>
	public virtual float LZSurroundRadius
	{
		get
		{
			return Setting.LZSurroundRadius;
		}
		
	}


	#region Spawn helpers
	/// <summary>
	/// Plain recursion: each call recomputes both smaller terms, so the work grows exponentially
	/// with n; for example n = 5 expands to 4 and 3 and returns 3 + 2 = 5.
	/// </summary>
	public static int GetFibonacci(int n) { 
		if (n == 0) 
			return 0; 
		if (n == 1) 
			return 1; 
		return GetFibonacci(n-1) + GetFibonacci(n-2); 
	}
		
	/// <summary>
	/// Searches in the mission outpost for all child holding the UnitSpawn component.
	/// </summary>
	protected void ParseUnitSpawns() {
		// Replaces any earlier list, so calling it again rescans instead of appending duplicates.
		spawns = new List<UnitSpawn>();
        Debug.Log("MissionMaster: Parsing unit spawns at " + unitSpawnRoot.name + ", has " + unitSpawnRoot.childCount + " children");
        ParseForUnitSpawnsRecursively (unitSpawnRoot, spawns);
        Debug.Log("MissionMaster: spawns count = " + spawns.Count);
	} // ParseUnitSpawns()

	/// <summary>
	/// Parses for unit spawns recursively.
	/// </summary>
	/// <param name="toCheck">To check.</param>
	/// <param name="listToAdd">List to add.</param>
	private void ParseForUnitSpawnsRecursively(Transform toCheck, List<UnitSpawn> listToAdd) {
		// An inactive object ends the walk for its whole subtree, so spawns under a disabled
		// parent are never found, even if they are active themselves.
		if(!toCheck.gameObject.activeSelf) {
			return;
		}
		UnitSpawn us = toCheck.GetComponent<UnitSpawn>();
		if (us != null) {
			listToAdd.Add (us);
		}
        // Depth-first: a parent's spawn is added before its children's, in hierarchy order.
        foreach (Transform t in toCheck) {
            ParseForUnitSpawnsRecursively (t, listToAdd);
		}
	} // ParseForUnitSpawnsRecursively()

	#endregion
	#region Helpers
	/// <summary>
	/// Maps the friendly flag to the player's or the enemy's team id and defers to the int
	/// overload, which returns null unless a subclass overrides it.
	/// </summary>
	protected virtual COINMissionMaster.VehicleComposition GetVehicleComposition(bool friendly) {
        if(friendly) {
            return GetVehicleComposition(PlayerTeam);
        } else {
            return GetVehicleComposition(EnemyTeam);
        }
	}

    protected virtual COINMissionMaster.VehicleComposition GetVehicleComposition(int side) {
        return null;
    }

	/// <summary>
	/// Returns the first parsed spawn within 0.5 units of the position, in parse order, cast to
	/// KillOrRescueOperation; null when no spawn is that close.
	/// </summary>
	protected virtual KillOrRescueOperation GetKillOrRescueOperation(Vector3 position) {
		foreach (UnitSpawn s in spawns) {
            if (Vector3.Distance(s.transform.position, position) < 0.5f) {
                return (KillOrRescueOperation)s;
			}
		}
		return null;
	}
	/// <summary>
	/// Spawns in range without the PreventLandingOp flag are skipped and the search continues, so a
	/// flagged spawn later in the list can still match.
	/// </summary>
	protected virtual KillOrRescueOperation GetPreventNavalLanding(Vector3 position) {
		foreach (UnitSpawn s in spawns) {
            if (Vector3.Distance(s.transform.position, position) < 0.5f) {
                KillOrRescueOperation desiredType = (KillOrRescueOperation) s;
				if(desiredType.PreventLandingOp)
					return desiredType;
			}
		}
		return null;
	}
	/// <summary>
	/// Same search as GetPreventNavalLanding, but it matches on the SupportLandingOp flag.
	/// </summary>
	protected virtual KillOrRescueOperation GetSupportNavalLanding(Vector3 position) {
		foreach (UnitSpawn s in spawns) {
            if (Vector3.Distance(s.transform.position, position) < 0.5f) {
                KillOrRescueOperation desiredType = (KillOrRescueOperation) s;
				if(desiredType.SupportLandingOp)
					return desiredType;
			}
		}
		return null;
	}
	/// <summary>
	/// Unlike the kill-or-rescue lookups, the type test happens before the cast, so a nearby spawn
	/// of another kind is passed over.
	/// </summary>
	protected virtual TankAttackOperation GetTankAttackOperation(Vector3 position) {
		foreach (UnitSpawn s in spawns) {
            if (Vector3.Distance(s.transform.position, position) < 0.5f && s is TankAttackOperation) {
                return (TankAttackOperation)s;
			}
		}
		return null;
	}
	protected virtual VehicleOutpost GetVehicleOutpost(Vector3 position) {
		foreach (UnitSpawn s in spawns) {
            if (Vector3.Distance(s.transform.position, position) < 0.5f && s is VehicleOutpost) {
                return (VehicleOutpost)s;
			}
		}
		return null;
	}
	#endregion
	
	#region VehicleInit
    protected virtual GameObject GetDownedHeloPrefab() { return null; }
    protected virtual GameObject GetDestroyedPatrolVehiclePrefab() { return null; }
    #endregion

	#region LandingInit
    public virtual bool IsEvacuationLocation(LandingZone lz) {
		return false;
	}
	
	public virtual Vector3 GetPositionForRegularSoldier(Vector3 nearPosition, float radius, int team){
		return Vector3.zero;
	}
	
	#region Only LandingZone position
	/// <summary>
	/// Only neutral landing zones that are neither convoy zones nor vehicle-capture-only are
	/// eligible. Team 1 draws first, so no zone goes to both teams; with 5 eligible zones, size1 =
	/// 2 and size2 = 4, team 1 gets 2 and team 2 gets the remaining 3.
	/// </summary>
	protected void InitOnlyLandingZones(int size1, int size2) {
		List<LandingZone> lzs = new List<LandingZone> ();
		foreach (LandingZone v in Battlefield.landingZones.Values) {
			if(v is ConvoyZone) {
				continue;
			}
			if(v.onlyVehicleCapture) {
				continue;
			}
			if(v.team != 0) {
				continue;
			}
			lzs.Add (v);
		}
		// Each pick is removed from the pool, and the loop stops early when the pool runs dry.
		int i1 = size1;
		while (i1 > 0 && lzs.Count > 0) {
			LandingZone lz = lzs.Random ();
			lzs.Remove (lz);
			i1--;
			PrepareLZ(lz, 1);
		}
		int i2 = size2;
		while (i2 > 0 && lzs.Count > 0) {
			LandingZone lz = lzs.Random();
			lzs.Remove(lz);
			i2--;
			PrepareLZ(lz, 2);
		}
	}

	/// <summary>
	/// Same two-stage draw as InitOnlyLandingZones, but over the given names with no eligibility
	/// filter; ownership is checked only later, inside PrepareLZ.
	/// </summary>
	protected void InitLZLine(string[] lzNames,int size1, int size2) {
		List<string> lzs = new List<string> (lzNames);
		int i1 = size1;
		while (i1 > 0 && lzs.Count > 0) {
			string lzName = lzs.Random ();
			lzs.Remove (lzName);
			i1--;
			PrepareLZ(lzName, 1);
		}
		int i2 = size2;
		while (i2 > 0 && lzs.Count > 0) {
			string lzName = lzs.Random();
			lzs.Remove(lzName);
			i2--;
			PrepareLZ(lzName, 2);
		}
	}

    /// <summary>
    /// Forwards only the zone and team, so PrepareLZ runs with its defaults: full capture and no
    /// fire delay.
    /// </summary>
    public void CaptureLZ(LandingZone lz, int team, bool fullCapture = true, float fireDelay = 0.0f)
    {
        PrepareLZ(lz, team);
    }
	/// <summary>
	/// Resolves the name through Battlefield and then uses the LandingZone overload with full
	/// capture.
	/// </summary>
	protected void PrepareLZ(string lzName, int team, bool fullCapture = true) 
    {
        PrepareLZ(Battlefield.GetLandingZone(lzName), team);
	}
	
	/// <summary>
	/// Only a neutral zone or one already held by the same team is filled; a zone of the other team
	/// is left as it is and only logged.
	/// </summary>
	protected void PrepareLZ(LandingZone lz, int team, bool fullCapture = true, float fireDelay = 0.0f) {
		if(lz.team == 0 || lz.team == team){
			List<SoldierPosition> lzSoldiers = Battlefield.GetSoldierPositionsIn(lz);
			// Partial capture removes Count / 2 + 1 random positions, since the loop bound is
			// inclusive: 6 positions gives c = 3, so 4 are removed and 2 are restored.
			if(!fullCapture){
				for (int i = 0, c = lzSoldiers.Count / 2; i <= c; i++) {
					lzSoldiers.Remove(lzSoldiers.Random());
				}
			}
			foreach (SoldierPosition p in lzSoldiers) {
				p.RestorePosition(team);
			}
		}
		else {
			Debug.Log ("MissionMaster.PrepareLZ: Cannot re-init lz " + lz.name + " of " + lz.team + " for team " + team + "!");
		}
	}

	/// <summary>
	/// Weakens a zone held by the other side, then always spawns rifle insurgents around it for
	/// byTeam, even when the zone is neutral or already theirs.
	/// </summary>
	public void PrepareAmbushLandingZone(LandingZone lz, int byTeam) {
		if(lz.team != 0 && lz.team != byTeam){
			List<SoldierPosition> lzSoldiers = Battlefield.GetSoldierPositionsIn(lz);
			// Keeps only capture points that still have soldiers, so every remaining entry is a
			// CapturePoint for the cast below.
			lzSoldiers.RemoveAll (p => (p.GetSoldiersInside () == 0 || !(p is CapturePoint)));
			if(lzSoldiers.Count > 0) {
				CapturePoint rndPosition = (CapturePoint)lzSoldiers.Random();
				rndPosition.ProduceSuicide();
			}
			// find vehicle:
			List<Vehicle> foundVs = Battlefield.GetVehiclesInRange(lz.team, lz.transform.position, lz.zoneRadius);
			// One random vehicle of the holding team inside the zone radius is destroyed and
			// removed from the list. A second one is destroyed only if more than one is left, so 2
			// found vehicles lose 1, and 3 or more lose 2.
			if(foundVs != null && foundVs.Count > 0) {
				Vehicle rndV = foundVs.Random();
				foundVs.Remove(rndV);
				rndV.CommitDieDamage();
				if(foundVs.Count > 1) {
					Vehicle rndV2 = foundVs.Random();
					rndV2.CommitDieDamage();
				}
			}
		}
		// ambush:
		SpawnInsurgencyAround(lz, byTeam);
	}
	
	public void PrepareCoverLandingZone(LandingZone lz, int byTeam) {
		SpawnCoverAround(lz, byTeam);
	}
	
	#endregion
	#endregion
	
	#region UnitInit
	/// <summary>
	/// Takes `amount` random spawns out of the caller's list, so the list shrinks, and fills each
	/// with the team's big post. Any exception in the loop is logged and ends it; spawns filled
	/// before it keep their units.
	/// </summary>
	protected void InitializeRandomDefenses(List<UnitSpawn> candidates, int amount, int team) {
		try {
            DifficultySetting setting = Setting;
			int i = 0;
			// Uses the first unit setting whose side equals the team.
			PostSetup defense = setting.units.Find(sus => sus.side == team).bigPost;
			for (; i < amount; i++) {
				UnitSpawn rndS1 = candidates.Random();
				candidates.Remove(rndS1);
				CaptureSpawn(rndS1, defense, team);
			}
		}
		catch (Exception e) {Debug.LogError ("MissionMaster: InitializeRandomDefenses caught exception: " + e);}
	}

    /// <summary>
    /// Fills one spawn with the team's big post, the same setup InitializeRandomDefenses uses.
    /// </summary>
    public void CaptureLandingZoneDefense(UnitSpawn spawn, int team)
    {
        CaptureSpawn(spawn, Setting.units.Find(sus => sus.side == team).bigPost, team);
    }

	/// <summary>
	/// Vehicle spawns get a randomized vehicle list, limited to boats for boat spawns. Infantry
	/// spawns get a random difficulty-based squad within the spawn radius. A spawn of any other
	/// kind gets nothing.
	/// </summary>
	public void CaptureSpawn(UnitSpawn spawn, PostSetup setup, int team) {
		if(spawn is VehicleUnitSpawn) {
			spawn.ProduceVehicles(RandomizeVehiclePostSetup(setup, spawn is BoatUnitSpawn), team);
		}
		else if(spawn is InfantryUnitSpawn) {
			SpawnInfantryAround(spawn.transform.position, spawn.radius, team);
		}
	}

    public virtual void SpawnOneConvoyFromOutpost(VehicleOutpost outpost, int team, LandingZone towardsLZ = null)
    {

    }

    public virtual void CaptureOutpost(VehicleOutpost vehicleOutpost, int byTeam)
    {
        //nothing
    }

	protected virtual int GetMissionSpecificSoldierVariant(int type, int team) {
		return 0;
	}

	/// <summary>
	/// Works on a filtered copy, so the candidate list itself is left untouched. Team 1 takes
	/// spawns from the lowest postLineForTeam1 first and team 2 from the highest; a spawn taken by
	/// one team is gone for the other.
	/// </summary>
	protected virtual void InitializePostDefenses(List<UnitSpawn> candidates, int amount1, int amount2) {
		List<UnitSpawn> defSpawns = candidates.FindAll (s => s.postDefense);
		defSpawns.RemoveAll (c => c.onlyForEnemyTeam);
        DifficultySetting setting = Setting;
		PostSetup defense1 = setting.units.Find(sus => sus.side == 1).smallPost;
		PostSetup defense2 = setting.units.Find(sus => sus.side == 2).smallPost;
		defSpawns.Sort ((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
		for (int i = 0; i < amount1 && defSpawns.Count > 0; i++) {
			int currentLine = defSpawns[0].postLineForTeam1;
			// Picks at random within the current line, so spawns on the same line are equally
			// likely.
			UnitSpawn rndPos1 = defSpawns.FindAll (p => p.postLineForTeam1 == currentLine).Random();
			defSpawns.Remove (rndPos1);
            // Boat spawns use the side's boatPost when one is configured; otherwise, like ground
            // spawns, they use its smallPost.
            if (rndPos1 is BoatUnitSpawn)
            {
                //for boat spawn
                var boatSetup = setting.units.Find(sus => sus.side == 1).boatPost;

                if(boatSetup != null)
                {
                    CaptureSpawn(rndPos1, boatSetup, 1);
                }
                else
                {
                    CaptureSpawn(rndPos1, defense1, 1);
                }
            }
            else
            {
                //for ground spawn
                CaptureSpawn(rndPos1, defense1, 1);
            }
		}
		// Descending sort, so team 2 now starts from the highest line left after team 1's picks;
		// in the example above it starts with the line-3 spawn.
		defSpawns.Sort ((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
		for (int i = 0; i < amount2 && defSpawns.Count > 0; i++) {
			int currentLine = defSpawns[0].postLineForTeam1;
            UnitSpawn rndPos2 = defSpawns.FindAll (p => p.postLineForTeam1 == currentLine).Random();
			defSpawns.Remove (rndPos2);
            if(rndPos2 is BoatUnitSpawn)
            {
                //for boat spawn
                var boatSetup = setting.units.Find(sus => sus.side == 2).boatPost;

                if (boatSetup != null)
                {
                    CaptureSpawn(rndPos2, boatSetup, 2);
                }
                else
                {
                    CaptureSpawn(rndPos2, defense2, 2);
                }
            }
            else
            {
                //for ground spawn
                CaptureSpawn(rndPos2, defense2, 2);
            }
		}
	}

    /// <summary>
    ///  change a enemy-POST to your team's one
    /// </summary>
    /// <param name="spawn"></param>
    /// <param name="team">your team</param>
    public virtual void CapturePostDefense(UnitSpawn spawn, int team)
    {
        // Uses the same setup choice as InitializePostDefenses, but for the given team: boatPost
        // for boat spawns when present, otherwise smallPost.
        if (spawn is BoatUnitSpawn)
        {
            SideUnitSetting sus = Setting.units.Find(sus1 => sus1.side == (team));
            PostSetup selSetup;
            if (sus.boatPost != null)
            {
                selSetup = sus.boatPost;
            }
            else
            {
                selSetup = sus.smallPost;
            }
            CaptureSpawn(spawn, selSetup, team);

        }
        else
        {
            CaptureSpawn(spawn, Setting.units.Find(sus => sus.side == (team)).smallPost, team);
        }
    }

    /// <summary>
    ///  destroy a outpost that belonged to enemy (team)
    /// </summary>
    /// <param name="spawn"></param>
    /// <param name="team">your team</param>
    public virtual void DestroyPostDefense(UnitSpawn spawn, int byTeam)
    {
        if(spawn is InfantryUnitSpawn)
        {
            //notes for enemy's outpost like this:
            // byTeam						= your team
            // targetTeam(enemyTeamForUs)	= byTeam == 1 ? 2:1, enemy id always is  1 or 2

            int targetTeam = byTeam == 1 ? 2 : 1;
            // Team ids are taken to be 1 and 2, so the target is the other one. Soldiers of that
            // team within the spawn radius of its infantry position are passed by id to the mass
            // cleanup; other spawn kinds only log an error.
            var infantrys = Battlefield.GetSoldiersInRange(targetTeam, spawn.GetInfantryPosition(targetTeam), spawn.radius);

            if (infantrys != null && infantrys.Count > 0)
            {
                Battlefield.LocalSoldierMassCleanup(infantrys.ConvertAll(w=>w.id), 3.0f, 10.0f);
            }
        }
        else
        {
            Debug.LogErrorFormat("MissionMaster.DestroyPostDefense for VehicleUnitSpawn is not implemented");
        }
    }

	public static List<string> RandomizeVehiclePostSetup (PostSetup postSetup, bool boatVehiclesOnly = false) {
		List<string> spawnVehicles = new List<string> ();
		// Unity's int Random.Range excludes its max, so the +1 makes the count inclusive: x = 2
		// and y = 4 gives 2, 3 or 4 vehicles.
		int unitAmount = UnityEngine.Random.Range ((int)postSetup.unitAmount.x, (int)postSetup.unitAmount.y + 1);

		float totalWeight = 0.0f;

		// With no choices the result is empty, whatever unitAmount is.
		if (postSetup.choices != null) {
			postSetup.choices.ForEach (u => totalWeight += u.chance);
			for (int vehiclesIndex = 0, toSpawn = unitAmount; vehiclesIndex < toSpawn; vehiclesIndex++) {
                if (boatVehiclesOnly)
                {
                    GameObject go = GetRandomWeightedUnitPrefab(postSetup.choices, totalWeight);
                    // In boat mode a drawn prefab without a PatrolBoatRiver component is logged
                    // and dropped, not redrawn, so the list can hold fewer names than unitAmount.
                    if (go.GetComponent<PatrolBoatRiver>() != null)
                    {
                        spawnVehicles.Add(go.name);
                    }
                    else
                    {
                        Debug.LogFormat("Cant spawn {0} to boat spawn!", go.name);
                    }
                }
                else
                {
                    spawnVehicles.Add(GetRandomWeightedUnit(postSetup.choices, totalWeight));
                }
			}
		}
		return spawnVehicles;
	}

	/// <summary>
	/// Returns just the prefab's name; CaptureSpawn passes these names on to ProduceVehicles.
	/// </summary>
	static string GetRandomWeightedUnit(List<UnitChoice> units, float totalWeight) {
		return GetRandomWeightedUnitPrefab (units, totalWeight).name;
	}

	static GameObject GetRandomWeightedUnitPrefab(List<UnitChoice> units, float totalWeight) {
		// Roulette pick: subtract weights until the roll falls inside one. With chances 1 and 3
		// (total 4), a roll of 2.5 passes the first entry (2.5 is not < 1), becomes 1.5, and picks
		// the second.
		float rnd = UnityEngine.Random.Range (0.0f, totalWeight);
		foreach (UnitChoice u in units) {
			if (rnd < u.chance) {
				return u.prefab;
			}
			rnd -= u.chance;
		}
		// The float Random.Range can return its max exactly, which passes every `<` test; this
		// fallback then picks a uniformly random choice.
		return units.Random ().prefab; // this totally shouln't happen.
	}

	/// <summary>
	/// Pairs each weight with the type id that BuildSoldierTypes uses for it: 4 rifleman, 2 rpg, 5
	/// mg, 1 manpad. The weights need not sum to 1, since the draw divides by their total.
	/// </summary>
	public static List<SoldierChance> BuildSoldierChances(float riflemanChance, float rpgChance, float mgChance, float manpadChance) {
		return new List<SoldierChance> {
			new SoldierChance(4, riflemanChance),
			new SoldierChance(2, rpgChance),
			new SoldierChance(5, mgChance),
			new SoldierChance(1, manpadChance)
		};
	}
	
	/// <summary>
	/// Each count is drawn inclusively from its x..y range. The arguments are passed in the
	/// overload's rifles, rpg, manpad, mg order.
	/// </summary>
	public static List<int> BuildSoldierTypes(InfantryGroup infantryGroup) {
		return BuildSoldierTypes(
			UnityEngine.Random.Range((int)infantryGroup.rifles.x, (int)infantryGroup.rifles.y + 1),
			UnityEngine.Random.Range((int)infantryGroup.rpg.x, (int)infantryGroup.rpg.y + 1),
			UnityEngine.Random.Range((int)infantryGroup.manpad.x, (int)infantryGroup.manpad.y + 1),
			UnityEngine.Random.Range((int)infantryGroup.mg.x, (int)infantryGroup.mg.y + 1)
		);
	}
	
	/// <summary>
	/// Fixed counts, grouped by type in this order; no shuffling is done.
	/// </summary>
	public static List<int> BuildSoldierTypes(int rifles, int rpg, int manpad, int mg) {
		List<int> soldierTypes = new List<int> ();
		for(int i = 0; i < rifles; i++) {
			soldierTypes.Add(4);
		}
		
		for(int i = 0; i < rpg; i++) {
			soldierTypes.Add(2);
		}
		
		for(int i = 0; i < manpad; i++) {
			soldierTypes.Add(1);
		}
		
		for(int i = 0; i < mg; i++) {
			soldierTypes.Add(5);
		}
		return soldierTypes;
	}
	
	/// <summary>
	/// Draws each soldier independently, so the mix varies around the weights; amount 0 gives an
	/// empty list.
	/// </summary>
	public static List<int> BuildSoldierTypes(int amount, List<SoldierChance> chances) {
		List<int> soldierTypes = new List<int> ();
		for (int i = 0; i < amount; i++) {
			soldierTypes.Add (GetRandomSoldierType (chances));
		}
		return soldierTypes;
	}
	
	/// <summary>
	/// The same roulette as GetRandomWeightedUnitPrefab, recomputing the total weight on every
	/// call.
	/// </summary>
	static int GetRandomSoldierType(List<SoldierChance> soldiers) {
		float totalWeight = 0.0f;
		soldiers.ForEach (s => totalWeight += s.chance);
		
		float rnd = UnityEngine.Random.Range(0f, totalWeight);
		foreach (SoldierChance s in soldiers) {
			if (rnd < s.chance) {
				return s.soldierType;
			}
			rnd -= s.chance;
		}
		return soldiers.Random ().soldierType; // this totally shouln't happen.
	}
	
	/// <summary>
	/// Places the squad in a ring 40 to 100 units beyond the position's radius. The int range 6..10
	/// gives 6 to 9 soldiers, and difficulties other than 2 to 4 keep these defaults.
	/// </summary>
	private void SpawnInfantryAmbushAround(Vector3 position, float positionRadius, int team) {
		float minRadius = positionRadius + 40;
		float maxRadius = positionRadius + 100;
		int amount = UnityEngine.Random.Range(6, 10);
		float riflemanChance = 0.65f;
		float rpgChance = 0.0f;
		float mgChance = 0.25f;
		// By default, up to generation 2 the weights are 0.65 rifle and 0.25 mg, totalling 0.9, so
		// about 72% of soldiers are riflemen and 28% machine gunners.
		float manpadChance = (PlayerData.BattleGeneration <= 2) ? 0.0f : 0.1f;
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			amount = UnityEngine.Random.Range(6, 12);
			riflemanChance = 0.6f;
			rpgChance = 0.0f;
			mgChance = 0.2f;
			manpadChance = (PlayerData.BattleGeneration <= 1) ? 0.0f : 0.2f; // combat+ we spawn manpads more frequently
			break;
		case 3:
			amount = UnityEngine.Random.Range(7, 14);
			riflemanChance = 0.35f;
			rpgChance = 0.0f;
			mgChance = 0.35f;
			manpadChance = 0.3f;
			break;
        case 4:
            amount = UnityEngine.Random.Range(12, 15);
            riflemanChance = 0.36f;
            rpgChance = 0.0f;
            mgChance = 0.32f;
            manpadChance = 0.32f;
            break;
		}
		List<SoldierChance> chances = BuildSoldierChances(
			riflemanChance,
			rpgChance,
			mgChance,
			manpadChance);
		SpawnSoldiersAround(position, minRadius, maxRadius, BuildSoldierTypes(amount, chances), team);
	}

	/// <summary>
	/// Fills a whole disk, from 0 out to outRadius. The default is 2 or 3 soldiers, and higher
	/// difficulties shift the weights away from riflemen.
	/// </summary>
	protected void SpawnInfantryAround(Vector3 position, float outRadius, int team) {
		
		float minRadius = 0;
		float maxRadius = outRadius;

		int amount = UnityEngine.Random.Range(2, 4);
		float riflemanChance = 0.55f;
		float rpgChance = 0.2f;
		float mgChance = 0.15f;
		float manpadChance = (PlayerData.BattleGeneration <= 2) ? 0.0f : 0.1f;
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			amount = UnityEngine.Random.Range(2, 5);
			riflemanChance = 0.35f;
			rpgChance = 0.2f;
			mgChance = 0.2f;
			manpadChance = (PlayerData.BattleGeneration <= 1) ? 0.0f : 0.2f; // combat+ we spawn manpads more frequently
			break;
		case 3:
			amount = UnityEngine.Random.Range(4, 8);
			riflemanChance = 0.15f;
			rpgChance = 0.3f;
			mgChance = 0.25f;
			manpadChance = 0.3f;
			break;
        case 4:
            amount = UnityEngine.Random.Range(5, 10);
            riflemanChance = 0.1f;
            rpgChance = 0.2f;
            mgChance = 0.3f;
            manpadChance = 0.4f;
            break;
		}
		List<SoldierChance> chances = BuildSoldierChances(
			riflemanChance,
			rpgChance,
			mgChance,
			manpadChance);
		SpawnSoldiersAround(position, minRadius, maxRadius, BuildSoldierTypes(amount, chances), team);
	}

    /// <summary>
    /// Spawns exactly the given types with no random mix, and passes the invulnerability time
    /// through.
    /// </summary>
    public void SpawnInfantryAround(Vector3 position, float outRadius, int team, List<int> soldierTypes, float invulnerableTill = 0f)
    {
        float minRadius = 0;
        float maxRadius = outRadius;

        SpawnSoldiersAround(position, minRadius, maxRadius, soldierTypes, team, invulnerableTill);
    }

	/// <summary>
	/// Always spawns for EnemyTeam; difficulty only changes the head count, since the mix comes
	/// from the name-based overload.
	/// </summary>
	private void SpawnInfantryAroundLZ(LandingZone lz){
		int amount = UnityEngine.Random.Range(3, 6);
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			amount = UnityEngine.Random.Range(8, 12);
			break;
		case 3:
			amount = UnityEngine.Random.Range(10, 14);
			break;
        case 4:
            amount = UnityEngine.Random.Range(12, 16);
            break;
		}
		SpawnSoldiersAround(lz.name, amount, EnemyTeam);
	}
		
	/// <summary>
	/// The count is fixed by the caller; difficulty changes only the mix, and this mix never
	/// includes machine gunners.
	/// </summary>
	private void SpawnSoldiersAround(string lzName, int soldierAmount, int team)
	{
		LandingZone selLZ = Battlefield.GetLandingZone(lzName);
		float riflemanChance = 0.65f;
		float rpgChance = 0.3f;
		float mgChance = 0.0f;
		float manpadChance = (PlayerData.BattleGeneration <= 2) ? 0.0f : 0.05f;
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			riflemanChance = 0.5f;
			rpgChance = 0.4f;
			mgChance = 0.0f;
			manpadChance = (PlayerData.BattleGeneration <= 1) ? 0.0f : 0.1f;
			break;
		case 3:
			riflemanChance = 0.4f;
			rpgChance = 0.4f;
			mgChance = 0.0f;
			manpadChance = 0.2f;
			break;
        case 4:
            riflemanChance = 0.25f;
            rpgChance = 0.5f;
            mgChance = 0.0f;
            manpadChance = 0.25f;
            break;
		}
		
		List<SoldierChance> chances = BuildSoldierChances(
			riflemanChance,
			rpgChance,
			mgChance,
			manpadChance);
		
		// Ring just outside the zone: zoneRadius 50 and LZSurroundRadius 100 give 60 to 150.
		float maxRadius = selLZ.zoneRadius + LZSurroundRadius;
		float minRadius = selLZ.zoneRadius + 0.1f * LZSurroundRadius;
		
		SpawnSoldiersAround(selLZ.transform.position, minRadius, maxRadius, BuildSoldierTypes(soldierAmount, chances), team);
	}

	/// <summary>
	/// Rifle-only group in the outer ring, from 40% to 100% of the surround width beyond the zone
	/// radius; difficulty changes only the head count.
	/// </summary>
	protected void SpawnInsurgencyAround(LandingZone lz, int team)
	{
		int amount = UnityEngine.Random.Range(2, 5);
		float riflemanChance = 1.0f;
		float rpgChance = 0.0f;
		float mgChance = 0.0f;
		float manpadChance = 0.0f;
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			amount = UnityEngine.Random.Range(2, 7);
			break;
		case 3:
			amount = UnityEngine.Random.Range(3, 8);
			break;
        case 4:
            amount = UnityEngine.Random.Range(4, 8);
            break;
		}
		
		List<SoldierChance> chances = BuildSoldierChances(
			riflemanChance,
			rpgChance,
			mgChance,
			manpadChance);
		
		float maxRadius = lz.zoneRadius + LZSurroundRadius;
		float minRadius = lz.zoneRadius + 0.4f * LZSurroundRadius;
		
		SpawnSoldiersAround(lz.transform.position, minRadius, maxRadius, BuildSoldierTypes(amount, chances), team);
	}
	
	// this spawns ambushes along the convoy route, be aware, that this IS team-agnostic!
	public void SpawnAmbushesAlongRoute(ConvoyZone from, LandingZone to, int byTeam, float cleanupFrom) {
		// The route is found by name through the convoy zone and PathMap. A missing route, or one
		// of 7 or fewer points, is logged and nothing is spawned.
		string routeName = from.GetConvoyRouteTo (to, true);
		List<Vector3> path = PathMap.GetPath(routeName);
        if (path == null) {
            Debug.LogErrorFormat("SpawnAmbushesAlongRoute could not find route from {0} to {1}", from.Alias, to.Alias);
            return;
        }
        if (path.Count <= 7)
        {
            Debug.LogErrorFormat("SpawnAmbushesAlongRoute could not spawn ambushed, because route from {0} to {1} is too short",from.Alias,to.Alias);
            return;
        }
		// Adjust to difficulty levels!
		int numSpawnRegions = UnityEngine.Random.Range(1,4);
		// Used below as the soldier count per region, not as a number of squads.
		int numSquadsPerRegion = UnityEngine.Random.Range(2, 7);
		float riflemanChance = 0.8f;
		float rpgChance = 0.2f;
		float mgChance = 0.0f;
		float manpadChance = 0.0f;
		
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			numSpawnRegions = UnityEngine.Random.Range(2, 5);
			numSquadsPerRegion = UnityEngine.Random.Range(2, 7);
			riflemanChance = 0.65f;
			rpgChance = 0.25f;
			mgChance = 0.1f;
			manpadChance = 0.0f;
			break;
		case 3:
			numSpawnRegions = UnityEngine.Random.Range(3, 6);
			numSquadsPerRegion = UnityEngine.Random.Range(3, 7);
			riflemanChance = 0.5f;
			rpgChance = 0.3f;
			mgChance = 0.1f;
			manpadChance = 0.1f;
			break;
        case 4:
            numSpawnRegions = UnityEngine.Random.Range(3, 7);
            numSquadsPerRegion = UnityEngine.Random.Range(3, 8);
            riflemanChance = 0.4f;
            rpgChance = 0.4f;
            mgChance = 0.1f;
            manpadChance = 0.1f;
            break;
		}
		// Skip first 10m of path regardless, then split path into regioncount parts. Therein find a random position, don't set it equal to itself, but a neighbour.
        int skipEquality = 10;
        // Only reachable when the path has 8 to 10 points, since 7 or fewer already returned above;
        // then no leading points are skipped.
        if (path.Count <= skipEquality)
        {
            skipEquality = 0;
        }
        // Splits the usable points evenly; the remainder at the end gets no region. A 40-point
        // path with 3 regions gives regionRange 10 and index ranges 10-19, 20-29 and 30-39.
        int regionRange = (path.Count - skipEquality) / numSpawnRegions;
		// A region advances only when something actually spawned. The 20-try cap bounds all
		// attempts together, so fewer regions than planned may get an ambush.
		for (int region = 0, tries = 0; region < numSpawnRegions && tries < 20; tries++) {
			int fromRegion = skipEquality + regionRange * region;
			int toRegion = Mathf.Min(skipEquality + regionRange * (region + 1), path.Count);
			int pathPosition = UnityEngine.Random.Range (fromRegion, toRegion);
			// Get a global position, find the direction forwards / backwards,  set a perpendicular spawn point +-(30, 70)m away, assemble soldier chances, spawn soldiers on given, but random, position
			Vector3 routePos = path [pathPosition];
			// Uses the previous point as neighbour, or the next one at index 0, so the direction
			// is taken from two different path points.
			Vector3 nextRoutePos = (pathPosition > 0) ? path [pathPosition - 1] : path [pathPosition + 1]; // if the last position was <= 10 from LZ, you would get into trouble with a direction vector of 0...
			Vector2 dir = routePos.GetXZ() - nextRoutePos.GetXZ();
			Vector2 perpDir = new Vector2 (dir.y, -dir.x);
			perpDir.Normalize();
			
			List<SoldierChance> randChances = BuildSoldierChances (riflemanChance, rpgChance, mgChance, manpadChance);
			// Each ambush group is given its own cleanup time, 1 to 10 after cleanupFrom, so the
			// groups are removed at slightly different times.
			float killAllMeAt = cleanupFrom + UnityEngine.Random.Range (1.0f, 10.0f);
			float direction = (UnityEngine.Random.Range (0f, 1f) > .5f) ? 1f : -1f;
            // The ambush sits 30-70 m sideways, along perpDir, and up to 30 m along the route.
            float sideOffset = direction * UnityEngine.Random.Range(30.0f, 70.0f);
            float alongOffset = UnityEngine.Random.Range(-30.0f, 30.0f);
            Vector3 ambushPos = routePos + new Vector3(sideOffset * perpDir.x - alongOffset * perpDir.y, 0, sideOffset * perpDir.y + alongOffset * perpDir.x);
			// The group is scattered 10 to 25 units around the ambush point, with no
			// invulnerability time.
			int spawned = SpawnSoldiersAround(ambushPos, 10.0f, 25.0f, BuildSoldierTypes(numSquadsPerRegion, randChances), byTeam, 0.0f, killAllMeAt);
			if(spawned > 0) {
				region++;
			}
		}
	}
	
	/// <summary>
	/// Same rifle-only outer ring as SpawnInsurgencyAround, but with smaller groups: 1 to 2 by
	/// default, up to 5 at difficulty 4.
	/// </summary>
	protected void SpawnCoverAround(LandingZone lz, int team)
	{
		int amount = UnityEngine.Random.Range(1, 3);
		float riflemanChance = 1.0f;
		float rpgChance = 0.0f;
		float mgChance = 0.0f;
		float manpadChance = 0.0f;
		switch (PlayerData.SandboxSettings.Difficulty) {
		case 2:
			amount = UnityEngine.Random.Range(1, 4);
			break;
		case 3:
			amount = UnityEngine.Random.Range(2, 5);
			break;
        case 4:
            amount = UnityEngine.Random.Range(2, 6);
            break;
		}
		
		List<SoldierChance> chances = BuildSoldierChances(
			riflemanChance,
			rpgChance,
			mgChance,
			manpadChance);
		
		float maxRadius = lz.zoneRadius + LZSurroundRadius;
		float minRadius = lz.zoneRadius + 0.4f * LZSurroundRadius;
		
		SpawnSoldiersAround(lz.transform.position, minRadius, maxRadius, BuildSoldierTypes(amount, chances), team);
	}
	
	#endregion
}
