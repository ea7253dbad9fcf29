/*
 * Repeats a shot every Period seconds. The indicator turns on at once and off after IndicatorSpeed
 * seconds. The sound plays after the time it would take to travel from this object to the main
 * camera at SoundSpeed. Awake starts the loop, and Shoot reschedules itself with Invoke.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioLowPassFilter))]
[RequireComponent(typeof(AudioEchoFilter))]

public class SoundTest : MonoBehaviour
{
    [SerializeField]
    GameObject Indicator;

    AudioSource AudioSource;

    [SerializeField]
    float Period = 2;

    [SerializeField]
    float SoundSpeed = 320f;

    [SerializeField]
    float IndicatorSpeed = 0.5f;

    void Awake()
    {
        AudioSource = GetComponent<AudioSource>();
        Shoot();
    }

    void Shoot()
    {
        var listenerTransform = Camera.main.transform;
        float distance = Vector3.Distance(listenerTransform.position, transform.position);
        // For example, 640 units at 320 per second gives a 2-second delay.
        float delay = distance / SoundSpeed;
        Invoke("PlaySound", delay);
        Indicator.SetActive(true);
        Invoke("TurnoffIndicator", IndicatorSpeed);
        Invoke("Shoot", Period);
    }

    void PlaySound()
    {
        AudioSource.Play();
    }

    void TurnoffIndicator()
    {
        Indicator.SetActive(false);
    }
}
