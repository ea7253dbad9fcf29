/*
 * Counts soldiers of four types per helicopter in a static dictionary. Calls without a helicopter
 * use the current helicopter from PhotonLauncher. Dynamic turrets map their type to a soldier type
 * through the DynamicTurretsManager and add or remove soldiers by their crew or by health changes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WarriorsCounter
{
  public static int GetAmount(int warriorType) {
    int[] soldiers;
    if (Warriors.TryGetValue(Current, out soldiers)) {
      // warriorType indexes a four-slot array, so it must be 0 to 3; an unknown helicopter reads
      // 0.
      return soldiers[warriorType];
    }
    return 0;
  }

  public static void AddWarrior(int warriorType, int soldierAmount = 1) {
    AddWarrior(Current, warriorType, soldierAmount);
  }

  /// <summary>
  /// The entry is created and incremented for the given helicopter, as RemoveWarrior also uses
  /// the argument.
  /// </summary>
  public static void AddWarrior(SquadData.HelicopterData helicopter, int warriorType, int soldierAmount = 1) {
    if (!Warriors.ContainsKey(helicopter)) {
      Warriors.Add(helicopter, new int[4]);
    }
    Warriors[helicopter][warriorType] += soldierAmount;
  }

  public static void RemoveWarrior(SquadData.HelicopterData helicopter, int warriorType, int soldierAmount = 1) {
    int[] soldiers;
    if (Warriors.TryGetValue(helicopter, out soldiers)) {
      // Removal never goes below zero: with 2 soldiers, removing 3 logs an error and leaves 2.
      if (soldiers[warriorType] >= soldierAmount) {
        soldiers[warriorType] -= soldierAmount;
      } else {
        Debug.LogError("Can't remove warrior " + warriorType + " for " + helicopter.Model + " in WarriorsCounter");
      }
    } else {
      Debug.LogError("Can't find helicopter " + helicopter.Model + " in WarriorsCounter");
    }
  }

  public static void AddDynamicTurret(DynamicTurret turret) {
    int soldierType = MatchLogic.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType];
    AddWarrior(soldierType, turret.GetSoldiersInside());
  }

  public static void DynamicTurretHealthChange(SquadData.HelicopterData helicopter, DynamicTurret turret, int deltaHealth) {
    int soldierType = MatchLogic.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType];
    // A delta of -2 removes two soldiers; zero goes through AddWarrior and creates the entry if it
    // is missing.
    if (deltaHealth < 0) {
      RemoveWarrior(helicopter, soldierType, -deltaHealth);
    } else {
      AddWarrior(helicopter, soldierType, deltaHealth);
    }
  }

  public static void RemoveDynamicTurret(SquadData.HelicopterData helicopter, DynamicTurret turret) {
    int soldierType = MatchLogic.Instance.DynamicTurretsManager.TurretToSoldierTypes[turret.TurretType];
    RemoveWarrior(helicopter, soldierType, turret.GetSoldiersInside());
  }

  public static void RemoveAllWarriors() {
    Warriors.Clear();
  }

  private static SquadData.HelicopterData Current {
    get { return PhotonLauncher.Ref.CurrentHelicopterData; }
  }

  static Dictionary<SquadData.HelicopterData, int[]> Warriors = new Dictionary<SquadData.HelicopterData, int[]>();
}
