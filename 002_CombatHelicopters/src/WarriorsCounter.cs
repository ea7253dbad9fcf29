/*
 * Counts soldiers by type for each helicopter in a static table that maps each helicopter to a
 * four-slot array indexed by warrior type. Calls without a helicopter use the current helicopter
 * data from the PhotonLauncher instance. The turret helpers map a dynamic turret's type to a
 * soldier type through the match's turret manager, then add or remove the soldiers it holds.
 * RemoveAllWarriors empties the whole table.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WarriorsCounter
{
	/// <summary>
	/// Each array is created on first add with four zeroed slots, so warriorType must be 0 to 3.
	/// </summary>
	private static readonly Dictionary<SquadData.HelicopterData, int[]> Warriors = new Dictionary<SquadData.HelicopterData, int[]>();

	private static SquadData.HelicopterData Current
	{
		get { return JEM.Unity.Common.JEMSingletonBehaviour<CombatHelicopters.Photon.PhotonLauncher>.GetInstance().CurrentHelicopterData; }
	}

	public static int GetAmount(int warriorType)
	{
		var current = Current;

		// even while we`re in reset mode we`re trying to remove something
		if (current == null)
		{
			Debug.LogError("Current=true, warriorType=" + warriorType);
			return 0;
		}

		int[] counts;
		// A helicopter with no entry reads as 0.
		return Warriors.TryGetValue(current, out counts) ? counts[warriorType] : 0;
	}

	public static void AddWarrior(int warriorType, int soldierAmount = 1)
	{
		AddWarrior(Current, warriorType, soldierAmount);
	}

	public static void AddWarrior(SquadData.HelicopterData helicopter, int warriorType, int soldierAmount = 1)
	{
		if (helicopter == null)
		{
			// A null helicopter is ignored silently, unlike in GetAmount, which logs an error.
			return;
		}

		if (!Warriors.ContainsKey(helicopter))
		{
			Warriors.Add(helicopter,  new int[4]);
		}

		Warriors[helicopter][warriorType] += soldierAmount;
	}

	public static void RemoveWarrior(SquadData.HelicopterData helicopter, int warriorType, int soldierAmount = 1)
	{
		int[] found;
		
		if (Warriors.TryGetValue(helicopter, out found))
		{
			// Counts never go below zero: removing 3 from a count of 2 logs an error and leaves 2.
			if (found[warriorType] >= soldierAmount)
			{
				found[warriorType] -= soldierAmount;
			}
			else
			{
				Debug.LogError("Can't remove warrior " + warriorType + " for " + helicopter.Model + " in WarriorsCounter");
			}
		}
		else
		{
			Debug.LogError("Can't find helicopter " + helicopter.Model + " in WarriorsCounter");
		}
	}

	public static void AddDynamicTurret(DynamicTurret turret)
	{
		// Adds to the current helicopter, while the other turret helpers take the helicopter as an
		// argument.
		AddWarrior(
			JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType],
			turret.GetSoldiersInside()
		);
	}

	public static void DynamicTurretHealthChange(SquadData.HelicopterData helicopter, DynamicTurret turret, int deltaHealth)
	{
		int soldierType = JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType];

		// A delta of -2 removes two soldiers; a delta of zero goes to AddWarrior and adds nothing.
		if (deltaHealth < 0)
		{
			RemoveWarrior(helicopter, soldierType, -deltaHealth);
		}
		else
		{
			AddWarrior(helicopter, soldierType, deltaHealth);
		}
	}

	public static void RemoveDynamicTurret(SquadData.HelicopterData helicopter, DynamicTurret turret)
	{
		int soldierType = JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType];

		RemoveWarrior(helicopter, soldierType, turret.GetSoldiersInside());
	}

	public static void RemoveAllWarriors()
	{
		Warriors.Clear();
	}
}
