/*
 * Holds editor-set settings for a team control area and draws its control radius plus a
 * team-coloured marker sphere above it.
 */
using UnityEngine;
using Beebyte.Obfuscator;
[Skip]
public class ControlAreaSpawn : MonoBehaviour {

	public int team;
	public bool triggerOnly;
	public float invulnerableFor;
	public float controlRadius  = 70.0f;
	public bool repeatedSpawn = true;
	public float respawnTime = 60.0f;
	
	
	void OnDrawGizmos()
	{
		Gizmos.color= Color.white; 
		Gizmos.DrawWireSphere(transform.position, controlRadius);
		
		if(team == 0)
			Gizmos.color= Color.white; 
		else if(team == 1)
			Gizmos.color= Color.red;
		else Gizmos.color= Color.blue;
			
		// The instance ID modulo 7 gives each object a small marker height offset.
		Gizmos.DrawSphere(transform.position + (controlRadius + gameObject.GetInstanceID() % 7) * Vector3.up,12.0f);
	}
}
