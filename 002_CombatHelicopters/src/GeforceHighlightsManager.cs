/*
 * Records gameplay moments as NVIDIA Highlights video clips, grouped per match. StartGroup opens a
 * group named GROUP_n with a localized "game mode on map" description, closing the previous group
 * first. The Record methods then tag clips in that group, each as a window in seconds around the
 * call, and keep a per-id count that EndGroup clears. The summary methods open the SDK summary
 * either for the last group or for every group opened this session. Every SDK call is skipped
 * while the static Initialized flag is false, and ReleaseSDK, run when the singleton is destroyed,
 * closes the open group and clears the flag.
 */
using System.Collections.Generic;
using JEM.Unity.Common;
using static NVIDIA.Highlights;
using UnityEngine;

public sealed class GeforceHighlightsManager : JEMSingletonBehaviour<GeforceHighlightsManager>
{
    /// <summary>
    /// Every Id here is passed as the highlightId by exactly one recording method below, REQUEST by
    /// RecordLastPeriod. Each entry carries its tag, significance, default interest and en-US and
    /// ru-RU names.
    /// </summary>
    private static List<HighlightDefinition> HighlightDefinitions = new List<HighlightDefinition>
    {
        new HighlightDefinition
        {
            Id = "REQUEST",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Previous 30 seconds"),
                new TranslationEntry("ru-RU", "Предыдущие 30 секунд")
            }
        },

        new HighlightDefinition
        {
            Id = "AIR_KILL",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Air kill"),
                new TranslationEntry("ru-RU", "Враг сбит")
            }
        },

        new HighlightDefinition
        {
            Id = "DOUBLE_AIR_KILL",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Double kill"),
                new TranslationEntry("ru-RU", "Два враг подряд")
            }
        },

        new HighlightDefinition
        {
            Id = "MERCILESS",
            HighlightTags = HighlightType.Achievement,
            Significance = HighlightSignificance.ExtremelyGood,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Merciless"),
                new TranslationEntry("ru-RU", "Беспощадный")
            }
        },

        new HighlightDefinition
        {
            Id = "SNIPER",
            HighlightTags = HighlightType.Achievement,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Sniper"),
                new TranslationEntry("ru-RU", "Снайпер")
            }
        },

        new HighlightDefinition
        {
            Id = "LANDING_UNDER_FIRE",
            HighlightTags = HighlightType.Achievement,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Landing under fire"),
                new TranslationEntry("ru-RU", "Посадка под огнем")
            }
        },

        new HighlightDefinition
        {
            Id = "BARELY_ALIVE",
            HighlightTags = HighlightType.Achievement,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Barely got out alive"),
                new TranslationEntry("ru-RU", "Еле ушел")
            }
        },

        new HighlightDefinition
        {
            Id = "ON_A_WING",
            HighlightTags = HighlightType.Achievement,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "On a wing and a prayer"),
                new TranslationEntry("ru-RU", "На честном слове и одном крыле")
            }
        },

        new HighlightDefinition
        {
            Id = "EGG_KILL",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Killer egg"),
                new TranslationEntry("ru-RU", "Мал да удал")
            }
        },

        new HighlightDefinition
        {
            Id = "DOORGUNNER_KILL",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Good,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Doorgunner kill"),
                new TranslationEntry("ru-RU", "Бортовым стрелком")
            }
        },

        new HighlightDefinition
        {
            Id = "AA_MISS",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Kung fu piloting"),
                new TranslationEntry("ru-RU", "Кунг фу пилотирование")
            }
        },

        new HighlightDefinition
        {
            Id = "ATGM_4_KILL_SPREE",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "4 ATGM kills"),
                new TranslationEntry("ru-RU", "4 ПТУР-а подряд")
            }
        },

        new HighlightDefinition
        {
            Id = "DOORGUNNER_KILL_SPREE",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Top class door gunning"),
                new TranslationEntry("ru-RU", "Стрелки-терминаторы")
            }
        },

        new HighlightDefinition
        {
            Id = "VEHICLE_MASS_KILL",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "Wrecking yard helicoptering"),
                new TranslationEntry("ru-RU", "Вертолетчик-металлоломщик")
            }
        },

        new HighlightDefinition
        {
            Id = "RPG_RPG",
            HighlightTags = HighlightType.Incident,
            Significance = HighlightSignificance.Neutral,
            UserDefaultInterest = true,

            NameTranslationTable = new TranslationEntry[]
            {
                new TranslationEntry("en-US", "RPG! RPG!"),
                new TranslationEntry("ru-RU", "РПГ! РПГ!")
            }
        },
    };

    private const string AppName = "Heliborne";

    /// <summary>
    /// Incremented after each use in StartGroup, so group ids run GROUP_0, GROUP_1 and so on; being
    /// static, it keeps counting for the whole process.
    /// </summary>
    private static int GroupCounter = 0;
    /// <summary>
    /// Empty until the first StartGroup, then the id of the most recently opened group. StartGroup
    /// and ReleaseSDK call EndGroup when it is non-empty.
    /// </summary>
    private static string LastGroupId = "";
    /// <summary>
    /// Number of clips requested per highlight id since the last EndGroup;
    /// GetCurrentHighlightAmount sums it.
    /// </summary>
    private static Dictionary<string, int> LastGroupRecordings = new Dictionary<string, int>();
    /// <summary>
    /// Ids of all groups opened while the process runs, in opening order, read by
    /// RequestFullSummary.
    /// </summary>
    private static List<string> AllGroupsForThisSession = new List<string>();

    protected override void OnAwake()
    {
       
    }

    /// <summary>
    /// Static, so every instance shares it; every SDK call in this class is guarded by it.
    /// </summary>
    private static bool Initialized { get; set; } = false;
    
    /// <summary>
    /// The error text is ignored: any call turns the flag off, and that stops all further SDK
    /// calls.
    /// </summary>
    public void ErrorInLog(string errorText)
    {
        Initialized = false;
    }

    /// <summary>
    /// True only in the Windows editor or a Windows player build.
    /// </summary>
    private static bool IsEligible()
    {
        return Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.WindowsPlayer;
    }

    public bool IsInitialized()
    {
        return Initialized;
    }

    /// <summary>
    /// Releasing here also closes the open group before the SDK goes away.
    /// </summary>
    protected override void OnSingletonDestroyed()
    {
        ReleaseSDK();
    }

    private void Start()
    {
        Debug.LogWarning("GeforceHighlightsManager is now disabled because of few errors we currently don't care about :D", this);
    }

    /// <summary>
    /// Does nothing until Initialized is true.
    /// </summary>
    public void RequestPermissions()
    {
        if (Initialized)
        {
            NVIDIA.Highlights.RequestPermissions();
        }
    }

    /// <summary>
    /// mapname and gamemode are used only in the group description text.
    /// </summary>
    public void StartGroup(string mapname, string gamemode)
    {
        if (!Initialized)
        {
            Debug.LogFormat("GeforceHighlightsManager.StartGroup failed, Initialized == false");
            return;
        }

        // Closes the previous group, which also clears its recording counts, before the new id
        // replaces LastGroupId.
        if (LastGroupId != "")
        {
            EndGroup();
        }

        // Post-increment: the first call yields GROUP_0 and leaves the counter at 1.
        LastGroupId = "GROUP_" + GroupCounter++;

        // For gamemode "Conquest" and map "Valley", the English description reads "Conquest on
        // Valley".
        NVIDIA.Highlights.OpenGroup(new OpenGroupParams
        {
            Id = LastGroupId,
            GroupDescriptionTable = new NVIDIA.Highlights.TranslationEntry[]
            {
                new NVIDIA.Highlights.TranslationEntry("en-US", string.Format("{0} on {1}", gamemode, mapname)),
                new NVIDIA.Highlights.TranslationEntry("ru-RU", string.Format("{0} на {1}", gamemode, mapname))
            }
        });

        AllGroupsForThisSession.Add(LastGroupId);

        Debug.LogFormat("GeforceHighlightsManager.StartGroup {0}", LastGroupId);
    }

    public void EndGroup()
    {
        if (!Initialized)
        {
            Debug.LogFormat("GeforceHighlightsManager.EndGroup failed, Initialized == false");
            return;
        }

        // Sent with destroyHighlights set for whatever id LastGroupId holds; the id itself is left
        // unchanged.
        NVIDIA.Highlights.CloseGroup(new CloseGroupParams
        {
            id = LastGroupId,
            destroyHighlights = true
        });

        // With the counts cleared, GetCurrentHighlightAmount returns 0, so
        // RequestSummaryFromLastGroup skips until new clips are requested.
        LastGroupRecordings.Clear();

        Debug.LogFormat("GeforceHighlightsManager.EndGroup DONE for " + LastGroupId);
    }

    /// <summary>
    /// An id starts at 1 on its first clip and gains one for each repeat.
    /// </summary>
    private void AddLastGroupRecording(string highlightId)
    {
        if (LastGroupRecordings.ContainsKey(highlightId))
        {
            LastGroupRecordings[highlightId]++;
        }
        else
        {
            LastGroupRecordings.Add(highlightId, 1);
        }
    }

    /// <summary>
    /// Counts requests made through this class, not clips the SDK confirms; for example, two
    /// AIR_KILL and one SNIPER give 3.
    /// </summary>
    public int GetCurrentHighlightAmount()
    {
        if (!Initialized)
        {
            return 0;
        }

        if (LastGroupRecordings.Count == 0)
        {
            return 0;
        }

        int total = 0;
        foreach (var recording in LastGroupRecordings)
        {
            total += recording.Value;
        }

        return total;
    }

    /// <summary>
    /// Shows only the group LastGroupId names, which after EndGroup is still the group just closed.
    /// </summary>
    public void RequestSummaryFromLastGroup()
    {
        if (!Initialized)
        {
            Debug.Log("GeforceHighlightsManager.RequestSummaryFromLastGroup, not requesting, Initialized == false");
            return;
        }

        // Avoids opening an empty summary; right after EndGroup this check always returns early.
        if (GetCurrentHighlightAmount() == 0)
        {
            Debug.Log("GeforceHighlightsManager.RequestSummaryFromLastGroup, not requesting, because GetCurrentHighlightAmount() == 0");
            return;
        }

        NVIDIA.Highlights.OpenSummary(new GroupView[]
        {
            new GroupView
            {
                GroupId = LastGroupId,
                SignificanceFilter = HighlightSignificance.None,
                TagFilter = HighlightType.None
            }
        });

        Debug.LogFormat("GeforceHighlightsManager.RequestSummaryFromLastGroup DONE for group {0}", LastGroupId);
    }

    /// <summary>
    /// Unlike the last-group summary, this does not check for recorded clips, and it passes an
    /// empty array if no group was ever opened.
    /// </summary>
    public void RequestFullSummary()
    {
        if (!Initialized)
        {
            return;
        }

        // Capacity is preset to the group count; views are added one per group, in the order the
        // groups were opened.
        List<GroupView> groupViews = new List<GroupView>(AllGroupsForThisSession.Count);

        foreach (var groupId in AllGroupsForThisSession)
        {
            groupViews.Add(new GroupView()
            {
                GroupId = groupId,
                SignificanceFilter = HighlightSignificance.None,
                TagFilter = HighlightType.None
            });
        }

        NVIDIA.Highlights.OpenSummary(groupViews.ToArray());
    }

    /// <summary>
    /// EndGroup has to run while the flag is still true, since it returns early otherwise; the flag
    /// is then cleared so every guarded method stops before the SDK is released.
    /// </summary>
    private void ReleaseSDK()
    {
        if (!Initialized)
        {
            return;
        }

        if (LastGroupId != "")
        {
            EndGroup();
        }

        Initialized = false;
        NVIDIA.Highlights.ReleaseHighlightsSDK();
    }

    private void Update()
    {
        if (!Initialized)
        {
            return;
        }

        NVIDIA.Highlights.UpdateLog();
    }

    /// <summary>
    /// Saves the time before the call as a REQUEST clip. Callers pass a negative count of seconds:
    /// the default -30 gives startDelta -30000 ms and endDelta 0, so the clip covers the last 30
    /// seconds.
    /// </summary>
    public void RecordLastPeriod(int secondsBack = -30)
    {
        if (!Initialized)
        {
            return;
        }

        VideoHighlightParams videoParams = default(VideoHighlightParams);

        videoParams.groupId = LastGroupId;
        videoParams.highlightId = "REQUEST";
        videoParams.startDelta = (secondsBack) * 1000;
        videoParams.endDelta = 0;

        NVIDIA.Highlights.SetVideoHighlight(videoParams);
        AddLastGroupRecording(videoParams.highlightId);
    }

    /// <summary>
    /// Both offsets are seconds relative to the call, turned into milliseconds: AIR_KILL with -7
    /// and 3 gives startDelta -7000 and endDelta 3000, a 10-second clip. The count goes up right
    /// after the request, with no result checked.
    /// </summary>
    void RecordHighlight(string highlightId, int backSeconds, int forwardSeconds)
    {
        if (!Initialized)
        {
            return;
        }

        VideoHighlightParams videoParams = default(VideoHighlightParams);

        videoParams.groupId = LastGroupId;
        videoParams.highlightId = highlightId;
        videoParams.startDelta = (backSeconds) * 1000;
        videoParams.endDelta = (forwardSeconds) * 1000;

        NVIDIA.Highlights.SetVideoHighlight(videoParams);
        AddLastGroupRecording(videoParams.highlightId);
    }

    public void RecordAirKill()
    {
        // Air kills use a short window: 7 seconds before the call and 3 after.
        RecordHighlight("AIR_KILL", -7, 3);
    }

    public void RecordDoubleKill()
    {
        RecordHighlight("DOUBLE_AIR_KILL", -30, 2);
    }

    public void RecordMerciless()
    {
        // Longest window in this class: 60 seconds before the call and 2 after.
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
        // No forward time, so the clip ends at the moment of the call.
        RecordHighlight("AA_MISS", -12, 0);
    }

    public void RecordEggKill()
    {
        RecordHighlight("EGG_KILL", -8, 2);
    }

    public void RecordWhileDamagedKill()
    {
        RecordHighlight("ON_A_WING", -8, 2);
    }

    public void RecordATGMKillSerie()
    {
        // The series records (ATGM, door gunner, vehicle) look back 12 to 20 seconds and end at
        // the call.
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
        // Shortest window: 5 seconds before the call, nothing after.
        RecordHighlight("RPG_RPG", -5, 0);
    }
}
