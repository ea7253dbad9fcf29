/*
 * Tallies a queue of combat log events into battle-wide totals and into one report per helicopter
 * model. The constructor copies the queue to an array, fetches or creates the report for each
 * event's helicopter through GetReport(string), then raises both the total and that report's
 * counter for whichever event types match. Array stats are indexed by soldier type or by team;
 * deployment and most frag events add their amount, while helicopter frags add one per event. With
 * getFullSquadData, every helicopter in the current squad also gets a report, even with no events.
 * The index-based accessors let UI code walk the reports in creation order and resolve each
 * model's icon and formal name through game data.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

#pragma warning disable IDE1006
// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIBattleReportParsedStats
	{
		public sealed class HelicopterReport
		{
			[NotNull]
			public string Model;

			public int SortiesStarted;

			public int Shotdowns;

			public int Crashes;

			public int Resupplies;

			public int MortarFragAssist;

			public int Captures;

			public int CoopObjectives;

			/// <summary>
			/// Indexed by the event's soldier type, so that type must be 0 to 3 or the update
			/// throws.
			/// </summary>
			public int[] SoldierDeployed = new int[4];

			/// <summary>
			/// This and the other three frag arrays are indexed by the event's team cast to int,
			/// which must be 0 to 2.
			/// </summary>
			public int[] HelicopterFrags = new int[3];

			public int[] VehicleFrags = new int[3];

			public int[] SoldierFrags = new int[3];

			public int[] AAFrags = new int[3];
		}

		public readonly int TotalSortiesStarted;

		public readonly int TotalShotdowns;

		public readonly int TotalCrashes;

		public readonly int TotalResupplies;

		public readonly int TotalMortarFragAssist;

		public readonly int TotalCaptures;

		public readonly int TotalCoopObjectives;

		public readonly int[] TotalSoldierDeployed = new int[4];

		public readonly int[] TotalHelicopterFrags = new int[3];

		public readonly int[] TotalVehicleFrags = new int[3];

		public readonly int[] TotalSoldierFrags = new int[3];

		public readonly int[] TotalAAFrags = new int[3];

		public readonly List<HelicopterReport> HelicopterReports = new List<HelicopterReport>();

		public EnhancedGUIBattleReportParsedStats([NotNull] Queue<CombatLog.Event> combatLog, bool getFullSquadData = false)
		{
			if (combatLog == null)
			{
				throw new ArgumentNullException(nameof(combatLog));
			}

			// Iterating a copy leaves the caller's queue unchanged; nothing is dequeued.
			CombatLog.Event[] events = combatLog.ToArray();
			for (int i = 0; i < events.Length; i++)
			{
				CombatLog.Event evt = events[i];

				// Runs before any type test, so a model gets a report even if none of its events
				// are counted.
				HelicopterReport report = GetReport(evt.heli);

				if (evt is CombatLog.CooperativeTaskDone)
				{
					TotalCoopObjectives++;

					report.CoopObjectives++;
				}

				if (evt is CombatLog.SortieStart)
				{
					TotalSortiesStarted++;

					report.SortiesStarted++;
				}

				if (evt is CombatLog.Shotdown)
				{
					TotalShotdowns++;

					report.Shotdowns++;
				}

				if (evt is CombatLog.Crash)
				{
					TotalCrashes++;

					report.Crashes++;
				}

				// For example, a deployment with type 2 and amount 5 adds 5 to
				// TotalSoldierDeployed[2] and to the same slot of the helicopter's report.
				if (evt is CombatLog.SoldierDeployed soldierDeployed)
				{
					TotalSoldierDeployed[soldierDeployed.type] += soldierDeployed.amount;

					report.SoldierDeployed[soldierDeployed.type] += soldierDeployed.amount;
				}

				if (evt is CombatLog.ResupplyAtBase)
				{
					TotalResupplies++;

					report.Resupplies++;
				}

				if (evt is CombatLog.MortarFragSupply)
				{
					TotalMortarFragAssist++;

					report.MortarFragAssist++;
				}

				if (evt is CombatLog.Capture)
				{
					TotalCaptures++;

					report.Captures++;
				}

				if (evt is CombatLog.FragSoldier fragSoldier)
				{
					TotalSoldierFrags[(int)fragSoldier.team] += fragSoldier.amount;

					report.SoldierFrags[(int)fragSoldier.team] += fragSoldier.amount;
				}

				if (evt is CombatLog.FragAA fragAA)
				{
					TotalAAFrags[(int)fragAA.team] += fragAA.amount;

					report.AAFrags[(int)fragAA.team] += fragAA.amount;
				}

				if (evt is CombatLog.FragVehicle fragVehicle)
				{
					TotalVehicleFrags[(int)fragVehicle.team] += fragVehicle.amount;

					report.VehicleFrags[(int)fragVehicle.team] += fragVehicle.amount;
				}

				if (evt is CombatLog.FragHelicopter fragHelicopter)
				{
					// Each helicopter frag event counts as exactly one, whatever else it carries.
					TotalHelicopterFrags[(int)fragHelicopter.team] += 1;

					report.HelicopterFrags[(int)fragHelicopter.team] += 1;
				}
			}

			if (getFullSquadData)
			{
				// Runs after the log pass, so squad helicopters with no events are appended last
				// with all-zero stats.
				for (int i = 0; i < PlayerData.CurrentSquad.Helicopters.Count; i++)
				{
					GetReport(PlayerData.CurrentSquad.Helicopters[i].Model);
				}
			}
		}

		[NotNull]
		public HelicopterReport GetReport(string helicopterModel)
		{
			// Linear search by exact string equality; the first request for a model appends a
			// zeroed report, so list order is first-seen order.
			for (int i = 0; i < HelicopterReports.Count; i++)
			{
				HelicopterReport report = HelicopterReports[i];

				if (report.Model == helicopterModel)
				{
					return report;
				}
			}

			HelicopterReport newReport = new HelicopterReport()
			{
				Model = helicopterModel,
			};

			HelicopterReports.Add(newReport);

			return newReport;
		}

		[CanBeNull]
		public HelicopterReport GetReport(int index)
		{
			// Only an index at or past the end returns null; a negative index reaches the list
			// indexer, which throws.
			if (index >= HelicopterReports.Count)
			{
				return null;
			}

			return HelicopterReports[index];
		}

		[CanBeNull]
		public Sprite GetReportIcon(int index)
		{
			// Null both when the index is out of range and when game data has no info for the
			// model.
			HelicopterReport report = GetReport(index);
			if (report != null)
			{
				CombatHelicopters.HUD.EnhancedHelicopterInfo helicopterInfo = GameData.GetHelicopterInfo(report.Model);
				if (helicopterInfo != null)
				{
					return helicopterInfo.IconActive;
				}
			}

			return null;
		}

		[CanBeNull]
		public string GetReportName(int index)
		{
			HelicopterReport report = GetReport(index);
			if (report != null)
			{
				return GameData.GetHelicopterName(report.Model, HelicopterNameType.Formal);
			}

			return null;
		}
	}
}
