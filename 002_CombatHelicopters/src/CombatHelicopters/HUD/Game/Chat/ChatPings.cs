/*
 * Turns pings from PingsManager into localized chat lines. While enabled, it chooses a tag and
 * argument list per ping type and spawns a ChatPingMessage under the sibling ChatHUD's message
 * root. It then triggers that HUD to show and restart its fade timer. Colours are passed among the
 * arguments as hex strings, so the argument order must match the placeholders in each localized
 * text.
 */
using UnityEngine;
using CombatHelicopters.Common;
using CombatHelicopters.Pings;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;
using JEM.Unity.Common;
using JEM.Unity.Extension;

namespace CombatHelicopters.HUD.Game.Chat
{
	/// <summary>
	/// ChatHUD supplies both the parent for ping lines and the show/fade trigger.
	/// </summary>
	[RequireComponent(typeof(ChatHUD))]
	public class ChatPings : ModernBehaviour
	{
		[SerializeField]
		private Color FriendlyColor = Color.yellow;
		[SerializeField]
		private Color NeturalColor = Color.white;
		[SerializeField]
		private Color EnemyColor = Color.blue;
		[SerializeField]
		private Color DarkenColor = Color.gray;
		[SerializeField]
		private Color HealthGoodColor = Color.green;
		/// <summary>
		/// Health at or above this value counts as good; HealthMediumMin is the lower threshold
		/// below it.
		/// </summary>
		[SerializeField]
		private int HealthGoodMin = 80;
		[SerializeField]
		private Color HealthMediumColor = Color.yellow;
		[SerializeField]
		private int HealthMediumMin = 50;
		[SerializeField]
		private Color HealthBadColor = Color.red;

		[SerializeField]
		private ChatPingMessage MessagePrefab;

		private ChatHUD ChatHUD;

		private GameObject ChatMessageRoot;

		private void Awake()
		{
			ChatHUD = GetComponent<ChatHUD>();

			// Copied in Awake, so ChatHUD.ChatMessageRoot must already be assigned in the scene.
			ChatMessageRoot = ChatHUD.ChatMessageRoot;
		}

		private void OnEnable()
		{
			// Pairing this with the removal in OnDisable means only enabled instances add ping
			// lines.
			PingsManager.OnPingReceived += PingRecieved;
		}

		private void OnDisable()
		{
			PingsManager.OnPingReceived -= PingRecieved;
		}

		private void PingRecieved(PingData ping)
		{
			// Ping types without a case produce no chat line.
			switch(ping.PingType)
			{
				case PingData.Type.Zone:
				{
					var zone = Battlefield.landingZones[ping.ZoneID];
					// foe is true when the zone's team equals the local team, and that case
					// selects the Friend key and FriendlyColor.
					bool foe = zone.team == JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentTeam;

					// Neutral is tested first, so a neutral zone always uses the Netural key and
					// NeturalColor, whatever the team comparison gives.
					string string_key = zone.team == (int)EnhancedNationTeam.Neutral ? "Combat.Chat.Ping.Zone.Netural" : foe ? "Combat.Chat.Ping.Zone.Friend" : "Combat.Chat.Ping.Zone.Enemy";
					Color color = zone.team == (int)EnhancedNationTeam.Neutral ? NeturalColor : foe ? FriendlyColor : EnemyColor;
					// Arguments are player name, colour hex, then zone alias.
					AddMessage(string_key, ping.PlayerName, color.ToHexString(false, false), zone.Alias);
					break;
				}
				case PingData.Type.ShortSpotted:
				{
					string text_key = "Combat.Chat.Ping.ShortSpotted";
					AddMessage(text_key, ping.PlayerName, ping.CourseFromMapPosition, DarkenColor.ToHexString(false, false));
					break;
				}
				case PingData.Type.LongYes:
				{
					string tag = "Combat.Chat.Ping.LongYes";
					AddMessage(tag, ping.PlayerName);
					break;
				}

				case PingData.Type.LongNo:
				{
					string tag = "Combat.Chat.Ping.LongNo";
					AddMessage(tag, ping.PlayerName);
					break;
				}

				case PingData.Type.LongAttacking:
				{
					string tag = "Combat.Chat.Ping.LongAttacking";
					AddMessage(tag, ping.PlayerName);
					break;
				}
				case PingData.Type.LongCover:
				{
					string tag = "Combat.Chat.Ping.LongCover";
					// The ".Self" suffix selects a separate text when the ping comes from the
					// local player.
					if (ping.IsSelf) tag += ".Self";
					AddMessage(tag, ping.PlayerName, ping.CourseValue, DarkenColor.ToHexString(false, false));
					break;
				}
				case PingData.Type.LongFollow:
				{
					string tag = "Combat.Chat.Ping.LongFollow";
					if (ping.IsSelf) tag += ".Self";
					AddMessage(tag, ping.PlayerName, ping.CourseValue, DarkenColor.ToHexString(false, false));
					break;
				}
				case PingData.Type.LongHelp:
				{
					string tag = "Combat.Chat.Ping.LongHelp";
					if (ping.IsSelf) tag += ".Self";
					int health = ping.SenderHealth;
					Color healthColor = GetHealthColor(health);
					// Arguments are name, health, health colour, course, then the dimmed colour.
					AddMessage(tag, ping.PlayerName, ping.SenderHealth, healthColor.ToHexString(false, false), ping.CourseValue, DarkenColor.ToHexString(false, false));
					break;
				}
				case PingData.Type.LongBacking:
				{
					string tag = "Combat.Chat.Ping.LongBacking";
					int health = ping.SenderHealth;
					Color healthColor = GetHealthColor(health);
					AddMessage(tag, ping.PlayerName, health, healthColor.ToHexString(false, false));
					break;
				}
			}
			
		}

		private void AddMessage(string tag, params object[] args)
		{
			// Spawn returns the pooled ChatPingMessage component, so the text is set on that
			// instance.
			MessagePrefab.Spawn(ChatMessageRoot.transform, Vector3.zero, Quaternion.identity).SetMessage(tag, args);
			ChatHUD.TriggerMessageAdd();
		}

		/// <summary>
		/// With the defaults, 80 gives the good colour, 79 medium, and 49 bad. The checks go from
		/// highest to lowest, so HealthGoodMin should not be below HealthMediumMin.
		/// </summary>
		private Color GetHealthColor(int health)
		{
			if (health >= HealthGoodMin)
			{
				return HealthGoodColor;
			}

			if (health >= HealthMediumMin)
			{
				return HealthMediumColor;
			}

			return HealthBadColor;
		}
	}
}
