/*
 * Keeps a static, per-combat record of what the local player does, from kills and captures to
 * sorties and rewards, and turns selected events into stat messages sent through PhotonStarter.
 * StartCombat resets the shared state at the start of a combat. AddEvent merges consecutive
 * duplicate entries into the display queue, passes each event to SaveEvent, and attaches crash
 * positions to the next TacticalSnapshot made by RecordHeloMovement. SaveEvent maps each event
 * type to an LS_ id, plus optional EventData or EventData2 values, and hands the table to
 * SendSave. Rewards and awards coming back are counted and shown by ReceiveReward and
 * ReceiveAward, which also advance promotion-award progress and the kill-series windows.
 */
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.HUD.Game;
using System.Collections;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using ServerCommon.DataClasses;
using AwardsManager = CombatHelicopters.WorldCommon.Managers.AwardsManager;
using System;
using ExitGames.Client.Photon;
using Beebyte.Obfuscator;
using JEM.Unity.Common;
using Steamworks;
using Hashtable = ExitGames.Client.Photon.Hashtable;

//---------------------------------------------------------------------------------------------------------------------
public static class CombatLog
{
    //-----------------------------------------------------------------------------------------------------------------
    private static LastMapDetails lastMapDetails;
    /// <summary>
    /// Built up by RecordHeloMovement, one snapshot per call. StartCombat clears it.
    /// </summary>
    private static List<TacticalSnapshot> tacticalHistory = new List<TacticalSnapshot>();
    /// <summary>
    /// Entries the player sees in the combat result. AddEvent merges some consecutive entries, so
    /// one entry can stand for several occurrences. IsUnread reports true while it holds anything.
    /// </summary>
    private static Queue<Event> events = new Queue<Event>();
    /// <summary>
    /// Distinct helicopter models from SortieStart events, in the order they were first seen.
    /// </summary>
    private static List<string> helimodels = new List<string>();
    /// <summary>
    /// Read by the parameterless Event constructor, so every event built after a SortieStart
    /// carries that sortie's model.
    /// </summary>
    private static string lastHelicopterModel = "";
    /// <summary>
    /// Promotion awards keyed by award id. StartCombat replaces the whole dictionary, and
    /// SaveReceivedReward checks each entry's criteria against incoming reward ids.
    /// </summary>
    private static Dictionary<int, AwardCriteria> promotedAwards = new Dictionary<int, AwardCriteria>();
    /// <summary>
    /// One counter per key of promotedAwards, all starting at 0. SaveReceivedReward never raises a
    /// counter past the award's PartialAmount, or past 1 when PartialAmount is not positive.
    /// </summary>
    private static Dictionary<int, int> promotedAwardsProgress = new Dictionary<int, int>();

    /// <summary>
    /// Both flags are copied from PlayerData in StartCombat and stay fixed until the next
    /// StartCombat.
    /// </summary>
    private static bool missionLog = false;
    private static bool historicLog = false;
    private static GameData.HistoricCampaign lastHistoricCampaign = null;

    //---------------------------------------------------------------------------------------------------------------------
    private static List<AwardCriteria> awards = new List<AwardCriteria>();
    /// <summary>
    /// Set by NewRankAcquired during a combat and reset to false in StartCombat.
    /// </summary>
    private static bool newRankAcquired = false;
    /// <summary>
    /// Crash events waiting for the next RecordHeloMovement call, which copies them into its
    /// snapshot and then empties this list.
    /// </summary>
    private static List<TacticalEvent> tacticalEventsForNextSnapshot = new List<TacticalEvent>();
    private static List<ReceivedSteamItem> receivedItems = new List<ReceivedSteamItem>();

    /// <summary>
    /// Running point total for the HUD. It is clamped at zero after every change, so a negative
    /// reward can never push it below 0.
    /// </summary>
    private static int CombatPointsEarned = 0;
    /// <summary>
    /// Sum of award and reward points. ReceiveReward clamps it at zero, but ReceiveAward adds to it
    /// without a clamp.
    /// </summary>
    private static int LatestReward = 0;
    /// <summary>
    /// Number of times each reward id has arrived this combat. GetReceivedReward reads it, and
    /// promotion progress compares it to criteria amounts.
    /// </summary>
    private static Dictionary<int, int> ReceivedRewards = new Dictionary<int, int>();
    /// <summary>
    /// Only negative reward points add up here. ReceiveReward issues a teamkill strike once the sum
    /// drops below -30, then resets it to 0.
    /// </summary>
    private static int NegativeReward = 0;

    /// <summary>
    /// Reward ids that still get a HUD message when they arrive with zero points. In local mode
    /// these ids are the only ones shown as positive.
    /// </summary>
    private static List<int> LocalPositiveRewards = new List<int>
    {
        1,2,3,4,5,9,LS_FRAG_RPG,LS_FRAG_MORTAR,LS_PAINTED_KILL,LS_FRAG_VEHICLE_BY_UNIT,LS_RESUPPLY_LZ,LS_RETURN_LOWHP,
        LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ, LS_FRAG_WITH_MORTAR, LS_FRAG_SOLDIER,LS_FRAG_HMG,LS_COOP_TASK_DONE //medal stuff shouldn't go here since server sents the awards as normal for 1 player
    };
    /// <summary>
    /// Reward ids shown as negative in local mode, where no points are attached.
    /// </summary>
    private static List<int> LocalNegativeRewards = new List<int>
    {
        LS_FRIENDLY_FIRE
    };

    //kill confirmed serie
    private static List<float> doorgunnerKillTimestamp = new List<float>();
    /// <summary>
    /// The three timestamp lists for doorgunner, vehicle and ATGM series are not reset by
    /// StartCombat or ClearSaves. Old entries only drop out as their time windows pass.
    /// </summary>
    private static List<float> vehicleKillTimestamp = new List<float>();


    /// <summary>
    /// LS_ values are event-type ids sent under StatKeys.EventType. DT_ values are sub-types sent
    /// under StatKeys.EventData; they repeat across families, so a DT_ value only has meaning next
    /// to its LS_ id.
    /// </summary>
    const int LS_CAPTURE = 1;
    const int LS_RECAPTURE = 2;
    //vehicle kills
    const int LS_FRAG_AA = 3;
    const int LS_FRAG_HEAVY = 4;
    const int LS_FRAG_LIGHT = 5;
    //helicopter kill stuff
    const int LS_SNIPED_BY_ATGM = 8;
    const int LS_FRAG_MANPAD = 9;
    const int LS_FRAG_RPG = 10;
    const int LS_FRAG_MORTAR = 11;

    //atgm
    const int LS_ATGM_4 = 12;
    const int LS_ATGM_8 = 13;

    //painted
    const int LS_PAINTED_KILL = 14;
    /// <summary>
    /// Sub-types sent with LS_PAINTED_KILL and LS_ENEMY_PAINTED.
    /// </summary>
    const int DT_PAINTED_VEHICLE = 1;
    const int DT_PAINTED_SOLDIER = 2;
    const int DT_PAINTED_POSITION = 3;
    const int DT_PAINTED_MORTAR = 4;

    //player death
    const int LS_FRAG_VEHICLE_BY_UNIT = 15;
    const int LS_KILLED_BY_UNIT = 16;
    const int LS_KILLED_BY_POSITION = 17;
    const int LS_KILLED_BY_HELICOPTER = 18;
    /// <summary>
    /// Sub-types sent with LS_KILLED_BY_HELICOPTER, chosen from ShotdownType.
    /// </summary>
    const int DT_FRAG_GUNS = 1;
    const int DT_FRAG_ROCKET = 2;
    const int DT_FRAG_MISSILE = 3;
    const int LS_FRAG_HELICOPTER = 19;

    const int LS_FRAG_HELICOPTER_LOW_HP = 20;
    const int LS_RESUPPLY_LZ = 21;
    const int LS_AVOIDED_MISSILE_SERIE = 22;
    const int LS_RETURN_LOWHP = 23;
    const int LS_KILLED_BY_DOORGUNNER = 24;
    const int LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ = 25;
    const int LS_HELI_FRAG_SERIE = 26;
    const int LS_FRAG_WITH_MORTAR = 27;
    const int LS_FRIENDLY_FIRE = 28;
    /// <summary>
    /// Sub-types sent with LS_FRIENDLY_FIRE, chosen by the kind of friendly unit that was hit.
    /// </summary>
    const int DT_FRIENDLY_AA = 1;
    const int DT_FRIENDLY_VEHICLE = 2;
    const int DT_FRIENDLY_SOLDIER = 3;
    const int DT_FRIENDLY_LANDER = 4;
    const int LS_FRAG_SOLDIER = 29;
    const int LS_FRAG_HMG = 30;
    const int LS_COOP_TASK_DONE = 31;
    const int DT_EASY = 0;
    const int DT_MEDIUM = 1;
    const int DT_HARD = 2;
    const int DT_VERY_HARD = 3;
    const int LS_SHOTDOWN_ASSIST = 32;
    /// <summary>
    /// The only public event id in this class.
    /// </summary>
    public const int LS_MORTAR_SUPPORT = 33;

    const int LS_ENEMY_PAINTED = 34;
    const int LS_ATGM_VEHICLE_KILL = 35;
    const int LS_DOORGUNNER_GROUND_KILL = 36;
    const int LS_SPECIAL_SOLDIER_KILL = 37;

    const int LS_FIELD_REPAIR_HELP = 38;

    //---------------------------------------------------------------------------------------------------------------------
    static bool atgmKillSerieAttempt = false;
    /// <summary>
    /// Count of launch-then-kill pairs in a row. It is reset to 0 by a repeated launch or by an
    /// ATGMDone while a launch is pending.
    /// </summary>
    static int atgmKillSerie = 0;
    /// <summary>
    /// Times of recent ATGM ground kills, kept inside a 20-second window by ProcessATGMKill.
    /// </summary>
    static List<float> atgmKillTimestamp = new List<float>();
    /// <summary>
    /// Length in seconds of the window used to count helicopter kills toward LS_HELI_FRAG_SERIE.
    /// </summary>
    static float freshKillCooldown = 61f; //1 minute 1 second
    /// <summary>
    /// Time.time of each recent enemy helicopter kill. Entries older than freshKillCooldown are
    /// dropped on every new kill.
    /// </summary>
    static List<float> freshHeliKills = new List<float>();

    //-----------------------------------------------------------------------------------------------------------------
    public static bool IsUnread() { return events.Count > 0; }

    //-----------------------------------------------------------------------------------------------------------------
    public static void StartCombat()
    {
        // Has to run before a combat's events arrive, because it needs IngameHUD.Ref.MapHUD and
        // PhotonLauncher.Instance to exist. It clears everything gathered during the previous
        // combat.
        newRankAcquired = false;
        tacticalHistory.Clear();
        tacticalEventsForNextSnapshot.Clear();
        // The map name and bounds are stored once here, so the tactical replay can draw positions
        // against the map that was loaded at the start.
        lastMapDetails = new LastMapDetails
        {
            MapBounds = IngameHUD.Ref.MapHUD.GetMapBounds(),
            Mapname = PhotonLauncher.Instance.LoadedMapName
        };

        events.Clear();
        helimodels.Clear();
        awards.Clear();
        receivedItems.Clear();

        // These totals start at zero each combat. Without this reset, a previous combat's negative
        // total could set off a teamkill strike early.
        NegativeReward = 0;
        LatestReward = 0;
        CombatPointsEarned = 0;
        ReceivedRewards.Clear();

        historicLog = PlayerData.IsHistoric;
        missionLog = PlayerData.IsMission;
        if(historicLog)
        {
            // The campaign is captured only for historic games. In other modes the old value
            // stays, but GetLastHistoricCampaign returns null whenever historicLog is false.
            lastHistoricCampaign = PlayerData.HistoricSettings.campaign;
        }

        //Prepare awards progress
        promotedAwards = GameData.GetPromotionAwardsWithCriteria();
        promotedAwardsProgress.Clear();
        if (promotedAwards.Count > 0)
        {
            foreach (KeyValuePair<int, AwardCriteria> actual in promotedAwards)
            {
                promotedAwardsProgress.Add(actual.Key, 0);
            }
        }

        // Resets the helicopter-kill and ATGM series state.
        ClearSaves();
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static bool IsLogFromHistoric()
    {
        return historicLog;
    }

    public static bool IsLogFromMission()
    {
        return missionLog;
    }


    public static GameData.HistoricCampaign GetLastHistoricCampaign()
    {
        // Returns null outside historic games, even if an earlier combat stored a campaign.
        if(historicLog)
        {
            return lastHistoricCampaign;
        }
        else
        {
            return null;
        }
    }


    //-----------------------------------------------------------------------------------------------------------------
    public static Queue<Event> GetLatestCombatResult() { return events; }

    //-----------------------------------------------------------------------------------------------------------------
    public static List<TacticalSnapshot> GetTacticalHistory() { return tacticalHistory; }

    //-----------------------------------------------------------------------------------------------------------------
    public static LastMapDetails GetLatestMapBounds() { return lastMapDetails; }

    //-----------------------------------------------------------------------------------------------------------------
    public static int GetReceivedReward(int eventId)
    {
        // TryGetValue leaves amount at 0 when the id is missing, so a reward never received reads
        // as 0.
        int amount = 0;
        ReceivedRewards.TryGetValue(eventId, out amount);
        return amount;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static int GetLatestPointsEarned() { return LatestReward; }

    //-----------------------------------------------------------------------------------------------------------------
    public static List<int> GetLatestCombatMedals()
    {
        // Medals are told apart from stripes only by the Type string, "medal" here and "ribbon"
        // below. Awards of any other type show up in neither list.
        return awards.FindAll(a => a.Type == "medal").ConvertAll(a => a.AwardId);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static List<int> GetLatestCombatStripes()
    {
        return awards.FindAll(a => a.Type == "ribbon").ConvertAll(a => a.AwardId);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static bool IsAwardEarnedInCombat(int awardId)
    {
        // Also true for lower stages that a later stage has since replaced, as long as they are
        // still in the list.
        return awards.Exists(a => a.AwardId == awardId);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static List<string> GetHeliModelsUsedSoFar() { return helimodels; }

    //-----------------------------------------------------------------------------------------------------------------
    public static bool IsNewRankAcquired() { return newRankAcquired; }

    //-----------------------------------------------------------------------------------------------------------------
    public static void NewRankAcquired() { newRankAcquired = true; }

    //-----------------------------------------------------------------------------------------------------------------
    public static void RecordHeloMovement(Vector3 pos, float dir)
    {
        // Left null when no crash is pending, so consumers of TacticalSnapshot.events must handle
        // null and not just an empty list.
        List<TacticalEvent> events = null;
        if (tacticalEventsForNextSnapshot.Count > 0)
        {
            // A copy is made because the pending list is cleared below. Otherwise this snapshot
            // would share a list that the next calls empty and refill.
            events = new List<TacticalEvent>(tacticalEventsForNextSnapshot);
        }

        tacticalHistory.Add(new TacticalSnapshot
        {
            movement = new HeloMovement
            {
                position = pos,
                direction = dir
            },
            events = events
        });
        // Each pending event goes into exactly one snapshot, the first one recorded after the
        // event.
        tacticalEventsForNextSnapshot.Clear();
    }

    //-----------------------------------------------------------------------------------------------------------------
    static void ProcessEventForTacticalHistory(Event ev)
    {
        // Only Crash events get a position. It is read from the current local helicopter at the
        // moment the event is logged, so that helicopter must still be available then.
        if (ev is Crash) tacticalEventsForNextSnapshot.Add(new TacticalEvent { what = ev, where = PhotonLauncher.Instance.CurrentLocalHelicopter.GetCenterPosition() });
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void SteamItemsReceived(Hashtable itemInfo)
    {
        // Each key is taken as the item definition and each value as the item id. Both are cast to
        // string, so non-string entries would throw InvalidCastException.
        foreach (DictionaryEntry kv in itemInfo)
        {
            receivedItems.Add(new ReceivedSteamItem((string)kv.Key, (string)kv.Value));
            Debug.Log("CombatLog: Received Steam item " + (string)kv.Key + " with id " + (string)kv.Value);
        }
        // Runs after every call, even when the table is empty.
        JEMSingletonBehaviour<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.LOOT);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static bool AnySteamItemsReceived()
    {
        return receivedItems.Count > 0;
    }

    public static List<ReceivedSteamItem> GetSteamItems()
    {
        return receivedItems;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void ReceiveAward(int[] awardAndPoints)
    {
        // Expects exactly two ints, the award id then its points. Anything else is ignored, with
        // no points added and no message shown.
        if (awardAndPoints == null || awardAndPoints.Length != 2) return;
        int award = awardAndPoints[0];
        int points = awardAndPoints[1];
        AwardCriteria newAward = GameData.GetAward(award);

        // Not clamped, unlike ReceiveReward, so a negative award can leave LatestReward below zero
        // until a later ReceiveReward clamps it.
        LatestReward += points;

        awards.Add(newAward);
        // The new award is added first, then every entry whose Name equals the new award's
        // PreviousStage is removed. So only the highest stage reached stays listed.
        awards.RemoveAll((AwardCriteria a) => newAward.PreviousStage == a.Name); //avoid having two awards (gold and platinum, for example) of the same kind

        // The last argument marks the message as positive only when points are above zero.
        // Zero-point awards are still announced.
        IngameHUD.Ref.Frags.AddAwardReceivedMessage(points, newAward.Name, points > 0);

        if (points != 0)
        {
            // Example: a total of 10 followed by an award worth -25 gives -15, which is clamped to
            // 0 before the HUD update.
            CombatPointsEarned += points;
            if (CombatPointsEarned < 0)
            {
                CombatPointsEarned = 0;
            }

            EarnedPointsHUD.UpdateAmountGlobal(CombatPointsEarned);
        }

        // Check if new award triggers achievements
        JEMSingletonBehaviour<AchievementsManager>.Instance.AwardReceived(award);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void ReceiveReward(int[] rewardAndPoints)
    {
        if (rewardAndPoints == null || rewardAndPoints.Length != 2) return;
        int reward = rewardAndPoints[0];
        int points = rewardAndPoints[1];

        // Counting and promotion progress happen first and do not depend on points, so zero-point
        // and negative rewards still count toward award criteria.
        SaveReceivedReward(reward, points);

        LatestReward += points;
        // Example: LatestReward 5 plus -12 gives -7, which is stored as 0.
        if (LatestReward < 0)
        {
            LatestReward = 0;
        }
        if (points == 0)
        {
            // A zero-point reward is only shown when it is in LocalPositiveRewards. All other
            // zero-point rewards stay silent.
            if (LocalPositiveRewards.Contains(reward))
            {
                IngameHUD.Ref.Frags.AddRewardReceivedMessage(points, reward, false);
            }
        }
        else if (points > 0)
        {
            IngameHUD.Ref.Frags.AddRewardReceivedMessage(points, reward, true);
        }
        else if (points < 0)
        {
            IngameHUD.Ref.Frags.AddNegativeRewardReceivedMessage(points, reward, true);
            // Only negative rewards feed the teamkill counter. Positive points never offset it.
            NegativeReward += points;
        }

        if (points != 0)
        {
            CombatPointsEarned += points;
            if (CombatPointsEarned < 0)
            {
                CombatPointsEarned = 0;
            }
            EarnedPointsHUD.UpdateAmountGlobal(CombatPointsEarned);
        }

        // Strictly below -30. For example, -20 then -15 gives -35 and sets off one strike, while
        // reaching exactly -30 does not. The counter then restarts from 0.
        if (NegativeReward < -30)
        {
            PhotonStarter.Ref.StrikeTeamkill(Battlefield.ActorId());
            NegativeReward = 0;
        }

        // Check if reward triggers achievements
        JEMSingletonBehaviour<AchievementsManager>.Instance.EventReceived(reward, false);
    }

    //-----------------------------------------------------------------------------------------------------------------
    private static void SaveReceivedReward(int eventId, int points)
    {
        //Save num of times given
        if (ReceivedRewards.ContainsKey(eventId))
        {
            // Counts every arrival of this reward id, including those worth zero or negative
            // points.
            ReceivedRewards[eventId]++;
        }
        else
        {
            ReceivedRewards.Add(eventId, 1);
        }


        //Update progress of promotions
        if (promotedAwards.Count > 0)
        {
            // Only promoted awards whose Criteria list includes this event id are affected. Find
            // returns the first matching criterion.
            foreach (KeyValuePair<int, AwardCriteria> actual in promotedAwards)
            {
                int id = actual.Key;
                AwardCriteria award = actual.Value;
                StatEventAmount criteria = award.Criteria.Find(cr => cr.Event == eventId);

                if (criteria != null)
                {
                    int progress = promotedAwardsProgress[id];
                    // PartialAmount of zero or less is treated as 1, so such an award moves at
                    // most one step.
                    int amountNeeded = award.PartialAmount > 0 ? award.PartialAmount : 1;

                    // Progress moves only when the count equals criteria.Amount exactly, so each
                    // criterion counts once. With Amount 3, the third arrival adds a step and the
                    // fourth and later add none.
                    if (progress < amountNeeded && criteria.Amount == ReceivedRewards[eventId])
                    {
                        promotedAwardsProgress[id]++;

                        //Count progress first
                        int currentNum = promotedAwardsProgress[id];
                        int maxNum = amountNeeded;

                        //Count required awards amount, if any
                        if (award.RequiredAwards != null && award.RequiredAwards.Count > 0)
                        {
                            // Each required award adds one slot to the total. For example,
                            // PartialAmount 2 plus two required awards gives a maximum of 4.
                            maxNum += award.RequiredAwards.Count;
                            foreach (AwardAmount needed in award.RequiredAwards)
                            {
                                // Awards already owned are counted together with one extra if the
                                // award was earned this combat. A requirement counts as met once
                                // that sum reaches needed.Amount.
                                int earnedAmount = JEMSingletonBehaviour<AwardsManager>.Instance.GetOwnAwardAmount(needed.AwardId);
                                if (IsAwardEarnedInCombat(needed.AwardId))
                                {
                                    earnedAmount++;
                                }
                                if (earnedAmount >= needed.Amount)
                                {
                                    currentNum++;
                                }
                            }
                        }
                        // Shown only on the step that moved progress, never on later repeats of
                        // the same event.
                        IngameHUD.Ref.Frags.AddPartialProgressMessage(award.Name, eventId, currentNum, maxNum);
                    }
                }
            }
        }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void ReceiveRewardLocalMode(Hashtable details)
    {
        // The table must hold a boxed int under StatKeys.EventType. SendSave checks that the key
        // exists, and the cast needs the value to be an int.
        int reward = (int)details[StatKeys.EventType];
        if (LocalPositiveRewards.Contains(reward))
        {
            // Local mode attaches no points, so messages always pass 0. Ids in neither list
            // produce no message.
            IngameHUD.Ref.Frags.AddRewardReceivedMessage(0, reward, false);
        }
        else if (LocalNegativeRewards.Contains(reward))
        {
            IngameHUD.Ref.Frags.AddNegativeRewardReceivedMessage(0, reward, false);
        }

        // Check if reward triggers achievements
        JEMSingletonBehaviour<AchievementsManager>.Instance.EventReceived(reward, true);
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void AddEvent(Event ev)
    {
        //avoid combining points into one
        if (ev is PointsReceived)
        {
            var received = ev as PointsReceived;
            // The queue is only indexed by position after copying it to an array; an empty log
            // has no last event to combine with, so the new event is recorded normally.
            if (events.Count > 0 && events.ToArray()[events.Count - 1] is PointsReceived)
            {
                var last = events.ToArray()[events.Count - 1] as PointsReceived;
                last.amount += received.amount;
                return;
            }
        }

        //avoid combine events
        if (ev is ResupplyAtBase)
        {
            // Same indexing as above, done only when the log already holds an event.
            if (events.Count > 0 && events.ToArray()[events.Count - 1] is ResupplyAtBase)
                return; //skip this
        }

        // Called before the merging below, so every Crash is placed on the map even if its display
        // entry gets merged.
        ProcessEventForTacticalHistory(ev);

        //save combined events, like satellite and sam kills (get score and next kill closelly)
        SaveEvent(ev);

        //check for combined soldier kills, as they add up with several LZs
        if (ev is SoldierDeployed)
        {
            var deployed = ev as SoldierDeployed;
            var loggedEvents = events.ToArray();
            int size = loggedEvents.Length;
            if (size > 0)
            {
                var lastEvent = loggedEvents[size - 1] as SoldierDeployed;
                if (lastEvent != null && lastEvent.type == deployed.type) //is necesary to check the type with same soldier supply
                {
                    lastEvent.amount++; //add only one point, don't register a new event on event log
                    return;
                }
            }
        }
        else if (ev is Frag)
        {
            //check generic combines after
            if (events.Count > 0 && events.ToArray()[events.Count - 1].GetType() == ev.GetType()) //if the last event in log is the same event, just add + 1 to same event
            {
                var frag = events.ToArray()[events.Count - 1] as Frag; //all common fraggable units have same Frag class structure
                frag.amount++; //add only one point
                return;
            }
        }

        //save normal events
        if (!(ev is SilentEvent))
            events.Enqueue(ev);

        //log some events
        if (ev is SortieStart)
        {
            // Sets the model that later default-constructed events take. The model is added to
            // helimodels only on its first sortie.
            lastHelicopterModel = (ev as Event).heli;
            if (!helimodels.Contains(lastHelicopterModel))
            {
                helimodels.Add(lastHelicopterModel);
            }
            return;
        }
        else if (ev is Shotdown || ev is Crash)
        {
            // A shotdown or crash closes the sortie through a recursive AddEvent. The 0 health
            // fails SaveEvent's low-HP check, and since SortieEnd is neither of these types the
            // recursion stops after one level.
            AddEvent(new SortieEnd(0.0f));
            return;
        }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public static void PossibleRecapture(float lastTimeLost)
    {
        // Both times are Time.time seconds. Example: lost at 100 and captured again at 125 gives
        // 25, under 30, so a Recapture is logged. At 130 or later nothing is logged.
        if (Time.time - lastTimeLost < 30)
        {
            AddEvent(new Recapture());
        }
    }

    public static int GetATGMKillSerie()
    {
        return atgmKillSerie;
    }

    private static bool ProcessDoorgunnerKill()
    {
        // Five doorgunner kills within 12 seconds make a series. For example, kills at 0, 3, 6, 9
        // and 11 set it off on the fifth, and the list is then cleared so the next series starts
        // from zero.
        doorgunnerKillTimestamp.Add(Time.time);
        doorgunnerKillTimestamp.RemoveAll(t => t < Time.time - 12.0f);
        if (doorgunnerKillTimestamp.Count >= 5)
        {
            doorgunnerKillTimestamp.Clear();
            JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RecordDoorgunnerKillSerie();
            return true;
        }
        return false;
    }

    private static bool ProcessVehicleKill()
    {
        // Same rule as the doorgunner series, but with a 10-second window.
        vehicleKillTimestamp.Add(Time.time);
        vehicleKillTimestamp.RemoveAll(t => t < Time.time - 10.0f);
        if (vehicleKillTimestamp.Count >= 5)
        {
            vehicleKillTimestamp.Clear();
            JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RecordVehicleKillSerie();
            return true;
        }
        return false;
    }

    private static bool ProcessATGMKill()
    {
        // Old entries are pruned before the new time is added. Four kills within 20 seconds set
        // off a series and clear the list.
        atgmKillTimestamp.RemoveAll(t => t < Time.time - 20.0f);
        atgmKillTimestamp.Add(Time.time);
        if (atgmKillTimestamp.Count >= 4)
        {
            atgmKillTimestamp.Clear();
            JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RecordATGMKillSerie();
            return true;
        }
        return false;
    }


    //-----------------------------------------------------------------------------------------------------------------
    static void ClearSaves()
    {
        // Resets only the helicopter-kill series and the ATGM launch series. The other timestamp
        // lists are not touched here.
        freshHeliKills.Clear();
        atgmKillSerieAttempt = false;
        atgmKillSerie = 0;
    }

    //-----------------------------------------------------------------------------------------------------------------
    static void SaveEvent(Event combatEvent) //won't work for Ref Point re-counquers
    {
        // Turns one event into zero or more stat messages. Event types without a case, and cases
        // whose team or killer checks fail, send nothing.
        if (combatEvent == null) return;

        Hashtable sendInfo;

        #region switch statements
        // C# type patterns are tried in order and the first match wins. Each case here matches a
        // separate concrete type, and its branches send the stats for it.
        switch (combatEvent)
        {
            //Used in server at the Awards section
            //Each event has it own id from StatLog StatType, so isn't necesary to send again the event type, since the server can recognise which event was, based on the Hashtable key value 0 (id)

            case Capture _:
                sendInfo = new Hashtable();
                sendInfo.Add(StatKeys.EventType, LS_CAPTURE);
                //I'm sending the num of enemy lz on battlefield for stats saving, CombatStatistics is also used for in game stats on achievements
                int lzsleft = 0;
                // Maps the CombatStatistics record count to a band: 1 gives 1, 0 or 2–4 gives 2,
                // 5–6 gives 3, 7–8 gives 4, and more than 8 gives 5. A count of 0 lands in the
                // second branch.
                if (CombatStatistics.CombatRecords.Count == 1)
                {
                    lzsleft = 1;
                }
                else if (CombatStatistics.CombatRecords.Count <= 4)
                {
                    lzsleft = 2;
                }
                else if (CombatStatistics.CombatRecords.Count <= 6)
                {
                    lzsleft = 3;
                }
                else if (CombatStatistics.CombatRecords.Count <= 8)
                {
                    lzsleft = 4;
                }
                else if (CombatStatistics.CombatRecords.Count > 8)
                {
                    lzsleft = 5;
                }
                sendInfo.Add(StatKeys.EventData, lzsleft);
                SendSave(sendInfo);
                break;

            case Recapture _:
                //ev goal is currently done already by capture, used for caller
                sendInfo = new Hashtable();
                sendInfo.Add(StatKeys.EventType, LS_RECAPTURE);
                SendSave(sendInfo);
                break;


            //Handle Vehicle kills [4 - 7]
            case FragAA fragAA:
                // Team checks cover only the enemy and own team. A frag whose team is neither
                // sends nothing.
                if (fragAA.team == PlayerData.CurrentEnemyTeam)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRAG_AA);
                    SendSave(sendInfo);

                    // A doorgunner kill sends an extra stat and also counts toward the 12-second
                    // doorgunner series.
                    if (fragAA.byDoorgunner)
                    {
                        SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
                        ProcessDoorgunnerKill();
                    }
                    // The break skips the radio chatter below, which only plays for kills on
                    // painted targets.
                    if (!fragAA.wasPainted)
                    {
                        break;
                    }
                    JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
                }
                else if (fragAA.team == PlayerData.CurrentTeam)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRIENDLY_FIRE);
                    sendInfo.Add(StatKeys.EventData, DT_FRIENDLY_AA);
                    SendSave(sendInfo);
                }
                break;

            case FragMortar fragMortar:
                if (fragMortar.team == PlayerData.CurrentEnemyTeam)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRAG_MORTAR);
                    SendSave(sendInfo);
                    // A mortar kill also counts as a special soldier kill.
                    SendSimpleSave(LS_SPECIAL_SOLDIER_KILL);
                    if (fragMortar.byDoorgunner)
                    {
                        SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
                        ProcessDoorgunnerKill();
                    }
                }
                else if (fragMortar.team == PlayerData.CurrentTeam)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRIENDLY_FIRE);
                    sendInfo.Add(StatKeys.EventData, DT_FRIENDLY_SOLDIER);
                    SendSave(sendInfo);
                }
                break;

            case FragVehicle fragVehicle:
                if (fragVehicle.team == PlayerData.CurrentEnemyTeam)
                {
                    sendInfo = new Hashtable();
                    // A vehicle killed by an RPG unit (byDeployedUnitType 2) is reported as a
                    // unit-made kill, not as heavy or light. The vehicle series and painted
                    // chatter below also skip it.
                    if(fragVehicle.ByRPG)
                    {
                        sendInfo.Add(StatKeys.EventType, LS_FRAG_VEHICLE_BY_UNIT);
                    }
                    else
                    {
                        // The size split uses maximum health: 200 or more counts as heavy and 199
                        // as light.
                        if (fragVehicle.vehicleMaxHealth >= 200)
                        {
                            sendInfo.Add(StatKeys.EventType, LS_FRAG_HEAVY); //if has RPG and byRPG is set, don't do it here
                        }
                        else
                        {
                            sendInfo.Add(StatKeys.EventType, LS_FRAG_LIGHT);
                        }
                    }
                    SendSave(sendInfo);
                    if (!fragVehicle.ByRPG && fragVehicle.wasPainted)
                    {
                        JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
                    }
                    if (fragVehicle.byDoorgunner)
                    {
                        SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
                        ProcessDoorgunnerKill();
                    }
                    // A kill flagged nearEnemyLZ sends the LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ stat
                    // as it stands.
                    if (fragVehicle.nearEnemyLZ)
                    {
                        SendSimpleSave(LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ);
                    }
                    if (!fragVehicle.ByRPG)
                    {
                        ProcessVehicleKill();
                    }
                    break;
                }
                else if (fragVehicle.team == PlayerData.CurrentTeam)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRIENDLY_FIRE);
                    // A friendly vehicle with more than 500 maximum health is reported as a
                    // lander, so exactly 500 still counts as a vehicle.
                    if (fragVehicle.vehicleMaxHealth > 500)
                    {
                        sendInfo.Add(StatKeys.EventData, DT_FRIENDLY_LANDER);
                    }
                    else
                    {
                        sendInfo.Add(StatKeys.EventData, DT_FRIENDLY_VEHICLE);
                    }

                    SendSave(sendInfo);
                    break;
                }
                break;

            case SnipedByATGM atgmSnipe:
                // Returns straight away when the killer is friendly, so nothing is sent. Otherwise
                // the killer id goes in EventData2.
                if (PhotonStarter.Ref.IsFriendly(atgmSnipe.killerId)) return;
                sendInfo = new Hashtable();
                sendInfo.Add(StatKeys.EventType, LS_SNIPED_BY_ATGM);
                sendInfo.Add(StatKeys.EventData2, atgmSnipe.killerId);
                SendSave(sendInfo);
                break;

            case FragSoldier fragSoldier:
                if (fragSoldier.team == PlayerData.CurrentEnemyTeam)
                {
                    bool isNotable = false;
                    sendInfo = new Hashtable();
                    // Soldier types 1, 2 and 5 are notable and also send LS_SPECIAL_SOLDIER_KILL.
                    // Every other type is sent as a plain soldier frag.
                    if (fragSoldier.soldierType == 1)
                    {
                        sendInfo.Add(StatKeys.EventType, LS_FRAG_MANPAD);
                        isNotable = true;
                    }
                    else if (fragSoldier.soldierType == 2)
                    {
                        sendInfo.Add(StatKeys.EventType, LS_FRAG_RPG);
                        isNotable = true;
                    }
                    else if(fragSoldier.soldierType == 5)
                    {
                        sendInfo.Add(StatKeys.EventType, LS_FRAG_HMG);
                        isNotable = true;
                    }
                    else
                    {
                        sendInfo.Add(StatKeys.EventType, LS_FRAG_SOLDIER);
                    }
                    SendSave(sendInfo);
                    if (isNotable)
                    {
                        SendSimpleSave(LS_SPECIAL_SOLDIER_KILL);
                    }
                    if (fragSoldier.byDoorgunner)
                    {
                        SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
                        ProcessDoorgunnerKill();
                    }
                    if (!fragSoldier.wasPainted)
                    {
                        break;
                    }
                    JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
                }
                else if (fragSoldier.team == PlayerData.CurrentTeam && !fragSoldier.shotFromGround)
                {
                    sendInfo = new Hashtable();
                    sendInfo.Add(StatKeys.EventType, LS_FRIENDLY_FIRE);
                    sendInfo.Add(StatKeys.EventData, DT_FRIENDLY_SOLDIER);
                    SendSave(sendInfo);
                }
                break;

            case ATGMLaunch _:
                // A second launch while one is still pending resets the series to 0 and leaves the
                // attempt open for the new launch.
                if (atgmKillSerieAttempt)
                {
                    atgmKillSerie = 0;
                }
                else
                {
                    atgmKillSerieAttempt = true;
                }
                break;

            case ATGMDone _:
                // A launch that ends without a kill resets the series. With no launch pending,
                // ATGMDone does nothing.
                if (atgmKillSerieAttempt)
                {
                    atgmKillSerieAttempt = false;
                    atgmKillSerie = 0;
                }
                break;

            //Can't be recicled for the other attacks as this has a "wouldn't kill" and "did more damage than needed"
            case ATGMGroundKill atgmHit:
                // Kills on own-team vehicles are ignored. vehicleTeam is an int, so the team enum
                // is cast for the comparison.
                if (atgmHit.vehicleTeam == (int)PlayerData.CurrentTeam) break;
                if (atgmKillSerieAttempt)
                {
                    // Only a kill following a pending launch adds to the series, and each launch
                    // can count once. The stat goes out at exactly 4 and exactly 8, so 12 sends
                    // nothing extra.
                    atgmKillSerie++;
                    atgmKillSerieAttempt = false;

                    if (atgmKillSerie == 4)
                    {
                        SendSimpleSave(LS_ATGM_4);
                    }
                    else if (atgmKillSerie == 8)
                    {
                        SendSimpleSave(LS_ATGM_8);
                    }
                }
                // These two run for every non-own-team ATGM kill, even without a pending launch,
                // so the 20-second series and the kill stat do not depend on the launch series.
                ProcessATGMKill();
                SendSimpleSave(LS_ATGM_VEHICLE_KILL);
                break;

            //Painted stuff
            case PaintedKill _:
                sendInfo = SetupSimpleSave(LS_PAINTED_KILL);
                // The sub-type decides EventData. A plain PaintedKill that is none of the three
                // subclasses sends nothing.
                if (combatEvent is PaintedSoldierKill)
                {
                    sendInfo.Add(StatKeys.EventData, DT_PAINTED_SOLDIER);
                }
                else if (combatEvent is PaintedVehicleKill)
                {
                    sendInfo.Add(StatKeys.EventData, DT_PAINTED_VEHICLE);
                }
                else if (combatEvent is PaintedPositionKill)
                {
                    sendInfo.Add(StatKeys.EventData, DT_PAINTED_POSITION);
                }
                else
                {
                    break;
                }
                
                SendSave(sendInfo);
                break;

            //Losses
            case KilledByEvent killedByEvent:
                // Every branch that does not return adds an EventType. The killer id is then added
                // and the table sent after the inner switch.
                sendInfo = new Hashtable();
                switch (killedByEvent)
                {
                    case Shotdown shotdownEvent:
                        // A shotdown by a teammate, or one marked NonEssential, sends nothing.
                        if (PhotonStarter.Ref.IsInOurTeam(killedByEvent.killerId))
                        {
                            return;
                        }
                        if (shotdownEvent.killType == ShotdownType.NonEssential)
                        {
                            return;
                        }
                        sendInfo.Add(StatKeys.EventType, LS_KILLED_BY_HELICOPTER);
                        // The ShotdownType values other than NonEssential each map to one DT_FRAG_
                        // sub-type.
                        switch (shotdownEvent.killType)
                        {
                            case ShotdownType.Guns:
                                sendInfo.Add(StatKeys.EventData, DT_FRAG_GUNS);
                                break;
                            
                            case ShotdownType.Rocket:
                                sendInfo.Add(StatKeys.EventData, DT_FRAG_ROCKET);
                                break;
                            case ShotdownType.MissileOrAtgm:
                                sendInfo.Add(StatKeys.EventData, DT_FRAG_MISSILE);
                                break;
                        }
                        break;

                    case ShotdownAssist _:
                        if (PhotonStarter.Ref.IsInOurTeam(killedByEvent.killerId))
                        {
                            return;
                        }
                        sendInfo.Add(StatKeys.EventType, LS_SHOTDOWN_ASSIST);
                        break;

                    case FraggedByAA _:
                        // AA, MANPAD and RPG deaths are sent with no team check on the killer.
                        sendInfo.Add(StatKeys.EventType, LS_KILLED_BY_POSITION);
                        break;

                    case FraggedByManpad _:
                    case FraggedByRPG _:
                        sendInfo.Add(StatKeys.EventType, LS_KILLED_BY_UNIT);
                        break;

                    case FraggedByDoorgunner doorgunnerFrag:
                        if(PhotonStarter.Ref.IsInOurTeam(doorgunnerFrag.killerId))
                        {
                            return;
                        }
                        sendInfo.Add(StatKeys.EventType, LS_KILLED_BY_DOORGUNNER);
                        break;

                    default:
                        // An unrecognised KilledByEvent subtype is logged as an error and sends
                        // nothing.
                        Debug.LogError("CombatLog Unknown KilledByEvent");
                        return;
                }

                sendInfo.Add(StatKeys.EventData2, killedByEvent.killerId);
                SendSave(sendInfo);
                break;

            //Helicopter kills
            case FragHelicopter fragHelicopter:
                // Only enemy helicopters count. Friendly or other-team helicopter kills send no
                // stat and do not touch the series.
                if (fragHelicopter.team != PlayerData.CurrentEnemyTeam) break;
                SendSimpleSave(LS_FRAG_HELICOPTER);
                // The low-HP bonus covers 0 to 5 percent inclusive. For example, 5 qualifies and
                // 5.1 does not.
                if (fragHelicopter.HealthPercent >= 0 && fragHelicopter.HealthPercent <= 5)
                {
                    SendSimpleSave(LS_FRAG_HELICOPTER_LOW_HP);
                }
                // Achievement stuff
                JEMSingletonBehaviour<AchievementsManager>.Instance.HelicopterFraged(fragHelicopter.heli, fragHelicopter.model,
                    fragHelicopter.shotComeFromGround, fragHelicopter.doorgunnerDidIt, fragHelicopter.HealthPercent);

                //heli kill serie
                freshHeliKills.Add(Time.time);
                // Kills older than 61 seconds are dropped. Five kills inside that window send one
                // series stat and clear the list, so a sixth kill starts a new count.
                freshHeliKills.RemoveAll(t => Time.time > t + freshKillCooldown);

                if (freshHeliKills.Count >= 5)
                {
                    SendSimpleSave(LS_HELI_FRAG_SERIE);
                    freshHeliKills.Clear();
                }
                break;

            //Support
            case MortarFragSupply mortarFragSupply:
                sendInfo = SetupSimpleSave(LS_MORTAR_SUPPORT);
                // The supplier id travels in EventData2.
                sendInfo.Add(StatKeys.EventData2, mortarFragSupply.supplier);
                SendSave(sendInfo);
                break;

            case Resupply _:
                SendSimpleSave(LS_RESUPPLY_LZ);
                break;

            case AvoidedMissile _:
                SendSimpleSave(LS_AVOIDED_MISSILE_SERIE);
                break;

            case SortieEnd sortieEnd:
                // SortieEnd from a shotdown or crash carries 0, so only a sortie ended with 1–20
                // health sends the low-HP return stat.
                if (sortieEnd.healthLeft > 0 && sortieEnd.healthLeft <= 20) //heli is still alive, this means was RTB on a low hp
                {
                    SendSimpleSave(LS_RETURN_LOWHP);
                }
                break;

            case CooperativeTaskDone _:
                sendInfo = SetupSimpleSave(LS_COOP_TASK_DONE);
                // Mathf.Max keeps any Difficulty of 1 or lower at 0.
                sendInfo.Add(StatKeys.EventData, Mathf.Max(0, PlayerData.SandboxSettings.Difficulty - 1)); //so normal is 0, hard is 1, very hard is 2
                SendSave(sendInfo);
                break;

            case PaintedUnit paintedUnit:
                // LS_ENEMY_PAINTED is sent for every painted unit. Only enemy-team units also get
                // an EventData sub-type.
                sendInfo = SetupSimpleSave(LS_ENEMY_PAINTED);
                if (paintedUnit.unitTeam == (int)PlayerData.CurrentEnemyTeam)
                {
                    if (paintedUnit is PaintedMortar)
                    {
                        sendInfo.Add(StatKeys.EventData, DT_PAINTED_MORTAR);
                    }
                    else if (paintedUnit is PaintedVehicle)
                    {
                        sendInfo.Add(StatKeys.EventData, DT_PAINTED_VEHICLE);
                    }
                    else if(paintedUnit is PaintedSoldier)
                    {
                        sendInfo.Add(StatKeys.EventData, DT_PAINTED_SOLDIER);
                    }
                    else if (paintedUnit is PaintedPosition)
                    {
                        sendInfo.Add(StatKeys.EventData, DT_PAINTED_POSITION);
                    }
                }
                SendSave(sendInfo);
                break;

            case FieldRepairDone repair:
                // A helperId of 0 means no helper, and no stat is sent.
                if (repair.helperId != 0)
                {
                    sendInfo = SetupSimpleSave(LS_FIELD_REPAIR_HELP);
                    sendInfo.Add(StatKeys.EventData2, repair.helperId);
                    SendSave(sendInfo);
                }
                break;

            default:
                break;
        }
        //end of switch statement
        #endregion
    }

    //-----------------------------------------------------------------------------------------------------------------
    private static Hashtable SetupSimpleSave(int eventType)
    {
        // Builds a table that holds only the event type. Callers can add EventData or EventData2
        // before passing it to SendSave.
        Debug.Log("SimpleLogSetup for ev=" + eventType);

        var sendInfo = new Hashtable();
        sendInfo.Add(StatKeys.EventType, eventType);
        return sendInfo;
    }

    //-----------------------------------------------------------------------------------------------------------------
    private static void SendSimpleSave(int eventType)
    {
        // Shorthand for stats that need nothing beyond their event id.
        SendSave(SetupSimpleSave(eventType));
    }

    //-----------------------------------------------------------------------------------------------------------------
    private static void SendSave(Hashtable data)
    {
        // A table without an event type is dropped with an error log, so it reaches neither the
        // stats channel nor the local HUD.
        if (!data.ContainsKey(StatKeys.EventType))
        {
            Debug.LogError("CombatLog: Unknown combat event or event without id specified! amount of properties: " + data.Count);
            return;
        }

        // Every valid stat goes through SendLocalStatsEvent. In local mode the same table is also
        // fed to ReceiveRewardLocalMode, so the HUD reacts without waiting for a reward from a
        // server.
        PhotonStarter.Ref.SendLocalStatsEvent(data); //local save, for the client (offline reward)
        if (PhotonStarter.Ref.IsInLocalMode())
        {
            ReceiveRewardLocalMode(data);
        }
    }

//-----------------------------------------------------------------------------------------------------------------
    #region CombatLog classes

    //-----------------------------------------------------------------------------------------------------------------
    public class TacticalSnapshot
    {
        /// <summary>
        /// One recorded helicopter position. events is null unless crashes were logged since the
        /// previous snapshot.
        /// </summary>
        public HeloMovement movement;
        public List<TacticalEvent> events;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class TacticalEvent
    {
        /// <summary>
        /// The crash event together with the helicopter's center position when it was logged.
        /// </summary>
        public Event what;
        public Vector3 where;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class Event
    {
        /// <summary>
        /// The parameterless constructor stamps the model of the most recent SortieStart at the
        /// moment of construction. Events created before any sortie take whatever value
        /// lastHelicopterModel holds.
        /// </summary>
        public string heli;
        public Event()
        {
            heli = lastHelicopterModel;
        }
        public Event(string mo)
        {
            heli = mo;
        }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public abstract class SilentEvent : Event
    {
        /// <summary>
        /// Subclasses reach SaveEvent through AddEvent but are never put in the display queue.
        /// </summary>
        protected SilentEvent() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class SortieStart : Event
    {
        public SortieStart()
        {
            // Without a model the sortie is tagged "unknown", and AddEvent then records that
            // string in helimodels.
            heli = "unknown";
        }
        public SortieStart(string mo) : base(mo)
        {

        }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class SortieEnd : Event
    {
        public SortieEnd(float h)
        {
            // Health left at the end of the sortie. SaveEvent treats 1–20 as a low-HP return, and
            // AddEvent passes 0 after a shotdown or crash.
            healthLeft = h;
        }
        public float healthLeft;
    }

    //-----------------------------------------------------------------------------------------------------------------
    #region kill classes

    public abstract class KilledByEvent : Event
    {
        /// <summary>
        /// SaveEvent uses killerId for its team checks and sends it as EventData2.
        /// </summary>
        public int killerId;
        public KilledByEvent(int k) { killerId = k; }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public enum ShotdownType
    {
        /// <summary>
        /// NonEssential shotdowns send no stat. The other three values choose the DT_FRAG_
        /// sub-type.
        /// </summary>
        NonEssential,
        Guns,
        Rocket,
        MissileOrAtgm
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class Shotdown : KilledByEvent
    {
        public Shotdown(int k, ShotdownType kt) : base (k) { killType = kt; }
        public ShotdownType killType;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class ShotdownAssist : KilledByEvent
    {
        public ShotdownAssist(int k) : base(k) {}
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class FraggedByManpad : KilledByEvent
    {
        public FraggedByManpad(int k) : base(k) { }
    }
    //-----------------------------------------------------------------------------------------------------------------
    public class FraggedByRPG : KilledByEvent
    {
        public FraggedByRPG(int k) : base(k) { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class FraggedByAA : KilledByEvent
    {
        public FraggedByAA(int k) : base(k) { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class FraggedByDoorgunner : KilledByEvent
    {
        public FraggedByDoorgunner(int k) : base(k) { }
    }

    #endregion

    //-----------------------------------------------------------------------------------------------------------------
    public class Crash : Event
    {
        public Crash() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class SnipedByATGM : Event
    {
        public SnipedByATGM(int k) { killerId = k;  }
        /// <summary>
        /// Separate from KilledByEvent, so it has its own case and its own friendly check.
        /// </summary>
        public int killerId;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class ResupplyAtBase : Event
    {
        public ResupplyAtBase() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class SoldierDeployed : Event
    {
        public SoldierDeployed(int t)
        {
            type = t;
            // Starts at one. AddEvent raises the amount of the last entry when the same type is
            // deployed again in a row.
            amount = 1;
        }
        public int type;
        public int amount;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class Capture : Event
    {
        public Capture() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class Recapture : Event
    {
        public Recapture() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class Resupply : Event
    {
        public Resupply() { }
    }

    #region Frag kills

    //-----------------------------------------------------------------------------------------------------------------
    public class Frag : Event
    {
        public Frag(EnhancedNationTeam t) { team = t; }
        public EnhancedNationTeam team;
        /// <summary>
        /// Raised by AddEvent when a frag of the same runtime type follows directly, so the log
        /// shows one entry per run of kills.
        /// </summary>
        public int amount = 1;
        public bool wasPainted;
        public bool byMortar;
        public bool byDoorgunner;
    }

    //-----
    public class FragSoldier : Frag
    {
        public FragSoldier(EnhancedNationTeam t, int type, bool fromGround = false) : base (t) { soldierType = type; shotFromGround = fromGround; }
        /// <summary>
        /// SaveEvent treats 1, 2 and 5 as special soldier types and sends everything else as a
        /// plain soldier frag.
        /// </summary>
        public int soldierType = 0;
        public bool shotFromGround;
    }

    //-----
    public class FragAA : Frag //(specific soldier units and LZ ground units)
    {
        public FragAA(EnhancedNationTeam t) : base(t)
        {
        }
    }

    //-----
    public class FragMortar : Frag //(specific soldier units and LZ ground units)
    {
        public FragMortar(EnhancedNationTeam t) : base(t)
        {
        }
    }

    //-----
    public class FragVehicle : Frag
    {
        public FragVehicle(EnhancedNationTeam t, float h, int bydep, bool nearenem = false) : base(t)
        {
            vehicleMaxHealth = h;
            byDeployedUnitType = bydep;
            nearEnemyLZ = nearenem;
        }
        public float vehicleMaxHealth;
        public bool nearEnemyLZ;
        /// <summary>
        /// -1 means no deployed unit. 3 reads as mortar and 2 as RPG, and only the RPG case changes
        /// what SaveEvent sends.
        /// </summary>
        public int byDeployedUnitType = -1;

        public bool ByDeployedUnit{  get { return byDeployedUnitType != -1; } }
        public bool ByMortar{  get { return byDeployedUnitType == 3; } }
        public bool ByRPG { get { return byDeployedUnitType == 2; } }
    }

    //-----
    public class FragByTroops : Frag //(specific soldier units and LZ ground units)
    {
        public FragByTroops(EnhancedNationTeam t) : base(t)
        {
        }
    }

    #endregion

    //-----
    public class FragHelicopter : Event //(all helo have the same score)
    {
        public FragHelicopter(EnhancedNationTeam t, string m, float hpercent, bool byDoorgunner = false, bool shotFromGround = false)
        {
            // This is not a Frag subclass, so AddEvent's Frag merge does not apply and each
            // helicopter kill stays its own entry.
            team = t;
            model = m;
            HealthPercent = hpercent;
            doorgunnerDidIt = byDoorgunner;
            shotComeFromGround = shotFromGround;
        }
        public EnhancedNationTeam team;

        public string model;
        /// <summary>
        /// Compared against 0–5 for the low-HP kill stat and also passed to the achievements
        /// manager.
        /// </summary>
        public float HealthPercent;

        public bool doorgunnerDidIt;
        public bool shotComeFromGround;
    }

    //-----
    public class MortarFragSupply : Event
    {
        public MortarFragSupply(int supplierId)
        {
            supplier = supplierId;
        }
        public int supplier;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class ATGMLaunch : SilentEvent
    {
        public ATGMLaunch() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class ATGMDone : SilentEvent
    {
        public ATGMDone() { }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class ATGMGroundKill : SilentEvent
    {
        public ATGMGroundKill(float max, float dam, int vehTeam)
        {
            // vehicleTeam is kept as an int, and SaveEvent compares it with the current team cast
            // to int.
            vehicleMaxHealth = max;
            atgmDamageInduced = dam;
            vehicleTeam = vehTeam;
        }
        public float vehicleMaxHealth;
        public float atgmDamageInduced;
        public int vehicleTeam;
    }

    //-----
    public class PaintedUnit : SilentEvent
    {
        public PaintedUnit(int team)
        {
            // Kept as an int. Only a unit on the current enemy team adds an EventData sub-type in
            // SaveEvent.
            unitTeam = team;
        }
        public int unitTeam;
    }

    //-----
    public class PaintedVehicle : PaintedUnit
    {
        public PaintedVehicle(int team) : base (team)
        {
        }
    }

    //-----
    public class PaintedSoldier : PaintedUnit
    {
        public PaintedSoldier(int team) : base(team)
        {
        }
    }

    //-----
    public class PaintedPosition : PaintedUnit
    {
        public PaintedPosition(int team) : base(team)
        {
        }
    }

    //-----
    public class PaintedMortar : PaintedUnit
    {
        public PaintedMortar(int team) : base(team)
        {
        }
    }

    //-----
    public class PaintedKill : SilentEvent
    {
        public PaintedKill()
        {
        }
    }

    //-----
    public class PaintedVehicleKill : PaintedKill
    {
        public PaintedVehicleKill()
        {
        }
    }

    //-----
    public class PaintedSoldierKill : PaintedKill
    {
        public PaintedSoldierKill()
        {
        }
    }

    //-----
    public class PaintedPositionKill : PaintedKill
    {
        public PaintedPositionKill()
        {
        }
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class AvoidedMissile : SilentEvent
    {
        public AvoidedMissile(int hmt) { howManyTimes = hmt; }
        /// <summary>
        /// SaveEvent sends LS_AVOIDED_MISSILE_SERIE without reading this count.
        /// </summary>
        public int howManyTimes = 0;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class PointsReceived : Event
    {
        public PointsReceived(int am) { amount = am; }
        /// <summary>
        /// Consecutive PointsReceived entries add their amounts into the earlier entry.
        /// </summary>
        public int amount;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class CooperativeTaskDone : Event
    {
        public CooperativeTaskDone() {}
    }

    //-----------------------------------------------------------------------------------------------------------------
    public class FieldRepairDone : SilentEvent
    {
        public FieldRepairDone(int thankPlayerId) { helperId = thankPlayerId; }
        /// <summary>
        /// 0 means nobody helped, and SaveEvent sends no repair stat then.
        /// </summary>
        public int helperId;
    }
    #endregion

    //-----------------------------------------------------------------------------------------------------------------
    #region CombatLog Structs

    public class ReceivedSteamItem
    {
        public ReceivedSteamItem(string def, string id)
        {
            // Filled from the key and value of each entry passed to SteamItemsReceived.
            itemDef = def;
            itemId = id;
        }
        public string itemDef;
        public string itemId;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public struct HeloMovement
    {
        public float time;
        /// <summary>
        /// RecordHeloMovement sets position and direction. It does not assign time.
        /// </summary>
        public Vector3 position;
        public float direction;
    }

    //-----------------------------------------------------------------------------------------------------------------
    public struct LastMapDetails
    {
        /// <summary>
        /// Captured once in StartCombat from the launcher and the map HUD.
        /// </summary>
        public string Mapname;
        public Rect MapBounds;
    }

    #endregion

}
