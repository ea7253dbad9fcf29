/*
 * Plain data component with public per-group settings; the id starts at 1, and health, infantry
 * cap, respawn and repair times start at -1.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HUD;
using UnityEngine;
using Random = UnityEngine.Random;

public class ArmamentGroup: MonoBehaviour
{
	public List<int> generations;
	public int id = 1;
	public EnhancedHelicopterCombatClass combatClass = EnhancedHelicopterCombatClass.None;
	public int health = -1;
	public int infantryMaxAmount = -1;
	public int respawnTime = -1;
	public int repairTime = -1;
}
