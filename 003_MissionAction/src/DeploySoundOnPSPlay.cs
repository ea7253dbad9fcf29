/*
 * Plays a sound where the attached particle system has just emitted. A coroutine started in Awake
 * compares the particle count before and after each checkPeriod wait. When the count has grown, it
 * takes the last particle returned by GetParticles. If the main camera is within the AudioSource's
 * maxDistance of that particle, it spawns audioPrefab there through DuplicateSoundAtPoint, with
 * the source's settings copied over. At most one sound is made per period, however many particles
 * appeared.
 */
using System.Collections;
using UnityEngine;

public class DeploySoundOnPSPlay : MonoBehaviour {
    public GameObject audioPrefab;

    private ParticleSystem ps;
    private AudioSource audioSource;
    private ParticleSystem.Particle[] m_Particles;
    public float checkPeriod = 0.1f;
    
	void Awake () {
	    ps = GetComponent<ParticleSystem>();
	    audioSource = GetComponent<AudioSource>();
	    if (ps != null)
	    {
	        // GetParticles fills at most these 100 slots, so the particle read is the last of at
	        // most 100.
	        m_Particles = new ParticleSystem.Particle[100];
	        StartCoroutine(WaitTillParticlesStartAndPlay());
	    }
	}


    private IEnumerator WaitTillParticlesStartAndPlay()
    {
        // Created once, so changing checkPeriod after Awake has no effect.
        WaitForSeconds waitTime = new WaitForSeconds(checkPeriod);
        bool done = false;
        while(gameObject.activeSelf && !done)
        {
            int previouslyParticles = ps.particleCount;
            yield return waitTime;
            if (ps.particleCount > previouslyParticles)
            {
                int count = ps.GetParticles(m_Particles);
                if (count > 0)
                {
                    var par = m_Particles[count - 1];
                    if (Vector3.Distance(Camera.main.transform.position, par.position) < audioSource.maxDistance)
                    {
                        DuplicateSoundAtPoint(audioPrefab, audioSource, par.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the clip and the playback, mixing and 3D distance settings from the template source
    /// onto the spawned prefab's AudioSource, then plays it; the prefab needs an AudioSource.
    /// </summary>
    public static AudioSource DuplicateSoundAtPoint(GameObject prefab, AudioSource audioSource, Vector3 pos)
    {
        var location = Helper.EffectsRoot.transform;
        var go = prefab.Spawn(location, pos);
        AudioSource newAudio = go.GetComponent<AudioSource>();
        newAudio.clip = audioSource.clip;
        newAudio.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
        newAudio.mute = audioSource.mute;
        newAudio.bypassEffects = audioSource.bypassEffects;
        newAudio.bypassListenerEffects = audioSource.bypassListenerEffects;
        newAudio.bypassReverbZones = audioSource.bypassReverbZones;
        newAudio.playOnAwake = audioSource.playOnAwake;
        newAudio.loop = audioSource.loop;
        newAudio.priority = audioSource.priority;
        newAudio.volume = audioSource.volume;
        newAudio.pitch = audioSource.pitch;
        newAudio.panStereo = audioSource.panStereo;
        newAudio.spatialBlend = audioSource.spatialBlend;
        newAudio.reverbZoneMix = audioSource.reverbZoneMix;
        newAudio.dopplerLevel = audioSource.dopplerLevel;
        newAudio.rolloffMode = audioSource.rolloffMode;
        newAudio.minDistance = audioSource.minDistance;
        newAudio.spread = audioSource.spread;
        newAudio.maxDistance = audioSource.maxDistance;

        newAudio.Play();
        return newAudio;
    }

}
