/*
 * Builds a weapon-name to building-damage table in Start and publishes the instance through the
 * static Ref.
 */
using System.Collections.Generic;
using UnityEngine;


public class WeaponBuildingDamage : MonoBehaviour {

    private  Dictionary<string, int> damage = new Dictionary<string, int>();
    public  WeaponNameAndDamage[] weapons;

    public static WeaponBuildingDamage Ref;

    private void Start() {
        Ref = this;
        foreach (var w in weapons)
        {
            // A duplicate name in weapons makes Add throw.
            damage.Add(w.name, w.damage);
        }
    }

    public int GetDamageFrom(string name) {
        if(damage.ContainsKey(name)) return damage[name];

        // Unknown names deal 1 damage.
        return 1;
    }

    [System.Serializable]
    public class WeaponNameAndDamage
    {
        public string name;
        public int damage;
    }
}
