/*
 * Turns incoming pings into chat lines. While the component is enabled it listens to
 * PingsManager.OnPingRecieved, picks a localization tag and an argument list for the ping's type,
 * and hands them to AddMessage. AddMessage spawns a ChatPingMessage from the pool under the
 * ChatHUD's message root and then notifies ChatHUD. Colours travel as hex strings among the
 * arguments, chosen by zone ownership or by the sender's health. Awake must run before any ping
 * arrives, because AddMessage uses the ChatHUD and root it caches.
 */
using System;
using Combat;
using Pooling.Extensions;
using UnityEngine;

/// <summary>
/// RequireComponent makes sure the GetComponent call in Awake finds a ChatHUD on the same object.
/// </summary>
[RequireComponent(typeof(ChatHUD))]
public class ChatPings : ModernBehaviour
{
    [SerializeField] private ChatPingMessage MessagePrefab = null;

    private ChatHUD ChatHUD = null;
    private GameObject ChatMessageRoot = null;

    [SerializeField] private Color FriendlyColor = Color.yellow;
    [SerializeField] private Color NeturalColor = Color.white;
    [SerializeField] private Color EnemyColor = Color.blue;
    [SerializeField] private Color DarkenColor = Color.gray;

    /// <summary>
    /// Health colour bands for GetHealthColor: HealthGoodMin and HealthMediumMin are inclusive
    /// lower bounds, checked from best to worst.
    /// </summary>
    [SerializeField] private Color HealthGoodColor = Color.green;
    [SerializeField] private int HealthGoodMin = 80;
    [SerializeField] private Color HealthMediumColor = Color.yellow;
    [SerializeField] private int HealthMediumMin = 50;
    [SerializeField] private Color HealthBadColor = Color.red;

    private void Awake()
    {
        ChatHUD = GetComponent<ChatHUD>();
        // The root is read once here, so every spawned message goes under the object ChatHUD
        // exposed at Awake time.
        ChatMessageRoot = ChatHUD.ChatMessageRoot;
    }

    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so pings that arrive while the
        // component is disabled produce no chat line.
        PingsManager.OnPingRecieved += PingRecieved;
    }

    private void OnDisable()
    {
        PingsManager.OnPingRecieved -= PingRecieved;
    }

    private void PingRecieved(PingData ping)
    {
        switch (ping.PingType)
        {
            case PingData.Type.Zone:
                // Zone team 0 counts as neutral. Otherwise the zone is friendly when its team
                // equals the local player's current team, and enemy if not. The same three-way
                // choice picks both the tag and the colour.
                LandingZone zone = Battlefield.landingZones[ping.ZoneID];
                bool ZoneAreMine = zone.team == PhotonLauncher.Ref.CurrentTeam;
                string zoneMessage = zone.team == 0 ? "Combat.Chat.Ping.Zone.Netural" : ZoneAreMine ? "Combat.Chat.Ping.Zone.Friend" : "Combat.Chat.Ping.Zone.Enemy";
                Color zoneColor = zone.team == 0 ? NeturalColor : ZoneAreMine ? FriendlyColor : EnemyColor;
                // Arguments here are player name, zone colour hex and zone alias. AddMessage
                // passes them on positionally, so their order must match the placeholders of the
                // chosen tag's text.
                AddMessage(zoneMessage, ping.PlayerName, zoneColor.ToHexString(false, false), zone.Alias);
                break;

            case PingData.Type.ShortSpotted:
                string shortSpottedText = "Combat.Chat.Ping.ShortSpotted";
                AddMessage(shortSpottedText, ping.PlayerName, ping.CourseFromMapPosition, DarkenColor.ToHexString(false, false));
                break;

            case PingData.Type.LongYes:
                string yesText = "Combat.Chat.Ping.LongYes";
                AddMessage(yesText, ping.PlayerName);
                break;

            case PingData.Type.LongNo:
                string noText = "Combat.Chat.Ping.LongNo";
                AddMessage(noText, ping.PlayerName);
                break;

            case PingData.Type.LongAttacking:
                string attackingText = "Combat.Chat.Ping.LongAttacking";
                AddMessage(attackingText, ping.PlayerName);
                break;

            case PingData.Type.LongCover:
                string coverText = "Combat.Chat.Ping.LongCover";

                // For cover, follow and help pings, IsSelf selects a separate tag with a '.Self'
                // suffix, for example 'Combat.Chat.Ping.LongCover.Self', while the argument list
                // stays the same.
                if (ping.IsSelf)
                    coverText += ".Self";

                AddMessage(coverText, ping.PlayerName, ping.CourseValue, DarkenColor.ToHexString(false, false));
                break;

            case PingData.Type.LongFollow:
                string followText = "Combat.Chat.Ping.LongFollow";

                if (ping.IsSelf)
                    followText += ".Self";

                AddMessage(followText, ping.PlayerName, ping.CourseValue, DarkenColor.ToHexString(false, false));
                break;

            case PingData.Type.LongHelp:
                string backMeText = "Combat.Chat.Ping.LongHelp";

                if (ping.IsSelf)
                    backMeText += ".Self";

                // The sender's health picks the colour for its own value. A help ping then also
                // carries the course and the darker course colour, six arguments in all.
                int helptHealth = ping.SenderHealth;
                Color healthColorHelp = GetHealthColor(helptHealth);

                AddMessage(backMeText, ping.PlayerName, ping.SenderHealth, healthColorHelp.ToHexString(false, false),
                    ping.CourseValue, DarkenColor.ToHexString(false, false));
                break;

            case PingData.Type.LongBacking:
                string needCoverText = "Combat.Chat.Ping.LongBacking";

                int startHealth = ping.SenderHealth;
                Color healthColor = GetHealthColor(startHealth);

                AddMessage(needCoverText, ping.PlayerName, startHealth, healthColor.ToHexString(false, false));
                break;
        }
    }

    private void AddMessage(string tag, params object[] args)
    {
        // Spawned from the pool under the message root at zero position with identity rotation,
        // then filled with the tag and arguments. ChatHUD.TriggerMessageAdd runs after each spawn.
        ChatPingMessage pingMessage = MessagePrefab.Spawn(ChatMessageRoot.transform, Vector3.zero, Quaternion.identity);
        pingMessage.SetMessage(tag, args);
        ChatHUD.TriggerMessageAdd();
    }

    /// <summary>
    /// Maps health to a colour using the inclusive thresholds. With the defaults 80 and 50, a
    /// health of 80 is good, 65 is medium and 49 is bad.
    /// </summary>
    private Color GetHealthColor(int health)
    {
        if (health >= HealthGoodMin)
            return HealthGoodColor;
        else if (health >= HealthMediumMin)
            return HealthMediumColor;
        else
            return HealthBadColor;
    }
}
