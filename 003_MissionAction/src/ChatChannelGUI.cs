/*
 * Drives one chat channel. InitializeChannel resets the log and registers ReceiveChatMessage with
 * the launcher for that channel. Submitted input is sent there prefixed with the local nickname,
 * and the field is then cleared and refocused.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class ChatChannelGUI : MonoBehaviour
{
	public InputField input;
	public Text output;

	string channel = string.Empty;

	void Start()
	{
		input.onEndEdit.RemoveAllListeners();
		input.onEndEdit.AddListener((string writings) =>
		{
			EnterChatRequested(writings);
		});
	}

	public void InitializeChannel(string channelName)
	{
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(Localization.Get("ChatChannel.Joined"));
        output.text = sb.ToString();

        this.channel = channelName;

		PhotonLauncher.Ref.RefreshChatChannelCallback(channelName, ReceiveChatMessage);
	}

	void EnterChatRequested(string whatWasWritten)
	{
		// Blank or whitespace-only input is ignored. Text is trimmed, so "  hi " is sent as
		// "[Name]: hi".
		if (whatWasWritten.Trim() != string.Empty)
		{
			string messageToSend = "[" + PhotonLauncher.Ref.GetNickname() + "]: " + whatWasWritten.Trim();

            PhotonLauncher.SubmitChat(channel, messageToSend);
			input.text = string.Empty;
			this.Invoke("RefocusChat", 0.05f); //refocus in case endEdit was triggered by the enter key
		}
	}

	void RefocusChat()
	{
		input.Select();
		input.ActivateInputField();
	}

	void ReceiveChatMessage(string newMessage)
	{
        // Each incoming message is appended as a new line after the existing log text.
        StringBuilder sb = new StringBuilder(output.text);
        sb.AppendLine(newMessage);
        output.text = sb.ToString();
	}
}
