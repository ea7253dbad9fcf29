/*
 * Builds the coloured rich-text lines of the battle message feed (kills, joins, leaves, helicopter
 * choices, teamkill notices, rewards and awards) and spawns one FragPrefab instance per line under
 * RootObject. Kill lines come from the BattlefieldNotificationCenter.PlayerWasKilled event, and
 * the public Add methods are called from elsewhere. Both take names from GetPlayerName, which
 * reads CombatStatistics records and colours each name by team or developer status, and both
 * finish in AddMessage. Join lines for players without a usable name wait in _joinedQueue until
 * CombatStatistics.OnPlayerNameUpdated supplies one, and the queue is emptied whenever the
 * component is disabled.
 */
namespace CombatHelicopters.HUD.Game
{
    using System;
    using System.Collections.Generic;
    using HeliborneCommon.Utils;
    using HeliborneCommon.Utils.ModernBehaviour;
    using JEM.Unity.Extension;
    using Maps;
    using Photon;
    using UnityEngine;
    using UnityEngine.UI;

    public class FragsHUD : ModernBehaviour
    {
        /// <summary>
        /// Kill messages are subscribed from Start to OnDestroy, so they keep spawning while the
        /// component is disabled, unlike name updates.
        /// </summary>
        private void Start ()
        {
            BattlefieldNotificationCenter.PlayerWasKilled += AddKillMessage;
        }

        private void OnDestroy ()
        {
            BattlefieldNotificationCenter.PlayerWasKilled -= AddKillMessage;
        }

        /// <summary>
        /// Name updates are heard only while enabled, and OnDisable also drops queued joins, so a
        /// player queued before a disable never gets a join line.
        /// </summary>
        private void OnEnable ()
        {
            CombatStatistics.OnPlayerNameUpdated += PlayerNameUpdated;
        }

        private void OnDisable ()
        {
            _joinedQueue.Clear ();
            CombatStatistics.OnPlayerNameUpdated -= PlayerNameUpdated;
        }

        /// <summary>
        /// When the local player is the victim the line reads victim, killed-by text, killer;
        /// otherwise it reads killer, killed text, victim, e.g. 'Alpha [model] &lt;killed&gt; Bravo
        /// [model]'. The killer name is always built with isPlayer false, so it is never the
        /// localized 'you' label, and ShotFromGround swaps the killer's model for the infantry
        /// label.
        /// </summary>
        private void AddKillMessage (int victimID, KillerData data)
        {
            var isPlayer = victimID == PlayerID;

            var victimName = GetPlayerName (victimID);
            var death = GetDeathType (victimID, data);

            var deathString = Decolorize (GetDeathString (in death, isPlayer));

            switch (death)
            {
                case DeathType.Collision:
                case DeathType.AntiAir:
                    AddMessage (victimName + " " + deathString);
                    break;

                case DeathType.Killed:
                    var killerName = GetPlayerName (data.KillerID, false, data.ShotFromGround);
                    AddMessage (string.Format ("{0} {1} {2}", isPlayer ? victimName : killerName, deathString, isPlayer ? killerName : victimName));
                    break;

                default:
                    Debug.LogError ("Unknown death type: " + death);
                    break;
            }
        }

        /// <summary>
        /// A name counts as known only once GetPlayerName returns text, which it does not when
        /// there is no statistics record or when name and model are both empty. Such IDs are queued
        /// once each and retried from PlayerNameUpdated.
        /// </summary>
        public void AddJoinedMessage (int playerID)
        {
            var isPlayer = playerID == PlayerID;
            var playerName = GetPlayerName (playerID);

            if (!string.IsNullOrEmpty (playerName))
            {
                var joinedSuffix = Decolorize (Localization.Get (isPlayer ? "Combat.Message.Joined" : "Combat.Message.Connected"));
                var gameName = Decolorize (Localization.Get ("Combat.Message.Game"));

                AddMessage (string.Format ("{0} {1} {2}", playerName, joinedSuffix, gameName));
            }
            else
            {
                if (!_joinedQueue.Contains (playerID))
                    _joinedQueue.Add (playerID);
            }
        }

        public void AddYouSelectedHelicopterMessage ()
        {
            AddPlayerSelectedHelicopterMessage (PlayerID);
        }

        public void AddPlayerSelectedHelicopterMessage (int playerID)
        {
            var isPlayer = playerID == PlayerID;

            var playerName = GetPlayerName (playerID);
            var selectedSuffix = Decolorize (Localization.Get (isPlayer ? "Combat.Message.YouSortie" : "Combat.Message.PlayerSortie"));

            AddMessage (playerName + " " + selectedSuffix);
        }

        /// <summary>
        /// An unresolvable player only logs a warning, and its ID leaves _joinedQueue so a later
        /// name update cannot post a join line for someone already gone.
        /// </summary>
        public void AddPlayerLeft (int playerID)
        {
            var playerName = GetPlayerName (playerID);

            if (!string.IsNullOrEmpty (playerName))
            {
                var disconnectedSuffix = Decolorize (Localization.Get ("Combat.Message.Disconnected"));
                AddMessage (playerName + " " + disconnectedSuffix);
            }
            else
            {
                Debug.LogWarningFormat ("Player '{0}' left without nickname", playerID);
                var index = _joinedQueue.FindIndex (a => a == playerID);

                if (index >= 0)
                    _joinedQueue.RemoveAt (index);
            }
        }

        public void AddTeamkillKick (int playerID)
        {
            var playerName = GetPlayerName (playerID);
            var kickedSuffix = Decolorize (Localization.Get ("Combat.Message.KickedForTeamkill"));

            AddMessage (string.Format ("{0} {1}", playerName, kickedSuffix));
        }

        /// <summary>
        /// Shown only when the warned player is the local one, in EnemyColor because Colorize gets
        /// isFriend false.
        /// </summary>
        public void AddTeamkillWarning (int playerID)
        {
            if (playerID == PlayerID)
            {
                var warning = Colorize (Localization.Get ("Combat.Message.StopTeamkilling"), false, false);

                AddMessage (warning);
            }
        }

        /// <summary>
        /// The key is 'Combat.Event.' plus eventId, e.g. 7 gives 'Combat.Event.7'. Points are
        /// printed as given with no sign added, so -20 reads '-20 &lt;text&gt;'. Without points, a
        /// null lookup becomes an empty string.
        /// </summary>
        public void AddNegativeRewardReceivedMessage (int points, int eventId, bool showPoints = true)
        {
            var message = Localization.Get ("Combat.Event." + eventId);
            var fullMessage = showPoints == false ? message ?? "" : string.Format ("{0} {1}", points, message);

            AddMessage (ColorizeNegativeReward (in fullMessage));
        }

        /// <summary>
        /// Same key scheme as the negative version, but with a plus prefix: 50 points give '+50
        /// &lt;text&gt;' in SimpleRewardColor.
        /// </summary>
        public void AddRewardReceivedMessage (int points, int eventId, bool showPoints = true)
        {
            var message = Localization.Get ("Combat.Event." + eventId);
            var fullMessage = showPoints == false ? message ?? "" : string.Format ("+{0} {1}", points, message);

            AddMessage (ColorizeReward (fullMessage, false));
        }

        public void AddAwardReceivedMessage (int points, string awardName, bool showPoints = false)
        {
            var message = Localization.Get ("Award.Name." + awardName);
            var fullMessage = showPoints ? string.Format ("+{0} {1}", points, message) : message;

            AddMessage (ColorizeReward (fullMessage, true));
        }

        /// <summary>
        /// The 'Award.Partial.Progress' text is a format string taking {0} the localized award
        /// name, {1} the current and {2} the maximum progress.
        /// </summary>
        public void AddPartialProgressMessage (string awardName, int eventId, int currentProgress, int maxProgress)
        {
            var awardFullName = Localization.Get ("Award.Name." + awardName);
            var message = string.Format (Localization.Get ("Award.Partial.Progress"),
                awardFullName, currentProgress, maxProgress);

            AddMessage (ColorizeReward (message, isAward: true));
        }

        /// <summary>
        /// Each message is a new spawned object under RootObject. The listed layouts are rebuilt at
        /// once so the new line is placed immediately rather than on the next layout pass.
        /// </summary>
        private void AddMessage (string text)
        {
            var go = FragPrefab.Spawn (RootObject);

            var fragObjectHUD = go.GetComponent<FragObjectHUD> ();
            fragObjectHUD.SetText (text);

            RebuildLayouts ();
        }

        private void RebuildLayouts ()
        {
            // A null list is skipped; otherwise each entry is rebuilt in list order.
            layoutsToRebuild?.ForEach (LayoutRebuilder.ForceRebuildLayoutImmediate);
        }

        private string GetPlayerName (int playerID, bool isGroundFire = false)
        {
            return GetPlayerName (playerID, playerID == PlayerID, isGroundFire);
        }

        /// <summary>
        /// Returns 'name [model]', where the local player appears as the localized 'you' label. The
        /// model part is the infantry label for ground fire, the record's model while alive, and is
        /// omitted otherwise. Friend colour covers the local player and anyone on
        /// PlayerData.CurrentTeam, and dev colour overrides both. A missing record logs a warning
        /// and returns an empty string, which callers treat as an unknown name.
        /// </summary>
        private string GetPlayerName (int playerID, bool isPlayer, bool isGroundFire)
        {
            var record = CombatStatistics.GetRecord (playerID);
            if (record != null)
            {
                var isDevCallsign = PhotonStarter.Ref.IsPlayerIdBelongsToDev (playerID);
                var playerName = isPlayer ? Localization.Get ("Combat.Message.You") : record.Name;
                var playerModel = isGroundFire ? Localization.Get ("Combat.Message.Infantry") : record.alive ? record.Model : "";
                if (!string.IsNullOrEmpty (playerModel))
                    playerModel = " [" + playerModel + "]";

                var fullName = string.Format ("{0}{1}", playerName, playerModel);

                return ColorizeNickname (fullName, isPlayer || PlayerData.CurrentTeam == record.Team, isDevCallsign);
            }
            else
            {
                Debug.LogWarning (string.Format ("Couldn't find the player with id '{0}'.", playerID));
                return "";
            }
        }

        /// <summary>
        /// The length limit counts the model suffix but not the colour tags. With the default 26, a
        /// 30-character name keeps 23 characters plus '...', exactly 26. MaximumNameLength must be
        /// at least 3 for Substring to accept the length.
        /// </summary>
        private string ColorizeNickname (string playerName, bool isFriend, bool isDev = false)
        {
            if (playerName.Length > MaximumNameLength)
                playerName = playerName.Substring (0, MaximumNameLength - 3) + "...";

            return Colorize (playerName, isFriend, isDev);
        }

        /// <summary>
        /// Empty text stays empty with no tags, which keeps callers' empty-name checks working.
        /// </summary>
        private string Colorize (string text, bool isFriend, bool isDev = false)
        {
            if (string.IsNullOrEmpty (text))
                return "";

            var color = (isFriend) ? FriendColor : EnemyColor;

            if (isDev)
                color = DevColor;

            return "<color=" + (color).ToHexString (true) + ">" + text + "</color>";
        }

        private string Decolorize (string text)
        {
            return "<color=" + (NeturalColor).ToHexString (true) + ">" + text + "</color>";
        }

        private string ColorizeReward (string text, bool isAward)
        {
            return "<color=" + (isAward ? AwardColor.ToHexString (true) : SimpleRewardColor.ToHexString (true)) + ">" + text + "</color>";
        }

        private string ColorizeNegativeReward (in string text)
        {
            return "<color=" + (NegativeRewardColor).ToHexString (true) + ">" + text + "</color>";
        }

        /// <summary>
        /// Acts only for queued IDs that now have a name. The ID is removed before AddJoinedMessage
        /// runs, so if the name still cannot be resolved it can be queued again.
        /// </summary>
        private void PlayerNameUpdated (CombatStatistics.PlayerRecord player)
        {
            var index = _joinedQueue.FindIndex (a => a == player.ID);

            if (index < 0 || string.IsNullOrEmpty (player.Name)) return;

            _joinedQueue.RemoveAt (index);

            AddJoinedMessage (player.ID);
        }

        /// <summary>
        /// The fixed killer IDs are checked first: -2 is a collision, and -1 and 0 count as
        /// anti-air. Any other killer found in CombatStatistics means a kill, except a self-kill
        /// not shot from the ground, which is a collision. An unknown killer ID also counts as
        /// anti-air. For example, victim 5 with KillerID 5 gives Collision, but Killed if
        /// ShotFromGround is true.
        /// </summary>
        private static DeathType GetDeathType (int victimID, KillerData data)
        {
            switch (data.KillerID)
            {
                case -2:
                    return DeathType.Collision;

                case -1:
                case 0:
                    return DeathType.AntiAir;
            }

            if (CombatStatistics.ContainsKey (data.KillerID))
            {
                if (victimID == data.KillerID && data.ShotFromGround == false)
                    return DeathType.Collision;

                return DeathType.Killed;
            }
            else
            {
                return DeathType.AntiAir;
            }
        }

        private static string GetDeathString (in DeathType deathType, bool isPlayer)
        {
            switch (deathType)
            {
                case DeathType.AntiAir:
                    return Localization.Get ("Combat.Message.DownAntiAir");

                case DeathType.Collision:
                    return Localization.Get ("Combat.Message.DownCollision");

                // The KilledBy wording matches AddKillMessage placing a local victim first.
                case DeathType.Killed:
                    return Localization.Get (isPlayer ? "Combat.Message.KilledBy" : "Combat.Message.Killed");

                default:
                    Debug.LogError (string.Format ("Unknown death type: {0}", deathType));
                    return "";
            }
        }

        public static int PlayerID => PhotonStarter.Ref.LocalPlayerId ();

        private enum DeathType
        {
            AntiAir,
            Collision,
            Killed
        }

        [Space (10)]
        [SerializeField]
        private Color FriendColor = Color.white;

        [SerializeField]
        private Color NeturalColor = Color.white;

        [SerializeField]
        private Color EnemyColor = Color.white;

        [SerializeField]
        private Color DevColor = Color.white;

        [SerializeField]
        private Color SimpleRewardColor = Color.white;

        [SerializeField]
        private Color AwardColor = Color.white;

        [SerializeField]
        private Color NegativeRewardColor = Color.white;

        [Space]
        [SerializeField]
        private int MaximumNameLength = 26;

        /// <summary>
        /// These layouts are rebuilt after every new message; the list may be null.
        /// </summary>
        public List<RectTransform> layoutsToRebuild;

        [Space]
        [SerializeField]
        private RectTransform RootObject;

        [Space (10)]
        [SerializeField]
        private GameObject FragPrefab;

        /// <summary>
        /// Holds the player IDs whose join line waits for a name; AddJoinedMessage keeps it free of
        /// duplicates.
        /// </summary>
        private readonly List<int> _joinedQueue = new List<int> ();
    }
}
