/*
 * Awake records the AudioSource's authored settings before OnEnable first runs. On each enable,
 * the camera distance decides the sound: within maxDistance the normal sound is left alone, and
 * beyond range nothing changes. In between, the source switches to a random far clip with the
 * custom rolloff curve from EnhancedAudio, maxDistance set to range and a slightly varied pitch,
 * and it plays a frame later. OnDisable puts the recorded settings back, so a reused object starts
 * from its authored state.
 */
using System.Collections;
using CombatHelicopters.Enhanced.Audio;
using JEM.Unity.Common;
using UnityEngine;

// данный класс добавляется к префабам дальних вспышек. он определяет взрыв вспышки далеким и проигрывает
// случайный звук дальнего взрыва с custom rolloff curve из настроек EnhancedAudio

[RequireComponent(typeof(AudioSource))]
public class LongRangeExplosionSound : MonoBehaviour
{
    public float range = 1200f;

    private float originalDistance = 200f;
    private float originalPitch = 1f;
    private bool originalPlayOnAwake;
    private AnimationCurve originalRolloffCurve;
    private AudioRolloffMode originalRolloffMode;
    private AudioClip originalClip;

    private AudioSource audio;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
        originalClip = audio.clip;
        originalPitch = audio.pitch;
        originalPlayOnAwake = audio.playOnAwake;
        originalDistance = audio.maxDistance;
        originalRolloffMode = audio.rolloffMode;

        if (originalRolloffMode == AudioRolloffMode.Custom)
        {
            // The curve is captured only in Custom mode, and OnDisable restores it under the same
            // condition.
            originalRolloffCurve = audio.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
        }
    }

    void OnEnable()
    {
        var distance = Vector3.Distance(transform.position, Camera.main.transform.position);
        audio = GetComponent<AudioSource>();

        // With maxDistance 200, a camera at 150 keeps the normal sound; at 500, with the default
        // range of 1200, the far sound is used; at 1500, nothing changes.
        if (audio.maxDistance > distance)
        {
            Debug.Log($"Doing nothing, maxDistance {audio.maxDistance} > camera {distance}");
            return;
        }

        if (range > distance)
        {
            if (audio.playOnAwake)
            {
                // Stops the near sound that started on activation.
                audio.playOnAwake = false;
                audio.Stop();
            }

            audio.rolloffMode = AudioRolloffMode.Custom;
            audio.maxDistance = range;
            audio.SetCustomCurve(
                AudioSourceCurveType.CustomRolloff,
                EnhancedAudio.Instance.farExplosionCustomRolloff);
            // Pitch falls between 0.9 and 1.1.
            audio.pitch = 0.9f + Random.Range(0f, 0.2f);
            audio.clip = EnhancedAudio.GetRandomFarExplosionClip();

            StartCoroutine(DelayAudioStart(distance));

            Debug.Log($"Distance to camera is {distance} < {range}, starting far explosion sound!");
        }
        else
        {
            Debug.Log($"Doing nothing, maxRange {range} > camera {distance}");
        }
    }

    IEnumerator DelayAudioStart(float initialDistance)
    {
        // скорость звука, м/с
        var speedOfSound = 662f;
        // The delay actually applied is the single frame yielded below.
        var timeToStart = initialDistance / speedOfSound;

        var initialTime = Time.time;

        yield return null;

        Debug.Log($"delay ended after {Time.time - initialTime} seconds, starting play");
        
        audio.Play();
    }

    void OnDisable()
    {
        // maxDistance works as the marker that far-sound settings were applied. Pitch and
        // playOnAwake are always restored.
        audio.pitch = originalPitch;
        audio.playOnAwake = originalPlayOnAwake;
        if (audio.maxDistance != originalDistance)
        {
            audio.maxDistance = originalDistance;
            audio.rolloffMode = originalRolloffMode;
            // Restores the curve only when the recorded mode is Custom, the only case in which
            // Awake captured one.
            if (audio.rolloffMode == AudioRolloffMode.Custom)
            {
                audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, originalRolloffCurve);
            }
            audio.clip = originalClip;
        }
    }
}
