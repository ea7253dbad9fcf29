/*
 * Shows the in-game text chat. AddMessage strips rich-text tags from the nickname and message,
 * then wraps them in colour tags, adding bold for dev senders. It spawns a pooled text object
 * under ChatMessageRoot and keeps it in a capped history list, which is re-rendered every 10
 * seconds to refresh the optional elapsed-time stamps. TriggerMessageAdd shows the chat at full
 * opacity and restarts a coroutine that fades and hides it after ChatHideSeconds, unless the input
 * is focused or the room is waiting. Outside local mode, ending an edit either submits through
 * PhotonLauncher or unfocuses the field, and a key toggles between all and team chat.
 */
using CombatHelicopters.Client;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;
using WaitForSeconds = UnityEngine.WaitForSeconds;

namespace CombatHelicopters.HUD.Game.Chat
{
	/// <summary>
	/// The CanvasGroup's alpha is what the hide coroutine fades.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class ChatHUD : MonoBehaviour
	{
		[Space(10)]
		[SerializeField] private Color AllyNicknameColor = Color.white;
		[SerializeField] private Color EnemyNicknameColor = Color.white;
		[SerializeField] private Color DevNicknameColor = Color.white;
		[SerializeField] private Color AllMessageColor = Color.white;
		[SerializeField] private Color TeamMessageColor = Color.white;
		
		[Space(10)]
		[SerializeField] private InputField ChatField;
		/// <summary>
		/// Removal happens only when Count is already above this value, so the list settles at
		/// ChatHistoryMax + 1 entries: with 45 it grows to 46, then each new message removes one
		/// and adds one.
		/// </summary>
		[SerializeField] private int ChatHistoryMax = 45;
		/// <summary>
		/// Read once, when ChatHidePause is first cached, so later changes to this value have no
		/// effect.
		/// </summary>
		[SerializeField] private float ChatHideSeconds = 10.0f;
		[SerializeField] private float OpacityTime = 2f;

		[Space(10)]
		[SerializeField] private GameObject ChatMessagePrefab;

		[Space(10)]
		[SerializeField] private GameObject ChatModeAll;
		[SerializeField] private GameObject ChatModeTeam;

		[Space(10)]
		[SerializeField]
		private GameObject ChatObject;

		/// <summary>
		/// Public because ChatPings reads it in its Awake to spawn ping lines under the same
		/// parent; those lines are not tracked in the history list.
		/// </summary>
		public GameObject ChatMessageRoot;
		/// <summary>
		/// True while the input field is focused; it blocks the fade and gates switching the chat
		/// mode.
		/// </summary>
		public bool		 ChatEnabled 		{ get; private set; }

		private readonly List<CombatChatMessage> CombatChatTextMessages = new List<CombatChatMessage>();

		private WaitForSeconds 	ChatHidePause;
		private Coroutine 		HideChatRoutine;
		
		private CanvasGroup		CanvasGroup;

		private bool IsTeamChat;
		private bool IsLocalMode;

		public void LocalMode()
		{
			// Only has an effect on input wiring if set before Start runs, since Start reads the
			// flag once.
			IsLocalMode = true;
		}

		public void TriggerMessageAdd()
		{
			ShowChat();
			HideChatAfterPause();
		}

		public void AddMessage(string nickname, string message, bool isAlly, bool isTeam, bool isDev)
		{
			// The oldest entry goes first, and its object is returned to the pool rather than
			// destroyed.
			if (CombatChatTextMessages.Count > ChatHistoryMax)
			{
				CombatChatMessage oldestMessage = CombatChatTextMessages[0];
				CombatChatTextMessages.RemoveAt(0);
				oldestMessage.UI.gameObject.Recycle();
			}

			string 				combatMessage 	= CreateMessage(nickname, message, isAlly, isTeam, isDev);
			GameObject 			result 			= ChatMessagePrefab.Spawn(ChatMessageRoot.transform, Vector3.zero, Quaternion.identity);
			CombatChatMessage 	newMessage 		= new CombatChatMessage(combatMessage, result.GetComponent<TextMeshProUGUI>());
			
			// Renders the text straight away, so a stamped message first shows "00:00".
			newMessage.UpdateText();
			CombatChatTextMessages.Add(newMessage);
			
			TriggerMessageAdd();
		}

		/// <summary>
		/// Removes all Unity tags from text
		/// </summary>
		private string RemoveTags(string text)
		{
			// Removes every '<...>' run, so "<b>Ace</b>" becomes "Ace"; a '<' with no closing '>'
			// is left in place.
			return Regex.Replace(text, "\\<[^\\>]*\\>", string.Empty);
		}
		
		/// <summary>
		/// Builds "&lt;b&gt;&lt;color=#hex&gt;nick&lt;/color&gt;&lt;/b&gt;:
		/// &lt;color=#hex&gt;msg&lt;/color&gt;", with the bold tags only for dev senders. A dev
		/// message is stripped before ParseDevMessage runs, so that call's output is not stripped.
		/// </summary>
		private string CreateMessage(string nickname, string message, bool isAlly, bool isTeam, bool isDev)
		{
			nickname = RemoveTags(nickname);
			message = RemoveTags(message);
			
			bool isBold = false;
			Color nicknameColor;
			if (isDev)
			{
				isBold = true;
				nicknameColor = DevNicknameColor;
				message = PhotonStarter.ParseDevMessage(message);
			}
			else
			{
				nicknameColor = isAlly ? AllyNicknameColor : EnemyNicknameColor;
			}

			Color messageColor = isTeam ? TeamMessageColor : AllMessageColor;

			StringBuilder sb = new StringBuilder();

			if (isBold) sb.Append("<b>");
			sb
				.Append("<color=")
				.Append(nicknameColor.ToHexString(true, true))
				.Append(">")
				.Append(nickname)
				.Append("</color>");
			
			if (isBold) sb.Append("</b>");

			sb
				.Append(": <color=")
				.Append(messageColor.ToHexString(true, true))
				.Append(">")
				.Append(message)
				.Append("</color>");

			return sb.ToString();
			
		}

		private void Awake()
		{
			CanvasGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			if (!IsLocalMode)
			{
				// onEndEdit also fires when focus is lost, so the Send Chat key decides between
				// submitting and a short delayed unfocus.
				ChatField.onEndEdit.AddListener(val =>
				{
					if (GameKey.IsDown("Send Chat"))
					{
						SubmitChat();
					}
					else
					{
						Invoke(nameof(UnfocusChat), 0.02f);
					}
				});

				// IsTeamChat starts false, so one toggle makes team chat the starting mode.
				if (GameSettings.TeamChatByDefault.Value)
				{
					SwitchChatMode();
				}
			}

			// First refresh after 5 s, then every 10 s; the stamps only show hours and minutes.
			InvokeRepeating(nameof(UpdateChatMessages), 5.0f, 10.0f); // Used to update timestamp
		}

		private void OnEnable()
		{
			// Training flights start with the chat hidden; otherwise enabling shows it and starts
			// the fade timer.
			if (JEMSingletonBehaviour<PhotonLauncher>.Instance.IsTrainingFlight())
			{
				HideImmediately();
			}
			else
			{
				TriggerMessageAdd();
			}
		}

		private void Update()
		{
			if (!IsLocalMode && ChatEnabled && GameKey.IsDown("Switch Combat Chat"))
			{
				SwitchChatMode();
			}
		}

		public void InvokeFocusChat(float pause)
		{
			Invoke(nameof(FocusChat), pause);
		}

		public void UnfocusChat()
		{
			// In the waiting room the field stays interactable after losing focus.
			if (!JEMSingletonBehaviour<PhotonLauncher>.Instance.IsRoomWaiting())
			{
				ChatField.interactable = false;
			}

			ChatField.text = "";
			ChatField.DeactivateInputField();
			EventSystem.current.SetSelectedGameObject(null);
			ChatEnabled = false;
			HideChatAfterPause();
		}

		private void FocusChat()
		{
			ShowChat();
			
			ChatField.interactable = true;
			ChatField.Select();
			ChatField.ActivateInputField();
			ChatField.text = ChatField.text.Trim();
			ChatEnabled = true;
		}

		/// <summary>
		/// Switches team - global chat
		/// </summary>
		private void SwitchChatMode()
		{
			// The two indicator objects always mirror the flag, so exactly one is active after a
			// switch.
			IsTeamChat = !IsTeamChat;
			ChatModeAll.SetActive(!IsTeamChat);
			ChatModeTeam.SetActive(IsTeamChat);
		}

		private void UpdateChatMessages()
		{
			int length = CombatChatTextMessages.Count;
			for (int i = 0; i < length; i++)
			{
				CombatChatTextMessages[i].UpdateText();
			}
		}

		private void SubmitChat()
		{
			string message = ChatField.text.Trim();
			// Whitespace-only input is not sent, but the focus handling below still runs.
			if (message != "")
			{
				JEMSingletonBehaviour<PhotonLauncher>.Instance.SubmitCombatChat(JEMSingletonBehaviour<PhotonLauncher>.Instance.GetNickname(), message, IsTeamChat);
				ChatField.text = "";
			}

			// The waiting room keeps the field focused for the next message; in a match it closes.
			if (JEMSingletonBehaviour<PhotonLauncher>.Instance.IsRoomWaiting())
			{
				InvokeFocusChat(.02f);
			}
			else
			{
				Invoke(nameof(UnfocusChat), .02f);
			}
		}

		private void ShowChat()
		{
			if (HideChatRoutine != null)
			{
				// Stopping a running fade before setting alpha back to 1 keeps it from dimming a
				// freshly shown chat.
				StopCoroutine(HideChatRoutine);
			}
			
			ChatObject.SetActive(true);
			CanvasGroup.alpha = 1.0f; // Fixes case when chat deactivated in the middle of transparency animation
		}
		
		public void HideImmediately() 
		{
			ChatObject.SetActive(false);
		}

		private void HideChatAfterPause()
		{
			if (HideChatRoutine != null)
			{
				StopCoroutine(HideChatRoutine);
			}
			
			// Coroutines cannot be started on an inactive object.
			if (gameObject.activeSelf)
			{
				HideChatRoutine = StartCoroutine(HideChatCoroutine());
			}
		}

		private IEnumerator HideChatCoroutine()
		{
			if (ChatHidePause == null)
			{
				ChatHidePause = new WaitForSeconds(ChatHideSeconds);
			}

			yield return ChatHidePause;

			// Checked after the pause because the player may have focused the chat while it
			// waited.
			if (!ChatEnabled && !JEMSingletonBehaviour<PhotonLauncher>.Instance.IsRoomWaiting()) // Avoid unexpected triggering mid animation
			{
				float t = 0.0f;
				// With OpacityTime 2 and 0.5 s frames, alpha steps 0.75, 0.5, 0.25, 0. The last
				// step can overshoot below zero, so alpha is set to 0 afterwards.
				while (t < OpacityTime)
				{
					t += Time.deltaTime;
					CanvasGroup.alpha = 1.0f - t / OpacityTime;
					yield return null;
				}

				CanvasGroup.alpha = 0f;
				ChatObject.SetActive(false);
			}
			
			// Cleared so later calls don't stop a routine that has already ended.
			HideChatRoutine = null;
		}

		/// <summary>
		/// Holds the formatted text and the time it arrived, so the displayed stamp can be rebuilt
		/// later.
		/// </summary>
		private class CombatChatMessage
		{
			public TextMeshProUGUI UI;
			private string Message;
			private DateTime TimeRecieved;

			public CombatChatMessage(string message, TextMeshProUGUI text)
			{
				Message = message;
				UI = text;
				TimeRecieved = DateTime.Now;
			}

			private string GetTextWithTimestamp()
			{
				TimeSpan diff = DateTime.Now.Subtract(TimeRecieved);
				// 1 h 5 min gives "01:05"; whole hours come from TotalHours, so 25 h shows "25:00"
				// rather than wrapping.
				return string.Format("{0:00}:{1:00}", (int)diff.TotalHours, diff.Minutes) + " " + Message;
			}

			public void UpdateText()
			{
				// The setting is read on each refresh, so toggling it applies to all lines within
				// 10 seconds.
				if (GameSettings.CombatChatTimestamp)
				{
					UI.text = GetTextWithTimestamp();
				}
				else
				{
					UI.text = Message;
				}
			}
		}
	}
}
