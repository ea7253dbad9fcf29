/*
 * On start, applies one explosion force to this object's own Rigidbody, centred at the position
 * plus offset, or logs an error if there is none. In the editor, when the object is selected, it
 * draws the blast radius, with a minimum of 0.3 so tiny radii stay visible.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipAttribute]
public class ExplosionMoment : MonoBehaviour {

	public Vector3 offset;
	public float power;
	public float radius;
	public float upwardsModifier = 2f;

	void Start () 
	{
		if(GetComponent<Rigidbody>() != null)
		{
			GetComponent<Rigidbody>().AddExplosionForce(power,transform.position + offset, radius, upwardsModifier);
		}
		else
		{
			Debug.LogError("MISTAKE!!! No Rigidbody on " + name + " with ExplosionMoment");
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position + offset, radius > 0.3f ? radius : 0.3f);
	}

}
