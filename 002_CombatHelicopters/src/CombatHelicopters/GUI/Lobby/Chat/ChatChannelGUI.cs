/*
 * Shows one chat channel as a text log. InitializeChannel sets the output to a localized joined
 * line, stores the channel name and registers ReceiveChatMessage with the launcher singleton, so
 * each incoming line is appended to the output. Ending an edit in the input sends the trimmed text
 * with a nickname prefix to that channel, clears the field and gives focus back to it a moment
 * later.
 */
using JEM.Unity.Common;
using Newtonsoft.Json.Bson;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Chat
{
    public class ChatChannelGUI : MonoBehaviour
    {
        public InputField input;
        public Text output;

        string channel = "";

        void Start()
        {
            input.onEndEdit.RemoveAllListeners();
            input.onEndEdit.AddListener((string writings) => EnterChatRequested(writings));
        }

        public void InitializeChannel(string channelName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(CombatHelicopters.HUD.Localization.Get("ChatChannel.Joined"));
            output.text = sb.ToString();

            channel = channelName;
            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.RefreshChatChannelCallback(channelName, ReceiveChatMessage);  
        }

        void EnterChatRequested(string whatWasWritten)
        {
            // Input that is only whitespace is ignored. For example, "  hi " from nickname Ace is
            // sent as "[Ace]: hi".
            if (whatWasWritten.Trim() != "") {
                string msgtext = "[" + JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetNickname() + "]: " + whatWasWritten.Trim();
                Photon.PhotonLauncher.SubmitChat(channel, msgtext);
                input.text = "";
                // Invoke finds the method by its name, so this string must match RefocusChat.
                // Refocusing runs 0.05 s later rather than inside this handler.
                Invoke("RefocusChat", 0.05f);
            }
        }

        void RefocusChat()
        {
            input.Select();
            input.ActivateInputField();
        }

        void ReceiveChatMessage(string newMessage)
        {
            // The output is rebuilt from its existing text, so messages pile up in order.
            StringBuilder sb = new StringBuilder(output.text);
            sb.AppendLine(newMessage);
            output.text = sb.ToString();
        }
    }
}
