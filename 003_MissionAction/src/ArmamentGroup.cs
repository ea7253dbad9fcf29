/*
 * Holds one armament group's settings in public fields: an id, a combat class, and numeric limits
 * that default to -1. It has no methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmamentGroup : MonoBehaviour
{
    public int id = 1;
    public HelicopterInfo.CombatClass combatClass = HelicopterInfo.CombatClass.None;

    public int health = -1;
    public int infantryMaxAmount = -1;
    public int respawnTime = -1;
    public int repairTime = -1;

    public List<int> generations;
}
