/*
 * Plays an ambient loop, and once the aerodrome is loaded and the lobby screen is showing, random
 * one-shot clips at random intervals, both scaled by GameSettings.MusicAudio. Start arms the timer
 * that Update checks each frame.
 */
using System.Collections;
using UnityEngine;

public class EnvironmentSoundMix : MonoBehaviour
{
    public AudioSource audioLoop;
    public AudioSource audioForRandom;
    public RandomSoundToPlay[] randomClips;

    /// <summary>
    /// Stays zero until Start finishes waiting, which keeps Update from playing random clips before
    /// then.
    /// </summary>
    private float timeToLaunchRandomClip;

    private float maxTimeout = 10f;

    private int prevClipIndex = -1;

    [System.Serializable]
    public class RandomSoundToPlay
    {
        public AudioClip clip;
        public float volumePercent = 100f;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        audioLoop.volume = 0.21f * GameSettings.MusicAudio;
        audioLoop.Play();
        // Polls every half second; the first random clip comes maxTimeout seconds after both
        // conditions hold.
        while (Singleton<AerodromeInitializator>.Instance.CurrentState !=
                   AerodromeInitializator.State.Loaded ||
               !GUIControl.Instance.IsLobbyScreen())
        {
            yield return new WaitForSeconds(0.5f);
        }
        timeToLaunchRandomClip = Time.time + maxTimeout;
    }

    // Update is called once per frame
    private void Update()
    {
        if (randomClips != null && randomClips.Length > 0 && timeToLaunchRandomClip > 0 && timeToLaunchRandomClip < Time.time)
        {
            int index = Random.Range(0, randomClips.Length);
            if (randomClips.Length > 1)
            {
                int tries = 0;
                int maxTries = 5;
                // Redraws to avoid repeating the last clip, at most six times; after that the
                // repeat is kept.
                while (index == prevClipIndex)
                {
                    if (tries > maxTries)
                    {
                        Debug.Log("EnvironmentSoundMix new clip is our last clip after " + tries + " tries, guess its fate!");
                        break;
                    }
                    index = Random.Range(0, randomClips.Length);
                    tries++;
                }
            }
            prevClipIndex = index;
            RandomSoundToPlay clip = randomClips[prevClipIndex];
            // E.g. MusicAudio 0.5 with volumePercent 80 gives a volume of 0.4.
            audioForRandom.volume = 1f * GameSettings.MusicAudio * clip.volumePercent / 100f;
            audioForRandom.PlayOneShot(clip.clip);
            // The next clip starts after this one ends, plus 0 to maxTimeout seconds.
            timeToLaunchRandomClip = Time.time + clip.clip.length + Random.Range(0, maxTimeout);
        }

        // Reapplied each frame so the loop follows changes to the music volume.
        audioLoop.volume = 0.21f * GameSettings.MusicAudio;
    }
}
