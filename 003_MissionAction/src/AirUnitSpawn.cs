/*
 * Deactivates each listed UFO unit on Start when hideOnStart is set, and draws the spawn radius as
 * a cyan wire sphere.
 */
using UnityEngine;
using System.Collections.Generic;


[Beebyte.Obfuscator.Skip]
public class AirUnitSpawn : UnitSpawn{

	public List<UFOScript> ufoUnits;
	public bool hideOnStart = true;
	void Start()
	{
		if(hideOnStart)
			foreach(var ufo in ufoUnits)
				ufo.gameObject.SetActiveWithTest(false);
	}



	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
