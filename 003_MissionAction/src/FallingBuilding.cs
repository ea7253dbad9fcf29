/*
 * Collapses a building once its accumulated damage passes hitsToFall. Damage comes from particle
 * hits, collisions, triggers and missile blasts, and damage for a name is looked up in
 * WeaponDamage. GoFall turns on the debris effects, sends TargetDead, and disables colliders on
 * itself and on the dead replacement. It then sinks and tilts the object before hiding it, and
 * reveals the dead object. The falling flag makes the collapse run only once, however many hits
 * follow.
 */
using UnityEngine;
using System.Collections;
using Beebyte.Obfuscator;

[SkipRename]
public class FallingBuilding : MonoBehaviour
{
	[SkipRename]
	public Transform[] effects;
	[SkipRename]
	public float fallDistance;
	[SkipRename]
	public float fallTime;
	[SkipRename]
	public int hitsToFall = 10;
	[SkipRename]
	public GameObject dead;
	[SkipRename]
	public float enableDeadAfter;
	[SkipRename]
	public AnimationCurve curve;
	[SkipRename]
	public float xRotation;
	[SkipRename]
	public AnimationCurve curveX;
	[SkipRename]
	public float zRotation;
	[SkipRename]
	public AnimationCurve curveZ;
	
	bool falling;
	float hits;

	void Start ()
	{
		foreach (Transform t in effects)
		{
			t.gameObject.SetActive(false);
		}
		if (curve != null && curve.length > 0) Debug.Log("curve on " + gameObject.name + " length = " + curve.length);
	}

	void OnParticleCollision(GameObject other)
	{
		hits += GetDamage(other.name);
		if (hits > hitsToFall) GoFall();
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// A collision with a layer 11 object adds a full hitsToFall at once, so the >= check below
		// makes it collapse the building.
		if (collision.gameObject.layer == 11)
		{
			hits += hitsToFall;
		}
		else
		{
			hits += GetDamage(collision.gameObject.name);
		}

		if (hits >= hitsToFall) GoFall();
	}

	public void MissileBlastDamage (ExplosionData data)
	{
		hits += data.Damage;
		if (hits > hitsToFall) GoFall();
	}

	void OnTriggerEnter(Collider other)
	{
		hits += GetDamage(other.name);
		if (hits > hitsToFall) GoFall();
	}

	void GoFall ()
	{
		if (!falling)
		{
			falling = true;
			StartEffects();
			gameObject.SendMessage("TargetDead", SendMessageOptions.DontRequireReceiver);
			// Colliders are switched off before sinking so later hits do not act on the falling or
			// dead versions. On the dead object this covers only the object itself and its direct
			// children.
			foreach (Collider col in gameObject.GetComponents<Collider>()) col.enabled = false;
			Collider[] cd = dead.GetComponents<Collider>();
			if (cd != null)
			{
				foreach (Collider col in cd) col.enabled = false;

				foreach (Transform d in dead.transform)
					foreach (Collider col in d.GetComponents<Collider>()) col.enabled = false;
			}
			
			StartCoroutine( Fall());
			StartCoroutine(EnableDead());
		}
	}

	/// <summary>
	/// Register and Alert pass this object's instance ID to Map.
	/// </summary>
	void Register()
	{
		Map.RegisterBuilding(gameObject.GetInstanceID(), gameObject);
	}

	void Alert()
	{
		Map.BuildingDeadInternally(gameObject.GetInstanceID());
	}

	public void DeadExternally()
	{
		GoFall();
	}

	void StartEffects()
	{
		foreach (Transform t in effects)
		{
			t.parent = Helper.EffectsRoot;
			t.gameObject.SetActive(true);
		}
	}

	bool fallingCoroutineStarted;

	IEnumerator Fall()
	{
		// The guard flag lets the body run only once, even if the coroutine is started again.
		if (fallingCoroutineStarted) yield break;
		fallingCoroutineStarted = true;

		float realFallDistance = 0;
		// A zero fallDistance means sinking by the renderer's height; for example, bounds 12 units
		// high sink 12 units. A zero fallTime defaults to 1.5 s.
		if (fallDistance == 0)
		{
			if (GetComponent<Renderer>() == null)
				realFallDistance = 0;
			else
				realFallDistance = GetComponent<Renderer>().bounds.size.y;
		}
		else
		{
			realFallDistance = fallDistance;
		}

		float falltime = (fallTime == 0 ? 1.5f : fallTime);
		float speed = realFallDistance / falltime;
		Vector3 pos = transform.position + new Vector3(0, -realFallDistance, 0);
		float nextI = Time.time + falltime * 2; // safe value
		int i = 0;

		// When the curve has two or more keys, each segment sets its own speed. The segment time
		// d1 is falltime times the gap between key times, and the distance is the drop in key
		// value times realFallDistance. For example, keys (0,1) and (0.5,0.2) with falltime 2 and
		// distance 10 give d1 = 1 s and a speed of 8 units/s.
		if (curve.length > 1)
		{
			float d1 = falltime * (curve.keys[i+1].time - curve.keys[i].time);
			speed = (curve.keys[i].value - curve.keys[i+1].value) * realFallDistance / d1;
			nextI = Time.time + d1;
			i++;
		}

		yield return null;
		float xrspeed = xRotation / falltime;
		float zrspeed = zRotation / falltime;
		// Each frame rotates at degrees-per-second times deltaTime and moves toward pos at the
		// current segment speed. Once within 0.1 units of pos, the object is deactivated.
		while (Vector3.Distance(transform.position, pos) > .1f)
		{
			if (Time.time > nextI)
			{
				nextI = Time.time + falltime;
				
				if (i < curve.length - 1)
				{
					float d1 = falltime * (curve.keys[i+1].time - curve.keys[i].time);
					speed = (curve.keys[i].value - curve.keys[i+1].value) * realFallDistance / d1;
					nextI = Time.time + d1;
					i++;
				}
			}
			if (xRotation != 0) transform.Rotate(xrspeed * Time.deltaTime, 0, 0);
			if (zRotation != 0) transform.Rotate(0, 0, zrspeed * Time.deltaTime);

			transform.position = Vector3.MoveTowards(transform.position, pos, speed * Time.deltaTime);
			yield return null;
		}
		gameObject.SetActive(false);
	}

	bool deadCoroutineStarted;

	IEnumerator EnableDead()
	{
		if (deadCoroutineStarted)yield break;	
		deadCoroutineStarted = true;

		if (dead == null) Debug.Log("DEAD is NULL on " + this.gameObject.name);
		// The dead object appears 0.1 s plus enableDeadAfter after the collapse starts, however
		// long the fall itself takes.
		yield return new WaitForSeconds(0.1f + enableDeadAfter);
		dead.SetActive(true);
	}

	float GetDamage(string namefrom)
	{
		return WeaponDamage.GetDamage(namefrom);
	}
}
