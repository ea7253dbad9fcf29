/*
 * Runs the ambient sound for the lobby. Unity runs Start as a coroutine: after 0.5 s it starts the
 * loop, then waits until the aerodrome has loaded and the lobby root is active before arming
 * random clips 10 s later. Update then plays one random clip at a time, avoids repeating the
 * previous one, and schedules the next after the clip's length plus up to 10 s. It also keeps the
 * loop's volume tied to the music setting every frame.
 */
using System.Collections;
using UnityEngine;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.GUI.Lobby;
using JEM.Unity.Common;
using CombatHelicopters.Enhanced.Aerodrome;

public class EnvironmentSoundMix : MonoBehaviour
{
    private float maxTimeout = 10f;

    public AudioSource audioLoop; // зацикленный звук фона
    public AudioSource audioForRandom; // Аудиосорс для коротких конкретных звуков эмбиента
    public RandomSoundToPlay[] randomClips; // то, что случайно плеять будем

    /// <summary>
    /// Zero means not yet armed; Update plays nothing until Start sets it.
    /// </summary>
    private float timeToLaunchRandomClip = 0f;

    private int prevClipIndex = -1; // предыдущий случайно сыгранный клип
    // чтобы их не повторять два раза подряд

    IEnumerator Start()
    {
        // The loop starts before the lobby checks, so background sound plays during loading too.
        yield return new WaitForSeconds(0.5f);

        audioLoop.volume = 0.21f * GameSettings.MusicAudio;
        audioLoop.Play();

        while (EnhancedAerodromeLoader.CurrentState != EnhancedAerodromeState.Loaded ||
               !EnhancedGUILobby.GetInstance().lobbyRoot.IsActive)
        {
            yield return new WaitForSeconds(0.5f);
        }

        timeToLaunchRandomClip = Time.time + maxTimeout;
    }

    // Update is called once per frame
    void Update()
    {
        if (randomClips != null &&
            randomClips.Length > 0 &&
            timeToLaunchRandomClip > 0f &&
            timeToLaunchRandomClip < Time.time
        ) {
            int clipIndex = Random.Range(0, randomClips.Length);

            if (randomClips.Length > 1) // выбираем другой индекс кроме текущего
            {
                var tries = 0;
                var maxTries = 5;
                // At most six redraws are made, since tries is checked before each one; after
                // that, a repeat of the previous clip is allowed.
                while (clipIndex == prevClipIndex)
                {
                    if (tries > maxTries)
                    {
                        Debug.Log(
                            $"EnvironmentSoundMix new clip is our last clip after {tries} tries, guess its fate!");
                        break;
                    }
                    clipIndex = Random.Range(0, randomClips.Length);
                    tries++;
                }
            }

            prevClipIndex = clipIndex;

            var rand = randomClips[prevClipIndex];
            // volumePercent scales the music setting: 50 with a setting of 0.8 gives 0.4.
            audioForRandom.volume =
                1f * GameSettings.MusicAudio * rand.volumePercent / 100f;
            audioForRandom.PlayOneShot(rand.clip);

            timeToLaunchRandomClip =
                Time.time + rand.clip.length + Random.Range(0f, maxTimeout);
        }

        audioLoop.volume = 0.21f * GameSettings.MusicAudio;
    }

    [System.Serializable]
    public class RandomSoundToPlay
    {
        public AudioClip clip;
        public float volumePercent = 100f;
    }
}
