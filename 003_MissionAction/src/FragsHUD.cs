/*
 * Builds the kill feed and other battle notices as rich-text lines. Public Add methods and the
 * PlayerWasKilled listener compose a string from localized text and player names, wrapping each
 * part in a <color> tag. AddMessage spawns a FragObjectHUD line under RootObject and forces the
 * listed layouts to rebuild. Player names come from CombatStatistics records, shown as 'You' for
 * the local player and coloured by team or dev status. A join notice for a player with no record
 * yet is parked in JoinedQueue and sent once CombatStatistics reports the name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pooling.Extensions;
using System;

public class FragsHUD : ModernBehaviour
{
    [SerializeField] private RectTransform RootObject = null;

    [Space(10)]
    [SerializeField] private GameObject FragPrefab = null;

    [Space(10)]
    [SerializeField] private Color FriendColor = Color.white;
    [SerializeField] private Color NeturalColor = Color.white;
    [SerializeField] private Color EnemyColor = Color.white;

    [SerializeField] private Color DevColor = Color.white;

    [SerializeField] private Color SimpleRewardColor = Color.white;
    [SerializeField] private Color AwardColor = Color.white;
    [SerializeField] private Color NegativeRewardColor = Color.white;

    /// <summary>
    /// Colorized names longer than this are cut to MaximumNameLength - 3 characters plus '...', so
    /// they end up exactly this long.
    /// </summary>
    [SerializeField] private int MaximumNameLength = 26;

    /// <summary>
    /// Layouts forced to rebuild after every new line; a null list is skipped.
    /// </summary>
    public List<RectTransform> layoutsToRebuild;

    /// <summary>
    /// Player ids whose join notice is waiting for a name. Entries are unique, and the list is
    /// cleared in OnDisable.
    /// </summary>
    private List<int> JoinedQueue = new List<int>();

    public static int PlayerID
    {
        get
        {
            return PhotonStarter.Ref.LocalPlayerId();
        }
    }

    enum DeathType
    {
        AntiAir,
        Collision,
        Killed
    }

    private void AddKillMessage(int victimID, KillerData data)
    {
        // The victim name is built with isPlayer true for the local player, so it reads as the
        // localized 'You'.
        bool isPlayer = victimID == FragsHUD.PlayerID;
        string victimName = GetPlayerName(victimID);

        DeathType deathType = GetDeathType(victimID, data);
        string deathString = Decolorize(GetDeathString(deathType, isPlayer));

        switch (deathType)
        {
            case DeathType.AntiAir:
            case DeathType.Collision:
                AddMessage(string.Format("{0} {1}", victimName, deathString));
                break;

            case DeathType.Killed:
                // The killer name is built with isPlayer false, so it keeps the record name and
                // gets the infantry suffix when the shot came from the ground.
                string killerName = GetPlayerName(data.KillerID, false, data.ShotFromGround);
                // Word order depends on who died. It is 'victim killedBy killer' when the local
                // player is the victim, and 'killer killed victim' otherwise, each with its own
                // tag from GetDeathString.
                AddMessage(string.Format("{0} {1} {2}", isPlayer ? victimName : killerName, deathString, isPlayer ? killerName : victimName));
                break;

            default:
                Debug.LogError("Unknown death type: " + deathType);
                break;
        }
    }

    public void AddJoinedMessage(int playerID)
    {
        bool isPlayer = playerID == PlayerID;
        string playerName = GetPlayerName(playerID);

        // An empty name means there is no CombatStatistics record yet. The id is queued instead,
        // and PlayeNameUpdated calls this method again once a name arrives.
        if (!string.IsNullOrEmpty(playerName))
        {
            string txt = Decolorize(Localization.Get(isPlayer ? "Combat.Message.Joined" : "Combat.Message.Connected"));
            string gameName = Decolorize(Localization.Get("Combat.Message.Game"));

            AddMessage(string.Format("{0} {1} {2}", playerName, txt, gameName));
        }
        else if (!JoinedQueue.Contains(playerID))
        {
            JoinedQueue.Add(playerID);
        }
    }

    public void AddYouSelectedHelicopterMessage()
    {
        AddPlayerSelectedHelicopterMessage(PlayerID);
    }

    public void AddPlayerSelectedHelicopterMessage(int playerID)
    {
        bool isPlayer = playerID == PlayerID;
        string playerName = GetPlayerName(playerID);

        string sortieText = Decolorize(Localization.Get(isPlayer ? "Combat.Message.YouSortie" : "Combat.Message.PlayerSortie"));

        AddMessage(string.Format("{0} {1}", playerName, sortieText));
    }

    public void AddPlayerLeft(int playerID)
    {
        string playerName = GetPlayerName(playerID);

        if (!string.IsNullOrEmpty(playerName))
        {
            string txt = Decolorize(Localization.Get("Combat.Message.Disconnected"));
            AddMessage(string.Format("{0} {1}", playerName, txt));
        }
        else
        {
            // A player who leaves before a name was known gets no message, and any pending join
            // notice for them is dropped.
            Debug.LogWarningFormat("Player '{0}' left without nickname", playerID);

            int index = JoinedQueue.FindIndex(a => a == playerID);
            if (index >= 0)
                JoinedQueue.RemoveAt(index);
        }
    }

    public void AddTeamkillKick(int playerID)
    {
        string playerName = GetPlayerName(playerID);
        string txt = Decolorize(Localization.Get("Combat.Message.KickedForTeamkill"));
        AddMessage(string.Format("{0} {1}", playerName, txt));
    }

    public void AddTeamkillWarning(int playerID)
    {
        // Only the local player sees the teamkill warning, in the enemy colour because isFriend is
        // false.
        if (playerID == PlayerID)
        {
            string txt = Colorize(Localization.Get("Combat.Message.StopTeamkilling"), false);
            AddMessage(txt);
        }
    }

    public void AddNegativeRewardReceivedMessage(int points, int eventId, bool showPoints = true)
    {
        string txt = Localization.Get("Combat.Event." + eventId);
        // Negative points are shown as given, with no sign added; the reward methods below add a
        // '+' prefix.
        string pointsString = showPoints ? String.Format("{0} {1}", points, txt) : String.Format("{0}", txt);
        AddMessage(ColorizeNegativeReward(pointsString));
    }

    public void AddRewardReceivedMessage(int points, int eventId, bool showPoints = true)
    {
        string txt = Localization.Get("Combat.Event." + eventId);
        string pointsString = showPoints ? String.Format("+{0} {1}", points, txt) : String.Format("{0}", txt);
        AddMessage(ColorizeReward(pointsString, false));
    }

    public void AddAwardReceivedMessage(int points, string awardName, bool showPoints = false)
    {
        string txt = Localization.Get("Award.Name." + awardName);
        string pointsString = showPoints ? String.Format("+{0} {1}", points, txt) : txt;
        AddMessage(ColorizeReward(pointsString, true));
    }

    public void AddPartialProgressMessage(string awardName, int eventId, int currentProgress, int maxProgress)
    {
        string awardNameLoc = Localization.Get("Award.Name." + awardName);
        string eventShortDescription = Localization.Get("Award.Partial.Progress");
        // The localized 'Award.Partial.Progress' text serves as the format: {0} is the award name,
        // {1} the current progress and {2} the maximum.
        string partialProgressString = String.Format(eventShortDescription, awardNameLoc, currentProgress, maxProgress);
        AddMessage(ColorizeReward(partialProgressString, true));
    }

    /// <summary>
    /// Spawns a line from the pool under RootObject. The forced rebuild updates the layouts in this
    /// same frame.
    /// </summary>
    private void AddMessage(string text)
    {
        FragObjectHUD obj = FragPrefab.Spawn(RootObject).GetComponent<FragObjectHUD>();
        obj.SetText(text);
        RebuildLayouts();
    }

    private void RebuildLayouts()
    {
        if (layoutsToRebuild != null)
        {
            layoutsToRebuild.ForEach(l =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(l);
            });
        }
    }

    private string GetPlayerName(int playerID, bool isGroundFire = false)
    {
        // Decides isPlayer from the id. The kill message calls the other overload directly to
        // force it to false.
        return GetPlayerName(playerID, playerID == PlayerID, isGroundFire);
    }

    private string GetPlayerName(int playerID, bool isPlayer, bool isGroundFire = false)
    {
        // Returns an empty string when the id has no statistics record, and callers treat that as
        // 'name unknown'.
        CombatStatistics.PlayerRecord record = CombatStatistics.GetRecord(playerID);
        if (record != null)
        {
            bool isDev = PhotonStarter.Ref.IsPlayerIdBelongsToDev(playerID);
            string name = isPlayer ? Localization.Get("Combat.Message.You") : record.name;
            // The model suffix is the infantry label for ground fire, the helicopter model while
            // the record is alive, or nothing. This gives, for example, 'Name [model]'.
            string model = isGroundFire ? Localization.Get("Combat.Message.Infantry") : record.alive ? record.model : string.Empty;

            if (!string.IsNullOrEmpty(model))
            {
                model = " [" + model + "]";
            }

            string playerName = string.Format("{0}{1}", name, model);
            // The friend colour applies to the local player and to players on the local player's
            // current team; a dev id overrides either.
            return ColorizeNickname(playerName,  isPlayer || PlayerData.CurrentTeam == record.team, isDev);
        }
        else
        {
            Debug.LogWarning("Couldn't fing the player with id " + playerID);
        }

        return string.Empty;
    }

    private string ColorizeNickname(string playerName, bool isFriend, bool isDev = false)
    {
        if (playerName.Length > MaximumNameLength)
        {
            // Example: a 30-character name with the default 26 keeps 23 characters and adds '...'.
            // The count includes the model suffix, but not the colour tags added afterwards.
            playerName = playerName.Substring(0, MaximumNameLength - 3) + "...";
        }

        return Colorize(playerName, isFriend, isDev);
    }

    private string Colorize(string text, bool isFriend, bool isDev = false)
    {
        // Empty input yields an empty string rather than an empty colour tag.
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        Color color = isFriend ? FriendColor : EnemyColor;

        if (isDev)
        {
            color = DevColor;
        }

        return string.Format("<color={0}>{1}</color>", color.ToHexString(true, false), text);
    }

    private string Decolorize(string text)
    {
        return string.Format("<color={0}>{1}</color>", NeturalColor.ToHexString(true, false), text);
    }

    private string ColorizeReward(string text, bool isAward)
    {
        return string.Format("<color={0}>{1}</color>", isAward ? AwardColor.ToHexString(true, false) : SimpleRewardColor.ToHexString(true, false), text);
    }

    private string ColorizeNegativeReward(string text)
    {
        return string.Format("<color={0}>{1}</color>", NegativeRewardColor.ToHexString(true, false), text);
    }

    private DeathType GetDeathType(int victimID, KillerData data)
    {
        // Killer ids -1 and 0 count as anti-air, and -2 as collision. Any other id is a kill if
        // the killer is in CombatStatistics, except a self-kill not from the ground, which counts
        // as collision. An unknown killer counts as anti-air.
        switch (data.KillerID)
        {
            case -1:
            case 0:
                return DeathType.AntiAir;

            case -2:
                return DeathType.Collision;

            default:
                // If killer exists in statistics, then shot from helicopter, otherwise from ground
                if (CombatStatistics.ContainsKey(data.KillerID))
                {
                    bool collision = victimID == data.KillerID && !data.ShotFromGround;

                    if (collision)
                    {
                        return DeathType.Collision;
                    }
                    else
                    {
                        return DeathType.Killed;
                    }
                }
                else
                {
                    return DeathType.AntiAir;
                }
        }
    }

    private string GetDeathString(DeathType deathType, bool isPlayer)
    {
        switch (deathType)
        {
            case DeathType.AntiAir:
                return Localization.Get("Combat.Message.DownAntiAir");

            case DeathType.Collision:
                return Localization.Get("Combat.Message.DownCollision");

            case DeathType.Killed:
                return Localization.Get(isPlayer ? "Combat.Message.KilledBy" : "Combat.Message.Killed");

            default:
                Debug.LogError("Unknown death type: " + deathType);
                return string.Empty;
        }
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, which first checks that the center still
        // exists. The name-update handler instead follows OnEnable and OnDisable.
        BattlefieldNotificationCenter.Instance.PlayerWasKilled.AddListener(AddKillMessage);
    }

    private void OnDestroy()
    {
        if (BattlefieldNotificationCenter.Instance != null)
        {
            BattlefieldNotificationCenter.Instance.PlayerWasKilled.RemoveListener(AddKillMessage);
        }
    }

    private void OnEnable()
    {
        CombatStatistics.OnPlayerNameUpdated += PlayeNameUpdated;
    }

    private void OnDisable()
    {
        JoinedQueue.Clear();
        CombatStatistics.OnPlayerNameUpdated -= PlayeNameUpdated;
    }

    private void PlayeNameUpdated(CombatStatistics.PlayerRecord player)
    {
        // Only a queued id with a non-empty name triggers the retry. The id is removed first, so
        // if the name still cannot be built, AddJoinedMessage queues it again.
        int index = JoinedQueue.FindIndex(a => a == player.id);
        if (index >= 0 && !string.IsNullOrEmpty(player.name))
        {
            JoinedQueue.RemoveAt(index);
            AddJoinedMessage(player.id);
        }
    }
}
