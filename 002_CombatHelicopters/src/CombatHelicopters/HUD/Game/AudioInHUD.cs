/*
 * Plays the cockpit audio: one-shot combat effects, queued voice warnings for critical modules,
 * incoming-missile callouts over a looping intercom bed, radio chatter through its own mixer, and
 * a soundtrack that fades each melody in and out. Start registers the component as the static
 * Instance that the static entry points forward to; some of them return silently when it is
 * missing and the rest need it set. Update acts as the scheduler: it stops the critical background
 * and the intercom once their deadlines pass, starts the next queued warning when none is playing,
 * and starts a melody when the player is idle and the next-melody time has passed. The deadlines
 * are compared with Time.time, and the playingWarning and cantSwitchState flags keep the warning
 * and soundtrack coroutines to one at a time.
 */
using System.Collections;
using CombatHelicopters.Client;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using static HelicopterModule;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Photon;

namespace CombatHelicopters.HUD.Game
{
    /// <summary>
    /// The required AudioSource becomes audioPlayer in Start and plays the one-shot effects, the
    /// intercom start and end clicks, and the missile callouts.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioInHUD : MonoBehaviour
    {
        // ----------------------------------------------------- Audio sources
        public AudioClip reloadStarted;
        public AudioClip reloadIsInProcess;
        public AudioClip reloadFinished;
        public AudioClip hookConnected;
        public AudioClip hookDisconnected;
        public AudioClip spotFailed;

        /// <summary>
        /// Used only by PlayRadioPingClip, so pings never cut into the other sources.
        /// </summary>
        public AudioSource radioPingPlayer;

        /// <summary>
        /// Loops a background bed while callouts play, until Update stops it at timeToStopIntercom.
        /// </summary>
        public AudioSource intercomPlayer;
        /// <summary>
        /// Besides being played as a click, its length is the delay before speech starts in the
        /// missile and chatter coroutines.
        /// </summary>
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

        // --- Soundtrack ---

        [Header("Soundtrack")]
        public AudioSource soundtrackPlayer;
        /// <summary>
        /// The target soundtrack volume is this value times GameSettings.SoundtrackAudio.
        /// </summary>
        public float soundtrackBaseVolume = 0.5f;

        /// <summary>
        /// Set to the most recently started component.
        /// </summary>
        private static AudioInHUD Instance;
        private AudioSource audioPlayer;

        /// <summary>
        /// Only ever moved later by StartBackgroundIntercom, so overlapping callouts keep the bed
        /// running until the last of them ends.
        /// </summary>
        private float timeToStopIntercom;
        /// <summary>
        /// Start sets it to the current time, so the first melody begins as soon as the soundtrack
        /// is ready. After that each melody pushes it to the melody's end plus a 7–11 s gap.
        /// </summary>
        private float TimeForNextMelody;

        /// <summary>
        /// The first melody is the prime soundtrack and later ones are random. The flag is set even
        /// when the prime clip is null.
        /// </summary>
        private bool PrimePlayed;

        /// <summary>
        /// Kept so OnDestroy can stop a melody that is still running.
        /// </summary>
        private Coroutine soundtrackCoroutine;

        /// <summary>
        /// True while StartSoundtrack runs. A second coroutine started during that time exits at
        /// once.
        /// </summary>
        private bool cantSwitchState;

        /// <summary>
        /// True while PlayVoiceWarning runs. Clearing it, as LocalHelicopterDead does, makes the
        /// running warning stop at its next frame check.
        /// </summary>
        private bool playingWarning;

        /// <summary>
        /// Used as the window for both the fade-in and the fade-out.
        /// </summary>
        private float easeOutPeriod = 7f;

        /// <summary>
        /// A first-in-first-out queue. Duplicates are kept and each one plays in turn.
        /// </summary>
        private readonly List<HelicopterModuleType> criticalModuleMessagesToPlay = new List<HelicopterModuleType>();

        void Start()
        {
            Instance = this;
            playingWarning = false;
            this.audioPlayer = GetComponent<AudioSource>();
            this.TimeForNextMelody = Time.time;
            this.PrimePlayed = false;

            // currentMelodyState is static, so a new instance resets it for every request method.
            currentMelodyState = MELODY_CALM;
            cantSwitchState = false;

            // The first melody therefore starts near its target volume, while later melodies fade
            // in from the zero the previous fade-out left.
            soundtrackPlayer.volume = soundtrackBaseVolume * GameSettings.SoundtrackAudio;
        }

        void Update()
        {
            if (criticalBackground.isPlaying && Time.time > timeToStopCriticalBackground)
            {
                criticalBackground.Stop();
            }

            // The item is removed before its coroutine starts, and that coroutine sets
            // playingWarning synchronously, so only one warning plays per frame check.
            if (!playingWarning && criticalModuleMessagesToPlay.Count > 0)
            {
                HelicopterModuleType moduleType = criticalModuleMessagesToPlay[0];
                criticalModuleMessagesToPlay.RemoveAt(0);

                StartCoroutine(PlayVoiceWarning(moduleType));
            }

            // The end click is played at the moment the looping bed is cut.
            if (this.intercomPlayer.isPlaying && Time.time > timeToStopIntercom)
            {
                this.intercomPlayer.Stop();
                this.audioPlayer.PlayOneShot(this.intercomEnd);
            }

            // If a melody lookup returns null, TimeForNextMelody is not advanced, so a new attempt
            // starts on a later frame.
            if (EnhancedAudio.IsSoundtrackReady() && !soundtrackPlayer.isPlaying && Time.time > this.TimeForNextMelody)
            {
                soundtrackCoroutine = StartCoroutine(StartSoundtrack());
            }
        }

        // --- --- --- Soundtrack --- --- ---

        private IEnumerator StartSoundtrack()
        {
            if (!cantSwitchState)
            {
                cantSwitchState = true;

                AudioClip nextMelody;
                if (this.PrimePlayed)
                {
                    nextMelody = EnhancedAudio.GetRandomSoundtrack();
                }
                else
                {
                    nextMelody = EnhancedAudio.GetPrimeSoundtrack();
                    this.PrimePlayed = true;
                }

                if (nextMelody != null)
                {
                    // Example: a 120 s melody with a random gap of 9 s makes the next melody due
                    // 129 s from now.
                    TimeForNextMelody = Time.time + nextMelody.length + UnityEngine.Random.Range(7f, 11f);
                    soundtrackPlayer.clip = nextMelody;
                    yield return new WaitForSeconds(0.7f);

                    soundtrackPlayer.Play();

                    //easing in
                    float easeInTime = Time.time + easeOutPeriod;
                    while (Time.time < easeInTime)
                    {
                        // MoveTowards steps by deltaTime/7 each frame, about 1/7 per second. A
                        // target of 0.5 (base 0.5 × setting 1) is reached from zero after about
                        // 3.5 s of the 7 s window.
                        soundtrackPlayer.volume = Mathf.MoveTowards(soundtrackPlayer.volume, soundtrackBaseVolume * GameSettings.SoundtrackAudio, Time.deltaTime / easeOutPeriod);
                        yield return null;
                    }

                    // Counted from the end of the fade-in, so the hold ends easeOutPeriod before
                    // the clip ends. For L = 120 the fade-in runs 0–7 s, the hold 7–113 s and the
                    // fade-out 113–120 s. Clips under 14 s skip the hold.
                    float easeOutTime = Time.time + nextMelody.length - 2 * easeOutPeriod;
                    while (Time.time < easeOutTime)
                    {
                        yield return new WaitForSeconds(0.05f);
                        // Re-reading the setting every 0.05 s lets a volume change in the menu
                        // take effect mid-melody.
                        soundtrackPlayer.volume = soundtrackBaseVolume * GameSettings.SoundtrackAudio;
                    }

                    float zeroTime = Time.time + easeOutPeriod;
                    while (Time.time < zeroTime)
                    {
                        // Uses the same 1/7 per second rate, so a volume of 0.5 reaches zero about
                        // 3.5 s into the window.
                        soundtrackPlayer.volume = Mathf.MoveTowards(soundtrackPlayer.volume, 0f, Time.deltaTime / easeOutPeriod);
                        yield return null;
                    }

                    soundtrackPlayer.Stop();
                }

                // Only reached when the coroutine runs to the end. The null-clip path also reaches
                // it.
                cantSwitchState = false;
            }
        }

        void OnDestroy()
        {
            // The player is stopped only while a melody coroutine is active.
            if (cantSwitchState)
            {
                this.soundtrackPlayer.Stop();
                if (soundtrackCoroutine != null)
                {
                    StopCoroutine(soundtrackCoroutine);
                }
            }
        }

        // --- MELODY STATES ---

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
        /// The request methods read this value to decide whether a new melody state is asked for.
        /// Battle, victory and defeat are requested unconditionally, infantry and ambush unless
        /// battle is current, and damaged, behind-lines and enemy-spotted only from calm.
        /// </summary>
        private static int currentMelodyState = MELODY_CALM;

        private void SwitchMelodyState(int toState)
        {
        }

        public static void RequestBattleMelody()
        {
            if (Instance == null)
            {
                return;
            }

            Instance.SwitchMelodyState(MELODY_BATTLE);
        }

        public static void RequestInfantryMelody()
        {
            if (Instance == null)
            {
                return;
            }

            if (currentMelodyState != MELODY_BATTLE)
            {
                Instance.SwitchMelodyState(MELODY_INFANTRY);
            }
        }

        public static void RequestAmbushMelody()
        {
            if (Instance == null)
            {
                return;
            }

            if (currentMelodyState != MELODY_BATTLE)
            {
                Instance.SwitchMelodyState(MELODY_AMBUSH);
            }
        }

        public static void RequestDamagedMelody()
        {
            if (Instance == null)
            {
                return;
            }

            if (currentMelodyState == MELODY_CALM)
            {
                Instance.SwitchMelodyState(MELODY_DAMAGED);
            }
        }

        public static void RequestBehindEnemyLinesMelody()
        {
            if (Instance == null)
            {
                return;
            }

            if (currentMelodyState == MELODY_CALM)
            {
                Instance.SwitchMelodyState(MELODY_BEHIND_ENEMY_LINES);
            }
        }

        public static void RequestEnemySpottedMelody()
        {
            if (Instance == null)
            {
                return;
            }

            if (currentMelodyState == MELODY_CALM)
            {
                Instance.SwitchMelodyState(MELODY_ENEMY_SPOTTED);
            }
        }

        public static void RequestVictoryMelody()
        {
            if (Instance == null)
            {
                return;
            }

            Instance.SwitchMelodyState(MELODY_VICTORY);
        }

        public static void RequestDefeatMelody()
        {
            if (Instance == null)
            {
                return;
            }

            Instance.SwitchMelodyState(MELODY_DEFEAT);
        }


        /// <summary>
        /// Sets how long the intercom bed must keep going and starts it if it is silent.
        /// </summary>
        private void StartBackgroundIntercom(float time)
        {
            float endTime = Time.time + time;
            // The deadline only grows. With 3 s left, a 2 s request keeps the 3 s deadline.
            if (endTime > this.timeToStopIntercom)
            {
                this.timeToStopIntercom = endTime;
            }

            // Overlapping calls only extend an already playing bed. The start click and the random
            // 0.9–1.1 pitch apply only when it starts fresh.
            if (!this.intercomPlayer.isPlaying)
            {
                this.audioPlayer.PlayOneShot(this.intercomStart);
                this.intercomPlayer.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                this.intercomPlayer.loop = true;
                this.intercomPlayer.Play();
            }
        }
        // --- --- --- Critical warnings === === ===
        private IEnumerator PlayVoiceWarning(HelicopterModuleType forModule)
        {
            // Set before the first yield so Update cannot dequeue another warning on the next
            // frame.
            playingWarning = true;
            yield return null;

            // Built from the module enum name. CriticalDamageHUD uses the same key pattern for the
            // on-screen text.
            string messageCode = string.Format("Combat.Warning.{0}", forModule);
            AudioClip toPlay = EnhancedAudio.GetVoiceWarningClip(messageCode);

            if (toPlay != null)
            {
                criticalMessage.clip = toPlay;
                criticalMessage.loop = false;

                // The clip plays up to twice. A cleared playingWarning ends the loop between or
                // during plays.
                for (int i=0,n=2;i<n;++i)
                {
                    if (!playingWarning)
                    {
                        break;
                    }

                    criticalMessage.Play();

                    while (criticalMessage.isPlaying && playingWarning)
                    {
                        yield return null;
                    }
                }
            }

            // When no clip exists the flag clears right away, so the next queued module starts on
            // a later frame.
            playingWarning = false;
        }

        public static void PlayIncomingMissile(int oclock, bool playDirection)
        {
            if (Instance != null)
            {
                Instance.PlayIncomingMissileLocal(oclock, playDirection);
            }
        }

        private Coroutine lastIncomingMissile;

        private void PlayIncomingMissileLocal(int oclock, bool playDirection)
        {
            // Only the newest coroutine is kept, so LocalHelicopterDead can stop only the most
            // recent callout.
            lastIncomingMissile = this.StartCoroutine(IncomingMissileCoroutine(oclock, playDirection));
        }

        private IEnumerator IncomingMissileCoroutine(int oclock, bool playDirection)
        {
            string language = CombatHelicopters.HUD.Localization.CurrentLanguage;

            // Use the player's own faction when photon data is available, otherwise default to the
            // current UI language.
            if (JEMSingletonBehaviour<PhotonLauncher>.Instance != null
                && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter != null)
            {
                // The nation picks between the two voice languages, whatever the UI language is.
                language = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter
                    .GetHelicopterInfo().Nation == CombatHelicopters.Common.EnhancedNation.USSR
                    ? "russian"
                    : "english";
            }

            // For example, english with oclock 3 gives the keys "english.atgm" and
            // "english.oclock.3".
            string atgmKey       = language + ".atgm";
            string oclockMainKey = language + ".oclock." + oclock;

            EnhancedAudioVariants atgmVariants       = EnhancedAudio.GetAudioVariants(atgmKey);
            EnhancedAudioVariants oclockMainVariants = EnhancedAudio.GetAudioVariants(oclockMainKey);

            // Without warning variants the coroutine just ends after one frame.
            if (atgmVariants == null)
            {
                yield return null;
            }
            else
            {
                AudioClip warningToPlay       = atgmVariants.Variants.Random();
                // A missing direction entry leaves this null, and its length then counts as 0.
                AudioClip oclockMainToPlay    = oclockMainVariants?.Variants.Random();

                float warnLen = warningToPlay.length;
                float dirLen  = playDirection
                    ? (oclockMainToPlay != null ? oclockMainToPlay.length : 0f)
                    : 0f;

                // Intercom plays before the warning + directions.
                StartBackgroundIntercom(warnLen + dirLen);

                // Speech waits until the start click has finished.
                yield return new WaitForSeconds(intercomStart.length);

                audioPlayer.PlayOneShot(warningToPlay);

                if (playDirection)
                {
                    // Start the "direction" clip a hair early so there's no audible gap.
                    yield return new WaitForSeconds(warningToPlay.length - Time.deltaTime * 2f);

                    if (oclockMainToPlay != null)
                    {
                        audioPlayer.PlayOneShot(oclockMainToPlay);
                    }
                }
            }
        }

        /// <summary>
        /// Mission chatter goes through audioPlayer under the intercom bed, not through the chatter
        /// mixer.
        /// </summary>
        public static void PlayMissionRadioChatter(string code)
        {
            if (Instance != null)
            {
                AudioClip clipToPlay = EnhancedAudio.GetMissionChatter(code);
                if (clipToPlay != null)
                {
                    float length = clipToPlay.length;
                    Instance.StartBackgroundIntercom(length);

                    Instance.audioPlayer.PlayOneShot(clipToPlay);
                }
            }
        }

        /// <summary>
        /// Returns the seconds of speech queued, callsign plus message, or 0 when Instance is
        /// missing or no message clip exists. For example, a 1.2 s callsign and a 3.0 s message
        /// return 4.2. The intercom click played before them is not counted.
        /// </summary>
        public static float PlayRadioChatter(in string callsignCode, in string messageCode, in int syncSeed = 0)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"AudioInHUD.PlayRadioChatter({callsignCode}, {messageCode}, {syncSeed})");
            }

            if (Instance != null)
            {
                // An empty callsign or "none" plays the message alone. syncSeed goes to every
                // lookup.
                if (string.IsNullOrEmpty(callsignCode) || callsignCode == "none")
                {
                    AudioClip clipToPlay = EnhancedAudio.GetBackgroundChatter(messageCode, syncSeed);
                    if (clipToPlay != null)
                    {
                        float length = clipToPlay.length;
                        Instance.PlayCallsignAndChatter(null, clipToPlay);
                        return length;
                    }
                }
                else
                {
                    AudioClip callsignToPlay = EnhancedAudio.GetBackgroundChatter(callsignCode, syncSeed);
                    AudioClip clipToPlay     = EnhancedAudio.GetBackgroundChatter(messageCode, syncSeed);

                    if (clipToPlay != null)
                    {
                        // A missing callsign clip still plays the message, and only its length is
                        // returned.
                        float length = (callsignToPlay != null ? callsignToPlay.length : 0f) + clipToPlay.length;
                        Instance.PlayCallsignAndChatter(callsignToPlay, clipToPlay);
                        return length;
                    }
                }
            }

            return 0f;
        }

        private void PlayCallsignAndChatter(AudioClip callsign, AudioClip chatter)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"AudioInHUD.PlayCallsignAndChatter({(callsign==null ? "null" : callsign.name)}, {(chatter==null ? "null" : chatter.name)})", this);
            }
            StartCoroutine(PlayCallsignAndChatterCoroutine(callsign, chatter));
        }

        private IEnumerator PlayCallsignAndChatterCoroutine(AudioClip callsign, AudioClip chatter)
        {
            if (callsign != null && chatter != null)
            {
                float volume = Mathf.Min(GameSettings.ChatterAudio, GameSettings.MasterAudio);
                // Converts the lower of the chatter and master settings to decibels: 1 gives 0 dB,
                // 0.5 about −6 dB, and anything at or below 0.001 the −60 dB floor.
                radioChatterMixer.SetFloat("masterVolume", Mathf.Log10(Mathf.Clamp(volume, 0.001f, 1.0f)) * 20);

                // The order is click, then the looping bed, then the voice, with each clip waiting
                // out the one before it.
                radioChatterBackground.PlayOneShot(intercomStart);
                yield return new WaitForSeconds(intercomStart.length);

                radioChatterBackground.loop = true;
                radioChatterBackground.Play();
                radioChatterVoice.PlayOneShot(callsign);

                yield return new WaitForSeconds(callsign.length);
                radioChatterVoice.PlayOneShot(chatter);
                yield return new WaitForSeconds(chatter.length);

                // The bed is stopped before the end click, so the click is not masked.
                radioChatterBackground.Stop();
                radioChatterBackground.PlayOneShot(intercomEnd);
            }
            else if (chatter != null)
            {
                float volume = Mathf.Min(GameSettings.ChatterAudio, GameSettings.MasterAudio);
                radioChatterMixer.SetFloat("masterVolume", Mathf.Log10(Mathf.Clamp(volume, 0.001f, 1.0f)) * 20);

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

        // --- Radio ping ---

        public static void PlayRadioPingClip(AudioClip clip)
        {
            if (Instance != null)
            {
                Instance.radioPingPlayer.PlayOneShot(clip);
            }
        }

        public void LocalHelicopterDead()
        {
            // Cuts the one-shots, both critical sources and the warning queue. The intercom bed is
            // left running until Update reaches its deadline.
            this.audioPlayer.Stop();

            this.criticalBackground.Stop();
            this.criticalMessage.Stop();

            this.criticalModuleMessagesToPlay.Clear();
            // Makes a running PlayVoiceWarning stop at its next check.
            this.playingWarning = false;

            if (this.lastIncomingMissile != null)
            {
                this.StopCoroutine(lastIncomingMissile);
            }
        }

        public static void HelicopterDead()
        {
            // Requires Instance to be set, as do the one-shot helpers below.
            Instance.LocalHelicopterDead();
        }


        // ---------------------------------------------- Combat sfx one-shots

        public static void PlaySpotFailed()
        {
            // Each effect goes through the shared audioPlayer, so LocalHelicopterDead cuts it too.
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

        private float timeToStopCriticalBackground;
        public void LocalPlayCriticalBackgroundFor(float timeToPlay)
        {
            // Unlike the intercom deadline, this value is overwritten, so a shorter request
            // shortens the time left.
            timeToStopCriticalBackground = Time.time + timeToPlay;

            // If the background is already playing, only the deadline changes and the loop is not
            // restarted.
            if (!this.criticalBackground.isPlaying)
            {
                this.criticalBackground.loop = true;
                this.criticalBackground.clip = this.criticalBackgroundClip;
                this.criticalBackground.Play();
            }
        }

        public static void PlayCriticalBackgroundFor(float timePlay)
        {
            Instance.LocalPlayCriticalBackgroundFor(timePlay);
        }

        public void LocalPlayCriticalMessage(HelicopterModuleType moduleType)
        {
            // Only queued here. Update plays the queued items one at a time.
            criticalModuleMessagesToPlay.Add(moduleType);
        }

        public static void PlayCriticalMessage(HelicopterModuleType moduleType)
        {
            Instance.LocalPlayCriticalMessage(moduleType);
        }
    }
}
