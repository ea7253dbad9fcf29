/*
 * Plays a warning sound when the local helicopter is locked by or approached by a missile.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RitaController : MonoBehaviour {
    private AudioSource pinger;

    void Start() {
        pinger = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Does not restart a sound already playing, so repeated events do not stack. The null check
    /// covers events that arrive before Start.
    /// </summary>
    public void OnMissileLocked()
    {
        if (pinger != null && !pinger.isPlaying)
            pinger.Play();
    }

    public void OnMissileApproaching()
    {
        if (pinger != null && !pinger.isPlaying)
            pinger.Play();
    }

    /// <summary>
    /// Uses static events, so unsubscribing on disable keeps inactive or destroyed objects from
    /// receiving callbacks.
    /// </summary>
    protected void OnEnable()
    {
        PhotonLocalHelicopter.OnMissileLocked += OnMissileLocked;
        PhotonLocalHelicopter.OnMissileApproaching += OnMissileApproaching;
    }

    protected void OnDisable()
    {

        PhotonLocalHelicopter.OnMissileLocked -= OnMissileLocked;
        PhotonLocalHelicopter.OnMissileApproaching -= OnMissileApproaching;

    }
}
