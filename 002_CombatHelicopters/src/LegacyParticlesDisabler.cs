/*
 * Pauses its ParticleSystem on awake. On each enable it sets a flag so that the next Update calls
 * Play once and clears the flag, restarting emission one frame after activation.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class LegacyParticlesDisabler : ModernBehaviour {
    private ParticleSystem _particleEmitter;
    private bool _emitParticlesOnUpdate;

    void Awake() {
        _particleEmitter = GetComponent<ParticleSystem>();
        _particleEmitter.Pause();

        GetComponent<ParticleSystem>();
    }
    void OnEnable() {
        _emitParticlesOnUpdate = true;
    }
    void Update() {
        if(_emitParticlesOnUpdate) {
            _emitParticlesOnUpdate = false;
            _particleEmitter.Play();
        }
    }
}
