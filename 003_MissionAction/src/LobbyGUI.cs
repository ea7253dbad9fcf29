/*
 * Drives the lobby screen: it shows how many players are in the lobby and in battles, and it sends
 * and displays lobby chat through PhotonLauncher. Start sets the static Instance and hooks the
 * chat field so that finishing an edit submits the message only while the send key is down. Start
 * also schedules UpdateOnline every two seconds, after a half-second delay. Incoming chat arrives
 * as a whole queue through OnChatUpdate, which rebuilds the chat text each time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters;
using CombatHelicopters.GUI;
using CombatHelicopters.Photon;

public class LobbyGUI : MonoBehaviour
{
  [Space(12)]
  [Header("Панель информации о числе игроков")]
  public Transform infoPanel;
  [Header("Число игроков в лобби")]
  public Text onlineAmount;
  [Header("Число игроков в боях")]
  public Text roomsAmount;

  [Space(12)]
  [Header("Панель чата целиком")]
  public Transform chatPanel;
  [Header("Поле ввода чата")]
  public InputField chatField;
  [Header("Поле текста чата")]
  public Text chatText;

  public static LobbyGUI Instance;

  // Use this for initialization
  private void Start()
  {
    Instance = this;

    chatField.onEndEdit.AddListener((string val) =>
    {
      // onEndEdit also fires when the field simply loses focus, so the key check keeps a click
      // elsewhere from sending the text.
      if (GameKey.IsDown("Send Chat"))
      {
        SubmitChat();
      }
    });

    // 0.5 секунд задержки, 2.0 повтора
    if (!IsInvoking("UpdateOnline"))
      InvokeRepeating("UpdateOnline", 0.5f, 2.00f);
  }

  private void OnEnable()
  {
    if (Instance == null)
      Instance = this;

    CombatLog.IsUnread();
  }

  public static void SwitchToConstructor() { }
  public static void SwitchToMapList() { }

  public void SetHangarButton(bool val)
  {
  }

  // вызывает главное меню (кнопка)
  public void ButtonOpenMenu()
  {
    MenuController.Ref.OpenMainMenuExternal();
  }

  public void ButtonQuit()
  {
    PhotonLauncher.QuitGame();
  }

  public void ButtonLogoff()
  {
    PhotonLauncher.Disconnect(true);
  }

  private void UpdateOnline()
  {
    onlineAmount.text = "" + PhotonLauncher.GetOnlineAmount();
    roomsAmount.text = "" + PhotonLauncher.GetRoomsAmount();
  }

  private void SubmitChat()
  {
    string chatString = chatField.text;
    // Blank or whitespace-only input is ignored. Otherwise the text is trimmed and prefixed with
    // the nickname, so "  hi " from Nick is sent as "[Nick]: hi".
    if (chatString.Trim() != string.Empty)
    {
      string message = "[" + PhotonLauncher.Instance.GetNickname() + "]: " + chatString.Trim();
      PhotonLauncher.SubmitChat(message);
      chatField.text = string.Empty;

      // Submitting ends the edit. The short delayed RefocusChat gives the caret back so the player
      // can type the next line.
      Invoke("RefocusChat", 0.05f);
    }
  }

  public void OnChatUpdate(Queue<string> chatQueue)
  {
    StringBuilder messageAll = new StringBuilder();
    // The whole queue is redrawn on every update, one message per line, replacing the previous
    // text.
    foreach (string message in chatQueue)
    {
      messageAll.AppendLine(message);
    }
    chatText.text = messageAll.ToString();
  }

  private void RefocusChat()
  {
    chatField.Select();
    chatField.ActivateInputField();
  }
}
