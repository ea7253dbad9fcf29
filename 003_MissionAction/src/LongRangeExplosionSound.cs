using System.Collections;
using UnityEngine;

/// <summary>
/// When enabled, checks the camera distance. If the camera is beyond the AudioSource maxDistance but within range,
/// switches the AudioSource to a custom far explosion rolloff with maxDistance = range, picks a random far explosion clip,
/// varies the pitch and starts playback a frame later. The original settings are restored on disable.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class LongRangeExplosionSound : MonoBehaviour {

    public float range = 1200f;
    /// <summary>
    /// Overwritten in Awake; only its comparison in OnDisable relies on it.
    /// </summary>
    private float originalDistance = 200f;

    private AnimationCurve originalRolloffCurve;
    private AudioRolloffMode originalRolloffMode;

    private AudioClip originalClip;
    private float originalPitch = 1f;
    private bool originalPlayOnAwake;

    private AudioSource audio;

    void Awake()
    {
        audio = GetComponent<AudioSource>();

        originalClip = audio.clip;
        originalPitch = audio.pitch;
        originalPlayOnAwake = audio.playOnAwake;
        originalDistance = audio.maxDistance;

        originalRolloffMode = audio.rolloffMode;
        if (originalRolloffMode == AudioRolloffMode.Custom)
        {
            originalRolloffCurve = audio.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
        }
    }

    void OnEnable()
    {
        float dist = Vector3.Distance(transform.position, Camera.main.transform.position);
        audio = GetComponent<AudioSource>(); // just in case
        // Within the source's normal range the regular sound plays untouched.
        if (audio.maxDistance > dist)
        {
            Debug.Log("Doing nothing, maxDistance " + audio.maxDistance + " > camera " + dist);
        }
        else if (range > dist)
        {
            if (audio.playOnAwake)
            {
                audio.playOnAwake = false;
                // Playback is stopped so the far clip can replace the close one.
                audio.Stop();
            }
            audio.rolloffMode = AudioRolloffMode.Custom;
            audio.maxDistance = range;
            audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AudioData.Instance.farExplosionCustomRolloff);
            // Pitch varies between 0.9 and 1.1 so repeated far explosions don't sound identical.
            audio.pitch = 0.9f + Random.Range(0f, 0.2f);
            audio.clip = AudioData.GetRandomFarExplosionClip();

            StartCoroutine(DelayAudioStart(dist));

            Debug.Log("Distance to camera is " + dist + " < " + range + ", starting far explosion sound!");
        }
        else
        {
            Debug.Log("Doing nothing, maxRange " + range + " > camera " + dist);
        }
    }

    /// <param name="initialDistance">Camera distance at OnEnable</param>
    private IEnumerator DelayAudioStart(float initialDistance)
    {
        float soundOfSpeed = 662f;
        float impactTime = initialDistance/soundOfSpeed;

        float initialTime = Time.time;
        // Playback starts one frame later; the computed sound travel time is not used for the
        // delay.
        yield return null;
        Debug.Log("delay ended after " + (Time.time - initialTime) + " seconds, starting play");
        audio.Play();
    }

    void OnDisable()
    {
        // Pitch and playOnAwake are always put back. A changed maxDistance shows the far settings
        // were applied, so only then are the other saved settings put back.
        audio.pitch = originalPitch;
        audio.playOnAwake = originalPlayOnAwake;
        if (audio.maxDistance != originalDistance)
        {
            audio.maxDistance = originalDistance;
            audio.rolloffMode = originalRolloffMode;
            if (audio.rolloffMode == AudioRolloffMode.Custom)
            {
                audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, originalRolloffCurve);
            }
            audio.clip = originalClip;
        }
    }
}
