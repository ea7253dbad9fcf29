/*
 * The lobby global chat panel. On awake it clears the input, shows the chat, and submits when
 * editing ends while "Send Chat" is down; it also polls the Photon online count every five
 * seconds. Incoming lines arrive through the static ReceiveChatUpdate, are escaped against
 * rich-text tags, and are appended as text rows. Once the history cap is exceeded, the oldest row
 * is reused. A submitted message is prefixed with the player's nickname, sent, and the input is
 * cleared and refocused shortly after.
 */
using System.Collections;
using System.Collections.Generic;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable IDE1006
// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIGlobalChat : JEMSingletonBehaviour<EnhancedGUIGlobalChat>
	{
		/// <summary>
		/// Rows are recycled only when the count is above this value, so up to 31 rows exist: at
		/// count 30 a 31st is still created.
		/// </summary>
		public const int MaxChatHistory = 30;

		public GameObject chatRoot;

		public TextMeshProUGUI onlineAmountText;

		public InputField chatInputField;

		[Space]

		public RectTransform chatContent;

		public GameObject chatTextPrefab;

		private readonly List<TextMeshProUGUI> _textInstances = new List<TextMeshProUGUI>();

		protected override void OnAwake()
		{
			chatInputField.text = string.Empty;

			chatRoot.SetActive(true);

			chatInputField.onEndEdit.RemoveAllListeners();
			chatInputField.onEndEdit.AddListener(val =>
			{
				// Editing also ends on focus loss, so the message is sent only if the binding is
				// down at that moment.
				if (GameKey.IsDown("Send Chat"))
				{
					SubmitChat();
				}
			});

			// Polls for the lifetime of the running coroutine; there is no exit from the loop.
			StartCoroutine(RefreshOnline());
		}

		protected override void OnSingletonDestroyed()
		{
		}

		private IEnumerator RefreshOnline()
		{
			while (true)
			{
				onlineAmountText.text = Photon.PhotonLauncher.GetOnlineAmount().ToString();

				yield return new WaitForSeconds(5.0f);
			}
		}

		public void AddMessage(in string message)
		{
			TextMeshProUGUI textInstance;

			if (_textInstances.Count > MaxChatHistory)
			{
				// Reuses the oldest row: it is hidden, moved to the list's end, then refilled and
				// shown at the bottom below.
				textInstance = _textInstances[0];

				textInstance.SetActive(false);

				_textInstances.RemoveAt(0);
				_textInstances.Add(textInstance);
			}
			else
			{
				GameObject instance = Instantiate(chatTextPrefab, chatContent);
				instance.transform.ResetLocalPosition();

				textInstance = instance.GetComponent<TextMeshProUGUI>();

				_textInstances.Add(textInstance);
			}

			textInstance.text = message;

			textInstance.transform.SetAsLastSibling();

			textInstance.SetActive(true);
		}

		private void OnMainChatUpdate(IEnumerable<string> chatQueue)
		{
			foreach (string line in chatQueue)
			{
				string plainLine = AsPlainText(line);
				AddMessage(in plainLine);
			}
		}

		private static string AsPlainText(string text)
		{
			// Wraps each "<" in noparse tags so TextMeshPro shows it literally instead of reading
			// it as a tag; null and empty strings are returned unchanged.
			return string.IsNullOrEmpty(text) ? text : text.Replace("<", "<noparse><</noparse>");
		}

		private void SubmitChat()
		{
			string message;

			message = chatInputField.text.Trim();
			// Whitespace-only input is dropped, so an empty line is never sent.
			if (string.IsNullOrEmpty(message) || string.IsNullOrWhiteSpace(message))
			{
				return;
			}

			Photon.PhotonLauncher.SubmitChat("[" + Photon.PhotonLauncher.GetInstance().GetNickname() + "]: " + message);

			chatInputField.text = "";
			// Invoke finds RefocusChat by name, so renaming that method silently stops the
			// refocus.
			Invoke("RefocusChat", 0.05f);
		}

		private void RefocusChat()
		{
			chatInputField.Select();
			chatInputField.ActivateInputField();
		}

		public static void ReceiveChatUpdate(Queue<string> chatQueue)
		{
			// Updates arriving while no instance exists are dropped; the queue is only enumerated,
			// never dequeued.
			if (Instance != null)
			{
				Instance.OnMainChatUpdate(chatQueue);
			}
		}
	}
}
