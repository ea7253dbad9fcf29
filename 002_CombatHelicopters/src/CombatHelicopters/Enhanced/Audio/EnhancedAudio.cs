/*
 * Loads the game's streamed audio from asset bundles under StreamingAssets/Audio and serves it
 * through static lookups on the shared Instance. OnPreparePhoton starts one background coroutine
 * that runs its stages one after another: hit fragments, radio commands, voice warnings, weapon
 * loops and variants, then background chatter, and finally merges inspector presets and drops
 * empty variant sets. Each loader splits clip names on dots or underscores into codes that key
 * lowercase dictionaries, so lookups lowercase their arguments before searching. Map soundtracks
 * and mission chatter load later on request into bundles that ClearUnusedAudio unloads. With no
 * Instance, the static getters return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

namespace CombatHelicopters.Enhanced.Audio
{
    public sealed partial class EnhancedAudio : PhotonSystem<EnhancedAudio>
    {
        #region Ver3
        /// <summary>
        /// PlayUI calls PlayOneShot on this source without checking it, so it has to be assigned in
        /// the inspector before any UI sound is played.
        /// </summary>
        public AudioSource UIAudioSource;

        [Space]
        [FormerlySerializedAs("ButtonClickDefault")] public AudioClip UIButtonClickDefault;
        [FormerlySerializedAs("ButtonClickB")] public AudioClip UIButtonClickB;
        [FormerlySerializedAs("ButtonClickC")] public AudioClip UIButtonClickC;
        [FormerlySerializedAs("ButtonClickD")] public AudioClip UIButtonClickD;
        [FormerlySerializedAs("ButtonClickE")] public AudioClip UIButtonClickE;
        public AudioClip UIButtonStartA;
        [Space]
        public AudioClip UIToggleClickDefault;
        [Space]
        public AudioClip UISuccessNoise;
        public AudioClip UIErrorNoise;

        [Space]
        public AudioClip PauseNoise;

        /// <summary>
        /// Set by LoadAudioHits from the fragment whose asset is named "hit_helicopter". After
        /// loading, clips from every variant set whose key starts with "hit" are appended to it. It
        /// stays null if no bundle supplies that fragment.
        /// </summary>
        public EnhancedAudioFragment HelicopterHitClips { get; private set; }
        public EnhancedAudioFragment HelicopterHitSerieClips { get; private set; }

        /// <summary>
        /// Each of these is set only by LoadAudioHits, from the fragment whose asset name matches
        /// its case in the switch there, and is null until that bundle loads.
        /// </summary>
        public EnhancedAudioFragment HelicopterSmallCaliberHits { get; private set; }
        public EnhancedAudioFragment HelicopterMediumHits { get; private set; }
        public EnhancedAudioFragment HelicopterCannonHits { get; private set; }
        public EnhancedAudioFragment FarExplosionClips { get; private set; }

        [Space]
        public AnimationCurve farExplosionCustomRolloff;

        /// <summary>
        /// Per weapon set of start, loop and end clips that stack on each another for easiser audio control.
        /// </summary>
        [Space]
        [FormerlySerializedAs("weaponAudioLoops")] public List<EnhancedAudioWeaponLoop> presetWeaponAudioLoops;
        /// <summary>
        /// Inspector variant sets that are merged into _audioVariants only under names the streamed
        /// weapon bundles did not already fill, so streamed clips take precedence over these
        /// presets.
        /// </summary>
        public List<EnhancedAudioVariants> presetAudioVariants;

        /// <summary>
        /// defaultPing is what GetAudioClip returns for a ping whose type has no loaded radio
        /// clips.
        /// </summary>
        [Space]
        public AudioClip defaultPing;

        /// <summary>
        /// Handed out unchanged by GetDefaultRotorVolumeCurve.
        /// </summary>
        public AnimationCurve defaultRotorVolumeCurve;

        [Space]
        public AnimationCurve weapon2DspreadCurve;

        #endregion

        #region Backing fields

        /// <summary>
        /// Per weapon NameLower mapping to their <see cref="EnhancedAudioWeaponLoop"/>.
        /// </summary>
        private Dictionary<string, EnhancedAudioWeaponLoop> _weaponLoops  = new Dictionary<string, EnhancedAudioWeaponLoop>();

        /// <summary>
        /// Per weapon NameLower mapping to their <see cref="EnhancedAudioVariants"/>.
        /// </summary>
        private Dictionary<string, EnhancedAudioVariants> _audioVariants = new Dictionary<string, EnhancedAudioVariants>();

        /// <summary>
        /// Per chatter code mapping to their <see cref="EnhancedAudioVariants"/>.
        /// </summary>
        private Dictionary<string, EnhancedAudioVariants> _backgroundChatterVariants = new Dictionary<string, EnhancedAudioVariants>();

        #endregion

        #region Soundtrack

        /// <summary>
        /// LoadSoundtrack fills the keys "prime" and "random". GetSoundtrack searches the names in
        /// SoundtrackNames. ClearUnusedAudio empties the dictionary.
        /// </summary>
        private readonly Dictionary<string, EnhancedAudioVariants> _soundtrack = new Dictionary<string, EnhancedAudioVariants>();
        /// <summary>
        /// False at the start of the background load and after ClearUnusedAudio. LoadSoundtrack
        /// sets it to true when it finishes, whether or not its bundle opened, so it reports that
        /// the attempt is complete rather than that clips exist.
        /// </summary>
        private bool _soundtrackLoaded;
        /// <summary>
        /// Maps AudioInHUD melody codes to the _soundtrack keys GetSoundtrack looks up. A code
        /// missing from this table makes GetSoundtrack return null before it searches _soundtrack.
        /// </summary>
        private static readonly Dictionary<int, string> SoundtrackNames = new Dictionary<int, string>
        {
            {AudioInHUD.MELODY_CALM, "calm"},
            {AudioInHUD.MELODY_BATTLE, "battle"},
            {AudioInHUD.MELODY_INFANTRY, "infantry"},
            {AudioInHUD.MELODY_AMBUSH, "ambush"},
            {AudioInHUD.MELODY_DAMAGED, "calm.damaged"},
            {AudioInHUD.MELODY_BEHIND_ENEMY_LINES, "behind.enemy.lines"},
            {AudioInHUD.MELODY_ENEMY_SPOTTED, "enemy.spotted"},
            {AudioInHUD.MELODY_VICTORY, "victory.close"},
            {AudioInHUD.MELODY_DEFEAT, "defeat.close"},
        };
        #endregion
        #region Properties

        /// <summary>
        /// Root folder for all streamed audio. The properties below append a subfolder to it, so
        /// HitsDirectory resolves to the StreamingAssets path followed by /Audio/Hit.
        /// </summary>
        private string AudioDirectory
        {
            get { return Application.streamingAssetsPath + "/Audio"; }
        }

        private string HitsDirectory
        {
            get { return AudioDirectory + "/Hit"; }
        }

        /// <summary>
        /// Public, unlike the other folder properties, so code outside this class can read the
        /// chatter folder path.
        /// </summary>
        public string ChatterDirectory
        {
            get { return AudioDirectory + "/Chatter"; }
        }

        private string SoundtrackDirectory
        {
            get { return AudioDirectory + "/Soundtrack"; }
        }

        private string MissionChatterDirectory
        {
            get { return AudioDirectory + "/Historic"; }
        }

        private string WeaponsDirectory
        {
            get { return AudioDirectory + "/Weapons"; }
        }

        private string VoiceWarningDirectory
        {
            get { return AudioDirectory + "/VoiceWarning"; }
        }

        private string RadioDirectory
        {
            get { return AudioDirectory + "/Radio"; }
        }

        #endregion

        #region Radio audio

        /// <summary>
        /// Keyed by the PingData.Type that GetPingType derives from the first underscore part of a
        /// radio clip name. LoadStreamedAudioInBackground replaces it with a new dictionary before
        /// LoadAudioRadio runs.
        /// </summary>
        private Dictionary<PingData.Type, EnhancedAudioRadioCommandVariants> _radioAudio = new Dictionary<PingData.Type, EnhancedAudioRadioCommandVariants>();
        /// <summary>
        /// Keyed by a voice clip's lowercase name with its first dot part removed. Each value
        /// collects clips for one warning under separate keys passed to AddClip.
        /// </summary>
        private Dictionary<string, EnhancedAudioVoiceWarning> _voiceWarnings = new Dictionary<string, EnhancedAudioVoiceWarning>();
        /// <summary>
        /// Lowercase clip name to clip. LoadMissionChatter keeps the first clip it meets under a
        /// name, and this is not cleared between chatter loads, only by ClearUnusedAudio.
        /// </summary>
        private readonly Dictionary<string, AudioClip> _missionRadioChatter = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Bundles opened by LoadSoundtrack and LoadMissionChatter are kept here so
        /// ClearUnusedAudio can unload them later. Bundles opened by the startup loaders are held
        /// only in local lists and are not added here.
        /// </summary>
        private readonly List<AssetBundle> _temporaryAssetBundles = new List<AssetBundle>();

        #endregion

        /// <summary>
        /// Starts the loader as a separate coroutine and yields a single frame, so the prepare step
        /// completes without waiting for the audio. Callers cannot assume any clip is loaded when
        /// it returns.
        /// </summary>
        protected override IEnumerator OnPreparePhoton()
        {
            // StartCoroutine runs the loader independently of this enumerator, so its progress is
            // tracked only through EnhancedBackgroundStreaming reports and the debug log.
            StartCoroutine(LoadStreamedAudioInBackground());
            yield return null;
        }

        private IEnumerator LoadStreamedAudioInBackground()
        {
            // Reset first so IsSoundtrackReady reads false while this load is running.
            _soundtrackLoaded = false;

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadStreamedAudioInBackground() BEGIN");
            }

            // Yielding a nested IEnumerator makes Unity run it to completion before resuming, so
            // every stage finishes before the next one starts and the later merge steps see fully
            // loaded data.
            yield return LoadAudioHits();

            // Each stage gets a fresh dictionary before its loader runs, so running the load again
            // does not hit duplicate keys left over from an earlier pass.
            _radioAudio = new Dictionary<PingData.Type, EnhancedAudioRadioCommandVariants>();
            yield return LoadAudioRadio();

            _voiceWarnings = new Dictionary<string, EnhancedAudioVoiceWarning>();
            yield return LoadAudioVoice();

            _weaponLoops = new Dictionary<string, EnhancedAudioWeaponLoop>();
            _audioVariants = new Dictionary<string, EnhancedAudioVariants>();

            // Load the preset audio loops.
            if (presetWeaponAudioLoops != null && presetWeaponAudioLoops.Count > 0)
            {
                // Preset loops are stored by lowercase Name before LoadAudioWeapons runs. That
                // loader finds these entries under the same key and assigns Start, Loop or End on
                // the stored object itself, which is the inspector's preset instance, so streamed
                // files overwrite the preset's clips in place.
                presetWeaponAudioLoops.ForEach(presetLoop =>
                {
                    // Two presets whose names are equal once lowercased make Add throw, which ends
                    // this coroutine before the later stages run.
                    _weaponLoops.Add(presetLoop.Name.ToLower(), presetLoop);
                });
            }

            // Load the weapon audio loops that should override the preset ones.
            yield return LoadAudioWeapons();

            _backgroundChatterVariants = new Dictionary<string, EnhancedAudioVariants>();
            yield return LoadBackgroundChatter();

            // Load presets for variants from inspector.
            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("ADJUSTING AUDIO");

            // Runs after LoadAudioWeapons, so a preset is added only when no streamed clip already
            // created a set under its lowercase name.
            if (presetAudioVariants != null && presetAudioVariants.Count > 0)
            {
                presetAudioVariants.ForEach(presetVariants =>
                {
                    if (!_audioVariants.ContainsKey(presetVariants.Name.ToLower())) _audioVariants.Add(presetVariants.Name.ToLower(), presetVariants);
                });
            }

            // Remove the names w/o any audio inside
            foreach (string name in new List<string>(_audioVariants.Keys))
            {
                // The loop enumerates a copied list of keys so Remove can run without invalidating
                // the enumeration. Sets with null or empty Variants are dropped, so lookups made
                // after loading do not return an empty set.
                if (_audioVariants[name].Variants == null || _audioVariants[name].Variants.Count == 0)
                {
                    _audioVariants.Remove(name);
                    Debug.LogError("AudioData removed '" + name + "' from list of audioVariants because there are no audio under that name");
                }
            }

            // Clips from every variant set whose key starts with "hit", for example a weapon file
            // whose code is "hit.rocket", are appended to the hit_helicopter fragment loaded
            // earlier by LoadAudioHits.
            foreach (string name in _audioVariants.Keys)
            {
                if (name.StartsWith("hit"))
                    foreach (AudioClip clip in _audioVariants[name].Variants)
                    {
                        HelicopterHitClips.Add(clip);
                    }
            }

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("ADJUSTING AUDIO");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadStreamedAudioInBackground() END");
            }
        }

        /// <summary>
        /// Opens each file directly inside directory as an asset bundle, one at a time, and appends
        /// every bundle that opens to the caller's collection. It does not search subfolders. Files
        /// that fail to open are logged and skipped, so the collection can end up shorter than the
        /// file count.
        /// </summary>
        private IEnumerator LoadBundles([NotNull] string directory, [NotNull] ICollection<AssetBundle> bundles)
        {
            // GetFiles throws if the folder is missing, which ends this coroutine and the stage
            // that yielded it.
            var files = Directory.GetFiles(directory);

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"Looking for bundles in '{directory}' ({files.Length}).");
            }

            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];

                // Files ending in "_index" are skipped and never opened as bundles.
                if (file.EndsWith("_index")) continue;

                var dir = Path.GetDirectoryName(file);
                var fileName = Path.GetFileName(file);

                // Skips a file whose bare name matches, ignoring case, the directory string
                // returned for it.
                if (string.Equals(dir, fileName, StringComparison.CurrentCultureIgnoreCase)) continue;

                if (GameSettings.DebugModeBool)
                {
                    Debug.Log($"Loading bundle '{file}' ({dir}@{fileName}).");
                }

                // Yielding the async operation makes the coroutine wait until the bundle has
                // finished opening. A null assetBundle afterwards means the file could not be read
                // as a bundle.
                var bundleAsyncOperation = AssetBundle.LoadFromFileAsync(file);
                yield return bundleAsyncOperation;

                if (bundleAsyncOperation.assetBundle == null)
                {
                    Debug.LogError($"Failed to receive assetBundle from file '{file}'.");
                    continue;
                }

                bundles.Add(bundleAsyncOperation.assetBundle);
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"{bundles.Count} bundles loaded from '{directory}'.");
            }
        }

        /// <summary>
        /// Loads each asset named in the bundle as an AudioClip, one per yield, and appends the
        /// clips to the caller's collection in the order GetAllAssetNames returns. The later
        /// grouping into variants relies on that order.
        /// </summary>
        private IEnumerator LoadAudioClips([NotNull] AssetBundle bundle, [NotNull] ICollection<AudioClip> audioClips)
        {
            var allAssets = bundle.GetAllAssetNames();

            for (int i = 0; i < allAssets.Length; i++)
            {
                var assetPath = allAssets[i];

                // The asset named "assetbundlemanifest" is skipped and never loaded as a clip.
                if (assetPath == "assetbundlemanifest") continue;

                var assetAsyncOperation = bundle.LoadAssetAsync<AudioClip>(assetPath);
                yield return assetAsyncOperation;

                // The pattern check both tests the type and binds clip. An asset that is missing
                // or is not an AudioClip is logged and skipped, so the list never holds null
                // entries.
                if (assetAsyncOperation.asset == null || !(assetAsyncOperation.asset is AudioClip clip))
                {
                    Debug.LogError($"Failed to receive AudioClip at path '{assetPath}' from bundle '{bundle.name}'.");
                    continue;
                }

                audioClips.Add(clip);
            }
        }

        /// <summary>
        /// Each hit bundle is expected to hold one EnhancedAudioFragment asset named after the
        /// bundle. The fragment is loaded by that name and then routed to a property by its own
        /// asset name.
        /// </summary>
        private IEnumerator LoadAudioHits()
        {
            float timeStart = Time.time;

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("LOAD HITS");

            var bundles = new List<AssetBundle>();
            yield return LoadBundles(HitsDirectory, bundles);

            for (int i = 0; i < bundles.Count; i++)
            {
                var bundle = bundles[i];
                // A bundle with no name is skipped. Progress is still computed from i, so it
                // advances as if that bundle had been handled.
                if (string.IsNullOrEmpty(bundle.name)) continue;

                // Loading by bundle.name means a fragment asset named differently from its bundle
                // is not found. In that case asset is null and the bundle is logged below.
                var audioFragment = bundle.LoadAssetAsync<EnhancedAudioFragment>(bundle.name);
                yield return audioFragment;

                if (audioFragment.asset == null)
                {
                    Debug.LogError($"Failed to load audio fragment of name {bundle.name}");
                    continue;
                }

                string fragmentName = audioFragment.asset.name;
                EnhancedAudioFragment fragment = audioFragment.asset as EnhancedAudioFragment;

                // Fragments are matched by exact asset name. A second bundle with the same
                // fragment name replaces the first. An unmatched fragment is logged with itself as
                // the context object and is not stored anywhere.
                switch (fragmentName)
                {
                    case "hit_explosion_far":
                        FarExplosionClips = fragment;
                        break;
                    case "hit_helicopter":
                        HelicopterHitClips = fragment;
                        break;
                    case "hit_helicopter_calliber_small":
                        HelicopterSmallCaliberHits = fragment;
                        break;
                    case "hit_helicopter_cannon":
                        HelicopterCannonHits = fragment;
                        break;
                    case "hit_helicopter_medium":
                        HelicopterMediumHits = fragment;
                        break;
                    case "hit_helicopter_serie":
                        HelicopterHitSerieClips = fragment;
                        break;
                    default:
                        Debug.LogWarning($"Unknown audio fragment loaded. ({fragmentName})", fragment);
                        break;
                }

                // Progress is the share of bundles handled so far. For example, after the second
                // of four bundles it reports 2 / 4 = 0.5.
                EnhancedBackgroundStreaming.GetInstance().ReportWorkerProgress("LOAD HITS", (float) (i + 1) / bundles.Count);

                // Yielding the loaded object rather than a wait instruction pauses for one frame,
                // which spreads the loading across frames.
                yield return fragment;
            }
            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("LOAD HITS");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadHits " + $"timeTaken={Time.time - timeStart:0.000}s");
            }
        }

        /// <summary>
        /// Groups chatter clips into EnhancedAudioVariants by a code derived from each clip name,
        /// so several clips sharing a code become interchangeable variants for
        /// GetBackgroundChatter.
        /// </summary>
        private IEnumerator LoadBackgroundChatter()
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("LOAD CHATTER");

            var bundles = new List<AssetBundle>();
            yield return LoadBundles(ChatterDirectory, bundles);

            for (int i = 0; i < bundles.Count; i++)
            {
                var bundle = bundles[i];

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);

                for (int j = 0; j < audioClips.Count; j++)
                {
                    var clip = audioClips[j];

                    var clipName = clip.name;
                    var clipDotSplit = clipName.Split('.');
                    var clipCode = clipName.ToLower();
                    // A name with more than three dot parts loses its last part. For example,
                    // "a.b.c.d" gives the code "a.b.c", while "a.b.c" or "bg_chatter_9" is kept
                    // whole. The code is lowercased either way.
                    if (clipDotSplit.Length > 3) clipCode = clipName.Substring(0, clipName.LastIndexOf('.')).ToLower();

                    if (!_backgroundChatterVariants.ContainsKey(clipCode))
                    {
                        _backgroundChatterVariants.Add(clipCode, new EnhancedAudioVariants
                        {
                            Name = clipCode,
                            Variants = new List<AudioClip>()
                        });
                    }

                    // Variants are appended in bundle and asset order. GetBackgroundChatter's
                    // seeded pick indexes into this list, so that order decides which clip a given
                    // seed selects.
                    _backgroundChatterVariants[clipCode].Variants.Add(clip);
                    audioClipsLoaded++;

                    // Progress multiplies the share of clips in this bundle by the share of
                    // bundles reached. For example, the fifth of ten clips (j = 4) in the second
                    // of four bundles reports 4/10 × 2/4 = 0.2. An empty bundle skips the inner
                    // loop, so there is no division by a zero count.
                    EnhancedBackgroundStreaming.GetInstance().ReportWorkerProgress("LOAD CHATTER", (float) j / audioClips.Count * ((float) (i + 1) / bundles.Count));

                    yield return clip;
                }
            }

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("LOAD CHATTER");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadBackgroundChatter " +
                    $"audioClipsLoaded={audioClipsLoaded}," +
                    $" timeTaken={Time.time - timeStart:0.000}s");
            }
        }

        /// <summary>
        /// Sorts weapon clips by the last dot part of their name. Parts starting with "var" feed
        /// _audioVariants, while start, loop, mid and end fill the start, loop and end clips of an
        /// entry in _weaponLoops.
        /// </summary>
        private IEnumerator LoadAudioWeapons()
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("LOAD WEAPONS");

            var bundles = new List<AssetBundle>();
            yield return LoadBundles(WeaponsDirectory, bundles);

            for (int i = 0; i < bundles.Count; i++)
            {
                var bundle = bundles[i];

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);

                for (int j = 0; j < audioClips.Count; j++)
                {
                    var audioClip = audioClips[j];

                    var clipName = audioClip.name;
                    var clipNameDotSplit = clipName.Split('.');
                    // The code is the name without its last dot part, lowercased. For example,
                    // "Impact_RT12_92mm.var1" gives the code "impact_rt12_92mm" with "var1" as the
                    // role, and "8xAAM.start" gives "8xaam" with "start". Each weapon clip name
                    // needs at least one dot, because Substring with a length of -1 throws.
                    var clipCode = clipName.Substring(0, clipName.LastIndexOf('.')).ToLower();
                    var latterBasename = clipNameDotSplit[clipNameDotSplit.Length - 1];

                    // The role part keeps its original case, so "var", "start" and the other role
                    // words match only in lowercase.
                    if (latterBasename.StartsWith("var"))
                    {
                        if (!_audioVariants.ContainsKey(clipCode))
                        {
                            _audioVariants.Add(clipCode, new EnhancedAudioVariants
                            {
                                Name = clipCode,
                                Variants = new List<AudioClip>()
                            });
                        }

                        _audioVariants[clipCode].Variants.Add(audioClip);
                        audioClipsLoaded++;
                    }
                    else
                    {
                        // this effectively changes the loop definition
                        if (!_weaponLoops.ContainsKey(clipCode))
                        {
                            // The entry is created before the role is checked, so a clip with an
                            // unknown role still leaves an entry with no clips under its code.
                            _weaponLoops.Add(clipCode, new EnhancedAudioWeaponLoop {
                                Name = clipCode
                            });
                        }

                        switch (latterBasename)
                        {
                            case "start":
                                _weaponLoops[clipCode].Start = audioClip;
                                audioClipsLoaded++;
                                break;
                            case "loop":
                            // "mid" is treated the same as "loop". A later file with the same code
                            // and role overwrites the earlier clip.
                            case "mid":
                                _weaponLoops[clipCode].Loop = audioClip;
                                audioClipsLoaded++;
                                break;
                            case "end":
                                _weaponLoops[clipCode].End = audioClip;
                                audioClipsLoaded++;
                                break;
                            default:
                                Debug.LogError($"Unknown type of weapon audio '{latterBasename}' for clip of name={audioClip.name}");
                                break;
                        }
                    }

                    EnhancedBackgroundStreaming.GetInstance().ReportWorkerProgress("LOAD WEAPONS", (float) j / audioClips.Count * ((float) (i + 1) / bundles.Count));

                    yield return audioClip;
                }
            }

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("LOAD WEAPONS");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadAudioWeapons " +
                    $"clipsLoaded={audioClipsLoaded}, " +
                    $"timeTaken={Time.time - timeStart:0.000}s");
            }
        }

        /// <summary>
        /// Builds voice warnings: each clip's first dot part is the key given to AddClip, and the
        /// rest of the name is the warning code GetVoiceWarningClip looks up.
        /// </summary>
        private IEnumerator LoadAudioVoice()
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("LOAD VOICE");

            var bundles = new List<AssetBundle>();
            yield return LoadBundles(VoiceWarningDirectory, bundles);

            for (int i = 0; i < bundles.Count; i++)
            {
                var bundle = bundles[i];

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);

                for (int j = 0; j < audioClips.Count; j++)
                {
                    var audioClip = audioClips[j];

                    // Structure in the folder is:
                    // [type of source].[warningcode].[addcode].[clipcode]
                    var clipName = audioClip.name;
                    // For example, "russian.fuel" gives the part "russian" and the code "fuel". A
                    // name without a dot makes Remove ask for one character past the end and
                    // throw. The part is found at index 0 because it is the name's own prefix.
                    var clipNamePart = clipName.Split('.')[0]; //taking the first part, cutting all additional info
                    var clipCode = clipName.Remove(clipName.IndexOf(clipNamePart, StringComparison.Ordinal), clipNamePart.Length + 1).ToLower();

                    if (!_voiceWarnings.ContainsKey(clipCode))
                        _voiceWarnings.Add(clipCode, new EnhancedAudioVoiceWarning(clipCode.ToUpper()));

                    // The part is lowercased to match GetVoiceWarningClip, which lowercases the
                    // language string it passes to GetClip.
                    _voiceWarnings[clipCode].AddClip(clipNamePart.ToLower(), audioClip);

                    audioClipsLoaded++;

                    EnhancedBackgroundStreaming.GetInstance().ReportWorkerProgress("LOAD VOICE", (float) j / audioClips.Count * ((float) (i + 1) / bundles.Count));

                    yield return audioClip;
                }
            }

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("LOAD VOICE");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadAudioVoice " +
                    $"clipsLoaded={audioClipsLoaded}, " +
                    $"timeTaken={Time.time - timeStart:0.000}s");
            }
        }

        /// <summary>
        /// Reads radio clips named message_assignment_variant, maps the message to a PingData.Type,
        /// and files each clip under that type with its assignment and variant.
        /// </summary>
        private IEnumerator LoadAudioRadio()
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerBegin("LOAD RADIO");

            var bundles = new List<AssetBundle>();
            yield return LoadBundles(RadioDirectory, bundles);

            for (int i = 0; i < bundles.Count; i++)
            {
                var bundle = bundles[i];

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);

                for (int j = 0; j < audioClips.Count; j++)
                {
                    var audioClip = audioClips[j];

                    // For example, "affirm_en_2" gives the type LongYes, the assignment "en" and
                    // the variant "2". A name with fewer than three underscore parts makes the
                    // indexing throw and ends the coroutine.
                    var clipNameSplit = audioClip.name.Split('_');
                    var clipMessageName = clipNameSplit[0];
                    var clipAssignment = clipNameSplit[1];
                    var clipVariant = clipNameSplit[2];

                    PingData.Type msgType = GetPingType(clipMessageName);

                    // Zone is GetPingType's fallback for any unrecognised message, so these clips
                    // are only logged and not counted. Progress is still reported for them.
                    if (msgType == PingData.Type.Zone)
                    {
                        Debug.Log("audio message not recognized: '" + clipMessageName + "' assignment '" + clipAssignment + "' variant '" + clipVariant  + "' audioClipName: '" + audioClip.name + "' clip length = " + audioClip.length);
                    }
                    else
                    {
                        // PingData.Type to EnhancedAudioRadioCommandVariants
                        if (!_radioAudio.ContainsKey(msgType))
                            _radioAudio.Add(msgType, new EnhancedAudioRadioCommandVariants());

                        // audioClip is a variant clip loaded from file
                        _radioAudio[msgType].AddClip(audioClip, clipAssignment, clipVariant); // adds clip to targeted EnhancedAudioRadioCommandVariants object

                        audioClipsLoaded++;
                    }

                    EnhancedBackgroundStreaming.GetInstance().ReportWorkerProgress("LOAD RADIO", (float) j / audioClips.Count * ((float) (i + 1) / bundles.Count));

                    yield return audioClip;
                }
            }

            EnhancedBackgroundStreaming.GetInstance().ReportWorkerEnd("LOAD RADIO");

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("EnhancedAudio.LoadAudioRadio " +
                    $"clipsLoaded={audioClipsLoaded}, " +
                    $"timeTaken={Time.time - timeStart:0.000}s");
            }
        }

        /// <summary>
        /// Opens the single bundle "soundtrack_{themeName}" and sorts its "var" clips into the
        /// "prime" and "random" sets that GetPrimeSoundtrack and GetRandomSoundtrack draw from.
        /// </summary>
        private IEnumerator LoadSoundtrack(string themeName)
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            string fullPath = SoundtrackDirectory + "/soundtrack_" + themeName;
            var bundleAsyncOperation = AssetBundle.LoadFromFileAsync(fullPath);
            yield return bundleAsyncOperation;

            if (bundleAsyncOperation.assetBundle != null)
            {
                AssetBundle bundle = bundleAsyncOperation.assetBundle;

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);
                for (int i = 0; i < audioClips.Count; i++)
                {
                    var sound = audioClips[i];
                    string clipName = sound.name;
                    var nameParts = clipName.Split('.');

                    int indexOfType = clipName.IndexOf('.');
                    // The code is the text between the first and last dot. For "theme.prime.var1",
                    // the first dot is at 5 and the last at 11, giving Substring(6, 5) = "prime".
                    // The code is computed before the mix check, so every clip in the bundle needs
                    // at least two dots, or the length goes negative and Substring throws.
                    string clipCode = clipName.Substring(indexOfType + 1, clipName.LastIndexOf('.') - (indexOfType + 1)).ToLower();
                    string lastPart = nameParts[nameParts.Length - 1];

                    if (!lastPart.StartsWith("var"))
                    {
                        // it's mix (a file containing several audio clips of the same soundtrack)
                        continue;
                    }

                    // Only the first prime clip met creates the "prime" set with itself as the
                    // single variant. Later prime clips find the key already present and go only
                    // into "random" below.
                    if (clipCode == "prime")
                    {
                        // load 'prime' variants into separate group (this is a unique audio soundtrack that should be played at the start of the match)
                        if (!_soundtrack.ContainsKey(clipCode)) _soundtrack.Add(clipCode, new EnhancedAudioVariants {Name = clipCode, Variants = new List<AudioClip> {sound}});
                    }

                    // Every "var" clip, prime ones included, is added to "random". Loading another
                    // theme without ClearUnusedAudio adds its clips to the same set.
                    if (!_soundtrack.ContainsKey("random")) _soundtrack.Add("random", new EnhancedAudioVariants {Name = "random", Variants = new List<AudioClip>()});
                    _soundtrack["random"].Variants.Add(sound); // on top of 'prime' variants, loaded into this collection that are played randomised throughout the map
                    audioClipsLoaded++;

                    yield return sound;
                }

                // The bundle stays open and is recorded so ClearUnusedAudio can later unload it
                // together with these clips.
                _temporaryAssetBundles.Add(bundle);
            }

            // This is reached even when the bundle failed to open, so IsSoundtrackReady turns true
            // with no soundtrack clips loaded.
            _soundtrackLoaded = true;

            Debug.Log("EnhancedAudio.LoadSoundtrack " +
                $"audioClipsLoaded={audioClipsLoaded}, " +
                $"tameTaken={Time.time - timeStart:0.000}s.");
        }

        /// This is just while we're unable to stream audio from any file format.
        /// Our best option is AssetBundles, which are compressed.
        private IEnumerator LoadMissionChatter(string campaignCodename, int missionNum)
        {
            float timeStart = Time.time;
            int audioClipsLoaded = 0;

            // Builds the path from the campaign codename and number. For example, ("accused", 2)
            // opens "mission_chatter_accused_2" in the Historic folder. If the bundle does not
            // open, nothing is added and only the summary is logged.
            string fullPath = string.Format("{0}/mission_chatter_{1}_{2}", MissionChatterDirectory, campaignCodename, missionNum);
            var bundleAsyncOperation = AssetBundle.LoadFromFileAsync(fullPath);
            yield return bundleAsyncOperation;

            // All audio preloaded, ENABLE MISSION CHATTER !!!
            if (bundleAsyncOperation.assetBundle != null)
            {
                AssetBundle bundle = bundleAsyncOperation.assetBundle;

                var audioClips = new List<AudioClip>();
                yield return LoadAudioClips(bundle, audioClips);
                for (int i = 0; i < audioClips.Count; i++)
                {
                    var sound = audioClips[i];
                    string clipName = sound.name.ToLower();
                    // Clip names are lowercased for GetMissionChatter. A name already present,
                    // from this bundle or an earlier one, keeps its first clip and is not counted.
                    if (_missionRadioChatter.ContainsKey(clipName)) continue;
                    _missionRadioChatter.Add(clipName, sound);
                    audioClipsLoaded++;

                    yield return sound;
                }

                // Kept open so its clips remain usable until ClearUnusedAudio unloads the bundle.
                _temporaryAssetBundles.Add(bundle);
            }

            Debug.Log("EnhancedAudio.LoadMissionChatter " +
                $"audioClipsLoaded={audioClipsLoaded}, " +
                $"tameTaken={Time.time - timeStart:0.000}s.");
        }

        public static void PlayUI([NotNull] AudioClip clip)
        {
            // Does nothing when the clip or Instance is missing. GameSettings.UIAudio is passed as
            // PlayOneShot's volume scale.
            if (clip == null || Instance == null) return;
            Instance.UIAudioSource.PlayOneShot(clip, GameSettings.UIAudio);
        }

        /// <summary>
        /// Load map-specific Soundtrack dynamically from 'StreamingAssets' during gameplay.
        /// <para>The path to the single asset bundle must comply with
        /// the following pattern: 'Heliborne/Heliborne_Data/StreamingAssets/Audio/Soundtrack/soundtrack_{themeName}'</para>
        /// </summary>
        /// <param name="themeName">Case insensitive name of the theme. A theme is a set of audio clips in one bundle.</param>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        /// <example>LoadMapSoundtrack("enterprise");</example>
        public static void LoadMapSoundtrack([NotNull] in string themeName)
        {
            // Starts the load on Instance and returns at once. Callers poll IsSoundtrackReady to
            // learn when the attempt has finished. Without an Instance, nothing is started and no
            // error is raised.
            if (themeName == null) throw new ArgumentNullException(nameof(themeName));

            if (Instance != null)
                Instance.StartCoroutine(Instance.LoadSoundtrack(themeName));
        }

        /// <summary>
        /// Returns a value representing the current status of the soundtrack loading.
        /// </summary>
        /// <returns>Indication if the Soundtrack has been loaded successfully.</returns>
        public static bool IsSoundtrackReady()
        {
            // Reads false when there is no Instance, while a load is running, and after
            // ClearUnusedAudio.
            return Instance != null && Instance._soundtrackLoaded;
        }

        /// <summary>
        /// Load mission-specific Chatter dynamically from StreamingAssets during gameplay.
        /// <para>The path to the single asset bundle must comply with
        /// the following pattern: 'Heliborne/Heliborne_Data/StreamingAssets/Audio/Historic/mission_chatter_{campaignCodename}_{number}'</para>
        /// </summary>
        /// <param name="campaignCodename">Case insensitive codename of the campaign</param>
        /// <param name="chatterNum">Number of bundle with Chatter</param>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        /// <example>LoadMissionSpecificChatter("cold_reminder", 1);</example>
        /// <example>LoadMissionSpecificChatter("accused", 2);</example>
        /// <example>LoadMissionSpecificChatter("accused", 3);</example>
        public static void LoadMissionSpecificChatter([NotNull] in string campaignCodename, in int chatterNum)
        {
            // Returns as soon as the coroutine starts. There is no ready flag for chatter, so
            // GetMissionChatter returns null for a code until its clip has been added.
            if (campaignCodename == null) throw new ArgumentNullException(nameof(campaignCodename));

            if (EnhancedAudio.Instance != null)
                EnhancedAudio.Instance.StartCoroutine(EnhancedAudio.Instance.LoadMissionChatter(campaignCodename, chatterNum));
        }

        /// <summary>
        /// Attempts to clear out map-specific audio resources from the memory when they are no longer needed.
        /// </summary>
        public static void ClearUnusedAudio()
        {
            // Empties the soundtrack and mission chatter and resets the ready flag, then unloads
            // each bundle those two loaders kept. The audio loaded at startup is left untouched.
            if (EnhancedAudio.Instance == null) return;

            EnhancedAudio.Instance._missionRadioChatter.Clear();
            EnhancedAudio.Instance._soundtrack.Clear();
            EnhancedAudio.Instance._soundtrackLoaded = false;

            for (int i = 0; i < EnhancedAudio.Instance._temporaryAssetBundles.Count; i++)
            {
                try
                {
                    // Unload(true) also destroys the assets loaded from the bundle, so soundtrack
                    // and chatter clips handed out earlier become destroyed objects. Catching per
                    // bundle lets a failure on one still leave the rest to be unloaded.
                    EnhancedAudio.Instance._temporaryAssetBundles[i].Unload(true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            EnhancedAudio.Instance._temporaryAssetBundles.Clear();
        }

        /// <summary>
        /// Returns mission chatter audio clip instance.
        /// </summary>
        /// <param name="code">The case insensitive audio clip's code. Example) <c>mw_target_shot_set_a_07.mp3</c> could be obtained with <c>GetMissionChatter("mw_target_shot_set_a_07")</c></param>
        /// <returns>An instance of <see cref="AudioClip"/> or null if the audio is not present.</returns>
        [CanBeNull]
        public static AudioClip GetMissionChatter([NotNull] string code)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));

            if (EnhancedAudio.Instance == null) return null;

            // Lowercased to match the keys LoadMissionChatter stores.
            code = code.ToLower();

            if (!EnhancedAudio.Instance._missionRadioChatter.ContainsKey(code))
                return null;

            return EnhancedAudio.Instance._missionRadioChatter[code];
        }

        /// <summary>
        /// Returns background chatter audio clip instance.
        /// </summary>
        /// <param name="code">The case insensitive audio clip's code. Example) <c>bg_chatter_9.mp3</c> could be obtained with <c>GetBackgroundChatter("bg_chatter_9")</c></param>
        /// <param name="syncSeed">Sync seed used for clips of different lengths with same code</param>
        /// <returns>An instance of <see cref="AudioClip"/> or null if the audio is not present.</returns>
        [CanBeNull]
        public static AudioClip GetBackgroundChatter([NotNull] string code, int syncSeed = 0)
        {
            // Throws for a null code. It returns null when there is no Instance or the lowercased
            // code is missing, and logs a warning in the second case.
            if (code == null) throw new ArgumentNullException(nameof(code));

            if (EnhancedAudio.Instance == null) return null;

            code = code.ToLower();

            if (!EnhancedAudio.Instance._backgroundChatterVariants.ContainsKey(code))
            {
                Debug.LogWarning($"Background Chatter of code '{code}' is not present.");
                return null;
            }

            // no sync seed
            if (syncSeed == 0) return EnhancedAudio.Instance._backgroundChatterVariants[code].Variants.Random();

            // there is a sync seed
            int syncIndex = syncSeed % EnhancedAudio.Instance._backgroundChatterVariants[code].Variants.Count;
            // A non-zero seed picks the variant at seed % count. For example, seed 7 with three
            // variants gives index 1, so callers sharing a seed and the same loaded variant order
            // get the same clip. The seed needs to be non-negative, because a negative remainder
            // is not a valid index. Seed 0 takes the random pick above instead.
            return EnhancedAudio.Instance._backgroundChatterVariants[code].Variants[syncIndex];
        }

        [CanBeNull]
        public static AudioClip GetSoundtrack(in int soundtrackCode)
        {
            // Negative codes throw. A code missing from SoundtrackNames, or a name with no set in
            // _soundtrack, returns null. Otherwise a random variant of that set is returned.
            if (soundtrackCode < 0) throw new ArgumentOutOfRangeException(nameof(soundtrackCode));

            if (EnhancedAudio.Instance == null) return null;

            if (!SoundtrackNames.ContainsKey(soundtrackCode))
                return null;

            string code = SoundtrackNames[soundtrackCode];

            if (!EnhancedAudio.Instance._soundtrack.ContainsKey(code))
                return null;

            return EnhancedAudio.Instance._soundtrack[code].Variants.Random();
        }

        [CanBeNull]
        public static AudioClip GetPrimeSoundtrack()
        {
            if (EnhancedAudio.Instance == null) return null;

            // Reads the "prime" set that LoadSoundtrack creates from the first prime clip it
            // finds.
            if (!EnhancedAudio.Instance._soundtrack.ContainsKey("prime"))
                return null;

            return EnhancedAudio.Instance._soundtrack["prime"].Variants.Random();
        }

        [CanBeNull]
        public static AudioClip GetRandomSoundtrack()
        {
            if (EnhancedAudio.Instance == null) return null;

            // Reads the "random" set, which holds every "var" clip of the loaded themes.
            if (!EnhancedAudio.Instance._soundtrack.ContainsKey("random"))
                return null;

            return EnhancedAudio.Instance._soundtrack["random"].Variants.Random();
        }

        /// <summary>
        /// Returns an instance of <see cref="EnhancedAudioVariants"/> class containing variant audio clips.
        /// <para>Example of clip code: "Impact_RT12_92mm"</para>
        /// </summary>
        /// <param name="name">The case insensitive name of the audio clip.</param>
        /// <returns>An instance of <see cref="EnhancedAudioVariants"/> or null if the argument is invalid.</returns>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        [CanBeNull]
        public static EnhancedAudioVariants GetAudioVariants([NotNull] string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            if (EnhancedAudio.Instance == null) return null;

            // The name is lowercased to match the stored keys. The stored instance itself is
            // returned, so changes the caller makes to it affect later lookups.
            if (!EnhancedAudio.Instance._audioVariants.ContainsKey(name.ToLower()))
                return null;

            return EnhancedAudio.Instance._audioVariants[name.ToLower()];
        }

        /// <summary>
        /// Returns an instance of <see cref="EnhancedAudioWeaponLoop"/> class containing start/loop/end audio clips for the selected weapon.
        /// </summary>
        /// <param name="weaponName">The case insensitive name of the weapon. Example: '8xAAM'.</param>
        /// <returns>An instance of <see cref="EnhancedAudioWeaponLoop"/> or null if the argument is invalid.</returns>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        [CanBeNull]
        public static EnhancedAudioWeaponLoop GetWeaponAudioLoop([NotNull] in string weaponName)
        {
            if (weaponName == null) throw new ArgumentNullException(nameof(weaponName));

            if (EnhancedAudio.Instance == null) return null;

            // Returns the stored loop object, which may be an inspector preset whose clips
            // streamed files replaced. Start, Loop or End is null when neither the preset nor any
            // file supplied that role.
            if (!EnhancedAudio.Instance._weaponLoops.ContainsKey(weaponName.ToLower()))
                return null;

            return EnhancedAudio.Instance._weaponLoops[weaponName.ToLower()];
        }

        [CanBeNull]
        public static AnimationCurve GetDefaultRotorVolumeCurve()
        {
            // Null when there is no Instance.
            return Instance != null ? Instance.defaultRotorVolumeCurve : null;
        }

        /// <summary>
        /// Returns an AudioClip that corresponds to a radio voice target acquisition or command to be transmitted in a radio.
        /// </summary>
        /// <param name="ping">An instance of PingData that represents a radio voice command (as of v1.8.2).</param>
        /// <returns>An instance of <see cref="AudioClip"/> or null if the argument is invalid.</returns>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        [CanBeNull]
        public static AudioClip GetAudioClip([NotNull] in PingData ping)
        {
            if (ping == null) throw new ArgumentNullException(nameof(ping));

            if (Instance == null) return null;

            // When the ping's type has loaded clips, the sender helicopter's team selects the
            // language passed to GetClip: TeamA gets "ru", any other team gets "en". Otherwise the
            // method falls back to defaultPing below.
            if (EnhancedAudio.Instance._radioAudio.ContainsKey(ping.PingType))
            {
                string language = ping.SenderHelicopter.GetTeam() == EnhancedNationTeam.TeamA ? "ru" : "en";
                return EnhancedAudio.Instance._radioAudio[ping.PingType].GetClip(language);
            }

            return EnhancedAudio.Instance.defaultPing;
        }

        [CanBeNull]
        public static AudioClip GetVoiceWarningClip([NotNull] in string code)
        {
            // Uses the language from ResolveAudioLanguage, which the two-argument overload
            // lowercases before the lookup.
            return GetVoiceWarningClip(code, ResolveAudioLanguage());
        }

        /// <summary>
        /// Returns an AudioClip that corresponds to a voice warning to be played on the co-pilot's headset.
        /// </summary>
        /// <param name="code">The case insensitive voice warning code. Currently in use: breake, engine.damage, fuel, overheat, toomuch, nomore, turbine, engin.failure.</param>
        /// <param name="language">The audio language identifier.</param>
        /// <returns>An instance of <see cref="AudioClip"/> or null if the argument is invalid.</returns>
        /// <exception cref="ArgumentNullException">If the provided argument is null.</exception>
        [CanBeNull]
        public static AudioClip GetVoiceWarningClip([NotNull] string code, [NotNull] string language)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));
            if (language == null) throw new ArgumentNullException(nameof(language));

            if (Instance == null) return null;

            // Both strings are lowercased to match the keys stored by LoadAudioVoice, where the
            // language corresponds to the lowercased first part of a voice clip name.
            code = code.ToLower();
            language = language.ToLower();

            if (!Instance._voiceWarnings.ContainsKey(code))
                return null; // We don't support this warning code.

            return Instance._voiceWarnings[code].GetClip(language);
        }

        [NotNull]
        public static string ResolveAudioLanguage()
        {
            // Outside of the game mode, the current interface language is used.
            string language = CombatHelicopters.HUD.Localization.CurrentLanguage;

            // When a local helicopter exists, its nation replaces the interface language: USSR
            // gives "russian", any other nation gives "english". The result is not lowercased
            // here, which is why GetVoiceWarningClip lowercases it.
            if (JEMSingletonBehaviour<PhotonLauncher>.Instance != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter != null)
            {
                // In the local game mode for the player the national audio dialogue will be played.
                EnhancedNation localDriverNation = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.GetHelicopterInfo().Nation;
                language = localDriverNation == EnhancedNation.USSR ? "russian" : "english";
            }

            return language;
        }

        private static string GetCorrectWWWPath([NotNull] in string filepath)
        {
            if (filepath == null) throw new ArgumentNullException(nameof(filepath));

            // Plain concatenation that inserts no separator between the file server prefix and
            // filepath.
            return CommonUtils.FileServer + filepath;
        }

        /// <summary>
        /// Matches the first underscore part of a radio clip name exactly and case-sensitively, so
        /// "Affirm" falls through to the default.
        /// </summary>
        private static PingData.Type GetPingType([NotNull] in string radioCode)
        {
            if (radioCode == null) throw new ArgumentNullException(nameof(radioCode));

            // Maps radio codes to available PingData types.
            switch (radioCode)
            {
                case "affirm":
                    return PingData.Type.LongYes;
                case "neg":
                    return PingData.Type.LongNo;
                case "assist":
                    return PingData.Type.LongHelp;
                case "attack":
                    return PingData.Type.LongAttacking;
                case "cover":
                    return PingData.Type.LongCover;
                case "enemy":
                    return PingData.Type.ShortSpotted;
                case "follow":
                    return PingData.Type.LongFollow;
                case "rotb":
                    return PingData.Type.LongBacking;
                default:
                    // Zone is the catch-all result, and LoadAudioRadio drops clips that map to it,
                    // so radio files cannot supply Zone audio.
                    return PingData.Type.Zone;
            }
        }
    }
}
