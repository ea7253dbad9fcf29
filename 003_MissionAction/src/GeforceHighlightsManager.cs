/*
 * Wraps the NVIDIA Highlights SDK as a Unity singleton component that records short gameplay video
 * clips grouped per match. Start creates the SDK with three scopes and registers the static
 * definition list, but only on the Windows player or editor. The static Initialized flag then
 * gates every later call. StartGroup opens a numbered group, and later clip requests attach to it
 * through LastGroupId. LastGroupRecordings counts clips per highlight id for the current group,
 * and AllGroupsForThisSession keeps every opened group id for the full summary. Update pumps the
 * SDK log each frame, and OnDestroy of the registered instance closes the open group and releases
 * the SDK.
 */
using UnityEngine;
using System.Collections.Generic;
using NVIDIA.Highlights;

public class GeforceHighlightsManager: Singleton<GeforceHighlightsManager>
{
    /// <summary>
    /// Highlights are only attempted on Windows standalone builds and the Windows editor. On any
    /// other platform Start returns before touching the SDK, so Initialized stays false and every
    /// public call does nothing or returns zero.
    /// </summary>
    private static bool IsEligible()
    {
        return (Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.WindowsEditor);
    }

    /// <summary>
    /// Static, so it is shared by every instance of the component and outlives a destroyed
    /// instance. It becomes true only after both SDK calls in Start succeed, and goes false again
    /// on a caught exception, on ErrorInLog or on ReleaseSDK.
    /// </summary>
    static bool Initialized { get; set; } = false;

    public bool IsInitialized()
    {
        return GeforceHighlightsManager.Initialized;
    }

    void Start()
    {
        if (!IsEligible())
        {
            return;
        }

        // Any exception from SDK creation or configuration is logged, and the manager is left
        // uninitialized instead of the exception propagating out of Start.
        try
        {
            HighlightScope[] scopes = new HighlightScope[3] { HighlightScope.Highlights,
                                                          HighlightScope.HighlightsRecordVideo,
                                                          HighlightScope.HighlightsRecordScreenshot };

            Highlights.CreateHighlightsSDK(GeforceHighlightsManager.AppName, scopes);

            // Every highlight id later passed to SetVideoHighlight comes from
            // HighlightDefinitions, and this is the only place those definitions are registered
            // with the SDK.
            Highlights.ConfigureHighlights(GeforceHighlightsManager.HighlightDefinitions.ToArray());

            GeforceHighlightsManager.Initialized = true;
        }
        catch (System.Exception ex)
        {
            Debug.Log("GeforceHightlightsManager caught exception upon initialization: " + ex.ToString());
            GeforceHighlightsManager.Initialized = false;
        }
    }

    /// <summary>
    /// Marks the manager uninitialized whatever errorText holds. After this, all group, recording
    /// and summary calls return early.
    /// </summary>
    public void ErrorInLog(string errorText)
    {
        GeforceHighlightsManager.Initialized = false;
    }

    public void RequestPermissions()
    {
        if (!GeforceHighlightsManager.Initialized) return;
        Highlights.RequestPermissions();
    }

    public void StartGroup(string mapname, string gamemode)
    {
        if (!GeforceHighlightsManager.Initialized)
        {
            Debug.LogFormat("GeforceHighlightsManager.StartGroup failed, Initialized == false");
            return;
        }

        // LastGroupId is empty only before the first group of the process, and EndGroup does not
        // clear it. So from the second StartGroup on, the previous group id is closed before the
        // new one opens.
        if (GeforceHighlightsManager.LastGroupId != string.Empty)
        {
            EndGroup();
        }

        // Post-increment makes the ids GROUP_0, GROUP_1 and so on: the first call yields "GROUP_0"
        // and leaves GroupCounter at 1. The counter is static, so ids stay distinct for the
        // process even if the component is recreated.
        GeforceHighlightsManager.LastGroupId = "GROUP_" + (GeforceHighlightsManager.GroupCounter++).ToString();

        OpenGroupParams param = new OpenGroupParams();
        param.Id = GeforceHighlightsManager.LastGroupId;
        // The group title is "gamemode on mapname" in two locales; for example gamemode
        // "Deathmatch" and mapname "Desert" give "Deathmatch on Desert" in the en-US entry.
        param.GroupDescriptionTable = new TranslationEntry[2] { new TranslationEntry("en-US", string.Format("{0} on {1}", gamemode, mapname)),
                                                                new TranslationEntry("ru-RU", string.Format("{0} на {1}", gamemode, mapname)),
                                                              };
        Highlights.OpenGroup(param);

        // Stored so RequestFullSummary can list this group later. Nothing in this class removes
        // entries, so the list holds every group opened since the process started.
        AllGroupsForThisSession.Add(GeforceHighlightsManager.LastGroupId);

        Debug.LogFormat("GeforceHighlightsManager.StartGroup {0}", GeforceHighlightsManager.LastGroupId);
    }

    public void EndGroup()
    {
        if (!GeforceHighlightsManager.Initialized)
        {
            Debug.LogFormat("GeforceHighlightsManager.EndGroup failed, Initialized == false");
            return;
        }

        // Closes whatever id LastGroupId holds. With destroyHighlights set to true, the SDK is
        // asked to drop the group's highlights on close.
        CloseGroupParams param = new CloseGroupParams();
        param.id = GeforceHighlightsManager.LastGroupId;
        param.destroyHighlights = true;
        Highlights.CloseGroup(param);

        // Resets the per-group clip tally. GetCurrentHighlightAmount then returns 0, and
        // RequestSummaryFromLastGroup opens nothing until new clips are requested.
        LastGroupRecordings.Clear();

        Debug.LogFormat("GeforceHighlightsManager.EndGroup DONE for " + GeforceHighlightsManager.LastGroupId);
    }



    /// <summary>
    /// Tallies requests per highlight id for the current group. For example, two RecordAirKill
    /// calls and one RecordSniper call leave AIR_KILL=2 and SNIPER=1.
    /// </summary>
    private void AddLastGroupRecording(string highlightId)
    {
        if (LastGroupRecordings.ContainsKey(highlightId))
        {
            ++LastGroupRecordings[highlightId];
        }
        else
        {
            LastGroupRecordings.Add(highlightId, 1);
        }
    }

    /// <summary>
    /// Sums the tallies across all ids, so the example above yields 3. This counts clip requests
    /// sent to the SDK, not clips the SDK reports as saved.
    /// </summary>
    public int GetCurrentHighlightAmount()
    {
        if (!GeforceHighlightsManager.Initialized)
        {
            return 0;
        }

        if (LastGroupRecordings.Count == 0)
        {
            return 0;
        }

        int res = 0;
        foreach(KeyValuePair<string, int> item in LastGroupRecordings)
        {
            res += item.Value;
        }

        return res;
    }

    public void RequestSummaryFromLastGroup()
    {
        if (!GeforceHighlightsManager.Initialized)
        {
            Debug.Log("GeforceHighlightsManager.RequestSummaryFromLastGroup, not requesting, Initialized == false");
            return;
        }

        if (GetCurrentHighlightAmount() == 0)
        {
            Debug.Log("GeforceHighlightsManager.RequestSummaryFromLastGroup, not requesting, because GetCurrentHighlightAmount() == 0");
            return;
        }

        // The summary covers only the current group, with significance and tag filters set to
        // None.
        GroupView[] arr = new GroupView[1];

        GroupView group = new GroupView();
        group.GroupId = GeforceHighlightsManager.LastGroupId;
        group.SignificanceFilter = HighlightSignificance.None;
        group.TagFilter = HighlightType.None;
        arr[0] = group;
        
        Highlights.OpenSummary(arr);

        Debug.LogFormat("GeforceHighlightsManager.RequestSummaryFromLastGroup DONE for group {0}", GeforceHighlightsManager.LastGroupId);
    }

    /// <summary>
    /// Builds one view per group opened this session, in opening order. Unlike
    /// RequestSummaryFromLastGroup, it opens the summary without checking any recorded clip count.
    /// </summary>
    public void RequestFullSummary()
    {
        if (!GeforceHighlightsManager.Initialized) return;

        List<GroupView> data = new List<GroupView>(AllGroupsForThisSession.Count);

        foreach(string id in AllGroupsForThisSession)
        {
            GroupView group = new GroupView();
            group.GroupId = id;
            group.SignificanceFilter = HighlightSignificance.None;
            group.TagFilter = HighlightType.None;
            data.Add(group);
        }

        Highlights.OpenSummary(data.ToArray());
    }

    /// <summary>
    /// Closes any open group before release. Initialized is cleared ahead of ReleaseHighlightsSDK,
    /// so later Update frames and public calls return early instead of reaching the released SDK.
    /// </summary>
    void ReleaseSDK()
    {
        if (!GeforceHighlightsManager.Initialized) return;

        if (GeforceHighlightsManager.LastGroupId != string.Empty)
        {
            EndGroup();
        }
        GeforceHighlightsManager.Initialized = false;
        Highlights.ReleaseHighlightsSDK();
    }

    // Update is called once per frame
    void Update()
    {
        if (GeforceHighlightsManager.Initialized)
        {
            // Called every frame while initialized.
            Highlights.UpdateLog();
        }
    }

    void OnDestroy()
    {
        // Only the instance registered as the singleton clears the registration and releases the
        // SDK. Destroying any other copy of the component leaves the shared static state
        // untouched.
        if (this.GetComponent<GeforceHighlightsManager>() == Singleton<GeforceHighlightsManager>._Instance)
        {
            Singleton<GeforceHighlightsManager>._Instance = null;
            ReleaseSDK();
        }
    }

    /// <summary>
    /// Requests a clip under the REQUEST id, running from secondsBack seconds before the call up to
    /// the call itself. Deltas are milliseconds relative to now, so the default -30 gives
    /// startDelta -30000 and endDelta 0.
    /// </summary>
    public void RecordLastPeriod(int secondsBack = -30)
    {
        if (!GeforceHighlightsManager.Initialized) return;

        VideoHighlightParams videoRecording = new VideoHighlightParams();
        // Before any StartGroup, LastGroupId is empty, and the clip is sent with an empty group
        // id.
        videoRecording.groupId = GeforceHighlightsManager.LastGroupId;
        videoRecording.highlightId = "REQUEST"; 
        videoRecording.startDelta = secondsBack * 1000;
        videoRecording.endDelta = 0 * 1000;
        Highlights.SetVideoHighlight(videoRecording);
        // Counted under REQUEST, so these requests also make GetCurrentHighlightAmount nonzero and
        // allow a last-group summary.
        AddLastGroupRecording(videoRecording.highlightId);
    }

    /// <summary>
    /// Shared by all the named Record methods. Back and forward seconds become millisecond deltas:
    /// RecordAirKill's -7 and 3 give startDelta -7000 and endDelta 3000, a 10 second clip around
    /// the event.
    /// </summary>
    private void RecordHighlight(string highlightId, int backSeconds, int forwardSeconds)
    {
        if (!GeforceHighlightsManager.Initialized) return;

        VideoHighlightParams videoRecording = new VideoHighlightParams();
        videoRecording.groupId = GeforceHighlightsManager.LastGroupId;
        videoRecording.highlightId = highlightId;
        videoRecording.startDelta = backSeconds * 1000;
        videoRecording.endDelta = forwardSeconds * 1000;
        Highlights.SetVideoHighlight(videoRecording);
        AddLastGroupRecording(videoRecording.highlightId);
    }

    public void RecordAirKill()
    {
        // The id here and in each sibling method matches an Id in HighlightDefinitions.
        RecordHighlight("AIR_KILL", -7, 3);
    }

    public void RecordDoubleKill()
    {
        RecordHighlight("DOUBLE_AIR_KILL", -30, 2);
    }
        
    public void RecordMerciless()
    {
        // The longest window of the named events: 60 seconds back and 2 forward, 62 seconds in
        // all.
        RecordHighlight("MERCILESS", -60, 2);
    }
       
    public void RecordSniper()
    {
        RecordHighlight("SNIPER", -8, 2);
    }

    public void RecordDoorgunnerKill()
    {
        RecordHighlight("DOORGUNNER_KILL", -8, 2);
    }

    public void RecordAAMiss()
    {
        // A forward value of 0 ends the clip at the moment of the call, so this one covers only
        // the preceding 12 seconds.
        RecordHighlight("AA_MISS", -12, 0);
    }

    public void RecordEggKill()
    {
        RecordHighlight("EGG_KILL", -8, 2);
    }

    public void RecordWhileDamagedKill()
    {
        // Recorded under the ON_A_WING id rather than an id matching the method name.
        RecordHighlight("ON_A_WING", -8, 2);
    }   
      
    public void RecordATGMKillSerie()
    {
        // Reaches 20 seconds back and ends at the call.
        RecordHighlight("ATGM_4_KILL_SPREE", -20, 0);
    }

    public void RecordDoorgunnerKillSerie()
    {
        RecordHighlight("DOORGUNNER_KILL_SPREE", -12, 0);
    }

    public void RecordVehicleKillSerie()
    {
        RecordHighlight("VEHICLE_MASS_KILL", -12, 0);
    }

    public void RecordBarelyAlive()
    {
        RecordHighlight("BARELY_ALIVE", -10, 0);
    }

    public void RecordLandingUnderFire()
    {
        RecordHighlight("LANDING_UNDER_FIRE", -10, 0);
    }
       
    public void RecordRPGRPG()
    {
        // The shortest window: 5 seconds back, ending at the call.
        RecordHighlight("RPG_RPG", -5, 0);
    }

    /// <summary>
    /// Registered once, in Start. Each entry pairs an id used by the Record methods with a tag, a
    /// significance level and en-US and ru-RU display names. The REQUEST entry belongs to
    /// RecordLastPeriod.
    /// </summary>
    static List<HighlightDefinition> HighlightDefinitions = new List<HighlightDefinition>
    {
        new HighlightDefinition() {
            // Marked Good, while the single air kill below is Neutral.
            Id = "REQUEST",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Previous 30 seconds"),
                new TranslationEntry("ru-RU", "Предыдущие 30 секунд"),
            }
        },

        new HighlightDefinition() {
            Id = "AIR_KILL",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Air kill"),
                new TranslationEntry("ru-RU", "Враг сбит"),
            }
        },

        new HighlightDefinition() {
            Id = "DOUBLE_AIR_KILL",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Double kill"),
                new TranslationEntry("ru-RU", "Два враг подряд"),
            }
        },
               
        new HighlightDefinition() {
            Id = "MERCILESS",
            HighlightTags= HighlightType.Achievement,
            Significance= HighlightSignificance.ExtremelyGood,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Merciless"),
                new TranslationEntry("ru-RU", "Беспощадный"),
            }
        },
        
        new HighlightDefinition() {
            Id = "SNIPER",
            HighlightTags= HighlightType.Achievement,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Sniper"),
                new TranslationEntry("ru-RU", "Снайпер"),
            }
        },
        
        new HighlightDefinition() {
            Id = "LANDING_UNDER_FIRE",
            HighlightTags= HighlightType.Achievement,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Landing under fire"),
                new TranslationEntry("ru-RU", "Посадка под огнем"),
            }
        },
        
        new HighlightDefinition() {
            Id = "BARELY_ALIVE",
            HighlightTags= HighlightType.Achievement,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Barely got out alive"),
                new TranslationEntry("ru-RU", "Еле ушел"),
            }
        },
        
        new HighlightDefinition() {
            Id = "ON_A_WING",
            HighlightTags= HighlightType.Achievement,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "On a wing and a prayer"),
                new TranslationEntry("ru-RU", "На честном слове и одном крыле"),
            }
        },

        new HighlightDefinition() {
            Id = "EGG_KILL",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Killer egg"),
                new TranslationEntry("ru-RU", "Мал да удал"),
            }
        },

        new HighlightDefinition() {
            Id = "DOORGUNNER_KILL",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Good,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Doorgunner kill"),
                new TranslationEntry("ru-RU", "Бортовым стрелком"),
            }
        },

        new HighlightDefinition() { 
            Id = "AA_MISS",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Kung fu piloting"), 
                new TranslationEntry("ru-RU", "Кунг фу пилотирование"),
            }
        },

        new HighlightDefinition() {
            Id = "ATGM_4_KILL_SPREE",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "4 ATGM kills"),
                new TranslationEntry("ru-RU", "4 ПТУР-а подряд"),
            }
        },

        new HighlightDefinition() {
            Id = "DOORGUNNER_KILL_SPREE",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Top class door gunning"),
                new TranslationEntry("ru-RU", "Стрелки-терминаторы"),
            }
        },

        new HighlightDefinition() {
            Id = "VEHICLE_MASS_KILL",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "Wrecking yard helicoptering"),
                new TranslationEntry("ru-RU", "Вертолетчик-металлоломщик"),
            }
        },

        new HighlightDefinition() {
            Id = "RPG_RPG",
            HighlightTags= HighlightType.Incident,
            Significance= HighlightSignificance.Neutral,
            UserDefaultInterest = true,
            NameTranslationTable = new TranslationEntry[2]
            {
                new TranslationEntry("en-US", "RPG! RPG!"),
                new TranslationEntry("ru-RU", "РПГ! РПГ!"),
            }
        },
    };

    /// <summary>
    /// Passed to CreateHighlightsSDK as the application name.
    /// </summary>
    static string AppName = "Heliborne";
    /// <summary>
    /// Static and only incremented, feeding the numeric suffix of each group id.
    /// </summary>
    static int GroupCounter = 0;
    /// <summary>
    /// Holds the id of the most recently opened group. Recording and summary calls attach to it,
    /// and EndGroup closes it.
    /// </summary>
    static string LastGroupId = string.Empty;

    /// <summary>
    /// Keyed by highlight id and cleared by EndGroup. Static, so the tally is shared across
    /// instances of the component.
    /// </summary>
    static Dictionary<string, int> LastGroupRecordings = new Dictionary<string, int>();

    /// <summary>
    /// Static and only appended to, in the order groups are opened.
    /// </summary>
    static List<string> AllGroupsForThisSession = new List<string>();
}
