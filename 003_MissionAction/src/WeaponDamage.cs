/*
 * Start copies the inspector entries into static dictionaries keyed by weapon name, clearing
 * earlier contents, so the last instance to start defines the data. GetDamage and GetCaliber then
 * read those dictionaries statically.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponDamage : MonoBehaviour {

	public WeaponDamageData[] data;
	public float helicopterCollisionDamage = 150f;

	static Dictionary<string,float> damage = new Dictionary<string, float>();
	static Dictionary<string,WeaponDamageData> dicdata = new Dictionary<string, WeaponDamageData>();
	static float heliCollision = 150f;

	void Start ()
	{
		damage.Clear ();
		dicdata.Clear ();
		foreach (WeaponDamageData dd in data) 
		{
			// For a duplicate name, the first entry is kept and an error is logged.
			if(damage.ContainsKey(dd.name))
			{
				Debug.LogError("WeaponDamage DUPLICATE " + dd.name);
				continue;
			}

			damage.Add(dd.name, dd.damage);
			dicdata.Add(dd.name,dd);
		}
		heliCollision = helicopterCollisionDamage;
	}

	public static float GetDamage (string name)
	{
		if (damage.ContainsKey(name))
		{
			return damage[name];
		}
		else if (name.EndsWith("_Root"))
		{
			return heliCollision;
		}
		return 0f;
	}

	public static float GetCaliber (string name)
	{
		if(dicdata.ContainsKey(name))
			return dicdata[name].caliber;
		else
			return 0f;
	}

	[System.Serializable]
	public class WeaponDamageData
	{
		public string name;
		public float damage;
		public float caliber = 7.62f; 
	}
}
