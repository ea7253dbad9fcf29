/*
 * Plays radio chatter voice lines for helicopters on the player's team and passes locally
 * requested chatter to other clients through the battlefield network layer. At Start, a coroutine
 * loads a JSON callsign description from an asset bundle, reusing a statically cached bundle when
 * one exists, and deserializes it, which sets Initialized. A local request runs through
 * RequestLocalChatterChance or RequestLocalChatter, then RequestChatter. RequestChatter checks the
 * helicopter, the shared minimum gap and the per-type cooldown, then voices, records and sends the
 * message as a Hashtable. Received Hashtables are decoded by ChatterMessage.FromHashtable and
 * voiced only for the player's team. Both paths set timeLastChatterEnded from the VoiceFinishedAt
 * value that DoVoiceover computes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using JEM.Unity.Common;
using CombatHelicopters.Maps;
using Newtonsoft.Json;
using CombatHelicopters.HUD;
using CombatHelicopters.Client;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Audio;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RadioChatterSystem : JEMSingletonBehaviour<RadioChatterSystem>
{
    /// <summary>
    /// Seconds that must pass after an own chatter of one type finishes before that type may be
    /// voiced again, for any type missing from specialChatterCooldown.
    /// </summary>
    public float defaultSimilarChatterCooldown = 15.0f;

    /// <summary>
    /// Shared gap in seconds after any chatter ends, own or received. Example: a line that ended at
    /// 100.0 blocks everything until Time.time reaches 100.5.
    /// </summary>
    private float minimumChatterCooldown = 0.5f;

    // time when last chatter in battlefield ended
    private float timeLastChatterEnded;

    /// <summary>
    /// Per-type cooldowns that replace the default. Example: a TASK_NEW that finished at 200 may
    /// repeat only after 210.
    /// </summary>
    private static Dictionary<ChatterType, float> specialChatterCooldown = new Dictionary<ChatterType, float>()
    {
        { ChatterType.LZ_ATTACK_CONVOY_OUT, 60.0f },
        { ChatterType.TASK_NEW, 10.0f },
    };

    // records our own requested chatters
    // do not record chatters from network
    private Dictionary<ChatterType, ChatterMessage> ownChatterMessages = new Dictionary<ChatterType, ChatterMessage>();

    private Dictionary<string, string> callsignsToLanguages = new Dictionary<string, string>();
    private ChatterCallsignDescription description;

    /// <summary>
    /// One chatter event. Only Type, Source, Team and HelicopterId cross the network; Helicopter
    /// and VoiceFinishedAt are filled in locally.
    /// </summary>
    public sealed class ChatterMessage
    {
        public EnhancedNationTeam Team;

        public ChatterType Type;

        public string Source;

        public int HelicopterId = 0;

        public float VoiceFinishedAt;

        public PhotonHelicopterBase Helicopter;

        /// <summary>
        /// Keys 1 and 3 are unboxed as ints and key 2 as a string. Key 4 is optional; without it
        /// HelicopterId stays 0, which ReceiveNetworkChatter treats as no helicopter to resolve.
        /// </summary>
        public static ChatterMessage FromHashtable(Hashtable hash)
        {
            ChatterMessage res = new ChatterMessage
            {
                Type = (ChatterType)(int)hash[1],
                Source = (string)hash[2],
                Team = (EnhancedNationTeam)(int)hash[3]
            };

            if (hash.ContainsKey(4))
            {
                res.HelicopterId = (int)hash[4];
            }

            return res;
        }

        /// <summary>
        /// Key 4 is always written, even when HelicopterId is 0, so a round trip through
        /// FromHashtable keeps the value.
        /// </summary>
        public static Hashtable ToHashtable(ChatterMessage cm)
        {
            Hashtable res = new Hashtable
            {
                { 1, (int)cm.Type },
                { 2, cm.Source },
                { 3, (int)cm.Team },
                { 4, cm.HelicopterId }
            };

            return res;
        }
    }

    /// <summary>
    /// The numeric values go over the network as ints and become the voice number in line names, so
    /// all clients must agree on them. Counting from UNDEFINED = 0, HELO_AA is 2 and HELO_LOW_AMMO
    /// is 15. The two aliases reuse 8 and 9, so they play the same lines as HELO_FIELD_DROP and
    /// HELO_MORTAR_DROP.
    /// </summary>
    public enum ChatterType
    {
        UNDEFINED,
        HELO_ATGM,
        HELO_AA,
        HELO_SMALL_ARMS,
        HELO_HEAVY_HIT,
        HELO_MISSILE_LOCK,
        HELO_SHOTDOWN,
        HELO_LZ_DROP,
        HELO_FIELD_DROP,
        HELO_MORTAR_DROP,
        HELO_LEAVING_BASE,
        HELO_APPROACHING_BASE,
        HELO_PAINTED_TARGET_KILL,
        HELO_NO_SOLDIERS,
        HELO_LOW_HEALTH,
        HELO_LOW_AMMO,

        LZ_ATTACK_CONVOY_OUT = 42,
        TASK_NEW = 62,

        HELO_INFANTRY_DROP = HELO_FIELD_DROP,
        HELO_ADDITIONAL_SUPPORT_DROP = HELO_MORTAR_DROP
    }

    public class ChatterAudioRequest
    {
        public string callsignLine;
        public string voiceLine;
    }

    /// <summary>
    /// Shape of the deserialized JSON. Each language lists callsigns, and each callsign names the
    /// helicopter model names (Sources) it voices, along with a voice code used in line names.
    /// </summary>
    public class ChatterCallsignDescription
    {
        public List<LanguageDistribution> Languages;

        public class LanguageDistribution
        {
            public string Language;
            public List<CallsignDistribution> Callsigns;
        }

        public class CallsignDistribution
        {
            public List<string> Sources;
            public string Callsign;
            public string VoiceCode;
        }
    }

    /// <summary>
    /// Static so a bundle loaded earlier, for example from the main menu, survives into this
    /// instance and LoadChatterData skips loading the file.
    /// </summary>
    public static AssetBundle ChatterIndexBundle;

    // store the last local (aka your helicopter) chatter request time
    public float LastLocalRequestTime { get; protected set; }

    protected override void OnAwake()
    {
    }

    private void Start()
    {
        this.StartChatterDataRead();
    }

    // entry point for receiving of network messages
    public void ReceiveNetworkChatter(Hashtable chatterMessage)
    {
        this.ReceiveNetworkChatter(ChatterMessage.FromHashtable(chatterMessage));
    }

    public void ReceiveNetworkChatter(ChatterMessage chatterMessage)
    {
        // cooldown was not ready
        if (timeLastChatterEnded + minimumChatterCooldown > Time.time)
        {
            return;
        }
        
        // Messages from other teams are dropped and leave timeLastChatterEnded unchanged.
        if (chatterMessage.Team == PlayerData.CurrentTeam)
        {
            // Resolving the helicopter locally replaces the sent Source with the local model name
            // and enables the notification in DoVoiceover. If the helicopter is not found, the
            // sender's Source is kept.
            if (chatterMessage.HelicopterId != 0)
            {
                PhotonHelicopterBase helicopter = Battlefield.GetPhotonHelicopter(chatterMessage.HelicopterId);
                if (helicopter != null)
                {
                    chatterMessage.Helicopter = helicopter;
                    chatterMessage.Source = helicopter.GetModelName();
                }
            }

            DoVoiceover(chatterMessage);
            // If DoVoiceover returns before playing, VoiceFinishedAt keeps its default of 0 and is
            // stored here as such.
            timeLastChatterEnded = chatterMessage.VoiceFinishedAt;
        }
    }

    private void SendNetworkChatter(ChatterMessage chatterMessage)
    {
        Battlefield.SendChatterMessage(ChatterMessage.ToHashtable(chatterMessage));
    }

    public void RequestLocalChatterChance(int helicopterId, ChatterType chatter)
    {
        if (PlayerData.IsHistoric)
        {
            return;
        }

        // Random.Range includes both ends, so roughly 40 percent of calls go through.
        if (UnityEngine.Random.Range(0f, 1f) > .6f)
        {
            RequestLocalChatter(helicopterId, chatter);
        }
    }

    public void RequestLocalChatter(int helicopterId, ChatterType chatter)
    {
        if (GameSettings.DebugModeBool)
        {
            Debug.Log($"{nameof(RadioChatterSystem)}.RequestLoadChatter({helicopterId}, {chatter}) isHistoric={PlayerData.IsHistoric}, isInitialized={this.Initialized}");
        }

        if (PlayerData.IsHistoric)
        {
            return;
        }

        // Requests made before the callsign data has been processed are dropped, not queued. This
        // keeps IsCallsignExist and DoVoiceover from running without a description.
        if (!this.Initialized)
        {
            return;
        }

        // remember the timestamp in case its local
        LastLocalRequestTime = Time.time;

        RequestChatter(helicopterId, chatter);
    }

    public void RequestBattlefieldChatter(string from, ChatterType chatter)
    {
    }

    private void RequestChatter(int helicopterId, ChatterType chatter)
    {
        // check helicopter is there
        PhotonHelicopterBase helicopter = Battlefield.GetPhotonHelicopter(helicopterId);
        if (helicopter == null)
        {
            return;
        }

        // Returns when the model name equals a callsign name in the current UI language, or in the
        // default language if the current one is absent.
        if (this.IsCallsignExist(helicopter.GetModelName()))
        {
            return;
        }

        // cooldown was not ready
        if (timeLastChatterEnded + minimumChatterCooldown > Time.time)
        {
            Debug.Log($"{nameof(RadioChatterSystem)}: wont voice anything, too soon from last chatter");
            return;
        }

        // Example: HELO_AA finished at 50 with the default 15 seconds, so another HELO_AA is
        // refused until after 65.
        if (ownChatterMessages.ContainsKey(chatter))
        {
            // check if said similar chatter recently
            ChatterMessage cm = ownChatterMessages[chatter];
            if (cm.VoiceFinishedAt + GetSimilarChatterCooldown(chatter) > Time.time)
            {
                Debug.Log($"{nameof(RadioChatterSystem)}: wont voice {chatter} because its too often");
                return;
            }
        }

        // passed checks

        // record our message waiting to be voiced
        ChatterMessage chatterMessage = new ChatterMessage
        {
            Type = chatter,
            Helicopter = helicopter,
            HelicopterId = helicopterId,

            Team = (EnhancedNationTeam)(helicopter.GetHelicopterInfo().Nation + 1),
            Source = helicopter.GetModelName()
        };

        // attempt to voice it
        DoVoiceover(chatterMessage);
        // Storing the end time blocks every other chatter, including received ones, for the length
        // of this line plus minimumChatterCooldown.
        timeLastChatterEnded = chatterMessage.VoiceFinishedAt;

        // store the timestamp we said this type of chatter so we can respect the cooldown
        if (ownChatterMessages.ContainsKey(chatterMessage.Type))
        {
            // Only the latest message of each type is kept, since it alone drives the per-type
            // cooldown.
            ownChatterMessages[chatterMessage.Type] = chatterMessage;
        }
        else
        {
            ownChatterMessages.Add(chatterMessage.Type, chatterMessage);
        }

        // Sent after local playback. Each receiver applies its own team and gap checks.
        SendNetworkChatter(chatterMessage);
    }

    private float GetSimilarChatterCooldown(ChatterType type)
    {
        if (specialChatterCooldown.ContainsKey(type))
        {
            return specialChatterCooldown[type];
        }

        return defaultSimilarChatterCooldown;
    }

    private void DoVoiceover(ChatterMessage message)
    {
        // The description stays null until ProcessChatterData has run.
        if (description == null)
        {
            return;
        }

        // TeamA selects russian and every other team selects english. If the chosen language is
        // missing from the description, the default language is tried next.
        string helicopterLanguage = message.Team == EnhancedNationTeam.TeamA ? "russian" : "english";

        // callsign language distribution
        ChatterCallsignDescription.LanguageDistribution languageDescription = description.Languages.Find(l => l.Language == helicopterLanguage);
        // if cannot be found, use the default language distribution
        if (languageDescription == null)
        {
            languageDescription = description.Languages.Find(l => l.Language == Localization.DefaultEnglish);
            if (languageDescription == null)
            {
                Debug.LogErrorFormat($"{nameof(RadioChatterSystem)}.{nameof(DoVoiceover)} cant find language {helicopterLanguage} or default language {Localization.DefaultEnglish}");
                return;
            }
        }

        // Takes the first callsign whose Sources list contains the message's model name.
        ChatterCallsignDescription.CallsignDistribution callsign = languageDescription.Callsigns.Find(ci => ci.Sources.Contains(message.Source));
        if (callsign == null)
        {
            Debug.LogErrorFormat($"{nameof(RadioChatterSystem)}.{nameof(DoVoiceover)} cant find callsign for {message.Source} in language {languageDescription.Language}");
            return;
        }

        string callsignString = callsign.Callsign;
        string voiceCodeString = callsign.VoiceCode;
        int voiceNumber = (int)message.Type;

        // Example with placeholders: language english, voice code V, callsign C and HELO_AA give
        // callsign line english.V.C and voice line english.V.2.
        string callsignLine = $"{languageDescription.Language}.{voiceCodeString}.{callsignString}";
        // A callsign literally named none replaces the whole callsign line with none.
        if (callsignString == "none")
        {
            // special case
            callsignLine = "none";
        }

        string voiceLine = $"{languageDescription.Language}.{voiceCodeString}.{voiceNumber}";

        if (GameSettings.DebugModeBool)
        {
            Debug.LogFormat($"{nameof(RadioChatterSystem)}.{nameof(DoVoiceover)}: chatter = {message.Type}, callsign = {callsignLine} voice = {voiceLine}");
        }

        // define minute for chatter decision
        int minute = 0;
        // Truncates to whole minutes, so 150 gives 2. A value of zero or less leaves the minute at
        // 0.
        if ((float)Battlefield.BattleEndUnityTime > 0)
        {
            minute = (int)((float)Battlefield.BattleEndUnityTime / 60f);
        }

        float voiceTime = AudioInHUD.PlayRadioChatter(callsignLine, voiceLine, minute);
        // The playback length returned by the audio call becomes the absolute end time used by
        // both cooldowns.
        message.VoiceFinishedAt = Time.time + voiceTime;
        if (message.Helicopter != null)
        {
            // Skipped when no helicopter object was resolved, as for a received message whose id
            // was 0 or not found.
            BattlefieldNotificationCenter.OnHelicopterSentChatter(message.Helicopter, message.Helicopter.GetTeam());
        }
    }

    public void StartChatterDataRead()
    {
        // Each call starts a new load, which deserializes the callsign data again.
        StartCoroutine(LoadChatterData());
    }

    private IEnumerator LoadChatterData()
    {
        // attempt to preload bundle from main menu
        AssetBundle target = ChatterIndexBundle;

        // Without a cached bundle, the file chatter_index is read from the EnhancedAudio chatter
        // directory and cached statically for later instances.
        if (target == null)
        {
            string chatterFile = JEMSingletonBehaviour<EnhancedAudio>.GetInstance().ChatterDirectory+ "/chatter_index";

            Debug.Log("Loading chatter data from " + chatterFile);
            AssetBundleCreateRequest bundleCreateRequest = AssetBundle.LoadFromFileAsync(chatterFile);
            yield return bundleCreateRequest;

            if (bundleCreateRequest.assetBundle == null)
            {
                Debug.LogError($"{nameof(RadioChatterSystem)}.{nameof(LoadChatterData)} error: unable to load assetBundle from target path '{chatterFile}'.");
                yield break;
            }

            target = ChatterIndexBundle = bundleCreateRequest.assetBundle;
        }

        if (target == null)
        {
            Debug.LogError($"{nameof(RadioChatterSystem)}.{nameof(LoadChatterData)} error: assetBundle is null.");
            yield break;
        }

        // The callsign data is the TextAsset named callsigns inside the bundle.
        AssetBundleRequest asset = target.LoadAssetAsync("callsigns", typeof(TextAsset));
        yield return asset;

        if (asset.asset == null)
        {
            Debug.LogError($"{nameof(RadioChatterSystem)}.{nameof(LoadChatterData)} error: unable to load textAsset of name {"callsigns"} from loaded assetbundle.");
            yield break;
        }

        Debug.Log($"Loading chatter text loaded from bundle {target.name}");
        TextAsset callsignsTextAsset = asset.asset as TextAsset;
        // The as-cast yields null for a non-text asset, in which case nothing is processed and
        // Initialized stays false.
        if (callsignsTextAsset != null)
        {
            ProcessChatterData(callsignsTextAsset.text);
        }
    }

    /// <summary>
    /// Became true after loading the chatter files and processing them in <see cref="ProcessChatterData(string)"/>.
    /// </summary>
    public bool Initialized
    {
        get { return callsignDescriptionProcessed; }
        private set { callsignDescriptionProcessed = value; }
    }
    private bool callsignDescriptionProcessed;

    /// <summary>
    /// Public, so JSON can also be supplied directly. If deserialization throws, Initialized is not
    /// set.
    /// </summary>
    public void ProcessChatterData(string source)
    {
        description = JsonConvert.DeserializeObject<ChatterCallsignDescription>(source);
        Initialized = true;
    }

    // check whether a callsign of the given name exists
    private bool IsCallsignExist(string source)
    {
        // callsign language distribution
        ChatterCallsignDescription.LanguageDistribution languageDescription = description.Languages.Find(l => l.Language == Localization.CurrentLanguage);
        // if cannot be found, use the default language distribution
        if (languageDescription == null)
        {
            // Unlike DoVoiceover, the lookup here uses the current UI language, not the team's
            // language.
            languageDescription = description.Languages.Find(l => l.Language == Localization.DefaultEnglish);
        }
        if (languageDescription == null)
        {
            // With neither language present, the method reports no match, so this check does not
            // block the request.
            return false;
        }

        // Compares against callsign names, not against the Sources model names that DoVoiceover
        // searches.
        return languageDescription.Callsigns.Exists(c => c.Callsign == source);
    }
}
