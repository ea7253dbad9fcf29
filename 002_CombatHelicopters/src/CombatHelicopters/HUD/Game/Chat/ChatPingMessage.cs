/*
 * A pooled chat line for pings: its text comes from a localization tag with arguments, and every
 * enable schedules its return to the pool after DestroyTime seconds.
 */
using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Enhanced.Common.UI;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;

namespace CombatHelicopters.HUD.Game.Chat
{
	[RequireComponent(typeof(EnhancedUILocalizedText))]
	public class ChatPingMessage : ModernBehaviour
	{
		[SerializeField]
		private float DestroyTime = 60f;

		private EnhancedUILocalizedText Text;

		private void Awake()
		{
			Text = GetComponent<EnhancedUILocalizedText>();
		}

		private void OnEnable()
		{
			Invoke(nameof(RecycleMessage), DestroyTime);
		}

		public void SetMessage(string tag, params object[] args)
		{
			Text.SetTag(tag, args);
		}

		private void RecycleMessage()
		{
			gameObject.Recycle();
		}
	}
}
