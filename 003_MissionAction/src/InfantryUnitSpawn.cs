/*
 * Adds a flag and per-weapon-type soldier counts to an infantry unit spawn.
 */
using UnityEngine;
using Beebyte.Obfuscator;
[Skip]
public class InfantryUnitSpawn : UnitSpawn
{

	public bool useSpecialPreference;
	public int regularAmount;
	public int rpgAmount;
	public int manpadAmount;
	public int mgAmount;
}
