/*
 * Runs the lobby chat panel: a main channel and at most one additional channel, either pregame or
 * post-combat. The additional channel is tracked by additionalChatChannel, where "" means none.
 * Joining one shows and selects the additional toggle, clears its log, subscribes
 * ReceiveAdditionalChannelMessage and posts a "++nickname" marker. Leaving returns to the main
 * area, posts a "--" or "!!" marker and then drops the subscription. Incoming markers become
 * localized joined, left or kicked lines. Main-chat history arrives as a whole queue through the
 * static ReceiveChatUpdate, which reaches the instance set in Awake, and a coroutine refreshes the
 * online and room counts.
 */
using JEM.Unity.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Chat
{
    public class ChatModuleGUI : MonoBehaviour
    {
        public Text onlineAmount;
        public Text roomsAmount;

        public Toggle mainButton;
        public Toggle additionalButton;

        public InputField chatField;

        public Text chatText;
        public Text additionalChatText;

        public GameObject mainChatArea;
        public GameObject additionalChatArea;

        /// <summary>
        /// Holds the name of the joined additional channel. An empty string means none, and in that
        /// state markers are not sent and incoming messages are dropped.
        /// </summary>
        private string additionalChatChannel = "";

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so that the static ReceiveChatUpdate can forward
        /// to the live panel.
        /// </summary>
        public static ChatModuleGUI Instance;

        /// <summary>
        /// Its "HasMessages" flag highlights the additional toggle when messages arrive while that
        /// tab is not selected.
        /// </summary>
        public Animator AdditionalButtonAnimator;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            chatField.onEndEdit.RemoveAllListeners();
            chatField.onEndEdit.AddListener((string text) =>
            {
                // Unity's onEndEdit also fires when the field loses focus, so a message is only
                // sent while the "Send Chat" key is down.
                if (GameKey.IsDown("Send Chat")) {
                    SubmitChat();
                }
            });


            // Only switching the main toggle on changes the area. Switching it off is left to the
            // other toggle's handler.
            mainButton.onValueChanged.RemoveAllListeners();
            mainButton.onValueChanged.AddListener((bool isOn) => MainChatToggleChange(isOn));
            mainButton.transform.Find("Label").GetComponent<Text>().text = CombatHelicopters.HUD.Localization.Get("Lobby.Chat.MainChannel");

            additionalButton.onValueChanged.RemoveAllListeners();
            additionalButton.onValueChanged.AddListener((bool isOn) => AdditionalChatToggleChange(isOn));

            // At start no additional channel exists, so its toggle is hidden and the main toggle
            // and area are forced on.
            if (additionalChatChannel == "") {
                additionalButton.gameObject.SetActive(false);
                additionalButton.isOn = false;
                mainButton.isOn = true;
                additionalButton.transform.Find("Label").GetComponent<Text>().text = CombatHelicopters.HUD.Localization.Get("Lobby.Chat.MainChannel");
                SwitchToMainChat();
            }
        }

        void OnEnable()
        {
            // Unity stops coroutines when the object is deactivated, so every enable starts
            // polling again, once per second.
            StartCoroutine(UpdateOnlineCounter(1f));
        }

        void OnDestroy()
        {
            Instance = null;
        }

        IEnumerator UpdateOnlineCounter(float timeout)
        {
            while (gameObject.activeSelf) {
                onlineAmount.text = "" + Photon.PhotonLauncher.GetOnlineAmount();
                roomsAmount.text = "" + Photon.PhotonLauncher.GetRoomsAmount();

                yield return new WaitForSeconds(timeout);
            }
        }

        /// <summary>
        /// Asking again for the already joined channel returns early, so there is no second
        /// subscription or "++" marker.
        /// </summary>
        public void RequestPostCombatChat(string channelName)
        {
            if (additionalChatChannel == channelName) {
                return;
            }

            additionalButton.gameObject.SetActive(true);
            additionalButton.isOn = true;
            mainButton.isOn = false;
            additionalButton.transform.Find("Label").GetComponent<Text>().text = CombatHelicopters.HUD.Localization.Get("Lobby.Chat.PostgameChannel");
            additionalChatText.text = "";
            SwitchToAdditionalChat();

            // The name must be stored before greeting, because SendAdditionalChannelGreetings does
            // nothing while it is empty.
            additionalChatChannel = channelName;
            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.SubscribeToChatChannelWithCallback(additionalChatChannel, ReceiveAdditionalChannelMessage);

            SendAdditionalChannelGreetings(); // ++
        }

        /// <summary>
        /// Same steps as RequestPostCombatChat. Only the toggle label differs.
        /// </summary>
        public void RequestPregameChat(string channelName)
        {
            if (additionalChatChannel == channelName) {
                return;
            }

            additionalButton.gameObject.SetActive(true);
            additionalButton.isOn = true;
            mainButton.isOn = false;
            additionalButton.transform.Find("Label").GetComponent<Text>().text = CombatHelicopters.HUD.Localization.Get("Lobby.Chat.PregameChannel");
            additionalChatText.text = "";
            SwitchToAdditionalChat();

            additionalChatChannel = channelName;
            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.SubscribeToChatChannelWithCallback(additionalChatChannel, ReceiveAdditionalChannelMessage);

            SendAdditionalChannelGreetings(); // ++
        }

        /// <summary>
        /// Does nothing when no channel is joined. The goodbye is posted before the subscription is
        /// dropped and the name is cleared, because the send methods skip when the name is empty.
        /// </summary>
        public void RequestPostCombatDrop()
        {
            if (additionalChatChannel == "") {
                return;
            }

            additionalButton.gameObject.SetActive(false);
            additionalButton.isOn = false;
            mainButton.isOn = true;
            SwitchToMainChat();

            SendAdditionalChannelGoodbyes(); // --

            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.DropChatSubscriptionAndCallback(additionalChatChannel);

            additionalChatChannel = "";
        }

        public void RequestPregameDrop()
        {
            if (additionalChatChannel == "") {
                return;
            }

            additionalButton.gameObject.SetActive(false);
            additionalButton.isOn = false;
            mainButton.isOn = true;
            SwitchToMainChat();

            SendAdditionalChannelGoodbyes(); // --

            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.DropChatSubscriptionAndCallback(additionalChatChannel);

            additionalChatChannel = "";
        }

        /// <summary>
        /// Same as a drop, except it posts the "!!" marker, which receivers show as a kick.
        /// </summary>
        public void RequestPregameKick()
        {
            if (additionalChatChannel == "") {
                return;
            }

            additionalButton.gameObject.SetActive(false);
            additionalButton.isOn = false;
            mainButton.isOn = true;
            SwitchToMainChat();

            SendAdditionalChannelKicked(); // !!

            JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.DropChatSubscriptionAndCallback(additionalChatChannel);

            additionalChatChannel = "";
        }

        void SwitchToMainChat()
        {
            mainChatArea.SetActive(true);
            additionalChatArea.SetActive(false);
        }

        void SwitchToAdditionalChat()
        {
            mainChatArea.SetActive(false);
            additionalChatArea.SetActive(true);
            // Opening the additional area clears its unread highlight.
            AdditionalButtonAnimator.SetBool("HasMessages", false);
        }

        void MainChatToggleChange(bool isOn)
        {
            if (isOn) {
                SwitchToMainChat();
            }
        }

        void AdditionalChatToggleChange(bool isOn)
        {
            // Turning the toggle on without a joined channel leaves the current area as it is.
            if (isOn && additionalChatChannel != "") {
                SwitchToAdditionalChat();
            }
        }

        /// <summary>
        /// Marker format is "++" followed by the nickname. Receivers strip the first two characters
        /// to get the name back.
        /// </summary>
        void SendAdditionalChannelGreetings() // ++
        {
            if (additionalChatChannel != "") {
                string msgtext = "++" + JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetNickname();
                Photon.PhotonLauncher.SubmitChat(additionalChatChannel, msgtext);
            }
        }

        void SendAdditionalChannelGoodbyes() // --
        {
            if (additionalChatChannel != "") {
                string msgtext = "--" + JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetNickname();
                Photon.PhotonLauncher.SubmitChat(additionalChatChannel, msgtext);
            }
        }

        void SendAdditionalChannelKicked() // !!
        {
            if (additionalChatChannel != "") {
                string msgtext = "!!" + JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetNickname();
                Photon.PhotonLauncher.SubmitChat(additionalChatChannel, msgtext);
            }
        }

        /// <summary>
        /// Example: "++Ace" becomes the Lobby.Chat.Special.Joined pattern formatted with "Ace". A
        /// bare "++" (length 2) and any other text are appended unchanged. Nothing is appended when
        /// no channel is joined.
        /// </summary>
        public void ReceiveAdditionalChannelMessage(string newMessage)
        {
            if (additionalChatChannel != "") {
                if (newMessage.StartsWith("++") && newMessage.Length > 2) {
                    string name = newMessage.Substring(2);

                    // String.Format throws FormatException for a malformed pattern, such as
                    // unmatched braces. In that case the plain "+ name" line is used instead.
                    try {
                        newMessage = String.Format(CombatHelicopters.HUD.Localization.Get("Lobby.Chat.Special.Joined"), name);
                    } catch (Exception e) {
                        Debug.LogError("Exception when formating joining string: " + e);
                        newMessage = "+ " + name;
                    }

                } else if (newMessage.StartsWith("--") && newMessage.Length > 2) {
                    string name = newMessage.Substring(2);

                    try {
                        newMessage = String.Format(CombatHelicopters.HUD.Localization.Get("Lobby.Chat.Special.Left"), name);
                    } catch (Exception e) {
                        Debug.LogError("Exception when formating leaving string: " + e);
                        newMessage = "- " + name;
                    }

                } else if (newMessage.StartsWith("!!") && newMessage.Length > 2) {
                    string name = newMessage.Substring(2);

                    try {
                        newMessage = String.Format(CombatHelicopters.HUD.Localization.Get("Lobby.Chat.Special.Kicked"), name);
                    } catch (Exception e) {
                        Debug.LogError("Exception when formating leaving string: " + e);
                        newMessage = "- " + name;
                    }
                }


                StringBuilder sb = new StringBuilder(additionalChatText.text);
                sb.AppendLine(newMessage);
                additionalChatText.text = sb.ToString();

                // The unread highlight is set only while the additional toggle is off.
                if (!additionalButton.isOn) {
                    AdditionalButtonAnimator.SetBool("HasMessages", true);
                }
            }
        }

        /// <summary>
        /// Static entry point for main-chat updates. Calls are ignored when no panel exists.
        /// </summary>
        public static void ReceiveChatUpdate(Queue<string> chatQueue)
        {
            if (Instance != null) {
                Instance.OnMainChatUpdate(chatQueue);
            }
        }

        void SubmitChat()
        {
            string whatWasWritten = chatField.text;
            if (whatWasWritten.Trim() != "") {
                string msgtext = "[" + JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetNickname() + "]: " + whatWasWritten.Trim();
                // A message goes to the additional channel only while one is joined and its area
                // is visible. Otherwise it goes to main chat through the overload without a
                // channel.
                if (additionalChatChannel != "" && additionalChatArea.activeSelf) {
                    Photon.PhotonLauncher.SubmitChat(additionalChatChannel, msgtext);
                } else {
                    Photon.PhotonLauncher.SubmitChat(msgtext);
                }

                chatField.text = "";
                Invoke("RefocusChat", 0.05f);
            }
        }

        public void OnMainChatUpdate(Queue<string> chatQueue)
        {
            // The main log is fully replaced by the queue contents each time rather than appended
            // to. foreach reads the queue without dequeuing it.
            StringBuilder sb = new StringBuilder();

            foreach (string s in chatQueue) {
                sb.AppendLine(s);
            }

            chatText.text = sb.ToString();
        }

        void RefocusChat()
        {
            chatField.Select();
            chatField.ActivateInputField();
        }
    }
}
