/*
 * Builds one immutable summary of a lobby room from either of two sources: a live game room's
 * custom property table or a pregame list entry. Each constructor fills every property and keeps
 * the source object it read from. The other source is set to null, and IsPregame tells which one
 * is present. Night maps are recognised by a "_night" suffix on the map name, which GetRawMapName
 * strips again. ToString gives a one-line summary with team sizes rather than names.
 */
using System;
using System.Collections.Generic;

using ExitGames.Client.Photon.LoadBalancing;

using Photon.LoadBalancing.GameCommon.DataClasses;

using static PlayerData;

// ReSharper disable PossibleMultipleEnumeration

// ReSharper disable PossibleUnintendedReferenceComparison
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable AssignNullToNotNullAttribute

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	using JetBrains.Annotations;

	public readonly struct EnhancedRoomInfo
	{
		public string RoomName { get; }

		public string MapName { get; }

		public string ModeName { get; }

		public List<int> Generations { get; }

		public bool IsMission { get; }

		public bool AllowsPrototypes { get; }

		public bool IsNight { get; }

		public int MaxPlayers { get; }

		public List<string> TeamA { get; }

		public List<string> TeamB { get; }

		public int SecondsLeft { get; }

		public bool IsPregame { get; }

		public string Hash { get; }

		public SandboxMissionSettings OriginalSandboxMissionSettings { get; }

		public PvPMissionSettings OriginalPvPSettings { get; }

		public RoomInfo OriginalGameInfo { get; }

		public PregameRoom OriginalPregameInfo { get; }

		/// <summary>
		/// Reads a live game room. The map, mode, generation and settings entries are read and cast
		/// with no presence check, while teams, timer, prototypes and hash are optional.
		/// </summary>
		public EnhancedRoomInfo([NotNull] in string roomName, [NotNull] in RoomInfo roomInfo)
		{
			OriginalGameInfo = roomInfo ?? throw new ArgumentNullException(nameof(roomInfo));
			OriginalPregameInfo = null;
			RoomName = roomName  ?? throw new ArgumentNullException(nameof(roomName));
			IsPregame = false;
			OriginalSandboxMissionSettings = null;
			OriginalPvPSettings = null;
			MapName = (string)roomInfo.CustomProperties["ma"];
			ModeName = (string)roomInfo.CustomProperties["mo"];
			// Lower-casing makes the suffix check case-insensitive, so "Desert_NIGHT" also counts
			// as night.
			IsNight = MapName.ToLower().EndsWith("_night");
			// A non-null "c" entry marks a mission and builds sandbox settings from it. Otherwise
			// PvP settings are built from "p", so only one of the two settings objects is set
			// here.
			if (roomInfo.CustomProperties.ContainsKey("c") && roomInfo.CustomProperties["c"] != null)
			{
				IsMission = true;
				OriginalSandboxMissionSettings = new SandboxMissionSettings(MapName, ModeName, (int[])roomInfo.CustomProperties["c"]);
			}
			else
			{
				IsMission = false;
				OriginalPvPSettings = new PvPMissionSettings(MapName, ModeName, (int[])roomInfo.CustomProperties["p"]);
			}
			MaxPlayers = roomInfo.MaxPlayers;
			Generations = new List<int>((int[])roomInfo.CustomProperties["g"]);
			// Each team joins two arrays, "t1" then "r1" for TeamA and "t2" then "r2" for TeamB. A
			// missing or null entry adds nothing, so a team may end up empty.
			TeamA = new List<string>();
			if (roomInfo.CustomProperties.ContainsKey("t1") && roomInfo.CustomProperties["t1"] != null)
			{
				TeamA.AddRange((string[])roomInfo.CustomProperties["t1"]);
			}
			if (roomInfo.CustomProperties.ContainsKey("r1") && roomInfo.CustomProperties["r1"] != null)
			{
				TeamA.AddRange((string[])roomInfo.CustomProperties["r1"]);
			}
			TeamB = new List<string>();
			if (roomInfo.CustomProperties.ContainsKey("t2") && roomInfo.CustomProperties["t2"] != null)
			{
				TeamB.AddRange((string[])roomInfo.CustomProperties["t2"]);
			}
			if (roomInfo.CustomProperties.ContainsKey("r2") && roomInfo.CustomProperties["r2"] != null)
			{
				TeamB.AddRange((string[])roomInfo.CustomProperties["r2"]);
			}
			// A null timer entry yields -1, the same value a pregame room gets.
			SecondsLeft = (int?)roomInfo.CustomProperties["timer"] ?? -1;
			// Prototypes are allowed only when "ap" holds the integer 1. Any other number, or no
			// key, gives false.
			if (roomInfo.CustomProperties.ContainsKey("ap"))
			{
				AllowsPrototypes = (int)roomInfo.CustomProperties["ap"] == 1;
			}
			else
			{
				AllowsPrototypes = false;
			}
			// Hash is never null: it is the empty string when "h1" is absent.
			if (roomInfo.CustomProperties.ContainsKey("h1"))
			{
				Hash = (string)roomInfo.CustomProperties["h1"];
			}
			else
			{
				Hash = string.Empty;
			}
		}

		/// <summary>
		/// A room still in pregame, read from the pregame list entry. It has no timer yet, and its
		/// one generation stands as the only entry of Generations.
		/// </summary>
		public EnhancedRoomInfo([NotNull] in string roomName, [NotNull] in PregameRoom pregameInfo)
		{
			OriginalPregameInfo = pregameInfo ?? throw new ArgumentNullException(nameof(pregameInfo));
			OriginalGameInfo = null;
			RoomName = roomName ?? throw new ArgumentNullException(nameof(roomName));
			IsPregame = true;
			MapName = pregameInfo.Map;
			ModeName = pregameInfo.Mode;
			IsNight = MapName.ToLower().EndsWith("_night");
			IsMission = pregameInfo.IsCoop();
			// Both settings objects are taken as the pregame entry returns them, rather than one
			// being chosen by IsMission.
			OriginalSandboxMissionSettings = pregameInfo.GetCoopSettings();
			OriginalPvPSettings = pregameInfo.GetPVPSettings();
			MaxPlayers = pregameInfo.MaxSize;
			Generations = new List<int> {pregameInfo.Generation};
			// The team lists are copied into new lists rather than shared with the pregame entry.
			TeamA = new List<string>(pregameInfo.Team1);
			TeamB = new List<string>(pregameInfo.Team2);
			SecondsLeft = -1;
			AllowsPrototypes = pregameInfo.AllowPrototypes;
			Hash = pregameInfo.Hash1 ?? string.Empty;
		}

		public string GetRawMapName()
		{
			// For example, "Desert_night" becomes "Desert", while a day map is returned unchanged.
			return !IsNight ? MapName : MapName.Replace("_night", string.Empty);
		}

		public override string ToString()
		{
			// Only the first generation is shown, and "N/A" stands for a null or empty list.
			string gens = Generations == null || Generations.Count == 0 ? "N/A" : Generations[0].ToString();

			return ("RoomName: " + (RoomName ?? "N/A") + ", " + "MapName: " + (MapName ?? "N/A") + ", " + "ModeName: "  +  (ModeName ?? "N/A") + ", " + "Generations: " + gens + ", " + $"IsMission: {IsMission}, " + $"IsNight: {IsNight}, " + $"MaxPlayers: {MaxPlayers}, " + "TeamA: " + (TeamA == null ? "N/A" : TeamA.Count.ToString()) + ", " + "TeamB: " + (TeamB == null ? "N/A" : TeamB.Count.ToString()) + ", " + $"SecondsLeft: {SecondsLeft}, " +  $"IsPregame: {IsPregame}," + $"AllowPrototypes: {AllowsPrototypes}");
		}
	}
}
