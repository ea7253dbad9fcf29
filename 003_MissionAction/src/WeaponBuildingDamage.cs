/*
 * Builds a lookup from weapon name to damage out of the inspector list in Start and exposes it
 * through the static Ref.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponBuildingDamage : MonoBehaviour {
	
	public static WeaponBuildingDamage Ref;
	
	[System.Serializable]
	public class WeaponNameAndDamage{
		public string name;
		public int damage;
	}

	public WeaponNameAndDamage[] weapons;
	
	Dictionary<string, int> damage = new Dictionary<string, int>();
	
	// Use this for initialization
	void Start () {
		Ref = this;
		// Dictionary.Add throws on a duplicate name, which ends Start before the remaining entries
		// are added.
		foreach(var weapon in weapons)
			damage.Add(weapon.name, weapon.damage);
	}
	
	public int GetDamageFrom(string name)
	{
		// Lookups made before Start has run search an empty dictionary.
		if(damage.ContainsKey(name))
			return damage[name];
		return 1; //по умолчанию 1
	}
}
