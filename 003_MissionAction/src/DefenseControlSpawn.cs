/*
 * Draws the spawn radius as a magenta wire sphere in the editor.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class DefenseControlSpawn : UnitSpawn {
	
	
	
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
	
	
}
