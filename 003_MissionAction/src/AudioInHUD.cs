/*
 * Plays the cockpit and HUD sounds for the local helicopter: one-shot cues, an intercom hiss under
 * spoken missile warnings, radio chatter routed through its own mixer, queued voice warnings for
 * damaged modules, a looping alarm and a soundtrack that cycles melodies. Start stores the
 * component in the static Instance, and the static entry points reach it through that reference.
 * Update acts as the scheduler: it stops the alarm and intercom loops when their deadlines pass,
 * starts the next queued voice warning once none is playing, and launches the soundtrack coroutine
 * when the player is idle and the gap after the last melody has elapsed. Coroutines handle
 * everything timed across frames and share flags such as playingWarning and cantSwitchState with
 * Update.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class AudioInHUD : MonoBehaviour
{

    /// <summary>
    /// Melody state ids; currentMelodyState holds one of them and the Request methods compare
    /// against it before forwarding a switch.
    /// </summary>
    public static int MELODY_CALM = 0;
    public static int MELODY_BATTLE = 1;
    public static int MELODY_INFANTRY = 2;
    public static int MELODY_AMBUSH = 3;
    public static int MELODY_DAMAGED = 4;
    public static int MELODY_BEHIND_ENEMY_LINES = 5;
    public static int MELODY_ENEMY_SPOTTED = 6;
    public static int MELODY_VICTORY = 7;
    public static int MELODY_DEFEAT = 8;

    /// <summary>
    /// Static, so every instance shares it and it outlives a scene change; Start resets it to calm.
    /// </summary>
    private static int currentMelodyState = MELODY_CALM;

    public AudioClip reloadStarted;
    public AudioClip reloadIsInProcess;
    public AudioClip reloadFinished;

    public AudioClip hookConnected;
    public AudioClip hookDisconnected;

    public AudioClip spotFailed;

    public AudioSource radioPingPlayer;

    /// <summary>
    /// Looping hiss under missile warnings; StartBackgroundIntercom starts it, and Update stops it
    /// once timeToStopIntercom passes and then plays intercomEnd.
    /// </summary>
    public AudioSource intercomPlayer;
    public AudioClip intercomStart;
    public AudioClip intercomEnd;

    [Header("Critical")]
    public AudioMixer radioChatterMixer;
    public AudioSource radioChatterVoice;
    public AudioSource radioChatterBackground;

    [Header("Critical")]
    public AudioSource criticalBackground;

    public AudioSource criticalMessage;
    public AudioClip criticalBackgroundClip;

    [Header("Soundtrack")]
    public AudioSource soundtrackPlayer;
    public float soundtrackBaseVolume = 0.5f;
    /// <summary>
    /// Seconds used both for the fade-in and the fade-out of each melody.
    /// </summary>
    private float easeOutPeriod = 7;

    private static AudioInHUD Instance;

    private AudioSource audioPlayer;
    /// <summary>
    /// Game time at which Update stops the intercom loop; StartBackgroundIntercom only ever moves
    /// it later.
    /// </summary>
    private float timeToStopIntercom = 0;
    /// <summary>
    /// Queue of damaged modules awaiting a voice warning, played in arrival order; Update takes the
    /// head only while no warning is playing, so warnings never overlap.
    /// </summary>
    private List<HelicopterModule.HelicopterModuleType> criticalModuleMessagesToPlay = new List<HelicopterModule.HelicopterModuleType>();

    /// <summary>
    /// Earliest Time.time at which Update may start the next melody.
    /// </summary>
    private float TimeForNextMelody;
    /// <summary>
    /// False until the prime melody has been picked, so the first melody is the prime one and every
    /// later one is random.
    /// </summary>
    private bool PrimePlayed;

    Coroutine soundtrackCoroutine;

    /// <summary>
    /// True while StartSoundtrack runs; a second call is ignored and OnDestroy uses it to know a
    /// melody must be stopped.
    /// </summary>
    private bool cantSwitchState;

    /// <summary>
    /// True while PlayVoiceWarning runs; clearing it from LocalHelicopterDead ends the warning loop
    /// early.
    /// </summary>
    private bool playingWarning;

    /// <summary>
    /// Holds only the newest missile warning coroutine; earlier ones still running are not tracked.
    /// </summary>
    private Coroutine lastIncomingMissile;

    private float timeToStopCriticalBackground = 0;

    void Start()
    {
        Instance = this;

        playingWarning = false;

        audioPlayer = GetComponent<AudioSource>();

        // Allows a melody as soon as the soundtrack data is ready.
        TimeForNextMelody = Time.time;
        PrimePlayed = false;
        currentMelodyState = MELODY_CALM;
        cantSwitchState = false;

        soundtrackPlayer.volume = soundtrackBaseVolume * GameSettings.SoundtrackAudio;
    }

    void Update()
    {
        // LocalPlayCriticalBackgroundFor refreshes this deadline on each call.
        if (criticalBackground.isPlaying && Time.time > timeToStopCriticalBackground)
        {
            criticalBackground.Stop();
        }

        // At most one warning per frame; StartCoroutine runs PlayVoiceWarning up to its first
        // yield at once, so playingWarning is already true when this call returns and the next
        // frame sees the player busy.
        if (!playingWarning && criticalModuleMessagesToPlay.Count > 0)
        {
            HelicopterModule.HelicopterModuleType moduleType = criticalModuleMessagesToPlay[0];
            criticalModuleMessagesToPlay.RemoveAt(0);

            StartCoroutine(PlayVoiceWarning(moduleType));
        }

        if (intercomPlayer.isPlaying && Time.time > timeToStopIntercom)
        {
            intercomPlayer.Stop();
            audioPlayer.PlayOneShot(intercomEnd);
        }

        // StartSoundtrack sets TimeForNextMelody into the future before its first wait, so this
        // does not launch a second copy during the 0.7 s delay.
        if (AudioData.IsSoundtrackReady() && !soundtrackPlayer.isPlaying)
        {
            if (Time.time > TimeForNextMelody)
            {
                soundtrackCoroutine = StartCoroutine(StartSoundtrack());
            }
        }
        else
        {

        }
    }

    /// <summary>
    /// Plays one melody with fade-in, hold and fade-out, then stops the player. With a 120 s clip
    /// and the 7 s period: fade-in runs from Play to 7 s, hold to 7 + 120 − 14 = 113 s, fade-out to
    /// 120 s, so Stop lands as the clip ends.
    /// </summary>
    IEnumerator StartSoundtrack()
    {
        if (!cantSwitchState)
        {
            cantSwitchState = true;

            AudioClip nextMelody;
            if (PrimePlayed)
                nextMelody = AudioData.GetRandomMelody();
            else
            {
                nextMelody = AudioData.GetPrimeMelody();
                PrimePlayed = true;
            }

            if (nextMelody != null)
            {
                // Gap is counted from now, before the 0.7 s delay, so silence after Stop lasts
                // about 6.3 to 10.3 s.
                TimeForNextMelody = Time.time + nextMelody.length + Random.Range(7f, 11f);
                soundtrackPlayer.clip = nextMelody;
                yield return new WaitForSeconds(0.7f);
                soundtrackPlayer.Play();

                float easeInTime = Time.time + easeOutPeriod;
                while (Time.time < easeInTime)
                {
                    // Moves 1/easeOutPeriod per second, so from 0 it reaches a target of 0.5 in
                    // 3.5 s and then holds; the first melody already starts at the volume set in
                    // Start.
                    soundtrackPlayer.volume = Mathf.MoveTowards(soundtrackPlayer.volume, soundtrackBaseVolume * GameSettings.SoundtrackAudio, Time.deltaTime / easeOutPeriod);
                    yield return null;
                }

                float easeOutTime = Time.time + nextMelody.length - 2 * easeOutPeriod;
                while (Time.time < easeOutTime)
                {
                    yield return new WaitForSeconds(0.05f);
                    // Re-applied every 0.05 s so a soundtrack volume change in the settings takes
                    // effect during the hold.
                    soundtrackPlayer.volume = soundtrackBaseVolume * GameSettings.SoundtrackAudio;
                }

                float zeroTime = Time.time + easeOutPeriod;
                while (Time.time < zeroTime)
                {
                    soundtrackPlayer.volume = Mathf.MoveTowards(soundtrackPlayer.volume, 0, Time.deltaTime / easeOutPeriod);
                    yield return null;
                }

                soundtrackPlayer.Stop();
            }

            // Also cleared when no melody was returned; TimeForNextMelody is then unchanged, so
            // Update tries again on the next frame.
            cantSwitchState = false;
        }
    }

    void OnDestroy()
    {
        if (cantSwitchState)
        {
            soundtrackPlayer.Stop();
            if (soundtrackCoroutine != null)
            {
                StopCoroutine(soundtrackCoroutine);
            }
        }
    }

    private void SwitchMelodyState(int toState)
    {
    }

    /// <summary>
    /// Battle, victory and defeat requests always forward; infantry and ambush are refused during
    /// battle, and damaged, behind-enemy-lines and enemy-spotted forward only from calm.
    /// </summary>
    public static void RequestBattleMelody()
    {
        if (Instance == null) return;

        Instance.SwitchMelodyState(MELODY_BATTLE);
    }

    public static void RequestInfantryMelody()
    {
        if (Instance == null) return;

        if (currentMelodyState != MELODY_BATTLE)
            Instance.SwitchMelodyState(MELODY_INFANTRY);
    }

    public static void RequestAmbushMelody()
    {
        if (Instance == null) return;

        if (currentMelodyState != MELODY_BATTLE)
            Instance.SwitchMelodyState(MELODY_AMBUSH);
    }

    public static void RequestDamagedMelody()
    {
        if (Instance == null) return;

        if (currentMelodyState == MELODY_CALM)
            Instance.SwitchMelodyState(MELODY_DAMAGED);
    }

    public static void RequestBehindEnemyLinesMelody()
    {
        if (Instance == null) return;

        if (currentMelodyState == MELODY_CALM)
            Instance.SwitchMelodyState(MELODY_BEHIND_ENEMY_LINES);
    }

    public static void RequestEnemySpottedMelody()
    {
        if (Instance == null) return;

        if (currentMelodyState == MELODY_CALM)
            Instance.SwitchMelodyState(MELODY_ENEMY_SPOTTED);
    }

    public static void RequestVictoryMelody()
    {
        if (Instance == null) return;

        Instance.SwitchMelodyState(MELODY_VICTORY);
    }

    public static void RequestDefeatMelody()
    {
        if (Instance == null) return;

        Instance.SwitchMelodyState(MELODY_DEFEAT);
    }

    /// <summary>
    /// Extends the deadline to now + time but never shortens it, so overlapping warnings keep one
    /// loop running until the last ends; the start click and a random pitch of 0.9 to 1.1 are
    /// applied only when the loop is not already playing.
    /// </summary>
    private void StartBackgroundIntercom(float time)
    {
        float newTimeToStopIntercom = Time.time + time;
        if (newTimeToStopIntercom > timeToStopIntercom)
            timeToStopIntercom = newTimeToStopIntercom;

        if (!intercomPlayer.isPlaying)
        {
            audioPlayer.PlayOneShot(intercomStart);
            intercomPlayer.pitch = Random.Range(0.9f, 1.1f);
            intercomPlayer.loop = true;
            intercomPlayer.Play();
        }
    }

    /// <summary>
    /// Plays the warning clip for one module up to twice in a row, stopping early once
    /// playingWarning is cleared, then clears the flag so Update can dequeue the next one.
    /// </summary>
    IEnumerator PlayVoiceWarning(HelicopterModule.HelicopterModuleType forModule)
    {
        playingWarning = true;

        yield return null; //Wait a frame
        string code = "Combat.Warning." + forModule.ToString();

        // Voice language follows the local helicopter's nation when one exists, russian for Russia
        // and english for any other nation; otherwise the UI language is used.
        string audioLanguage = Localization.CurrentLanguage;
        if (PhotonLauncher.Ref != null && PhotonLauncher.Ref.CurrentLocalHelicopter != null)
            audioLanguage = PhotonLauncher.Ref.CurrentLocalHelicopter.GetHelicopterInfo().nation == HelicopterNation.Russia ? "russian" : "english";

        AudioClip clipToPlay = AudioData.GetVoiceWarningClip(code, audioLanguage);
        // With no clip the flag is still cleared below, so the queue moves on.
        if (clipToPlay != null)
        {
            criticalMessage.clip = clipToPlay;
            criticalMessage.loop = false;

            for (int i = 0, count = 2; i < count; i++)
            {
                if (!playingWarning)
                    break;
                criticalMessage.Play();
                // Polls each frame until the clip ends or the warning is cancelled.
                while (criticalMessage.isPlaying && playingWarning)
                    yield return null;
            }
        }

        playingWarning = false;
    }

    public static void PlayIncomingMissile(int oclock, bool playDirection)
    {
        if (Instance != null)
        {
            Instance.PlayIncomingMissileLocal(oclock, playDirection);
        }
    }

    void PlayIncomingMissileLocal(int oclock, bool playDirection)
    {
        lastIncomingMissile = StartCoroutine(IncomingMissileCoroutine(oclock, playDirection));
    }

    /// <summary>
    /// With english voices and oclock 3 the lookup keys are english.atgm and english.oclock.3; a
    /// random variant of each is picked.
    /// </summary>
    IEnumerator IncomingMissileCoroutine(int oclock, bool playDirection)
    {
        string audioLanguage = Localization.CurrentLanguage;
        if (PhotonLauncher.Ref != null && PhotonLauncher.Ref.CurrentLocalHelicopter != null)
            audioLanguage = PhotonLauncher.Ref.CurrentLocalHelicopter.GetHelicopterInfo().nation == HelicopterNation.Russia ? "russian" : "english";

        string warningCode = audioLanguage + ".atgm"; 
        string directionCode = audioLanguage + ".oclock." + oclock;

        AudioData.AudioVariants warningVariants = AudioData.GetAudioVariants(warningCode);
        AudioData.AudioVariants directionVariants = AudioData.GetAudioVariants(directionCode);

        // Without warning variants nothing plays, not even the direction.
        if (warningVariants == null)
        {
            yield return null;
        }
        else
        {
            AudioClip warningToPlay = warningVariants.Variants.Random();
            AudioClip directionToPlay = directionVariants == null ? null : directionVariants.Variants.Random();

            // Intercom length is warning plus direction, e.g. 1.5 s + 0.8 s = 2.3 s; the direction
            // counts only when requested and found, and the deadline is counted from now.
            float playTime = warningToPlay.length + (playDirection ? (directionToPlay != null ? directionToPlay.length : 0) : 0);

            StartBackgroundIntercom(playTime);

            // Lets the intercom start click finish before the voice begins.
            yield return new WaitForSeconds(intercomStart.length);
            audioPlayer.PlayOneShot(warningToPlay);

            if (playDirection)
            {
                // Starts the direction clip about two frames before the warning ends so the two
                // run on without a gap.
                yield return new WaitForSeconds(warningToPlay.length - Time.deltaTime * 2);
                if (directionToPlay != null)
                {
                    audioPlayer.PlayOneShot(directionToPlay);
                }
            }
        }
    }

    /// <summary>
    /// Plays over the main source under the intercom loop, not through the chatter mixer used by
    /// PlayRadioChatter.
    /// </summary>
    public static void PlayMissionRadioChatter(string code)
    {
        if (Instance != null)
        {
            AudioClip missionChatter = AudioData.GetMissionChatter(code);
            if (missionChatter != null)
            {
                float playTime = missionChatter.length;
                Instance.StartBackgroundIntercom(playTime);

                Instance.audioPlayer.PlayOneShot(missionChatter);
            }
        }
    }

    /// <summary>
    /// Returns the seconds of speech started, or 0 when there is no Instance or a clip is not
    /// found; an empty or "none" callsign plays the message alone, and syncSeed is passed to every
    /// lookup. The returned time leaves out the start click.
    /// </summary>
    public static float PlayRadioChatter(string callsignCode, string messageCode, int syncSeed = 0)
    {
        if (Instance != null)
        {
            if (callsignCode == string.Empty || callsignCode == "none")
            {
                AudioClip missionChatter = AudioData.GetBackgroundChatter(messageCode, syncSeed);
                if (missionChatter != null)
                {
                    float playTime = missionChatter.length;
                    Instance.PlayCallsignAndChatter(null, missionChatter);

                    return playTime;
                }
            }
            else
            {
                AudioClip callsign = AudioData.GetBackgroundChatter(callsignCode, syncSeed);
                AudioClip missionChatter = AudioData.GetBackgroundChatter(messageCode, syncSeed);
                // Both clips are required; if either is missing nothing plays.
                if (callsign != null && missionChatter != null)
                {
                    float playTime = callsign.length + missionChatter.length;
                    Instance.PlayCallsignAndChatter(callsign, missionChatter);

                    return playTime;
                }
            }
        }

        return 0;
    }

    private void PlayCallsignAndChatter(AudioClip callsign, AudioClip chatter)
    {
        StartCoroutine(PlayCallsignAndChatterCoroutine(callsign, chatter));
    }

    /// <summary>
    /// Sequence: start click, looping static, optional callsign, message, then stop the static and
    /// play the end click.
    /// </summary>
    IEnumerator PlayCallsignAndChatterCoroutine(AudioClip callsign, AudioClip chatter)
    {
        if (callsign != null && chatter != null)
        {
            float playTime = callsign.length + chatter.length;
            // Uses the quieter of chatter and master volume, converted to decibels: 0.5 gives
            // 20·log10(0.5) ≈ −6 dB; the clamp at 0.001 keeps the minimum at −60 dB instead of
            // log10(0).
            float chatterVolume = Mathf.Min(GameSettings.ChatterAudio, GameSettings.MasterAudio);
            radioChatterMixer.SetFloat("masterVolume", Mathf.Log10(Mathf.Clamp(chatterVolume, 0.001f, 1)) * 20);

            radioChatterBackground.PlayOneShot(intercomStart);
            yield return new WaitForSeconds(intercomStart.length);
            radioChatterBackground.loop = true;
            radioChatterBackground.Play();
            radioChatterVoice.PlayOneShot(callsign);
            yield return new WaitForSeconds(callsign.length);
            radioChatterVoice.PlayOneShot(chatter);
            yield return new WaitForSeconds(chatter.length);
            radioChatterBackground.Stop();
            radioChatterBackground.PlayOneShot(intercomEnd);
        }
        else if (chatter != null)
        {
            float chatterVolume = Mathf.Min(GameSettings.ChatterAudio, GameSettings.MasterAudio);
            radioChatterMixer.SetFloat("masterVolume", Mathf.Log10(Mathf.Clamp(chatterVolume, 0.001f, 1)) * 20);

            radioChatterBackground.PlayOneShot(intercomStart);
            yield return new WaitForSeconds(intercomStart.length);
            radioChatterBackground.loop = true;
            radioChatterBackground.Play();
            radioChatterVoice.PlayOneShot(chatter);
            yield return new WaitForSeconds(chatter.length);
            radioChatterBackground.Stop();
            radioChatterBackground.PlayOneShot(intercomEnd);
        }
    }

    public static void PlayRadioPingClip(AudioClip clip)
    {
        if (Instance != null)
        {
            Instance.radioPingPlayer.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Silences the main source and warnings and empties the warning queue; clearing playingWarning
    /// ends a running PlayVoiceWarning. The soundtrack, the intercom loop and radio chatter keep
    /// running.
    /// </summary>
    public void LocalHelicopterDead()
    {
        audioPlayer.Stop();
        criticalBackground.Stop();
        criticalMessage.Stop();
        criticalModuleMessagesToPlay.Clear();
        playingWarning = false;

        if (lastIncomingMissile != null)
        {
            StopCoroutine(lastIncomingMissile);
        }
    }


    /////////////////////
    ///  Static methods 
    /////////////////////


    public static void HelicopterDead()
    {
        Instance.LocalHelicopterDead();
    }

    public static void PlaySpotFailed()
    {
        Instance.audioPlayer.PlayOneShot(Instance.spotFailed);
    }

    public static void PlayHookConnected()
    {
        Instance.audioPlayer.PlayOneShot(Instance.hookConnected);
    }

    public static void PlayHookDisconnected()
    {
        Instance.audioPlayer.PlayOneShot(Instance.hookDisconnected);
    }

    public static void PlayReloadStarted()
    {
        Instance.audioPlayer.PlayOneShot(Instance.reloadStarted);
    }

    public static void PlayReloadIsInProgress()
    {
        Instance.audioPlayer.PlayOneShot(Instance.reloadIsInProcess);
    }

    public static void PlayReloadFinished()
    {
        Instance.audioPlayer.PlayOneShot(Instance.reloadFinished);
    }

    /// <summary>
    /// Replaces the deadline with now + timeToPlay on every call, even when the old one was later,
    /// so a short call can cut a long alarm short.
    /// </summary>
    public void LocalPlayCriticalBackgroundFor(float timeToPlay)
    {
        timeToStopCriticalBackground = Time.time + timeToPlay;
        if (!criticalBackground.isPlaying)
        {
            criticalBackground.loop = true;
            criticalBackground.clip = criticalBackgroundClip;
            criticalBackground.Play();
        }
    }

    public static void PlayCriticalBackgroundFor(float timePlay)
    {
        Instance.LocalPlayCriticalBackgroundFor(timePlay);
    }

    /// <summary>
    /// Only queued here; Update plays each entry in order, one at a time.
    /// </summary>
    public void LocalPlayCriticalMessage(HelicopterModule.HelicopterModuleType moduleType)
    {
        criticalModuleMessagesToPlay.Add(moduleType);
    }

    public static void PlayCriticalMessage(HelicopterModule.HelicopterModuleType moduleType)
    {
        Instance.LocalPlayCriticalMessage(moduleType);
    }
}
