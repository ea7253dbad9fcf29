/*
 * Keeps the player's squads and per-battle helicopter cooldowns in static state, and saves both
 * through PlayerPrefsSerializer under "Squads", "CurrentSquadName" and "ModelCooldown". Initialize
 * must run first. It loads and repairs the saved squads, falls back to generated defaults,
 * restores the selected squad, then loads cooldowns and drops stale battles. CurrentSquad decides
 * which squad a match uses: the historic mission's squad, a special squadron named by the active
 * sandbox or PvP map conditions, or the selected one. Readiness checks go to historic repair
 * timers while a historic mission runs and to the saved battle cooldowns otherwise.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Beebyte.Obfuscator.SkipRename]
public static class PlayerData
{
	/// <summary>
	/// Selected squad; it may point at a temporary squad that is not in squads, set through
	/// SetCurrentSquad.
	/// </summary>
	private static SquadData current = null;
	/// <summary>
	/// Stored squads; the mutating methods re-sort it with SortSquads, so index 0 is the first
	/// squad in nation, generation, helicopter-count and creation order.
	/// </summary>
	private static List<SquadData> squads = new List<SquadData>();

    /// <summary>
    /// Rows are generations 1 to 4, and each row holds the three models GetSingleSquadronFor tries,
    /// so row gen - 1 feeds generation gen.
    /// </summary>
    private static string[][] sovSingleRaw = new string[][]
    {
        new string[] { "Mi-1MU", "Ka-15", "Mi-4AV" },
        new string[] { "Mi-2URP", "Mi-8T-TV", "Ka-25" },
        new string[] { "Mi-8MTV", "Mi-24V", "Ka-29" },
        new string[] { "Ka-52", "Ka-60", "Mi-24VM" }
    };
    /// <summary>
    /// Same layout, used for every nation team other than the one GetSingleSquadronFor matches to
    /// sovSingleRaw.
    /// </summary>
    private static string[][] usaSingleRaw =
    {
        new string[] { "OH-13S", "H-25A", "H-21" },
        new string[] { "H-34", "UH-1D", "AH-1G" },
        new string[] { "HH-53", "AH-1J", "AH-1S" },
        new string[] { "AH-1Z", "MH-60S", "AH-6" }
    };
    /// <summary>
    /// Cache of built single-player squads, at most one per nation team and generation pair; it is
    /// never saved.
    /// </summary>
    private static List<SquadData> SingleSquadrons = new List<SquadData>();

    #region Special Squadrons

    /// <summary>
    /// Static description of a special squadron, turned into a temporary SquadData by
    /// BuildTemporarySpecialSquadrion.
    /// </summary>
    private class SquadSchematic
    {
        public string Name;
        public int Nation;
        public int Generation;
        public List<HelicopterSchematic> Helicopters;
    }

    private class HelicopterSchematic
    {
        public string Model;
        public int Armament;
        public int DoorGunner;
        public bool Flare;
        /// <summary>
        /// Each pair is passed as (key, value) to HelicopterData.AddSoldierOfType; null means no
        /// extra soldiers are added.
        /// </summary>
        public Dictionary<int, int> SpecialSoldiers;
    }


    /// <summary>
    /// Each key equals its schematic's Name, and GetSpecialSquadrion looks entries up by the name
    /// given in map conditions.
    /// </summary>
    private static Dictionary<string, SquadSchematic> SpecialSquadronSchematics = new Dictionary<string, SquadSchematic>()
    {
        { "Chetlane", new SquadSchematic()
        {
            Name = "Chetlane",
            Generation = 1,
            Nation = 0,
            Helicopters = new List<HelicopterSchematic>()
            {
                new HelicopterSchematic()
                {
                    Model = "PC-5",
                    Armament = 1,
                    DoorGunner = 0,
                    Flare = true,
                    SpecialSoldiers = new Dictionary<int, int>()
                    {
                        { 1, 1 }
                    },
                },
                new HelicopterSchematic()
                {
                    Model = "PC-8",
                    Armament = 1,
                    DoorGunner = 1,
                    Flare = true,
                    SpecialSoldiers = new Dictionary<int, int>()
                    {
                        { 1, 2 },
                        { 2, 3 },
                        { 3, 4 }
                    },
                },
                new HelicopterSchematic()
                {
                    Model = "PC-24",
                    Armament = 1,
                    DoorGunner = 0,
                    Flare = true,
                },
            }
        } 
        },
        { "Pacaki", new SquadSchematic()
        {
            Name = "Pacaki",
            Generation = 1,
            Nation = 1,
            Helicopters = new List<HelicopterSchematic>()
            {
                new HelicopterSchematic()
                {
                    Model = "PC-5",
                    Armament = 1,
                    DoorGunner = 0,
                    Flare = true,
                    SpecialSoldiers = new Dictionary<int, int>()
                    {
                        { 1, 1 }
                    },
                },
                new HelicopterSchematic()
                {
                    Model = "PC-8",
                    Armament = 1,
                    DoorGunner = 1,
                    Flare = true,
                    SpecialSoldiers = new Dictionary<int, int>()
                    {
                        { 1, 2 },
                        { 2, 3 },
                        { 3, 4 }
                    },
                },
                new HelicopterSchematic()
                {
                    Model = "PC-24",
                    Armament = 1,
                    DoorGunner = 0,
                    Flare = true,
                },
            }
        }
        },
    };

    /// <summary>
    /// Built special squadrons by schematic name; filled on demand, kept while the process runs and
    /// never saved.
    /// </summary>
    private static Dictionary<string, SquadData> TemporarySpecialSquadrons = new Dictionary<string, SquadData>();

    #endregion

	/// <summary>
	/// Must run before other members read squads or cooldowns; squads load first so a selected
	/// squad exists before anything queries it.
	/// </summary>
	public static void Initialize()
	{
		LoadSquadInfo();
		LoadModelCooldowns();
	}

	[Beebyte.Obfuscator.Skip]
	private static void LoadSquadInfo()
    {
        // Stays null when deserialization throws, so a failed load falls through to the default
        // squads below.
        object load = null;
        try
        {
            load = PlayerPrefsSerializer.Load("Squads");
        }
		catch (Exception e)
		{
			Debug.LogError("SQUADS CORRUPTED! REVERTING TO DEFAULT SQUADS! PlayerData LoadSquadInfo could not load squad because of '" + e.ToString() + "'");
		}

		if (load != null)
		{
			squads = (List<SquadData>)load;
			
			// Drops temporary and invalid squads before Init runs, and may itself generate
			// defaults and choose current.
			ClearEmptySquads();
			
			foreach (var s in squads)
			{
				s.Init();
			}
		}

		// Reached when nothing was stored or everything was pruned; GenerateDefaultSquads also
		// picks a random current.
		if (squads == null || squads.Count == 0)
        {
		  GenerateDefaultSquads();
        }

		if (squads.Count != 0)
		{
			// Sorting before the name lookup makes the fallback below take the first squad in sort
			// order.
			SortSquads();
			
			var cname = PlayerPrefsSerializer.Load("CurrentSquadName");
			if (cname != null)
			{
				string squadName = (string)cname;
				// Find returns the first match, so with duplicate names the earliest in sort order
				// wins; an unknown name sets current to null and the fallback takes squads[0].
				current = squads.Find(s => s.Name == squadName);
			}
			if (current == null)
			{
				if (squads.Count > 0)
				{ 
					current = squads[0];
				}
				else
				{
					Debug.LogError("Can't select the squad - none existing");
				}
			}
		}
        else
        {
            Debug.LogError("Couldn't load squads - none found in the end");
        }
    }

	[Beebyte.Obfuscator.Skip]
    public static void SaveSquadInfo(bool checkEmptySquads = false)
	{
		// Only callers passing true get pruning and re-sorting; a plain call writes squads in
		// their present order.
		if (checkEmptySquads)
		{
			ClearEmptySquads();
			SortSquads();
		}

        PlayerPrefsSerializer.Save("Squads", squads);

		// A temporary current squad is not in squads, so its name is not written and the
		// previously saved selection survives.
		if (current != null)
		{
			if (squads.Contains(current))
			{
				PlayerPrefsSerializer.Save("CurrentSquadName", current.Name);
			}
		}
	}

	private static void ClearEmptySquads()
	{
		// Walks backwards so RemoveAt does not shift indices still to be visited.
		for (int i = squads.Count - 1; i >= 0; i--)
		{
			SquadData s = squads[i];
			if (s.ShouldBeRemoved())
			{
				squads.RemoveAt(i);
			}
			else if (s.TemporarySquad)
			{
				squads.RemoveAt(i);
			}
			else 
			{
				// Each remaining squad gets one repair attempt, and those still flagged afterwards
				// are dropped.
				s.FixIfNeeded();
				if (s.ShouldBeRemoved())
				{
					squads.RemoveAt(i);
				}
			}
		}

		if (squads.Count == 0)
		{
			GenerateDefaultSquads();
		}

		// Keeps current valid after removals; squads cannot be empty here because defaults were
		// generated above.
		if (current == null || !squads.Contains(current))
		{
			
			current = squads[0];
		}
	}

    /// <summary>
    /// AddTestSquad skips names already present, so a second call adds nothing new, yet current is
    /// re-chosen at random among all squads on every call.
    /// </summary>
    public static void GenerateDefaultSquads()
	{
		Debug.Log("PlayerData.GenerateDefaultSquads called");
		AddTestSquad(1, "Soviet Gen 1", "Mi-1MU", "Ka-15", "Yak-24");
		AddTestSquad(1, "USA Gen 1", "OH-13S", "H-25A", "H-19");

        current = squads[UnityEngine.Random.Range(0, squads.Count)];
    }

	private static void AddTestSquad(int gen, string squadName, string model1, string model2, string model3)
	{
		// The duplicate guard compares names only.
		if (squads.Find(a => a.Name == squadName) != null)
		{// existing
			return;
		}

		// NewSquad adds, selects and saves the fresh squad before any helicopter is tried, so it
		// stays in squads even if every model is rejected.
		SquadConstructor sc = new SquadConstructor(PlayerData.NewSquad(ProduceFreshSquad(gen)));
		sc.NewSquadName(squadName);
		// The last flag is true only for generations above 2; a model joins the squad only when
		// LetsTryHelicopter accepts it.
		if (sc.LetsTryHelicopter(model1, 1, 0, gen > 2 ? true : false))
		{
			sc.AddHelicopterToSquad();
		}
		if (sc.LetsTryHelicopter(model2, 1, 0, gen > 2 ? true : false))
		{
			sc.AddHelicopterToSquad();
		}
		if (sc.LetsTryHelicopter(model3, 1, 0, gen > 2 ? true : false))
		{
			sc.AddHelicopterToSquad();
		}
	}

    #region Special Squadrons
	
    /// <summary>
    /// Reuses the cached squad for a nation team and generation, building it once otherwise; gen
    /// must be 1 to 4 because it indexes the four-row tables as gen - 1, so gen 3 reads row 2.
    /// </summary>
    private static SquadData GetSingleSquadronFor(int nationTeam, int gen)
    {
		SquadData sq = SingleSquadrons.Find(s => s.NationTeam == nationTeam && s.Generation == gen);
        if (sq == null)
        {
            SquadData s = ProduceFreshSquad(gen);
            s.Name = Localization.Get("Squad.SingleplayerOnly");
			// Being temporary lets SetCurrentSquad select it without it being in squads, and
			// ClearEmptySquads would drop it if it ever got there.
			s.TemporarySquad = true;

            string[][] rawArray = usaSingleRaw;
            if (nationTeam == (int)PhotonNetworkData.NationTeam.SOV)
            {
                rawArray = sovSingleRaw;
            }

			string[] raw = rawArray[gen - 1];

			SquadConstructor sc = new SquadConstructor(s);
            if(sc.LetsTryHelicopter(raw[0], 1, 0, gen > 2 ? true : false))
            {
				sc.AddHelicopterToSquad();
            }
			if (sc.LetsTryHelicopter(raw[1], 1, 0, gen > 2 ? true : false))
			{
				sc.AddHelicopterToSquad();
			}
			if (sc.LetsTryHelicopter(raw[2], 1, 0, gen > 2 ? true : false))
			{
				sc.AddHelicopterToSquad();
			}
			
			// Cached even when some models were rejected, so later calls return the same partial
			// squad.
			SingleSquadrons.Add(s);
			sq = s;
        }

        return sq;
    }

	/// <summary>
	/// For an unknown schematic name nothing is cached, so every call retries the build, logs again
	/// and falls back to current.
	/// </summary>
	private static SquadData GetSpecialSquadrion(string name)
	{
		if (!TemporarySpecialSquadrons.ContainsKey(name))
		{
			BuildTemporarySpecialSquadrion(name);
		}

		return TemporarySpecialSquadrons.TryGetValue(name, out SquadData squadron) ? squadron : current;
	}

	private static void BuildTemporarySpecialSquadrion(string name)
	{
		// On a missing key, TryGetValue leaves schematic null, which is handled just below.
		SpecialSquadronSchematics.TryGetValue(name, out SquadSchematic schematic);
		if (schematic == null)
		{
			Debug.LogError("PlayerData.BuildTemporarySpecialSquadrion cant find schematic for " + name);
			return;
		}

		// Dictionary.Add below would throw on a duplicate key, so an existing entry ends the
		// build.
		if (TemporarySpecialSquadrons.ContainsKey(name))
		{
			Debug.LogError("PlayerData.BuildTemporarySpecialSquadrion already have temporary squadron for " + name);
			return;
		}

		SquadData s = new SquadData(schematic.Generation, name);
		s.TemporarySquad = true;

		s.ApplyNation(schematic.Nation);
		foreach (var item in schematic.Helicopters)
		{
			// Built with the schematic's armament, door gunner and flare values; the last argument
			// is fixed at 0.
			SquadData.HelicopterData helicopter = new SquadData.HelicopterData(item.Model, item.Armament, item.DoorGunner, item.Flare, 0);
			// soldiers
			if (item.SpecialSoldiers != null)
			{
				foreach (var key in item.SpecialSoldiers.Keys)
				{
					int value = item.SpecialSoldiers[key];
					helicopter.AddSoldierOfType(key, value);
				}
			}

			s.AddHelicopter(helicopter, true);
		}

		TemporarySpecialSquadrons.Add(name, s);
	}

	#endregion

	public static SquadData ProduceFreshSquad(int gen)
	{
        return new SquadData(gen, Localization.Get("Squad.FreshName"));
	}

	/// <summary>
	/// AddSquad already saves once; the second save runs after current is set, so CurrentSquadName
	/// records the new squad.
	/// </summary>
	public static SquadData NewSquad(SquadData newSquad)
	{
		AddSquad(newSquad);		
		current = newSquad;
		SaveSquadInfo();

		return newSquad;
	}
    private static void AddSquad(SquadData squad)
    {
		squad.JustUsed();
        squads.Add(squad);

		SortSquads();

		SaveSquadInfo();
    }

	/// <summary>
	/// Does nothing when squad is not stored; newSquad is appended and then sorted into place, and
	/// it takes over the selection if the replaced squad was current.
	/// </summary>
	public static void ReplaceSquad(SquadData squad, SquadData newSquad)
	{
		if (squads.Contains(squad))
		{
			squads.Remove(squad);
			squads.Add(newSquad);
			if (current == squad)
			{
				current = newSquad;
			}
			SortSquads();
			SaveSquadInfo();
		}
	}

	public static void SetCurrentSquad(SquadData squad)
	{
		// Temporary squads can become current without being stored; they skip JustUsed, sorting
		// and saving, so the saved selection stays on the last stored squad.
		if (squads.Contains(squad) || squad.TemporarySquad)
		{
			current = squad;
			if (!squad.TemporarySquad)
			{
				squad.JustUsed();
				SortSquads();
				SaveSquadInfo();
			}
		}
	}

	public static void DeleteSquad(SquadData squad)
	{
		if (squads.Contains(squad))
		{
			squads.Remove(squad);
			// Current is re-picked as the first squad in sort order only when the deleted one was
			// selected.
			if (squad == current)
			{
				SortSquads();
				if (squads.Count > 0)
				{ 
					current = squads[0];
				}
			}
			SaveSquadInfo();
		}
	}

	/// <summary>
	/// Historic missions take precedence, then mission mode with sandbox settings, then PvP
	/// settings; in both non-historic branches a special squadron named in the map conditions for
	/// current's nation team replaces current, and an empty name keeps current.
	/// </summary>
	public static SquadData CurrentSquad
	{
		get 
		{
			if (IsHistoric)
            {
                return HistoricMissionMaster.Instance.CurrentMissionSquad;
            }
			else if (IsMission)
            {
                if (SandboxSettings != null && SandboxSettings.MapConditions != null)
                {
                    if (current.NationTeam == 1 && SandboxSettings.MapConditions.specialSquadronNameForTeam1 != string.Empty) // 1 = SOVIET
                    {
                        return GetSpecialSquadrion(SandboxSettings.MapConditions.specialSquadronNameForTeam1);
                    }
                    else if (current.NationTeam == 2 && SandboxSettings.MapConditions.specialSquadronNameForTeam2 != string.Empty) // 2 = US
                    {
                        return GetSpecialSquadrion(SandboxSettings.MapConditions.specialSquadronNameForTeam2);
                    }
                }

                return current;
            }
            else
            {
                if (PvPSettings != null)
                {
                    if (current.NationTeam == 1 && PvPSettings.MapConditions.specialSquadronNameForTeam1 != string.Empty) // 1 = SOVIET
                    {
                        return GetSpecialSquadrion(PvPSettings.MapConditions.specialSquadronNameForTeam1);
                    }
                    else if (current.NationTeam == 2 && PvPSettings.MapConditions.specialSquadronNameForTeam2 != string.Empty) // 2 = US
                    {
                        return GetSpecialSquadrion(PvPSettings.MapConditions.specialSquadronNameForTeam2);
                    }
                }

                return current;
            }
        }
	}

	public static int CurrentTeam
	{
		get
		{
			// 0 when no squad resolves; otherwise the resolved squad's team, which for a special
			// squadron comes from its schematic.
			return CurrentSquad != null ? CurrentSquad.NationTeam : 0;
		}
	}

	public static int CurrentEnemyTeam
	{
		get
		{
			// Any team other than 1 maps to enemy 1, so team 2 gives 1 and team 1 gives 2; 0 when
			// no squad resolves.
			return CurrentSquad != null ? (CurrentSquad.NationTeam == 1 ? 2 : 1) : 0;
		}
	}

	public static int BattleGeneration { get; set; }

    /// <summary>
    /// Same test as IsHistorical.
    /// </summary>
    public static bool IsHistoric
    {
        get { return IsHistorical; }
    }

    public static bool IsHistorical
    {
        // True whenever a HistoricMissionMaster instance exists.
        get { return HistoricMissionMaster.Instance != null; }
    }

    /// <summary>
    /// The historic branches of ModelRepair, ModelDead and the readiness checks dereference this,
    /// so it must be set whenever a historic mission is running.
    /// </summary>
    public static HistoricCampaignSettings HistoricSettings { get; set; }

    #region Sandbox settings
    
    public class SandboxMissionSettings
    {
        public string Map;
        public string Mission;
        public int NationTeam;
        public int PlayerAmount;
        public int Difficulty;
        public int ConcurrentTasks = 2;
        public int TotalTasks = -1;
        public int HardcoreModeValue;
        public int AdditionalTimer;
        public bool AdvancedMode;

        public const int DIFFICULTY_EASY = 1;
        public const int DIFFICULTY_MEDIUM = 2;
        public const int DIFFICULTY_HARD = 3;
        public const int DIFFICULTY_VERYHARD = 4;

        public const int ADDITIONAL_TIMER_DEFAULT = 0;
        public const int ADDITIONAL_TIMER_90LESS = 1;
        public const int ADDITIONAL_TIMER_90MORE = 2;
        public const int ADDITIONAL_TIMER_180MORE = 3;

        private GameData.MapConditions _mapCon = null;

        public SandboxMissionSettings() { }

        /// <summary>
        /// values holds NationTeam, PlayerAmount, Difficulty, ConcurrentTasks, TotalTasks and
        /// HardcoreModeValue at indices 0 to 5, with optional AdvancedMode and AdditionalTimer at 6
        /// and 7; an array shorter than 6 throws, and a 7-element array leaves AdditionalTimer at
        /// 0.
        /// </summary>
        public SandboxMissionSettings(string map, string mode, int[] values)
        {
            Map = map;
            Mission = mode;

            NationTeam = values[0];
            PlayerAmount = values[1];
            Difficulty = values[2];
            ConcurrentTasks = values[3];
            TotalTasks = values[4];
            HardcoreModeValue = values[5];
            if (values.Length > 6)
            {
                AdvancedMode = values[6] == 1;
            }
            if (values.Length > 7)
            {
                AdditionalTimer = values[7];
            }
        }

        /// <summary>
        /// Only the value 1 counts as hardcore.
        /// </summary>
        public bool HardcoreMode { get { return HardcoreModeValue == 1; } }

        /// <summary>
        /// Looked up once per settings object and cached; a null result is looked up again on the
        /// next read.
        /// </summary>
        public GameData.MapConditions MapConditions
        {
            get
            {
                if (_mapCon == null)
                {
                    _mapCon = GameData.GetMapConditions(Map);
                }
                return _mapCon;
            }
        }

        /// <summary>
        /// Emits the same eight-value order the three-argument constructor reads, so the list
        /// turned back into an array round-trips.
        /// </summary>
        public List<int> GetNetworkVersion()
        {
            return new List<int>() { NationTeam, PlayerAmount, Difficulty, ConcurrentTasks,
                    TotalTasks, HardcoreModeValue, AdvancedMode ? 1 : 0, AdditionalTimer };
        }
    }

    public static SandboxMissionSettings SandboxSettings { get; private set; }

    public static void UseSandboxSettings(SandboxMissionSettings sms)
    {
        SandboxSettings = sms;
    }

    public static void DropSandboxSettings()
    {
        SandboxSettings = null;
    }

    public static int SandboxDifficulty
    {
        get
        {
            return SandboxSettings != null ? SandboxSettings.Difficulty : 0;
        }
    }

    #endregion

    #region PvP settings
    
    public class PvPMissionSettings
    {
        public string Map;
        public string Mode;
        public int SideAmount;
        public bool AdvancedOnly;
        public bool HardcoreMode;

        private GameData.MapConditions _mapCon = null;

        public PvPMissionSettings() { }

        /// <summary>
        /// values needs at least three entries: side amount, then 1 flags for advanced-only and
        /// hardcore.
        /// </summary>
        public PvPMissionSettings(string map, string mode, int[] values)
        {
            Map = map;
            Mode = mode;

            SideAmount = values[0];
            AdvancedOnly = values[1] == 1;
            HardcoreMode = values[2] == 1;
        }
        
        public GameData.MapConditions MapConditions
        {
            get
            {
                if (_mapCon == null)
                {
                    _mapCon = GameData.GetMapConditions(Map);
                }
                return _mapCon;
            }
        }

        public List<int> GetListOfValues()
        {
            return new List<int>()
            {
                SideAmount,
                AdvancedOnly ? 1 : 0,
                HardcoreMode ? 1 : 0
            };
        }

        /// <summary>
        /// Unlike the constructor it returns null on null or short input, and it leaves Map and
        /// Mode null.
        /// </summary>
        public static PvPMissionSettings CreateFromValues(int[] values)
        {
            if (values == null || values.Length < 3)
            {
                return null;
            }

            return new PvPMissionSettings()
            {
                SideAmount = values[0],
                AdvancedOnly = values[1] == 1,
                HardcoreMode = values[2] == 1
            };
        }
    }

    public static PvPMissionSettings PvPSettings { get; private set; }

    /// <summary>
    /// Returns 0 in historic missions and whenever the current mode's settings are absent;
    /// otherwise the active map conditions decide.
    /// </summary>
    public static int GetDefaultSoldierVariantForThisGame(int type, int team)
    {
        if (IsHistoric)
        {
            return 0;
        }
        else if (IsMission)
        {
            if (SandboxSettings != null)
            {
                return SandboxSettings.MapConditions.GetSoldierVariantFor(type, team);
            }

            return 0;
        }
        else
        {
            if (PvPSettings != null)
            {
                return PvPSettings.MapConditions.GetSoldierVariantFor(type, team);
            }

            return 0;
        }
    }

    public static void UsePvPSettings(PvPMissionSettings pvp)
    {
        PvPSettings = pvp;
        // Reads pvp.SideAmount, so passing null throws here; DropPvPSettings is the way to clear.
        Debug.Log("new pvp settings side size = " + pvp.SideAmount);
    }

    public static void DropPvPSettings()
    {
        PvPSettings = null;
    }

    #endregion
    #region Historic settings

    public class HistoricCampaignSettings
    {
        public GameData.HistoricCampaign campaign;
        public GameData.HistoricMission mission;
        /// <summary>
        /// Models lost for the rest of the campaign; filled only at difficulty 2 or higher.
        /// </summary>
        public List<string> deadHelicopters = new List<string>();
        public int Difficulty = 1;
        public Dictionary<string, DateTime> repairHelicopters = new Dictionary<string, DateTime>();

        public HistoricCampaignSettings(GameData.HistoricCampaign camp, GameData.HistoricMission miss, int difficulty = 1)
        {
            campaign = camp;
            mission = miss;
            Difficulty = difficulty;
        }

        /// <summary>
        /// Below difficulty 2 the model is only repaired; at difficulty 1 the cap in
        /// AddRepairingHelicopter turns the 30 seconds into 10, and below 1 it stays 30.
        /// </summary>
        public void AddDeadHelicopter(string model)
        {
            if (Difficulty >= 2)
            {
                deadHelicopters.Add(model);
            }
            else
            {
                AddRepairingHelicopter(model, 30);
            }
        }

        public bool IsDeadHelicopter(string model)
        {
            return deadHelicopters.Contains(model);
        }

        /// <summary>
        /// Difficulty 1 caps the delay at 10 seconds and difficulty 2 at 30, while other values
        /// keep it; for example difficulty 2 with 60 seconds gives 30. A new call replaces any
        /// earlier deadline for the model.
        /// </summary>
        public void AddRepairingHelicopter(string model, int seconds)
        {
            if (Difficulty == 1)
            {
                seconds = Mathf.Min(10, seconds);
            }
            else if (Difficulty == 2)
            {
                seconds = Mathf.Min(30, seconds);
            }

            if (repairHelicopters.ContainsKey(model))
            {
                repairHelicopters[model] = DateTime.Now.AddSeconds(seconds);
            }
            else
            {
                repairHelicopters.Add(model, DateTime.Now.AddSeconds(seconds));
            }
        }

        public DateTime GetHelicopterRepairTime(string model)
        {
            if (repairHelicopters.ContainsKey(model))
            {
                return repairHelicopters[model];
            }

            // Unknown models report the present time, so IsModelReadyForBattle treats them as
            // ready because its later DateTime.Now is not earlier.
            return DateTime.Now;
        }
    }

    #endregion

    public static int GetSquadCountFor(int nationTeam, int gen, bool withResearchCheck = true)
	{
        // Temporary squads are never counted; the research check also requires CheckIfPointValid
        // and CheckIfResearched.
        List<SquadData> sd = squads.FindAll(s => (withResearchCheck ? (!s.TemporarySquad && s.NationTeam == nationTeam && s.Generation == gen && s.CheckIfPointValid() && s.CheckIfResearched()) : ((!s.TemporarySquad && s.NationTeam == nationTeam && s.Generation == gen))));
        if (sd != null)
        {
            return sd.Count;
        }

        return 0;
    }

    /// <summary>
    /// Exposes the live list, so changes made through it skip sorting and saving.
    /// </summary>
    public static List<SquadData> SquadList { get { return squads; } }

    public static List<SquadData> GetSquadListFor(int nationTeam, int gen, bool addSingleSquadrons = false)
    {
        List<SquadData> s = new List<SquadData>();
        // FindAll keeps the sorted order of squads; the single-player squad, when requested, is
        // appended last.
        s = squads.FindAll(l => (l.NationTeam == nationTeam && l.Generation == gen));

        if (addSingleSquadrons)
        {
            s.Add(GetSingleSquadronFor(nationTeam, gen));
		}

        return s;
    }

    public static bool IsMission { get; set; }

    public static bool IsNightMap { get; set; }

    public static bool IsHardcoreMode()
    {
        // && binds tighter than ?:, so this is true only in mission mode with sandbox settings
        // whose HardcoreModeValue is 1.
        return IsMission && SandboxSettings != null ? SandboxSettings.HardcoreMode : false;
    }

    [Serializable]
    [Beebyte.Obfuscator.SkipRename]
    public class BattleCooldown
    {
        /// <summary>
        /// Ready time per model within one battle; saved under "ModelCooldown" together with the
        /// rest of cooldownData.
        /// </summary>
        public Dictionary<string, DateTime> modelCooldowns = new Dictionary<string, DateTime>();

        public BattleCooldown()
        {
            
        }

        public DateTime GetCooldown(string model)
        {
            if (modelCooldowns.ContainsKey(model))
            {
                return modelCooldowns[model];
            }

            // MinValue means the model is ready at once.
            return DateTime.MinValue;
        }

        public void SetCooldown(string model, int seconds)
        {
            if (modelCooldowns.ContainsKey(model))
            {
                modelCooldowns[model] = DateTime.Now.AddSeconds(seconds);
            }
            else
            {
                modelCooldowns.Add(model, DateTime.Now.AddSeconds(seconds));
            }
        }

        /// <summary>
        /// A battle expires 20 minutes after its latest cooldown ends; for example a last cooldown
        /// ending at 12:00 expires after 12:20. With no entries dt stays DateTime.MinValue, so an
        /// empty battle counts as expired.
        /// </summary>
        public bool IsExpired()
        {
            DateTime dt = new DateTime();

            foreach (DateTime time in modelCooldowns.Values)
            {
                if (time > dt)
                {
                    dt = time;
                }
            }

            return DateTime.Now > dt.AddMinutes(20);
        }
    }
	/// <summary>
	/// Maps a battle name to that battle's cooldowns; pruned on load and saved after each change by
	/// ModelFromSquadCooldown.
	/// </summary>
	public static Dictionary<string, BattleCooldown> cooldownData = new Dictionary<string, BattleCooldown>();
	
	[Beebyte.Obfuscator.Skip]
    private static void LoadModelCooldowns()
	{
        object load = PlayerPrefsSerializer.Load("ModelCooldown");
        if (load != null)
        {
			cooldownData = (Dictionary<string, BattleCooldown>)load;
			// Pruned only in memory here; the trimmed dictionary is written on the next cooldown
			// save.
			ClearOldCooldowns();
        }
    }
	
	[Beebyte.Obfuscator.Skip]
    private static void SaveModelCooldowns()
	{
		PlayerPrefsSerializer.Save("ModelCooldown", cooldownData);
	}

    /// <summary>
    /// In historic missions the repair deadline is capped by campaign difficulty; elsewhere seconds
    /// becomes the battle cooldown.
    /// </summary>
    public static void ModelRepair(string model, string battlename, int seconds)
    {
        if (IsHistoric)
        {
            HistoricSettings.AddRepairingHelicopter(model, seconds);
        }
        else
        {
            ModelFromSquadCooldown(model, battlename, seconds);
        }
    }

    /// <summary>
    /// In historic missions seconds is ignored and difficulty chooses between a permanent loss and
    /// a short repair; elsewhere it behaves exactly like ModelRepair.
    /// </summary>
    public static void ModelDead(string model, string battlename, int seconds)
    {
        if (IsHistoric)
        {
            HistoricSettings.AddDeadHelicopter(model);
        }
        else
        {
            ModelFromSquadCooldown(model, battlename, seconds);
        }
    }

    /// <summary>
    /// Creates the battle entry on first use and saves all cooldowns after every change.
    /// </summary>
    private static void ModelFromSquadCooldown(string model, string battlename, int seconds)
    {
        if (!cooldownData.ContainsKey(battlename))
        {
            cooldownData.Add(battlename, new BattleCooldown());
        }

        cooldownData[battlename].SetCooldown(model, seconds);

        SaveModelCooldowns();
    }

    public static void ClearOldCooldowns()
    {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        List<string> bnRem = new List<string>();

        foreach (var battlename in cooldownData.Keys)
        {
            if (cooldownData[battlename].IsExpired())
            {
                bnRem.Add(battlename);
            }
        }

        foreach (var bn in bnRem)
        {
            cooldownData.Remove(bn);
        }
    }

    /// <summary>
    /// Historic missions check permanent loss and then the repair deadline; other modes compare now
    /// with the battle cooldown, where a missing entry yields MinValue and so counts as ready.
    /// </summary>
    public static bool IsModelReadyForBattle(string model, string battlename, bool printlog = false)
    {
        if (printlog)
        {
            Debug.Log("IsModelReadyForBattle model = " + model + " battlename = " + battlename);
            Debug.Log(string.Format("Now is {0} vs battle cooldown {1}, now is ahead = {2}", DateTime.Now, GetCooldownFor(model, battlename), DateTime.Now >= GetCooldownFor(model, battlename)));
        }

        if (IsHistoric)
        {
            if (HistoricSettings.IsDeadHelicopter(model))
            {
                return false;
            }

            DateTime ht = HistoricSettings.GetHelicopterRepairTime(model);
            return ht <= DateTime.Now;
        }
        else
        {
            return DateTime.Now >= GetCooldownFor(model, battlename);
        }
    }

    public static string GetModelRepairTimeString(string model, string battlename)
    {
        if (IsHistoric)
        {
            if (HistoricSettings.IsDeadHelicopter(model))
            {
                return "--:--";
            }

            DateTime ht = HistoricSettings.GetHelicopterRepairTime(model);
            TimeSpan ts = ht - DateTime.Now;
            // Only the Minutes and Seconds components are printed, so 90 seconds left shows 01:30
            // and whole hours are dropped.
            return string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }
        else
        {
            TimeSpan ts = GetCooldownFor(model, battlename) - DateTime.Now;
            return string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }
    }

    private static DateTime GetCooldownFor(string model, string battlename)
    {
        if (cooldownData.ContainsKey(battlename))
        {
            return cooldownData[battlename].GetCooldown(model);
        }

        return DateTime.MinValue;
    }

    private static void SortSquads()
    {
        // Orders by Nation, then Generation, then ascending helicopter count, then Created, which
        // settles ties the first three keys leave.
        squads.Sort(delegate (SquadData s1, SquadData s2)
        {
            int teamComparer = s1.Nation.CompareTo(s2.Nation);
            if (teamComparer != 0)
            {
                return teamComparer;
            }

            int genComparer = s1.Generation.CompareTo(s2.Generation);
            if (genComparer != 0)
            {
                return genComparer;
            }

            int copterCountComparer = s1.Helicopters.Count.CompareTo(s2.Helicopters.Count);
            if (copterCountComparer != 0)
            {
                return copterCountComparer;
            }

            return s1.Created.CompareTo(s2.Created);
        });
    }
}
