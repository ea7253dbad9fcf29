/*
 * A single friend row. SetFriend copies the friend's avatar, name and status into the UI and
 * rebinds the button, so a click opens the platform chat for that friend's identity. It can be
 * called again on the same row to refresh it in place.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Common;

#pragma warning disable IDE1006
// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIFriendInstance : MonoBehaviour
	{
		public IPlatformFriend Friend { get; private set; }

		public RawImage avatarImage;

		public TextMeshProUGUI nameText;

		public TextMeshProUGUI statusText;

		[Space]

		public Button selectionButton;

		/// <summary>
		/// A null friend throws before any field or widget changes.
		/// </summary>
		public void SetFriend([NotNull] in IPlatformFriend friend)
		{
			if (friend == null)
			{
				throw new ArgumentNullException(nameof(friend));
			}

			// Set friend
			Friend = friend;

			// Set avatar
			avatarImage.texture = friend.Avatar;

			// Set name text
			nameText.text = friend.Name;

			// Set status text
			statusText.text = friend.Status;

			// Set event
			selectionButton.onClick.RemoveAllListeners();
			// The previous line cleared old handlers, so refreshing a row never stacks several
			// chat-open calls.
			selectionButton.onClick.AddListener(OnFriendSelected);
		}

		private void OnFriendSelected()
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("Friend selected!", this);
			}

			// Uses the friend stored by the latest SetFriend call.
			EnhancedPlatform.GetController().FriendsResolver.OpenPlatformChatForFriend(Friend.Identity);
		}
	}
}
