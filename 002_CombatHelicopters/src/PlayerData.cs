/*
 * Holds the player's squads and per-battle helicopter cooldowns in static state, saves both
 * through PlayerPrefsSerializer, and decides which squad a battle uses. Initialize loads the saved
 * squads, falling back to generated defaults, and then the saved cooldowns. Later edits go through
 * NewSquad, ReplaceSquad, SetCurrentSquad and DeleteSquad, which re-sort and re-save the list.
 * CurrentSquad returns a historic mission squad, a special squad named by sandbox or PvP map
 * conditions, or the selected squad, depending on which mode state is set. In historic mode, dead
 * and repairing helicopters are tracked in HistoricSettings instead of the cooldown table.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using UnityEngine;

[SkipRename]
public static class PlayerData
{
	#region squads
	/// <summary>
	/// The selected squad. It is normally an element of squads, but SetCurrentSquad also accepts
	/// temporary squads that are not in the list.
	/// </summary>
	private static SquadData current;
	/// <summary>
	/// Set only by UpdateLastBattleSquad. It stores the raw current reference, not the
	/// mode-resolved CurrentSquad.
	/// </summary>
	private static SquadData lastBattleSquad;
	/// <summary>
	/// Saved under the "Squads" key. It is re-sorted with SortSquads after each add, replace,
	/// select or delete.
	/// </summary>
	private static List<SquadData> squads = new List<SquadData>();

	public static void UpdateLastBattleSquad()
	{
		lastBattleSquad = current;
	}

	public static SquadData GetLastBattleSquad()
	{
		return lastBattleSquad;
	}
	/// <summary>
	/// Squads load first, then cooldowns. Both must be loaded before any other member reads squads
	/// or cooldownData.
	/// </summary>
	public static void Initialize()
	{
		LoadSquadInfo();
		LoadModelCooldowns();
	}
		
	[Skip]
	private static void LoadSquadInfo()
	{
		// If Load throws, loaded stays null, so corrupted data falls through to the default squads
		// below.
		object loaded = null;
		try
		{
			loaded = PlayerPrefsSerializer.Load("Squads");
		}
		catch (Exception ex)
		{
			Debug.LogError("SQUADS CORRUPTED! REVERTING TO DEFAULT SQUADS! PlayerData LoadSquadInfo could not load squad.");
			Debug.LogException(ex);
		}
		if(loaded != null)
		{
			// ClearEmptySquads runs before each Init and may itself generate defaults. Because
			// current is still null at startup, it also points current at squads[0]; the saved
			// name below can then override that.
			squads = (List<SquadData>)loaded;
			ClearEmptySquads();
			foreach(SquadData squad in squads)
			{
				squad.Init();
			}
		}
		// This catches an empty saved list, or a null cast result if Load returned something that
		// cast to null.
		if(squads == null || squads.Count == 0)
		{
			GenerateDefaultSquads();
		}
		if(squads.Count > 0)
		{
			SortSquads();
			// Find matches on Name alone, so the first squad carrying the saved name wins. If no
			// squad matches, current becomes null and the block below falls back to squads[0].
			loaded = PlayerPrefsSerializer.Load("CurrentSquadName");
			if(loaded != null)
			{
				string sname = (string)loaded;
				current = squads.Find((s) => s.Name == sname);
			}
			if(current == null)
			{
				if(squads.Count > 0)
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
		
	[Skip]
	public static void SaveSquadInfo(bool checkEmptySquads = false)
	{
		// Only with this flag are broken and temporary squads dropped before saving.
		if(checkEmptySquads)
		{
			ClearEmptySquads();
			SortSquads();
		}
		PlayerPrefsSerializer.Save("Squads", squads);
		// The name is written only for a listed squad. A temporary current squad leaves the
		// previously saved name in place.
		if(current != null && squads.Contains(current))
		{
			PlayerPrefsSerializer.Save("CurrentSquadName", current.Name);
		}
	}
		
	private static void ClearEmptySquads()
	{
		// The loop walks backwards so RemoveAt does not shift elements that have not been visited
		// yet.
		for(int i = squads.Count - 1; i >= 0; i--)
		{
			SquadData squad = squads[i];
			if(squad.ShouldBeRemoved())
			{
				squads.RemoveAt(i);
			}
			else if(squad.TemporarySquad)
			{
				squads.RemoveAt(i);
			}
			else
			{
				// FixIfNeeded may repair the squad, so ShouldBeRemoved is checked again
				// afterwards.
				squad.FixIfNeeded();
				if(squad.ShouldBeRemoved())
				{
					squads.RemoveAt(i);
				}
			}
		}
		if(squads.Count == 0)
		{
			GenerateDefaultSquads();
		}
		// After defaults were generated, or when the selected squad was removed, the first sorted
		// squad becomes current.
		if(current == null || !squads.Contains(current))
		{
			current = squads[0];
		}
	}
		
	public static void GenerateDefaultSquads()
	{
		Debug.Log("PlayerData.GenerateDefaultSquads called");

		// Each AddTestSquad goes through NewSquad, so each squad is added, made current and saved
		// in turn. The line below then overrides current with a random pick; Random.Range with
		// ints excludes the upper bound, so the index is valid.
		AddTestSquad(1, "Soviet Gen 1", "Mi-1MU", "Ka-15", "Yak-24");
		AddTestSquad(1, "USA Gen 1", "OH-13S", "H-25A", "H-19");
		current = squads[UnityEngine.Random.Range(0, squads.Count)];
	}
	private static void AddTestSquad(int gen, string squadName, string model1, string model2, string model3)
	{
		// A squad whose name already exists is left untouched, so calling this again does not
		// create duplicates.
		if(squads.Find((a) => a.Name == squadName) != null) return;
		// NewSquad registers and saves the squad before SquadConstructor fills it. Each model is
		// added only if LetsTryHelicopter accepts it.
		SquadConstructor sc = new SquadConstructor(NewSquad(ProduceFreshSquad(gen)));
		sc.NewSquadName(squadName);
		if(sc.LetsTryHelicopter(model1, 1, 0, gen > 2))
		{
			sc.AddHelicopterToSquad();
		}
		if(sc.LetsTryHelicopter(model2, 1, 0, gen > 2))
		{
			sc.AddHelicopterToSquad();
		}
		if(sc.LetsTryHelicopter(model3, 1, 0, gen > 2))
		{
			sc.AddHelicopterToSquad();
		}
	}

	/// <summary>
	/// Rows are indexed by generation minus one, and each row lists the three models used for that
	/// generation.
	/// </summary>
	private static readonly string[][] SovietOfflineModeRaw =
	{
		new[] {"Mi-1MU", 	"Ka-15", 	"Mi-4AV" 	},
		new[] {"Mi-2URP", 	"Mi-8T-TV", "Ka-25" 	},
		new[] {"Mi-8MTV", 	"Mi-24V", 	"Ka-29" 	},
		new[] {"Ka-52", 	"Ka-60", 	"Mi-24VM" 	},
	};
	
	private static readonly string[][] USAOfflineModeRaw =
	{
		new[] {"OH-13S", 	"H-25A", 	"H-21" 		},
		new[] {"H-34", 		"UH-1D", 	"AH-1G" 	},
		new[] {"HH-53", 	"AH-1J", 	"AH-1S" 	},
		new[] {"AH-1Z", 	"MH-60S", 	"AH-6" 		}
	};
	
	/// <summary>
	/// Caches one offline squad per nation team and generation. These squads are marked temporary
	/// and are never added to squads or saved.
	/// </summary>
	private static readonly List<SquadData> SingleSquadrons = new List<SquadData>();

	[NotNull]
	private static SquadData GetOfflineModeSquadron(EnhancedNationTeam nationTeam, int generation)
	{
		// On a cache hit, the squad built on the first call is returned unchanged.
		var found = SingleSquadrons.Find(s => s.NationTeam == nationTeam && s.Generation == generation);
		if (found != null)
			return found;
		
		var sd = ProduceFreshSquad(generation);
		sd.Name = CombatHelicopters.HUD.Localization.Get("Squad.SingleplayerOnly");
		sd.TemporarySquad = true;
		// TeamA uses the first table and every other team uses the second. Generation must be 1 to
		// 4 or the index is out of range. For example, TeamA with generation 2 gives row 1:
		// "Mi-2URP", "Mi-8T-TV", "Ka-25".
		var names = (nationTeam == EnhancedNationTeam.TeamA ? SovietOfflineModeRaw : USAOfflineModeRaw)[generation - 1];

		var sc = new SquadConstructor(sd);
		if (sc.LetsTryHelicopter(names[0 ], 1, 0, generation > 2))
		{
			sc.AddHelicopterToSquad();
		}
		if(sc.LetsTryHelicopter(names[1], 1, 0, generation > 2))
		{
			sc.AddHelicopterToSquad();
		}
		if(sc.LetsTryHelicopter(names[2], 1, 0, generation > 2))
		{
			sc.AddHelicopterToSquad();
		}

		// The squad is cached even if some models were rejected, so later calls return the same
		// partial squad.
		SingleSquadrons.Add(sd);
		return sd;
	}

	/// <summary>
	/// Describes a fixed squad: it is used only by BuildTemporarySpecialSquadrion and is never
	/// saved.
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
		public Dictionary<int, int> SpecialSoldiers;
	}

	/// <summary>
	/// Keyed by the name that map conditions give as specialSquadronNameForTeam1 or
	/// specialSquadronNameForTeam2.
	/// </summary>
	private static Dictionary<string, SquadSchematic> SpecialSquadronSchematics = new Dictionary<string, SquadSchematic>()
	{
		{
			"Chetlane", new SquadSchematic()
			{
				Name = "Chetlane", Generation = 1, Nation = 0, Helicopters = new List<HelicopterSchematic>()
				{
					new HelicopterSchematic()
					{
						Model = "PC-5", Armament = 1, DoorGunner = 0, Flare = true,
						SpecialSoldiers = new Dictionary<int, int> { {(int)SoldierType.Type.commander, 1} }
					},
					new HelicopterSchematic()
					{
						Model = "PC-8", Armament = 1, DoorGunner = 1, Flare = true,
						SpecialSoldiers = new Dictionary<int, int> { {(int)SoldierType.Type.commander, 2}, {(int)SoldierType.Type.diversant, 3}, {(int)SoldierType.Type.medic, 4} }
					},
					new HelicopterSchematic()
					{
						Model = "PC-24", Armament = 1, DoorGunner = 0, Flare = true
					}
				},

			}
		},
		{
			"Pacaki", new SquadSchematic()
			{
				Name = "Pacaki", Generation = 1, Nation = 1, Helicopters = new List<HelicopterSchematic>()
				{
					new HelicopterSchematic()
					{
						Model = "PC-5", Armament = 1, DoorGunner = 0, Flare = true,
						SpecialSoldiers = new Dictionary<int, int> { {(int)SoldierType.Type.commander, 1} }
					},
					new HelicopterSchematic()
					{
						Model = "PC-8", Armament = 1, DoorGunner = 1, Flare = true,
						SpecialSoldiers = new Dictionary<int, int> { {(int)SoldierType.Type.commander, 2}, {(int)SoldierType.Type.diversant, 3}, {(int)SoldierType.Type.medic, 4} }
					},
					new HelicopterSchematic()
					{
						Model = "PC-24", Armament = 1, DoorGunner = 0, Flare = true
					}
				},
			}
		},
	};

	/// <summary>
	/// Holds special squads built from the schematics, one per name. They are built on first use,
	/// are not in squads, and are never saved.
	/// </summary>
	private static Dictionary<string, SquadData> TemporarySpecialSquadrons = new Dictionary<string, SquadData>();

	/// <summary>
	/// Checks are made in a fixed order: a historic mission squad first, then sandbox map
	/// conditions when IsMission, then PvP map conditions, and finally current.
	/// </summary>
	public static SquadData CurrentSquad
	{
		get
		{
			if (IsHistoric)
			{
				return HistoricMissionMaster.Instance.CurrentMissionSquad;
			}
			if (IsMission)
			{
				// Once IsMission is true, PvP settings are never consulted, even if the sandbox
				// settings are missing.
				if (SandboxSettings != null && SandboxSettings.MapConditions != null)
				{
					// An empty name means no special squad. The team is taken from current, so a
					// TeamB current with specialSquadronNameForTeam2 = "Pacaki" returns the built
					// "Pacaki" squad.
					if (current.NationTeam == EnhancedNationTeam.TeamA && SandboxSettings.MapConditions.specialSquadronNameForTeam1 != "")
					{
						return GetSpecialSquadrion(SandboxSettings.MapConditions.specialSquadronNameForTeam1);
					}
					if (current.NationTeam == EnhancedNationTeam.TeamB && SandboxSettings.MapConditions.specialSquadronNameForTeam2 != "")
					{
						return GetSpecialSquadrion(SandboxSettings.MapConditions.specialSquadronNameForTeam2);
					}
				}
				return current;
			}
			// This branch is reached only outside historic and mission play.
			if(PvPSettings != null)
			{
				if (current.NationTeam == EnhancedNationTeam.TeamA && PvPSettings.MapConditions.specialSquadronNameForTeam1 != "")
				{
					return GetSpecialSquadrion(PvPSettings.MapConditions.specialSquadronNameForTeam1);
				}
				if (current.NationTeam == EnhancedNationTeam.TeamB && PvPSettings.MapConditions.specialSquadronNameForTeam2 != "")
				{
					return GetSpecialSquadrion(PvPSettings.MapConditions.specialSquadronNameForTeam2);
				}
			}
			return current;
		}
	}

	/// <summary>
	/// Returns Unknown when no squad resolves.
	/// </summary>
	public static EnhancedNationTeam CurrentTeam => CurrentSquad?.NationTeam ?? EnhancedNationTeam.Unknown;
	public static EnhancedNationTeam CurrentEnemyTeam
	{
		get
		{
			if (CurrentSquad == null)
				return EnhancedNationTeam.Unknown;

			// Any team other than TeamA, Unknown included, is treated as facing TeamA.
			return CurrentSquad.NationTeam != EnhancedNationTeam.TeamA
				? EnhancedNationTeam.TeamA
				: EnhancedNationTeam.TeamB;
		}
	}

	public static int BattleGeneration { get; set; }

	/// <summary>
	/// If no schematic exists for the name, nothing is cached and the selected squad is returned
	/// instead.
	/// </summary>
	private static SquadData GetSpecialSquadrion(string name)
	{
		if (!TemporarySpecialSquadrons.ContainsKey(name))
		{
			BuildTemporarySpecialSquadrion(name);
		}
		return TemporarySpecialSquadrons.TryGetValue(name, out SquadData squadron) ? squadron : current;
	}

	/// <summary>
	/// A name that is not a key of SpecialSquadronSchematics is logged and builds nothing. Its Nation is an int passed to
	/// ApplyNation, and SpecialSoldiers maps a soldier type to a variant id.
	/// </summary>
	private static void BuildTemporarySpecialSquadrion(string name)
	{
		SpecialSquadronSchematics.TryGetValue(name, out SquadSchematic scheme);
		if (scheme == null)
		{
			Debug.LogError("PlayerData.BuildTemporarySpecialSquadrion cant find schematic for " + name);
			return;
		}
		// Guards against adding the same key twice, which would make Dictionary.Add throw.
		if (TemporarySpecialSquadrons.ContainsKey(name))
		{
			Debug.LogError("PlayerData.BuildTemporarySpecialSquadrion already have temporary squadron for " + name);
			return;
		}
		// The lookup name becomes the squad name; in both shown schematics it equals scheme.Name.
		SquadData squadron = new SquadData(scheme.Generation, name);
		squadron.TemporarySquad = true;
		squadron.ApplyNation(scheme.Nation);
		foreach (HelicopterSchematic heliScheme in scheme.Helicopters)
		{
			SquadData.HelicopterData heliData = new SquadData.HelicopterData
				(
				heliScheme.Model,
				heliScheme.Armament,
				heliScheme.DoorGunner,
				heliScheme.Flare
				);
			// Each SpecialSoldiers entry adds one soldier of that type with the given variant. For
			// example, "PC-8" gets three soldiers.
			if (heliScheme.SpecialSoldiers != null)
			{
				foreach (int type in heliScheme.SpecialSoldiers.Keys)
				{
					int variantId = heliScheme.SpecialSoldiers[type];
					heliData.AddSoldierOfType(type, variantId);
				}
			}
			squadron.AddHelicopter(heliData, true);
		}
		TemporarySpecialSquadrons.Add(name, squadron);
	}

	/// <summary>
	/// This is the same check as IsHistorical: it is true whenever a HistoricMissionMaster instance
	/// exists.
	/// </summary>
	public static bool IsHistoric
	{
		get
		{
			return IsHistorical;
		}
	}

	public static bool IsHistorical
	{
		get
		{
			return HistoricMissionMaster.Instance != null;
		}
	}

	/// <summary>
	/// Tracks per-campaign helicopter losses in historic mode. Dead models stay unavailable, while
	/// repairing models become available again at a stored time.
	/// </summary>
	public class HistoricCampaignSettings
	{
		public GameData.HistoricCampaign campaign;
		public GameData.HistoricMission mission;
		public List<string> deadHelicopters = new List<string>();
		public int Difficulty = 1;
		public Dictionary<string, DateTime> repairHelicopters = new Dictionary<string, DateTime>();

		public HistoricCampaignSettings(GameData.HistoricCampaign camp, GameData.HistoricMission miss, int difficulty = 1)
		{
			this.campaign = camp;
			this.mission = miss;
			Difficulty = difficulty;
		}

		/// <summary>
		/// At Difficulty 2 and above, a lost helicopter is permanently dead. Below that it only
		/// repairs: at Difficulty 1 the 30 seconds requested here are capped to 10.
		/// </summary>
		public void AddDeadHelicopter(string model)
		{
			if (Difficulty >= 2)
			{
				deadHelicopters.Add(model);
				return;
			}

			AddRepairingHelicopter(model, 30);
		}

		public bool IsDeadHelicopter(string model)
		{
			return deadHelicopters.Contains(model);
		}

		public void AddRepairingHelicopter(string model, int seconds)
		{
			// Repair time is capped at 10 seconds on Difficulty 1 and 30 seconds on Difficulty 2;
			// other difficulties keep the requested time.
			if(Difficulty == 1)
			{
				seconds = Mathf.Min(10, seconds);
			}
			else if(Difficulty == 2)
			{
				seconds = Mathf.Min(30, seconds);
			}

			if (repairHelicopters.ContainsKey(model))
			{
				// A new repair replaces the old finish time, even when the new time is sooner.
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
			// An unknown model reports the current time, which IsModelReadyForBattle treats as
			// already repaired.
			return DateTime.Now;
		}
	}
	
	public static HistoricCampaignSettings HistoricSettings { get; set; }
	
	/// <summary>
	/// Carries the sandbox mission setup. Its integer values travel in the same order as
	/// GetNetworkVersion writes them.
	/// </summary>
	public class SandboxMissionSettings
    {
        public const int DIFFICULTY_EASY = 1;
        public const int DIFFICULTY_MEDIUM = 2;
        public const int DIFFICULTY_HARD = 3;
        public const int DIFFICULTY_VERYHARD = 4;

		public const int ADDITIONAL_TIMER_DEFAULT = 0;
		public const int ADDITIONAL_TIMER_90LESS = 1;
		public const int ADDITIONAL_TIMER_90MORE = 2;
		public const int ADDITIONAL_TIMER_180MORE = 3;

		public string Map;
		public string Mission;
		public EnhancedNationTeam NationTeam;
		public int PlayerAmount;
		public int Difficulty;
		/// <summary>
		/// These defaults apply only to the parameterless constructor; the array constructor
		/// overwrites both.
		/// </summary>
		public int ConcurrentTasks = 2;
		public int TotalTasks = -1;
		public int HardcoreModeValue;
		public int AdditionalTimer;
		public bool AdvancedMode;
		public bool HardcoreMode => HardcoreModeValue == 1;

		private GameData.MapConditions _mapCon;

		/// <summary>
		/// The conditions are looked up lazily from Map and then cached, so changing Map after the
		/// first read does not refresh them.
		/// </summary>
		public GameData.MapConditions MapConditions
		{
			get
			{
				FillMapConditionsIfEmpty();
				return _mapCon;
			}
		}

		private void FillMapConditionsIfEmpty()
		{
			if (_mapCon == null)
			{
				_mapCon = GameData.GetMapConditions(Map);
			}
		}

		public SandboxMissionSettings()
		{
			
		}

		/// <summary>
		/// values must hold at least six entries, in this order: team, player amount, difficulty,
		/// concurrent tasks, total tasks and hardcore flag. Entries 6 (advanced flag) and 7 (timer)
		/// are optional for shorter arrays.
		/// </summary>
		public SandboxMissionSettings(string map, string mode, int[] values)
		{
			this.Map = map;
			Mission = mode;
			NationTeam = (EnhancedNationTeam) values[0];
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
		/// Always produces eight entries in the order the array constructor reads, so the output
		/// can rebuild an equal settings object.
		/// </summary>
		public List<int> GetNetworkVersion()
		{
			var ret = new List<int>();

			ret.Add((int)NationTeam);
			ret.Add(PlayerAmount);
			ret.Add(Difficulty);
			ret.Add(ConcurrentTasks);
			ret.Add(TotalTasks);
			ret.Add(HardcoreModeValue);
			ret.Add(AdvancedMode ? 1 : 0);
			ret.Add(AdditionalTimer);

			return ret;
		}
	}
	
	public static SandboxMissionSettings SandboxSettings { get; private set; }

	public static void UseSandboxSettings(SandboxMissionSettings sms)
	{
		Debug.Log("PlayerData.UseSandboxSettings()");
		SandboxSettings = sms;
	}

	public static void DropSandboxSettings()
	{
		Debug.Log("PlayerData.DropSandboxSettings()");
		SandboxSettings = null;
	}

	/// <summary>
	/// Returns 0 when no sandbox settings are active.
	/// </summary>
	public static int SandboxDifficulty
	{
		get
		{
			if (SandboxSettings != null)
			{
				return SandboxSettings.Difficulty;
			}
			return 0;
		}
	}

	public class PvPMissionSettings
	{
		public string Map;
		public string Mode;
		private GameData.MapConditions _mapCon;
		private void FillMapConditionsIfEmpty()
		{
			if(_mapCon == null)
			{
				_mapCon = GameData.GetMapConditions(Map);
			}
		}

		public GameData.MapConditions MapConditions
		{
			get
			{
				FillMapConditionsIfEmpty();
				return _mapCon;
			}
		}

		public int SideAmount;
		public bool AdvancedOnly;
		public bool HardcoreMode;

		public PvPMissionSettings()
		{
		}

		/// <summary>
		/// values needs at least three entries. Unlike CreateFromValues, this constructor does not
		/// check the length.
		/// </summary>
		public PvPMissionSettings(string map, string mode, int[] values)
		{
			this.Map = map;
			Mode = mode;
			SideAmount = values[0];
			AdvancedOnly = values[1] == 1;
			HardcoreMode = values[2] == 1;
		}

		/// <summary>
		/// The order matches the array constructor: side amount, advanced flag, hardcore flag.
		/// </summary>
		public List<int> GetListOfValues()
		{
			var ret = new List<int>();
			ret.Add(SideAmount);
			ret.Add(AdvancedOnly ? 1 : 0);
			ret.Add(HardcoreMode ? 1 : 0);
			return ret;
		}

		/// <summary>
		/// Returns null for a missing or short array. Map and Mode are left unset on the result.
		/// </summary>
		public static PvPMissionSettings CreateFromValues(int[] values)
		{
			if(values == null || values.Length < 3)
			{
				return null;
			}

			return new PvPMissionSettings()
			{
				SideAmount = values[0],
				AdvancedOnly = values[1] == 1,
				HardcoreMode = values[2] == 1,
			};
		}
	}
	public static PvPMissionSettings PvPSettings { get; private set; }

	/// <summary>
	/// Uses the same mode order as CurrentSquad: historic play always gets 0, then sandbox
	/// conditions, then PvP conditions, and 0 when none applies.
	/// </summary>
	public static int GetDefaultSoldierVariantForThisGame(int type, EnhancedNationTeam team)
	{
		if (IsHistoric)
		{
			return 0;
		}
		if(IsMission)
		{
			return SandboxSettings?.MapConditions.GetSoldierVariantFor(type, team) ?? 0;
		}
		return PvPSettings?.MapConditions.GetSoldierVariantFor(type, team) ?? 0;
	}

	public static void UsePvPSettings(PvPMissionSettings pvp)
	{
		PvPSettings = pvp;
		if(GameSettings.DebugModeBool)
		{
			Debug.Log("new pvp settings side size = " + pvp.SideAmount);
		}
	}

	public static void DropPvPSettings()
	{
		PvPSettings = null;
	}

	public static bool IsMission { get; set; }
	public static bool IsNightMap { get; set; }

	/// <summary>
	/// This is true only in mission mode with sandbox settings whose HardcoreModeValue is 1.
	/// </summary>
	public static bool IsHardcoreMode()
	{
		return IsMission && SandboxSettings != null && SandboxSettings.HardcoreMode;
	}

	public static List<SquadData> SquadList
	{
		get
		{
			return squads;
		}
	}

	/// <summary>
	/// The offline squad, when requested, is appended after the saved matches. Note that it is
	/// never part of squads.
	/// </summary>
	[NotNull]
	public static List<SquadData> GetSquadListFor(EnhancedNationTeam nationTeam, int generation, in bool includeOfflineModeSquadrons = false)
	{
		var ret = squads.FindAll(s => s.NationTeam == nationTeam && s.Generation == generation);
		if (includeOfflineModeSquadrons)
		{
			ret.Add(GetOfflineModeSquadron(nationTeam, generation));
		}

		return ret;
	}

	public static int GetSquadCountFor(EnhancedNationTeam nationTeam, int gen, bool withResearchCheck = true)
	{
		// With the research check on, a squad must also pass CheckIfPointValid and
		// CheckIfResearched. Temporary squads are never counted either way.
		return squads.FindAll((s) => withResearchCheck ? (!s.TemporarySquad && s.NationTeam == nationTeam && s.Generation == gen  && s.CheckIfPointValid() && s.CheckIfResearched()) : (!s.TemporarySquad && s.NationTeam == nationTeam && s.Generation == gen)).Count;
	}

	/// <summary>
	/// Only creates the squad; it is not added to squads until NewSquad or AddSquad is called.
	/// </summary>
	public static SquadData ProduceFreshSquad(int gen)
	{
		return new SquadData(gen, CombatHelicopters.HUD.Localization.Get("Squad.FreshName"));
	}

	/// <summary>
	/// AddSquad already saves, but current still holds the old squad at that point. The second save
	/// records the new squad's name as current.
	/// </summary>
	public static SquadData NewSquad(SquadData newSquad)
	{
		Debug.Log("PlayerData.NewSquad(" + newSquad.Name + ")");
		AddSquad(newSquad);
		current = newSquad;
		SaveSquadInfo();
		return newSquad;
	}

	private static void AddSquad(SquadData squad)
	{
		// The squad is stamped as just used before it is inserted and sorted.
		squad.JustUsed();
		squads.Add(squad);
		SortSquads();
		SaveSquadInfo();
	}

	public static bool ReplaceSquad(SquadData squad, SquadData newSquad)
	{
		Debug.Log("PlayerData.ReplaceSquad(" + squad.Name + ", " + newSquad.Name + ")");
		// A direct reference match swaps the squad in place and carries over the selection if the
		// old squad was current.
		if(squads.Contains(squad))
		{
			squads.Remove(squad);
			squads.Add(newSquad);
			if(current == squad)
			{
				current = newSquad;
			}
			SortSquads();
			SaveSquadInfo();
			return true;
		}
		else
		{
			// The fallback takes the first listed squad whose guid or name matches. The recursive
			// call then finds that squad by reference, so the recursion goes only one level deep.
			Debug.Log("no squad found, try by guid " + squad.guid + " or name " + squad.Name);
			foreach(SquadData psquad in PlayerData.SquadList)
			{
				if(psquad.guid == squad.guid || psquad.Name == squad.Name)
				{
					return PlayerData.ReplaceSquad(psquad, newSquad);
				}
			}
			Debug.Log("failed");
			return false;
		}
	}

	public static void SetCurrentSquad(SquadData squad)
	{
		// A squad that is neither listed nor temporary is ignored. A temporary squad becomes
		// current without being stamped, sorted or saved.
		if(squads.Contains(squad) || squad.TemporarySquad)
		{
			current = squad;
			if(!squad.TemporarySquad)
			{
				squad.JustUsed();
				SortSquads();
				SaveSquadInfo();
			}
		}
	}

	public static void DeleteSquad(SquadData squad)
	{
		if(squads.Contains(squad))
		{
			squads.Remove(squad);
			// Marks the removed instance itself, which other references to it still see.
			squad.wasDeleted = true;
			if(squad == current)
			{
				SortSquads();
				if(squads.Count > 0)
				{
					current = squads[0];
				}
			}
			SaveSquadInfo();
		}
	}
	#endregion

	#region model_cooldown
	/// <summary>
	/// Maps a battle name to that battle's model cooldowns. It is saved under "ModelCooldown" after
	/// every change.
	/// </summary>
	public static Dictionary<string, BattleCooldown> cooldownData = new Dictionary<string, BattleCooldown>();
	[SkipRename]
	[Serializable]
	public class BattleCooldown
	{
		/// <summary>
		/// An unknown model gives DateTime.MinValue, which every readiness check treats as ready.
		/// </summary>
		public DateTime GetCooldown(string model)
		{
			if(modelCooldowns.ContainsKey(model))
			{
				return modelCooldowns[model];
			}
			return DateTime.MinValue;
		}

		public void SetCooldown(string model, int seconds)
		{
			if(modelCooldowns.ContainsKey(model))
			{
				modelCooldowns[model] = DateTime.Now.AddSeconds(seconds);
			}
			else
			{
				modelCooldowns.Add(model, DateTime.Now.AddSeconds(seconds));
			}
		}

		/// <summary>
		/// Finds the latest finish time and expires the battle 20 minutes after it. For example, if
		/// the last cooldown ends at 12:00, the entry expires after 12:20. An empty table leaves
		/// latest at DateTime.MinValue, so it counts as expired.
		/// </summary>
		public bool IsExpired()
		{
			DateTime latest = new DateTime();
			foreach(DateTime lt in modelCooldowns.Values)
			{
				if(lt > latest)
				{
					latest = lt;
				}
			}
			return DateTime.Now > latest.AddMinutes(20);
		}

		public Dictionary<string, DateTime> modelCooldowns = new Dictionary<string, DateTime>();
	}

	[Skip]
	private static void LoadModelCooldowns()
	{
		// Unlike the squad load, this call has no try/catch around it.
		var loaded = PlayerPrefsSerializer.Load("ModelCooldown");
		if(loaded != null)
		{
			cooldownData = (Dictionary<string, BattleCooldown>)loaded;
			ClearOldCooldowns();
		}
	}

	[Skip]
	private static void SaveModelCooldowns()
	{
		PlayerPrefsSerializer.Save("ModelCooldown", cooldownData);
	}

	/// <summary>
	/// Outside historic play, ModelRepair and ModelDead behave the same; only historic settings
	/// tell repair from loss.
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
	/// Creates the battle's entry on first use, then saves after each single update.
	/// </summary>
	private static void ModelFromSquadCooldown(string model, string battlename, int seconds)
	{
		if(!cooldownData.ContainsKey(battlename))
		{
			cooldownData.Add(battlename, new BattleCooldown());
		}
		cooldownData[battlename].SetCooldown(model, seconds);
		SaveModelCooldowns();
	}

	/// <summary>
	/// Expired keys are collected first and removed afterwards, because removing during enumeration
	/// of Keys throws. The result is not saved here.
	/// </summary>
	public static void ClearOldCooldowns()
	{
		List<string> forRemoval = new List<string>();
		foreach(string battlename in cooldownData.Keys)
		{
			if(cooldownData[battlename].IsExpired())
			{
				forRemoval.Add(battlename);
			}
		}
		
		foreach(string battlename in forRemoval)
		{
			cooldownData.Remove(battlename);
		}
	}

	public static bool IsModelReadyForBattle(string model, string battlename, bool printlog = false)
	{
		if (printlog)
		{
			Debug.Log("IsModelReadyForBattle model = " + model + " battlename = " + battlename);
			Debug.Log($"Now is {DateTime.Now} vs battle cooldown {GetCooldownFor(model, battlename)}, now is ahead = {DateTime.Now >= GetCooldownFor(model, battlename)}");
		}

		// Historic mode ignores battlename and relies only on HistoricSettings, which must be set.
		if (IsHistoric)
		{
			if (HistoricSettings.IsDeadHelicopter(model)) return false;
			return HistoricSettings.GetHelicopterRepairTime(model) <= DateTime.Now;
		}

		// Without an entry for the battle or model, the cooldown is DateTime.MinValue, so the
		// model is ready.
		return DateTime.Now >= GetCooldownFor(model, battlename);
	}

	/// <summary>
	/// The result is formatted as mm:ss from the TimeSpan's Minutes and Seconds; 90 seconds left
	/// gives "01:30". Hours are dropped, so 61 minutes shows as "01:00".
	/// </summary>
	public static string GetModelRepairTimeString(string model, string battlename)
	{
		if (IsHistoric)
		{
			if (HistoricSettings.IsDeadHelicopter(model)) return "--:--";
			var ts = HistoricSettings.GetHelicopterRepairTime(model) - DateTime.Now;
			return string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
		}

		var diff = GetCooldownFor(model, battlename) - DateTime.Now;
		return string.Format("{0:00}:{1:00}", diff.Minutes, diff.Seconds);
	}

	private static DateTime GetCooldownFor(string model, string battlename)
	{
		if(cooldownData.ContainsKey(battlename))
		{
			return cooldownData[battlename].GetCooldown(model);
		}

		return DateTime.MinValue;
	}
	#endregion

	#region helpers
	/// <summary>
	/// Sorts ascending by Nation, then Generation, then helicopter count, then Created. The final
	/// key gives a fixed order even among otherwise equal squads.
	/// </summary>
	private static void SortSquads()
	{
		squads.Sort((s1, s2) =>
		{
			int nationCompare = s1.Nation.CompareTo(s2.Nation);
			if(nationCompare != 0)
			{
				return nationCompare;
			}
			int generationCompare = s1.Generation.CompareTo(s2.Generation);
			if(generationCompare != 0)
			{
				return generationCompare;
			}
			int heliCountCompare = s1.Helicopters.Count.CompareTo(s2.Helicopters.Count);
			if(heliCountCompare != 0)
			{
				return heliCountCompare;
			}
			return s1.Created.CompareTo(s2.Created);
		});
	}
	#endregion
}
