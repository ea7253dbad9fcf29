/*
 * Keeps ground, water and tag-specific particle effects at the height of the surface below the
 * object, and lets at most one of those sets emit at a time. Start gathers every ParticleSystem
 * and legacy ParticleEmitter under each effect root into lists, and the special roots are keyed by
 * tag. Each Update casts a ray down, moves all roots to the hit height, and ProduceEffects turns
 * on the set that matches the surface. When nothing is hit, all sets turn off. Dead stops
 * everything and makes later Updates return early.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]
public class AboveTerrain : MonoBehaviour
{
	[SkipRename]
	[Header("Головной объект эффектов над землей")]
	public Transform stuff;
	[SkipRename]
	[Header("Головной объект эффектов над водой")]
	public Transform waterStuff;

	[SkipRename]
	[Header("Добавка высоты к точке эффекта")]
	public float additionalY = 0.5f;

	[SkipRename]
	[Header("Перечень объектов для тегов")]
	public AdditionalTerrainEffects[] tagEffects;
	
	[System.Serializable]
	public class AdditionalTerrainEffects
	{
		[Header("Головной объект особого эффекта")]
		public Transform head;
		[Header("Тэг объектов для этого особого эффекта")]
		public string tag = "Tag";
	}

	bool dead;

	List<ParticleSystem> groundPS = new List<ParticleSystem>();	
	List<ParticleEmitter> groundPE = new List<ParticleEmitter>();	

	List<ParticleSystem> waterPS = new List<ParticleSystem>();	
	List<ParticleEmitter> waterPE = new List<ParticleEmitter>();	
	
	Dictionary<string, Transform> tagRoot = new Dictionary<string, Transform>();

	Dictionary<string, List<ParticleSystem>> tagPS = new Dictionary<string, List<ParticleSystem>>();	
	Dictionary<string, List<ParticleEmitter>> tagPE = new Dictionary<string, List<ParticleEmitter>>();	

    void Start ()
    {
		AddParticleSystem(groundPS, stuff);
		AddParticleEmitter(groundPE, stuff);
		AddParticleSystem(waterPS, waterStuff);
		AddParticleEmitter(waterPE, waterStuff);

		if (tagEffects != null)
		{
			foreach (AdditionalTerrainEffects ae in tagEffects)
			{
				var ps = new List<ParticleSystem>();
				var pe = new List<ParticleEmitter>();

				AddParticleSystem(ps, ae.head);
				AddParticleEmitter(pe, ae.head);
				// Dictionary.Add throws on a repeated key, so each entry in tagEffects needs its
				// own distinct tag.
				tagPS.Add(ae.tag, ps);
				tagPE.Add(ae.tag, pe);
				tagRoot.Add(ae.tag, ae.head);
			}
		}
	}

	/// <summary>
	/// Walks the tree depth-first: it adds the emitters on tr and then recurses into each child, so
	/// the list holds every emitter in the subtree, parents before children.
	/// </summary>
	void AddParticleEmitter (List<ParticleEmitter> list, Transform tr)
	{
		foreach (ParticleEmitter pe in tr.GetComponents<ParticleEmitter>())
			list.Add(pe);

		if (tr.childCount > 0)
		{
			foreach (Transform d in tr)
				AddParticleEmitter(list, d);
		}
	}

	void AddParticleSystem (List<ParticleSystem> list, Transform tr)
	{
		foreach (ParticleSystem pe in tr.GetComponents<ParticleSystem>())
			list.Add(pe);
		
		if (tr.childCount > 0)
		{
			foreach (Transform d in tr)
				AddParticleSystem(list, d);
		}
	}

	void Update () 
	{
		if (dead) return;
		if (stuff == null) return;

		// The ray starts 30 units above the object and is 55 units long, so it finds surfaces from
		// 30 units above to 25 units below the object's position. Only colliders on
		// Helper.ObstaclesLayers count.
		var up = 30f * Vector3.up;
		var origin = transform.position + up;
		var direction = -Vector3.up;
		RaycastHit hit;

		if (Physics.Raycast(origin, direction, out hit, 55f, Helper.ObstaclesLayers))
		{
			var layer = hit.collider.gameObject.layer;

			// Every root moves even when its effects stay off, so whichever set turns on next
			// already sits at the surface height.
			PositionRoots(hit.point.y + additionalY);
			// A tag match takes priority over the layer. For example, a collider on layer 4 whose
			// tag is in tagRoot plays the tag effect, not the water effect.
			if (tagRoot.ContainsKey(hit.collider.tag))
				ProduceTagEffect(hit.collider.tag);
			else if (layer != 4)
				ProduceGroundEffect();
			else if (layer == 4)
				ProduceWaterEffect();
		}
		else
		{
			StopEffects();
		}
	}

	/// <summary>
	/// Only Y changes; each root keeps its own X and Z.
	/// </summary>
	void PositionRoots (float posY)
	{
		stuff.position = new Vector3(stuff.position.x, posY, stuff.position.z);
		waterStuff.position = new Vector3(waterStuff.position.x, posY, waterStuff.position.z);
		foreach (Transform head in tagRoot.Values)
			head.position = new Vector3(head.position.x, posY, head.position.z);
	}

	void StopEffects()
	{
		ProduceEffects(string.Empty, false, false);
	}

	void ProduceTagEffect(string tagName)
	{
		ProduceEffects(tagName, false, false);
	}
	
	void ProduceWaterEffect()
	{
		ProduceEffects(string.Empty, false, true);
	}
	
	void ProduceGroundEffect()
	{
		ProduceEffects(string.Empty, true, false);
	}

	/// <summary>
	/// Every collected list is set on or off on each call, so there is no need to track which set
	/// was active before. A tag list turns on only when its key equals tagName.
	/// </summary>
	void ProduceEffects(string tagName, bool ground, bool water)
	{
		foreach (KeyValuePair<string, List<ParticleEmitter>> kvp in tagPE)
		{
			if (kvp.Key == tagName)
				ToggleList(kvp.Value, true);
			else
				ToggleList(kvp.Value, false);
		}
		foreach (KeyValuePair<string, List<ParticleSystem>> kvp in tagPS)
		{
			if (kvp.Key == tagName)
				ToggleList(kvp.Value, true);
			else
				ToggleList(kvp.Value, false);
		}
		ToggleList(groundPE, ground);
		ToggleList(groundPS, ground);
		ToggleList(waterPE, water);
		ToggleList(waterPS, water);
	}

	/// <summary>
	/// There are two overloads: ParticleSystem uses enableEmission and legacy ParticleEmitter uses
	/// emit. Particles already emitted keep living after emission stops.
	/// </summary>
	void ToggleList (List<ParticleSystem> psl, bool val)
	{
		foreach (ParticleSystem p in psl)
			p.enableEmission = val;
	}
	void ToggleList (List<ParticleEmitter> pel, bool val)
	{
		foreach (ParticleEmitter p in pel)
			p.emit = val;
	}

	/// <summary>
	/// The flag makes repeated calls harmless and stops Update from turning effects back on.
	/// </summary>
	void Dead()
	{
		if (dead) return;
		dead = true;
		StopEffects();
	}
}
