/*
 * Plays radio voice lines for helicopter events and shares them with other clients. A local
 * request passes cooldown checks, becomes a ChatterMessage, is voiced by DoVoiceover, and is sent
 * as a Hashtable through Battlefield. A received message is decoded and voiced only when it
 * belongs to the local player's team. DoVoiceover looks up language and callsign in a JSON
 * description that a coroutine loads at Start; until it arrives, local requests are dropped and
 * voiceovers do nothing. timeLastChatterEnded keeps a short gap after any line, and
 * ownChatterMessages keeps a longer gap between local lines of the same type.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RadioChatterSystem : Singleton<RadioChatterSystem> 
{
    /// <summary>
    /// The integer values are sent over the network and form part of each voice line key, so
    /// changing a number changes which audio is played.
    /// </summary>
    public enum ChatterType
    {
        UNDEFINED               = 0,

        HELO_ATGM               = 1,
        HELO_AA                 = 2,
        HELO_SMALL_ARMS         = 3,
        HELO_HEAVY_HIT          = 4,
        HELO_MISSILE_LOCK       = 5,
        HELO_SHOTDOWN           = 6,

        HELO_LZ_DROP            = 7,
        HELO_FIELD_DROP         = 8,
        HELO_MORTAR_DROP        = 9,

        HELO_LEAVING_BASE       = 10,
        HELO_APPROACHING_BASE   = 11,

        HELO_PAINTED_TARGET_KILL= 12,

        HELO_NO_SOLDIERS        = 13,
        HELO_LOW_HEALTH         = 14,
        HELO_LOW_AMMO           = 15,


        LZ_ATTACK_CONVOY_OUT    = 42,

        TASK_NEW                = 62,
    }

    public class ChatterMessage
    {
        public int                  team;
        public ChatterType          type;
        public string               source;
        public int                  helicopterId;

        /// <summary>
        /// Time.time at which the spoken line ends; DoVoiceover sets it, and it stays 0 when
        /// DoVoiceover returns early.
        /// </summary>
        public float                voiceFinishedAt = 0; 

        public PhotonHelicopterBase helicopter;

        /// <summary>
        /// Reads the keys written by ToHashtable; keys 1 to 3 must be present and hold the matching
        /// types, or the casts throw.
        /// </summary>
        public static ChatterMessage FromHashtable(Hashtable hash)
        {
            ChatterMessage result = new ChatterMessage
            {
                type            = (ChatterType)(int)hash[1],
                source          = (string)hash[2],
                team            = (int)hash[3],
            };

            // Without key 4, helicopterId stays 0, which ReceiveNetworkChatter treats as having no
            // helicopter.
            if(hash.ContainsKey(4))
            {
                result.helicopterId = (int)hash[4];
            }

            return result;
        }

        /// <summary>
        /// Key 4 is always written, even when it is 0; the helicopter reference and voiceFinishedAt
        /// are not sent, so the receiver looks the helicopter up from its id.
        /// </summary>
        public static Hashtable ToHashtable(ChatterMessage cm)
        {
            Hashtable result = new Hashtable();
            result.Add(1, (int) cm.type);
            result.Add(2, cm.source);
            result.Add(3, cm.team);
            result.Add(4, cm.helicopterId);
            return result;
        }
    }

    public class ChatterAudioRequest
    {
        public string callsignLine;
        public string voiceLine;
    }

    /// <summary>
    /// Shape that Json.NET fills from callsigns.json: per language, a list of callsigns, each
    /// listing the source names it covers and the voice code used in audio keys.
    /// </summary>
    public class ChatterCallsignDescription
    {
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

        public List<LanguageDistribution> Languages;
    }

    /// <summary>
    /// Gap between two local lines of the same type, counted from the end of the earlier one.
    /// </summary>
    public float defaultSimilarChatterCooldown = 15f;
    /// <summary>
    /// Gap after any line has ended, whether it was local or received.
    /// </summary>
    float minimumChatterCooldown = 0.5f;
    private float timeLastChatterEnded = 0f;
    /// <summary>
    /// Per-type overrides of the repeat gap; for example, LZ_ATTACK_CONVOY_OUT can repeat only 60
    /// seconds after the previous one finished.
    /// </summary>
    private static Dictionary<ChatterType, float> specialChatterCooldown = new Dictionary<ChatterType, float>
    {
        {ChatterType.LZ_ATTACK_CONVOY_OUT, 60},
        {ChatterType.TASK_NEW, 10}
    };

    /// <summary>
    /// Most recent local message of each type; received messages are not stored here.
    /// </summary>
    Dictionary<ChatterType, ChatterMessage> ownChatterMessages = 
        new Dictionary<ChatterType, ChatterMessage>();
                                   
    Dictionary<string, string> callsignsToLanguages = 
        new Dictionary<string, string>();
    ChatterCallsignDescription description;
    bool callsignDescriptionProcessed = false;

    /// <summary>
    /// Set once a request passes the historic and Initialized checks, even if RequestChatter then
    /// drops it.
    /// </summary>
    public float LastLocalRequestTime { get; protected set; }

    void Start()
    {
        StartChatterDataRead();
    }

    #region RECEIVING CHATTER
    public void ReceiveNetworkChatter(Hashtable chatterMessage)
    {
        ReceiveNetworkChatter(ChatterMessage.FromHashtable(chatterMessage));
    }

    public void ReceiveNetworkChatter(ChatterMessage chatterMessage)
    {
        // Messages that arrive during the gap are dropped, not queued.
        if (timeLastChatterEnded + minimumChatterCooldown > Time.time)
            return;

        if(chatterMessage.team == PlayerData.CurrentTeam)
        {
            // When the helicopter is found, the source is replaced with this client's model name
            // for the callsign lookup; otherwise the sender's source is kept.
            if (chatterMessage.helicopterId != 0)
            {
                var heli = Battlefield.GetPhotonHelicopter(chatterMessage.helicopterId);

                if(heli != null)
                {
                    chatterMessage.helicopter = heli;
                    chatterMessage.source = heli.GetModelName();
                }
            }

            
            DoVoiceover(chatterMessage);
            // If DoVoiceover returned early, voiceFinishedAt is 0, so the next message passes the
            // gap check.
            timeLastChatterEnded = chatterMessage.voiceFinishedAt;
        }
    }

    private void SendNetworkChatter(ChatterMessage chatterMessage)
    {
        Battlefield.SendChatterMessage(ChatterMessage.ToHashtable(chatterMessage));
    }
    #endregion RECEIVING CHATTER

    #region REQUESTS
    public void RequestLocalChatterChance(int helicopterId, ChatterType chatter)
    {
        if (PlayerData.IsHistoric)
            return;

        // A uniform value above 0.6 means the request goes ahead about 40% of the time.
        if (UnityEngine.Random.Range(0f, 1f) > 0.6f)
        {
            RequestLocalChatter(helicopterId, chatter);
        }
    }

    public void RequestLocalChatter(int helicopterId, ChatterType chatter)
    {
        if (PlayerData.IsHistoric)
            return;

        // Requests made before the JSON has loaded are ignored rather than queued.
        if (!Initialized)
            return;

        LastLocalRequestTime = Time.time;
        RequestChatter(helicopterId, chatter);
    }

    public void RequestBattlefieldChatter(string from, ChatterType chatter)
    {
    }

    private void RequestChatter(int helicopterId, ChatterType chatter)
    {
        PhotonHelicopterBase helo = Battlefield.GetPhotonHelicopter(helicopterId);

        if (helo == null)
            return;

        // Drops the request when the model name equals a callsign name in the current language, or
        // else in default English.
        if (IsCallsignExist(helo.GetModelName()))
            return;

        if (timeLastChatterEnded + minimumChatterCooldown > Time.time)
            return;

        // Example with the default 15: if HELO_LOW_AMMO finished at t=100, the next HELO_LOW_AMMO
        // is allowed only after t=115.
        if(ownChatterMessages.ContainsKey(chatter))
        {
            var ownChatter = ownChatterMessages[chatter];
            if(ownChatter.voiceFinishedAt + GetSimilarChatterCooldown(chatter) > Time.time)
                return;
        }
        
        var chatterData = new ChatterMessage
        {
            type            = chatter,
            helicopter      = helo,
            helicopterId    = helicopterId,
            team            = PlayerData.CurrentTeam,
            source          = helo.GetModelName(),
        };

        // Voicing first sets voiceFinishedAt, so the stored copy carries the end time that the
        // repeat check needs.
        DoVoiceover(chatterData);
        timeLastChatterEnded = chatterData.voiceFinishedAt;

        if (ownChatterMessages.ContainsKey(chatterData.type))
        {
            ownChatterMessages[chatterData.type] = chatterData;
        }
        else
        {
            ownChatterMessages.Add(chatterData.type, chatterData);
        }


        // Sent even when DoVoiceover returned early, so other clients can still play it.
        SendNetworkChatter(chatterData);
    }
#endregion REQUESTS

    #region VOICE PRODUCTION
    private float GetSimilarChatterCooldown(ChatterType type)
    {
        if (specialChatterCooldown.ContainsKey(type))
            return specialChatterCooldown[type];

        return defaultSimilarChatterCooldown;
    }

    private void DoVoiceover(ChatterMessage message)
    {
        if (description == null)
            return;

        // Team Ru maps to "russian" and any other team to "english"; if that entry is missing, the
        // default English entry is used.
        string helicopterLanguage = message.team == (int)Team.Ru ? "russian" : "english";
        var language = description.Languages.Find(l => l.Language == helicopterLanguage);
        if (language == null)
        {
            language = description.Languages.Find(l => l.Language == Localization.DefaultEnglish);
            if (language == null)
            {
                Debug.LogErrorFormat("RadioChatterSystem.DoVoiceover cant find language " + helicopterLanguage + " or default language " + Localization.DefaultEnglish);
                return;
            }
        }

        // Takes the first callsign whose Sources list contains the message source.
        var callsign = language.Callsigns.Find(ci => ci.Sources.Contains(message.source));
        if(callsign == null)
        {
            Debug.LogErrorFormat("RadioChatterSystem.DoVoiceover cant find callsign for " + message.source + " in language " + language.Language);
            return;
        }
        
        var callsignName = callsign.Callsign;
        var callsignVoice = callsign.VoiceCode;

        int chatterId = (int)message.type;

        // Example: language "english", VoiceCode "v1", Callsign "alpha" and HELO_LOW_AMMO (15)
        // give "english.v1.alpha" and "english.v1.15"; a callsign named "none" makes callsignLine
        // just "none".
        string callsignLine = language.Language + "." + callsignVoice + "." + callsignName;
        if (callsignName == "none") callsignLine = "none";
        string voiceLine = language.Language + "." + callsignVoice + "." + chatterId;

        Debug.LogFormat("RadioChatterSystem.DoVoiceover: chatter = {0}, callsign = {1} voice = {2}",
            message.type, callsignLine, voiceLine);

        // Integer division by 60, truncated: 150 gives 2, and 0 or less keeps 0.
        int hour = 0;
        if(Battlefield.BattleEndUnityTime > 0)
        {
            hour = (int)(Battlefield.BattleEndUnityTime / 60f);
        }

        float chatterTime = AudioInHUD.PlayRadioChatter(callsignLine, voiceLine, hour);
        // AudioInHUD.PlayRadioChatter returns a duration, which is added to the current time.
        message.voiceFinishedAt = Time.time + chatterTime;

        // Received messages have a helicopter only when the id lookup succeeded.
        if(message.helicopter != null)
        {
            BattlefieldNotificationCenter.Instance.HelicopterSentChatter.Invoke(message.helicopter, message.helicopter.GetTeam());
        }
    }
    #endregion VOICE PRODUCTION

    #region DATA READ
    public void StartChatterDataRead()
    {
        StartCoroutine(LoadChatterData());
    }

    private IEnumerator LoadChatterData()
    {
        // The yield waits until the download finishes before error and text are read.
        string url = Utils.FileServer + Application.dataPath + "/Audio/Chatter/callsigns.json";
        var www = new WWW(url);
        yield return www;

        // On an error or empty text, Initialized stays false.
        if (www.error == null)
        {
            if(!string.IsNullOrEmpty(www.text))
            {
                ProcessChatterData(www.text);
            }
        }
        else
        {
            Debug.LogErrorFormat("RadioChatterSystem.LoadChatterData error: {0}", www.error);
        }
    }

    public bool Initialized
    {
        get
        {
            return callsignDescriptionProcessed;
        }
        private set
        {
            callsignDescriptionProcessed = value;
        }
    }

    /// <summary>
    /// Public, so JSON can also be passed in directly; Initialized is set once the text is
    /// deserialized.
    /// </summary>
    public void ProcessChatterData(string source)
    {
        description = JsonConvert.DeserializeObject<ChatterCallsignDescription>(source);
        Initialized = true;
    }

    #endregion DATA READ

    bool IsCallsignExist(string source)
    {
        // Unlike DoVoiceover, this picks the language from Localization.CurrentLanguage rather
        // than team, and matches callsign names rather than Sources.
        var language = description.Languages.Find(l => l.Language == Localization.CurrentLanguage);
        if (language == null)
        {
            language = description.Languages.Find(l => l.Language == Localization.DefaultEnglish);
        }

        if (language == null)
            return false;

        return language.Callsigns.Exists(c => c.Callsign == source);
    }
}
