/*
 * Turns a legacy emitter from continuous emission into a one-shot burst. Awake stops automatic
 * emission and autodestruct, and each time the object is enabled the next Update calls Emit once.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleEmitter))]
public class LegacyParticlesDisabler: ModernBehaviour
{
	ParticleEmitter ParticleEmitter;

	bool EmitParticlesOnUpdate;

	void Awake()
	{
		ParticleEmitter = GetComponent<ParticleEmitter>();

		ParticleEmitter.emit = false;
		ParticleAnimator pa = GetComponent<ParticleAnimator>();
		if (pa != null)
			pa.autodestruct = false;
	}

	void OnEnable()
	{
		EmitParticlesOnUpdate = true;
	}

	void Update()
	{
		if (!EmitParticlesOnUpdate)
			return;

		EmitParticlesOnUpdate = false;
		ParticleEmitter.Emit();
	}

}
