/*
 * Turns a living helicopter into its wreck and plays its crash effects. SwitchToDead, directly or
 * via WaitThenDie one frame-end later, hides the alive hierarchy and shows the dead one after
 * repainting its particle renderers. The first ground or water hit swaps the body textures to the
 * damaged set and spawns an impact effect at the contact point, which is repainted the same way. A
 * water hit also stops the listed emitters and every particle system under the fire root. The body
 * material instance used for the texture swap is destroyed with this component.
 */
using System;
using CombatHelicopters.HeliborneCommon.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.Behaviours
{
	public sealed class EnhancedDeadController : MonoBehaviour
	{
		private void OnDestroy()
		{
			// Reading Renderer.material in Unity creates a per-renderer material copy, and this
			// releases that copy.
			UnityEngine.Object.Destroy(this.BodyRenderer.material);
		}

		public void WaitThenDie()
		{
			base.StartCoroutine(this.WaitThenDead());
		}

		private System.Collections.IEnumerator WaitThenDead()
		{
			// The switch is deferred until the current frame has finished rendering.
			yield return new WaitForEndOfFrame();
			this.SwitchToDead();
			yield break;
		}

		public void SwitchToDead()
		{
			// The dead hierarchy is repainted while still inactive, before it is shown.
			this.AliveRoot.SetActive(false);
			EnhancedDeadController.PaintExplosionRecursively(this.DeadRoot.transform);
			this.DeadRoot.SetActive(true);
		}

		public void FirstHitGround(Vector3 contact)
		{
			this.AdjustRendererToDeadBody();
			// The object returned by Spawn is placed at the contact point under the shared effects
			// root, then repainted down its whole hierarchy.
			EnhancedDeadController.PaintExplosionRecursively(this.ExplosionOnFirstDeadCollision.Spawn(Helper.EffectsRoot, contact).transform);
		}

		public void FirstHitWater(Vector3 contact)
		{
			this.AdjustRendererToDeadBody();
			EnhancedDeadController.PaintExplosionRecursively(this.WaterHit.Spawn(Helper.EffectsRoot, contact).transform);
			// A null emitter array is skipped, leaving only the fire shutdown below.
			if (this.WaterEmitters != null)
			{
				for (int i = 0; i < this.WaterEmitters.Length; i++)
				{
					// EmissionModule is a struct handle, so a local copy is needed to assign
					// enabled, and the change still reaches the particle system.
					ParticleSystem.EmissionModule emission = this.WaterEmitters[i].emission;
					emission.enabled = false;
				}
			}
			if (this.FireRoot != null)
			{
				EnhancedDeadController.StopAllEffectRecursive(this.FireRoot);
			}
		}

		private void AdjustRendererToDeadBody()
		{
			// This is the per-renderer instance, so only this helicopter's body changes.
			Material material = this.BodyRenderer.material;
			material.SetTexture(EnhancedDeadController.MainTex, this.BodyDeadTexture);
			// The main texture is always replaced; the metallic and normal maps only if they are
			// assigned.
			if (this.BodyDeadTextureMetalic != null)
			{
				material.SetTexture(EnhancedDeadController.MetalicTex, this.BodyDeadTextureMetalic);
			}
			if (this.BodyDeadTextureNormal != null)
			{
				material.SetTexture(EnhancedDeadController.BumpTex, this.BodyDeadTextureNormal);
			}
		}

		/// <summary>
		/// Each transform is painted through its ParticleSystem's renderer, or else through a bare
		/// ParticleSystemRenderer. Every child is visited either way.
		/// </summary>
		private static void PaintExplosionRecursively([NotNull] Transform tr)
		{
			if (tr == null)
			{
				throw new ArgumentNullException("tr");
			}
			ParticleSystem particleSystem = tr.GetComponent<ParticleSystem>();
			if (particleSystem != null)
			{
				// The renderer found here may be null, and PaintMaterials accepts null.
				EnhancedDeadController.PaintMaterials(particleSystem.GetComponent<Renderer>());
			}
			else
			{
				ParticleSystemRenderer particleSystemRenderer = tr.GetComponent<ParticleSystemRenderer>();
				if (particleSystemRenderer != null)
				{
					EnhancedDeadController.PaintMaterials(particleSystemRenderer);
				}
			}
			foreach (Transform child in tr)
			{
				EnhancedDeadController.PaintExplosionRecursively(child);
			}
		}

		private static void PaintMaterials([CanBeNull] Renderer render)
		{
			GunLoader.ChangeToNightMaterial(render);
		}

		private static void StopAllEffectRecursive([NotNull] GameObject current)
		{
			if (current == null)
			{
				throw new ArgumentNullException("current");
			}
			// Only this object's own systems are handled here, and children are reached by the
			// recursion below.
			ParticleSystem[] components = current.GetComponents<ParticleSystem>();
			foreach (ParticleSystem particleSystem in components)
			{
				ParticleSystem.EmissionModule emission = particleSystem.emission;
				emission.enabled = false;
			}
			foreach (Transform child in current.transform)
			{
				EnhancedDeadController.StopAllEffectRecursive(child.gameObject);
			}
		}

		/// <summary>
		/// Shader property IDs are looked up once and reused for each texture swap.
		/// </summary>
		private static readonly int MainTex = Shader.PropertyToID("_MainTex");

		private static readonly int MetalicTex = Shader.PropertyToID("_Metalic");

		private static readonly int BumpTex = Shader.PropertyToID("_BumpMap");

		[Tooltip("Root object of a living helicopter - to turn off on death")]
		[FormerlySerializedAs("aliveRoot")]
		public GameObject AliveRoot;

		[Tooltip("Root object of dead helicopter - to be turned on at death")]
		[FormerlySerializedAs("deadRoot")]
		public GameObject DeadRoot;

		[Space]
		[Tooltip("Texture of a dead helicopter to be assigned to the renderer when hitting the ground")]
		[FormerlySerializedAs("bodyDeadTexture")]
		public Texture2D BodyDeadTexture;

		[FormerlySerializedAs("bodyDeadTextureMetalic")]
		public Texture2D BodyDeadTextureMetalic;

		[FormerlySerializedAs("bodyDeadTextureNormal")]
		public Texture2D BodyDeadTextureNormal;

		[Space]
		[Tooltip("Renderer to which to assign texture")]
		[FormerlySerializedAs("bodyRenderer")]
		public Renderer BodyRenderer;

		[Space]
		[Tooltip("Prefab of a helicopter explosion when hitting the ground")]
		[FormerlySerializedAs("explosionOnFirstDeadCollision")]
		public GameObject ExplosionOnFirstDeadCollision;

		[Tooltip("Prefab of the explosion of a helicopter when it hits the water")]
		[FormerlySerializedAs("waterHit")]
		public GameObject WaterHit;

		[Tooltip("Particle emitters to stop when hitting water")]
		[FormerlySerializedAs("waterEmitters")]
		public ParticleSystem[] WaterEmitters;

		[Space]
		[Tooltip("Root object for all fire effects that must be turned off after the helicopter hits the water")]
		[FormerlySerializedAs("fireRoot")]
		public GameObject FireRoot;
	}
}
