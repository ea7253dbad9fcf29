/*
 * Plays a hit sound chosen for a weapon calibre.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundWhenHit : MonoBehaviour {
    private AudioSource audioPlayer;

    void Start() {
        audioPlayer = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Uses PlayOneShot, so rapid hits overlap instead of cutting each other off. Volume varies
    /// randomly between 0.6 and 0.7.
    /// </summary>
    public void HitWith(float caliber = 7.62f)
    {
        audioPlayer.PlayOneShot(AudioData.GetProperHitCLip(caliber), UnityEngine.Random.Range(0.6f, 0.7f));
    }

}
