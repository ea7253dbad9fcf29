/*
 * Swaps a helicopter from its intact model to its wreck and plays the crash effects. SwitchToDead
 * hides aliveRoot, recolors the particles under deadRoot and shows it; WaitThenDie runs it one
 * frame later. FirstHitGround and FirstHitWater spawn the impact effect at the contact point,
 * recolor it, and put the dead texture on the body. A water hit also stops the listed emitters and
 * every effect under fireRoot.
 */
using System;
using System.Collections;
using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils;

public class DeadController : MonoBehaviour
{
	[Tooltip("Корневой объект живого вертолета - для выключения при смерти")]
	public GameObject aliveRoot;
	[Tooltip("Корневой объект мертвого вертолета - для включения при смерти")]
	public GameObject deadRoot;
	[Tooltip("Текстура мертвого вертолета для назначения на рендерер при столкновении с землей")]
	public Texture2D bodyDeadTexture;
	[Tooltip("Рендерер которому назначить текстуру")]
	public Renderer bodyRenderer;
	[Tooltip("Префаб взрыва вертолета при попадании в землю")]
	public GameObject explosionOnFirstDeadCollision;
	[Tooltip("Префаб взрыва вертолета при попадании в воду")]
	public GameObject waterHit;
	[Tooltip("Эмиттеры частиц, которые надо остановить при попадании в воду")]
	public ParticleEmitter[] waterEmitters;
	[Tooltip("Корневой объект для всех эффектов огня, которые надо выключить после попадания вертолета в воду")]
	public GameObject fireRoot;
	public DeadController()
	{
	}

	public void WaitThenDie()
	{
		StartCoroutine(WaitThenDead());
	}

	private IEnumerator WaitThenDead()
	{
		// Waits one frame before switching.
		yield return null;
		SwitchToDead();
		yield break;
	}

	public void SwitchToDead()
	{
		aliveRoot.SetActive(false);
		// The particles are recolored while deadRoot is still inactive, before it is shown.
		PaintExplosionRecursively(deadRoot.transform);
		deadRoot.SetActive(true);
	}

	public void FirstHitGround(Vector3 contact)
	{
		GameObject gameObject = ObjectPoolExtensions.Spawn(explosionOnFirstDeadCollision, Helper.EffectsRoot, contact);
		// Reading Renderer.material gives this renderer its own material instance; OnDestroy
		// releases that instance.
		bodyRenderer.material.mainTexture = bodyDeadTexture;
		PaintExplosionRecursively(gameObject.transform);
	}

	public void FirstHitWater(Vector3 contact)
	{
		GameObject gameObject = ObjectPoolExtensions.Spawn(waterHit, Helper.EffectsRoot, contact);
		bodyRenderer.material.mainTexture = bodyDeadTexture;
		PaintExplosionRecursively(gameObject.transform);
		if (waterEmitters != null)
		{
			foreach (ParticleEmitter particleEmitter in waterEmitters)
			{
				if (particleEmitter != null)
				{
					// A null entry is logged, and the remaining emitters are still stopped.
					particleEmitter.emit = false;
				}
				else
				{
					Debug.LogError("DeadController " + base.name + ": water emitter is null or missing!");
				}
			}
		}
		if (fireRoot != null)
		{
			StopAllEffectRecursive(fireRoot);
		}
	}

	/// <summary>
	/// Checks for a ParticleSystem first and falls back to a legacy ParticleRenderer, then recurses
	/// into every child.
	/// </summary>
	private void PaintExplosionRecursively(Transform tr)
	{
		ParticleSystem particleSystem = tr.GetComponent<ParticleSystem>();
		if (particleSystem != null)
		{
			PaintMaterials(particleSystem.GetComponent<Renderer>());
		}
		else
		{
			ParticleRenderer particleRenderer = tr.GetComponent<ParticleRenderer>();
			if (particleRenderer != null)
			{
				PaintMaterials(particleRenderer);
			}
		}
		foreach (Transform child in tr)
		{
			PaintExplosionRecursively(child);
		}
	}

	private void PaintMaterials(Renderer render)
	{
		GunLoader.ChangeToNightMaterial(render);
	}

	private void OnDestroy()
	{
		UnityEngine.Object.DestroyImmediate(bodyRenderer.material);
	}

	/// <summary>
	/// Turns off emission on legacy emitters and ParticleSystems on this object and all its
	/// descendants. Particles already emitted are not cleared.
	/// </summary>
	private void StopAllEffectRecursive(GameObject current)
	{
		ParticleEmitter[] emitters = current.GetComponents<ParticleEmitter>();
		foreach (ParticleEmitter particleEmitter in emitters)
		{
			particleEmitter.emit = false;
		}
		ParticleSystem[] particleSystems = current.GetComponents<ParticleSystem>();
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			particleSystem.enableEmission = false;
		}
		foreach (Transform child in current.transform)
		{
			this.StopAllEffectRecursive(child.gameObject);
		}
	}
}
