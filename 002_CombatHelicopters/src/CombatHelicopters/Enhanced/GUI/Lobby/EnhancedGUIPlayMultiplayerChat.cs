/*
 * Runs the text chat of a pregame room. AdjustChatForPregame hides the global chat, shows this
 * panel and subscribes to a channel named after the room; AdjustChatAfterLeavingPregame reverses
 * that. The current channel name lives in _channel and is shared by sending, receiving and
 * leaving. Text in the focused input is sent on Return, prefixed with the platform user name.
 * Received messages for the current channel are added as prefab instances, which Clear later
 * destroys.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIPlayMultiplayerChat : JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerChat>
    {
        public GameObject chatRoot;
        [Space(20)]
        public TMP_InputField chatInput;
        [Space(20)]
        public RectTransform chatContent;
        public GameObject chatTextPrefab;
        public TextMeshProUGUI chatNicknameText;
        
        /// <summary>
        /// Null before the first join and empty after leaving; either value makes
        /// AdjustChatAfterLeavingPregame return at once.
        /// </summary>
        private string _channel;
        /// <summary>
        /// Text components of the created message rows, kept so that Clear can destroy them.
        /// </summary>
        private readonly List<TextMeshProUGUI> _textInstances = new List<TextMeshProUGUI>();

        protected override void OnAwake()
        {
            chatInput.text = string.Empty;
            chatRoot.SetActive(false);
        }

        private void OnGUI()
        {
            // Return sends only while the input has focus and holds text, so Return presses meant
            // for other controls are ignored.
            var e = Event.current;
            // Make sure focus is not key bindings so the chat has to be active in order to work.
            if (chatInput.isFocused)
            {
                // Make sure the text is valid and not empty!
                var validString = !string.IsNullOrEmpty(chatInput.text) && chatInput.text.Length > 0;

                // Submit the text!
                if (e.isKey && e.keyCode == KeyCode.Return && e.type == EventType.KeyDown && validString)
                {
                    //Generate the output nessage, with nickname!
                    var outputMessage = EnhancedPlatform.GetController().GetUserName() + ": " + chatInput.text;

                    // The text is passed to SendText without being appended here. The input is
                    // then cleared and focus returns 0.05 s later through Invoke.
                    SendText(outputMessage);

                    //Clear the input box!
                    chatInput.text = string.Empty;

                    //Refocus on the box

                    Invoke(nameof(RefocusChat), 0.05f);
                }
            }
        }

        private void RefocusChat()
        {
            chatInput.Select();
            chatInput.ActivateInputField();
        }

        internal void FixInputField()
        {
            if (string.IsNullOrEmpty(chatInput.text))
            {
                return;
            }

            // Moves the caret to the end without selecting text; empty input is skipped.
            chatInput.MoveTextEnd(false);
        }

        public void Clear()
        {
            // Destroys the game object holding each tracked text, then empties the list.
            for (int i = 0; i < _textInstances.Count; i++)
            {
                Destroy(_textInstances[i].gameObject);
            }
            _textInstances.Clear();
        }

        public void AdjustChatForPregame(in EnhancedRoomInfo room)
        {
            // Entering the same room again keeps both the history and the subscription, because
            // the channel name is unchanged.
            string newChannel = room.RoomName + "_chat";
            if (_channel == newChannel)
            {
                return;
            }

            Clear();
            chatRoot.SetActive(true);

            EnhancedGUIGlobalChat.GetInstance().chatRoot.SetActive(false);
            chatNicknameText.text = EnhancedPlatform.GetController().GetUserName();
            
            _channel = newChannel;
            PhotonLauncher.GetInstance().SubscribeToAdditionalChatChannel(_channel);
            // The callback reads _channel at the time it runs and passes it on to TextReceived.
            PhotonLauncher.GetInstance().RefreshChatChannelCallback(_channel, message => TextReceived(message, _channel));

            var youJoinedText = "<color=green>[System]: " + Localization.Get("Lobby.Play.Mode.Multiplayer.Room.YouJoinedLobby") + "</color>";
            AppendText(youJoinedText);
        }

        public void AdjustChatAfterLeavingPregame()
        {
            if (string.IsNullOrEmpty(_channel))
            {
                return;
            }

            chatRoot.SetActive(false);
            EnhancedGUIGlobalChat.GetInstance().chatRoot.SetActive(true);

            // The name is copied before _channel is emptied, so the subscription of the channel
            // just left can still be dropped.
            var leftChannel = _channel;
            _channel = string.Empty;
            PhotonLauncher.GetInstance().DropChatSubscriptionAndCallback(leftChannel);
        }

        public void TextReceived(in string text, in string channel)
        {
            // Messages for any other channel are ignored.
            if (_channel == channel)
            {
                AppendText(text);
            }
        }

        public void AppendText(in string text)
        {
            var instance = Instantiate(chatTextPrefab, chatContent);
            // Each new row is placed at the local origin under chatContent and activated
            // explicitly.
            instance.transform.ResetLocalPosition();
            instance.SetActive(true);

            var messageText = instance.GetComponentInChildren<TextMeshProUGUI>();
            messageText.text = text;

            _textInstances.Add(messageText);
        }

        public void SendText(in string text)
        {
            // Sends to whatever channel is current, which is null before the first join.
            PhotonLauncher.SubmitChat(_channel, text);
        }
    }
}
