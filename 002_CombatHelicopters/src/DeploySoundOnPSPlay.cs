/*
 * Plays a positioned copy of this object's sound whenever its particle system gains particles. A
 * coroutine started in Awake compares the particle count across each checkPeriod wait. When the
 * count rises, it reads up to 100 particles and takes the last one copied; if that particle is
 * within the AudioSource's maxDistance of the main camera, it spawns audioPrefab there with the
 * same audio settings. Without a ParticleSystem the polling never starts.
 */
using UnityEngine;
using System.Collections;
using CombatHelicopters.HeliborneCommon.Utils;
using JEM.Unity.Common;

public class DeploySoundOnPSPlay : MonoBehaviour
{
    public GameObject audioPrefab;

    public float checkPeriod = 0.1f;

    private ParticleSystem ps;
    private AudioSource audioSource;
    private ParticleSystem.Particle[] m_Particles;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();

        if (ps != null)
        {
            // GetParticles copies at most this many, so with more than 100 alive the chosen
            // particle is the last of the first 100.
            m_Particles = new ParticleSystem.Particle[100];
            StartCoroutine(WaitTillParticlesStartAndPlay());
        }
    }

    private IEnumerator WaitTillParticlesStartAndPlay()
    {
        var waitTime = new WaitForSeconds(checkPeriod);
        var done = false;
        while (gameObject.activeSelf && !done)
        {
            var previouslyParticles = ps.particleCount;
            yield return waitTime;
            // One sound per check however many particles appeared; at 0.1 s, a burst of five in
            // one period plays once.
            if (ps.particleCount > previouslyParticles) // появились партиклы
            {
                var newParticles = ps.GetParticles(m_Particles);
                if (newParticles > 0)
                {
                    var newestParticle = m_Particles[newParticles - 1];
                    if (Vector3.Distance(
                            Camera.main.transform.position,
                            newestParticle.position) < audioSource.maxDistance)
                    {
                        DuplicateSoundAtPoint(
                            audioPrefab,
                            audioSource,
                            newestParticle.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The spawned prefab must carry an AudioSource. Clip, mixer routing, bypass flags and 3D
    /// settings are copied field by field before Play, and the new source is returned.
    /// </summary>
    public static AudioSource DuplicateSoundAtPoint(
        GameObject prefab,
        AudioSource audioSource,
        Vector3 pos
    ) {
        var newSource = prefab.Spawn(Helper.EffectsRoot, pos).GetComponent<AudioSource>();
        newSource.clip = audioSource.clip;
        newSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
        newSource.mute = audioSource.mute;
        newSource.bypassEffects = audioSource.bypassEffects;
        newSource.bypassListenerEffects = audioSource.bypassListenerEffects;
        newSource.bypassReverbZones = audioSource.bypassReverbZones;
        newSource.playOnAwake = audioSource.playOnAwake;
        newSource.loop = audioSource.loop;
        newSource.priority = audioSource.priority;
        newSource.volume = audioSource.volume;
        newSource.pitch = audioSource.pitch;
        newSource.panStereo = audioSource.panStereo;
        newSource.spatialBlend = audioSource.spatialBlend;
        newSource.reverbZoneMix = audioSource.reverbZoneMix;
        newSource.dopplerLevel = audioSource.dopplerLevel;
        newSource.rolloffMode = audioSource.rolloffMode;
        newSource.minDistance = audioSource.minDistance;
        newSource.spread = audioSource.spread;
        newSource.maxDistance = audioSource.maxDistance;
        newSource.Play();
        return newSource;
    }
}
